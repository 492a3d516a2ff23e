using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// A game against the AI on the board: the client starts a stand-alone game, the start builds the
// combat scene's roots (Program.BuildCombatScene), GameController sets the game up and the AI component plays its
// player's turns.
public class BoardTests
{
	public BoardTests()
	{
		// xUnit makes a new instance for each test, so the engine loop is reset before every one.
		EngineLoop.Reset();
	}

	internal static void Step(int frames, Func<bool> done)
	{
		// done is checked before each frame, so nothing is stepped when it already holds. When the
		// frames run out the method returns quietly and the caller's asserts decide. 600 frames
		// are ten seconds at 60 per second.
		for (int frame = 0; frame < frames && !done(); ++frame)
		{
			EngineLoop.Step(1f / 60f);
		}
	}

	// The stand-alone client begins the story mission Story001; the start builds the combat scene's roots as it loads (then
	// the test's own step, when it names one); until its play begins.
	internal static GameController BeginStoryOnTheBoard(Action<GameController> buildMore = null)
	{
		var client = TestHost.StartStandAloneClient();
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
		{
			if (scene.name == "combat")
			{
				board = GameController.Instance;
				// The test's step runs in the load handler, ahead of the wait below, so it can
				// change CombatSceneParameters' setup for the game this scene sets up; the seed
				// and library tests rely on this.
				buildMore?.Invoke(board);
			}
		};
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			var mission = new GUID(913967330543814102);
			Assert.True(client.BeginStoryMission(mission, 0));
			Step(600, () => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
		return board;
	}

	private static bool LocalPlayerMayAct(SGame game)
	{
		// The game must be the local player's to act on and not over, and the board must have
		// shown every earlier move.
		return GameController.CanPerformNormalTurnActions(0) && !game.IsGameOver && GamePerformer.Instance.PresentationQueueEmpty;
	}

	// The local player's move: the default AI's choice on the game as the board has it; an artifact is cast as soon as it
	// may be (the default AI sees no worth in one without abilities).
	private static GameAction LocalPlayersChoice(SGame game)
	{
		SPlayer me = game.GetPlayer(0);
		// A castable artifact comes first. A negative slot index from
		// GetCastPlayerModifierSlotIndex is clamped to slot 0 (-1 becomes 0), and a cast that does
		// not validate is dropped by the filter.
		GameAction action = me.hand.Where(card => card.CardData.type == CardType.Artifact)
			.Select(card => GameAction.BuildCastArtifact(card, me.PlayerModifierSlots[Math.Max(0, me.GetCastPlayerModifierSlotIndex(card))]))
			.Where(cast => GameSimulator.ValidateAction(game, 0, cast, out _, out _) == null).DefaultIfEmpty(GameAction.Invalid).First();
		if (action == GameAction.Invalid)
		{
			// Seeded with the turn number, so a turn's choice is the same on each run.
			var sai = new SAIDefault(AIData.Default, game, 0, (ulong)game.turn);
			sai.Think(1000, 0, CancellationToken.None);
			Assert.True(sai.HasBestAction);
			action = sai.BestAction;
		}
		return action;
	}

	// A move of a local creature to a lane from which it may then attack the creature across, and that attack; none when
	// no creature may.
	private static (GameAction, GameAction) MoveAndAttack(SGame game)
	{
		SPlayer me = game.GetPlayer(0), opponent = game.GetPlayer(1);
		var creatures = Enumerable.Range(0, game.LanesPerSide).Select(lane => me.Team.GetCreatureFromLane(lane)).Where(creature => creature != null);
		foreach (SCreature creature in creatures.Where(creature => creature.CanMove(game)))
		{
			foreach (int lane in creature.GetMoveDestinations(game))
			{
				GameAction move = GameAction.BuildMove(creature, creature.TeamIndex, lane);
				// Only lanes with an opposing creature count. The move's ValidateAction yields the
				// game as the move leaves it, and the attack is checked on that game.
				if (opponent.Team.GetCreatureFromLane(lane) != null && GameSimulator.ValidateAction(game, 0, move, out SGame moved, out _) == null)
				{
					// The creature is looked up by Iid in the moved game, so the attack names that
					// game's entity.
					GameAction attack = GameAction.BuildAttack(moved.GetEntity<SCreature>(creature.Iid), SGame.GetAttackTarget(opponent, lane));
					if (GameSimulator.ValidateAction(moved, 0, attack, out _, out _) == null)
					{
						return (move, attack);
					}
				}
			}
		}
		return (GameAction.Invalid, GameAction.Invalid);
	}

	[Fact]
	public void ACreatureMovedOnTheBoardShowsItsSpentMoveAndAttacksAtOnceFromItsNewLane()
	{
		TestHost.FreshData("BoardMove");
		bool attacked = false;
		var faults = TestHost.Faults(() =>
		{
			// a game whose seed gives the local player such a creature early (on its fourth turn)
			var board = BeginStoryOnTheBoard(built => CombatSceneParameters.Instance.GameSetup.rngSeed = 1);
			Player local = GameController.GetPlayer(0);
			// the local player plays the default AI's choice until one of its creatures may move and attack from its new lane
			Step(60000, () =>
			{
				SGame game = board.SynchedSGame;
				if (!attacked && LocalPlayerMayAct(game))
				{
					var (move, attack) = MoveAndAttack(game);
					// With no such pair yet, one ordinary move is played and the next frame looks
					// again.
					if (move == GameAction.Invalid)
					{
						Assert.Null(GamePerformer.Instance.Perform(local, LocalPlayersChoice(game)));
						return false;
					}
					// once the board shows the move, its creature has spent its move; the attack is performed while it moves
					Assert.Null(GamePerformer.Instance.Perform(local, move));
					Creature creature = board.GetObject<Creature>(move.actor.iid);
					// Waits for the board's creature to reach its lane; then the move count it
					// shows must match the game's.
					Step(600, () => creature.Lane == move.Target.index);
					Assert.Equal(board.SynchedSGame.GetEntity<SCreature>(creature.Iid).MoveActions, creature.MoveActions);
					// The attack is sent at once, while the board may still be showing the move.
					Assert.Null(GamePerformer.Instance.Perform(local, attack));
					attacked = true;
				}
				// A game that ends first also stops the wait, with attacked still false, so the
				// assert after it fails.
				return (attacked || game.IsGameOver) && GamePerformer.Instance.PresentationQueueEmpty;
			});
		});
		Assert.True(attacked);
		Assert.Empty(faults);
	}

	[Fact]
	public void TheEndTurnButtonEndsTheLocalPlayersTurnOnANewBoardAndOnAReloadedOne()
	{
		TestHost.FreshData("BoardEndTurn");
		var faults = TestHost.Faults(() =>
		{
			var board = BeginStoryOnTheBoard();
			// Round 0 runs on the new board, round 1 on the board reloaded at the end of round 0.
			for (int reloaded = 0; reloaded < 2; reloaded++)
			{
				// once the local player may act, its End Turn button ends its turn (the AI's turn follows)
				Step(20000, () => LocalPlayerMayAct(board.SynchedSGame));
				int turn = board.SynchedSGame.Turn;
				// The turn is ended through the button, as the player does, not through
				// GamePerformer.
				GameController.GetPlayer(0).GetComponentInChildren<EndTurnButton>().OnButtonClick();
				Step(600, () => board.SynchedSGame.Turn > turn);
				// Exactly one turn: the click ended the local turn and nothing more has happened
				// yet.
				Assert.Equal(turn + 1, board.SynchedSGame.Turn);
				// a board set up from the game under way takes each player's stage of ending the turn from the game
				board = reloaded == 0 ? ReloadedOnTheBoard(() => ClientController.Instance.ReloadCombatScene(ReplayType.Live, board.SynchedSGame.Clone(false), board.History.Clone(), board.SynchedSGame.GameSetup.players[0].controller)) : board;
			}
		});
		Assert.Empty(faults);
	}

	[Fact]
	public void AFullHandsDrawGoesToTheGraveyardOnTheBoardAsInTheGame()
	{
		TestHost.FreshData("BoardFullHand");
		SGame game = null;
		var faults = TestHost.Faults(() =>
		{
			var board = BeginStoryOnTheBoard();
			Player local = GameController.GetPlayer(0);
			// the local player only ends its turns until a draw finds its hand full
			Step(20000, () =>
			{
				game = board.SynchedSGame;
				if (GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty)
				{
					// Since every turn is ended unplayed, the hand only grows until a draw finds
					// it full.
					Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
				}
				return game.GetPlayer(0).graveyard.Count > 0 && GamePerformer.Instance.PresentationQueueEmpty;
			});
		});
		Assert.Equal(game.GetPlayer(0).HandCountMax, game.GetPlayer(0).hand.Count);
		Assert.NotEmpty(game.GetPlayer(0).graveyard.cards);
		Assert.Empty(faults);
	}

	[Fact]
	public void ADrawFromAnEmptyLibraryShowsItsDamageOnTheBoard()
	{
		TestHost.FreshData("BoardDepletion");
		SGame game = null;
		var faults = TestHost.Faults(() =>
		{
			// the local player's library holds eight cards (its opening hand and one draw); the AI only burns its
			// Smouldering Fields (it sees no worth in enchanting a lane with one) and never harms the local player
			var board = BeginWithLibraries((0, 1002, 8, false), (1, 4003, 20, false));
			Player local = GameController.GetPlayer(0);
			// the local player only ends its turns until a draw from its empty library has dealt its damage
			Step(20000, () =>
			{
				game = board.SynchedSGame;
				if (LocalPlayerMayAct(game))
				{
					Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
				}
				// EmptyDrawDamage is only checked to be above zero: the wait ends once a draw from
				// the empty library has dealt damage and the board has shown it.
				return game.GetPlayer(0).EmptyDrawDamage > 0 && GamePerformer.Instance.PresentationQueueEmpty;
			});
			Assert.True(game.GetPlayer(0).CurHealth < game.GameSetup.players[0].health);
			// The board's player must match the game's.
			Assert.True(local.Validate(game.GetPlayer(0)));
		});
		Assert.Empty(faults);
	}

	// The board that the client loads anew from a game under way (the combat scene's roots built again), until it is shown.
	private static GameController ReloadedOnTheBoard(Action reload)
	{
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? GameController.Instance : board;
		SceneManager.sceneLoaded += onLoaded;
		reload();
		// Unlike the first load, this waits for the presentation queue, not for the play phase.
		Step(600, () => board != null && board.SynchedSGame != null && GamePerformer.Instance.PresentationQueueEmpty);
		SceneManager.sceneLoaded -= onLoaded;
		return board;
	}

	[Fact]
	public void AGameReloadedUnderWayShowsTheArtifactsInTheirSlotsAndPlaysOn()
	{
		TestHost.FreshData("BoardReload");
		var faults = TestHost.Faults(() =>
		{
			// the local player's library holds Iron Idols, which it casts as soon as it may
			var board = BeginWithLibraries((0, 3001, 20, false));
			// The first filled modifier slot, or null while no slot holds one.
			Func<SPlayerModifier> artifact = () => board.SynchedSGame.GetPlayer(0).PlayerModifiers.FirstOrDefault(modifier => modifier != null);
			Step(20000, () =>
			{
				if (artifact() == null && LocalPlayerMayAct(board.SynchedSGame))
				{
					Assert.Null(GamePerformer.Instance.Perform(GameController.GetPlayer(0), LocalPlayersChoice(board.SynchedSGame)));
				}
				return artifact() != null && LocalPlayerMayAct(board.SynchedSGame);
			});
			SPlayerModifier idol = artifact();

			// the client reloads the game as it stands, as it brings back a game under way (continued, or resynced after
			// a refused move): the artifact is in its slot on the board, and the game plays on to the local player's next turn
			board = ReloadedOnTheBoard(() => ClientController.Instance.ReloadCombatScene(ReplayType.Live, board.SynchedSGame.Clone(false), board.History.Clone(), board.SynchedSGame.GameSetup.players[0].controller));
			Player local = GameController.GetPlayer(0);
			// With ?. an empty slot gives a failed equality instead of a NullReferenceException.
			Assert.Equal(idol.CardGuid, local.PlayerModifiers[idol.SlotIndex]?.CardGuid);
			// The slot holds the very object the board finds by the idol's Iid.
			Assert.Same(board.GetObject<PlayerModifier>(idol.Iid), local.PlayerModifiers[idol.SlotIndex]);
			int turn = board.SynchedSGame.Turn;
			Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
			// The turn must pass turn + 1: the local turn, then the AI's, then back to the local
			// player. A game over also stops the wait, and the assert below then fails.
			Step(20000, () => board.SynchedSGame.IsGameOver || board.SynchedSGame.Turn > turn + 1 && LocalPlayerMayAct(board.SynchedSGame));
			Assert.True(board.SynchedSGame.Turn > turn + 1);
		});
		Assert.Empty(faults);
	}

	[Fact]
	public void AnAshenPhoenixKilledInTheOpponentsTurnComesBackForItsOwnerOnTheBoard()
	{
		TestHost.FreshData("BoardPhoenix");
		SCard phoenix = null;
		var faults = TestHost.Faults(() =>
		{
			// the local player holds Fire Bolts, the AI Ashen Phoenixes (Reanimate once its card is in the graveyard)
			var board = BeginWithLibraries((0, 2001, 20, false), (1, 1091, 20, false));
			Player local = GameController.GetPlayer(0);
			// in its turn the local player bolts the AI's phoenix once it may, burns a card otherwise, and ends its turn
			Step(20000, () =>
			{
				SGame game = board.SynchedSGame;
				SPlayer me = game.GetPlayer(0);
				if (phoenix == null && LocalPlayerMayAct(game))
				{
					// The first AI creature in lane order. The whole library is bolts, so hand[0]
					// is a bolt.
					SCreature target = Enumerable.Range(0, game.LanesPerSide).Select(lane => game.GetPlayer(1).Team.GetCreatureFromLane(lane)).FirstOrDefault(creature => creature != null);
					GameAction bolt = target != null ? GameAction.BuildCastSpell(me.hand[0], target.BuildActionTarget()) : GameAction.Invalid;
					if (bolt != GameAction.Invalid && GameSimulator.ValidateAction(game, 0, bolt, out _, out _) == null)
					{
						// The phoenix is recorded only when the bolt on it validates.
						phoenix = target.SCard;
					}
					// Bolt if it validates, otherwise burn while a burn is left, otherwise end the
					// turn.
					Assert.Null(GamePerformer.Instance.Perform(local, phoenix != null ? bolt : me.IsBurnActionAvailable ? GameAction.BuildBurn(me.hand[0]) : GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
				}
				return phoenix != null && GamePerformer.Instance.PresentationQueueEmpty;
			});
			// its card is back in play on the AI's side, on the board as in the game
			SGame played = board.SynchedSGame;
			// Single requires exactly one creature on the AI's side: the phoenix come back.
			SCreature back = Enumerable.Range(0, played.LanesPerSide).Select(lane => played.GetPlayer(1).Team.GetCreatureFromLane(lane)).Single(creature => creature != null);
			Assert.Equal(phoenix.Iid, back.SCard.Iid);
			Assert.Empty(played.GetPlayer(1).graveyard.Cards);
			Assert.Equal(phoenix.Iid, board.GetObject<Creature>(back.Iid).Card.Iid);
			// Six hundred more frames that never stop early, so any fault the board raises
			// afterwards is caught.
			Step(600, () => false);
		});
		Assert.NotNull(phoenix);
		Assert.Empty(faults);
	}

	[Fact]
	public void BothPlayersHealthIsShownOnTheirPortraitsFromTheStartAndAfterAHitWhoseTileTellsItOnHover()
	{
		TestHost.FreshData("BoardHealth");
		var faults = TestHost.Faults(() =>
		{
			// the local player holds Fire Bolts; the AI only burns its Smouldering Fields and never harms the local player
			var board = BeginWithLibraries((0, 2001, 20, false), (1, 4003, 20, false));
			// Inactive text reads as null, so a hidden delta and an empty one can be told apart.
			Func<int, string[]> shown = seat => new[] { GameController.GetPlayer(seat).Portrait.HealthText, GameController.GetPlayer(seat).Portrait.HealthDeltaText }
				.Select(text => text.gameObject.activeSelf ? text.text : null).ToArray();
			// Seat 1's starting health stands for both seats; the two asserts below require them
			// to be equal.
			int health = board.SynchedSGame.GetPlayer(1).CurHealth;
			Assert.Equal(new[] { health.ToString(), "" }, shown(0));
			Assert.Equal(new[] { health.ToString(), "" }, shown(1));

			// once it may, the local player bolts the AI (it burns a card or ends its turn before)
			Player local = GameController.GetPlayer(0);
			bool bolted = false;
			Step(20000, () =>
			{
				SGame game = board.SynchedSGame;
				SPlayer me = game.GetPlayer(0);
				if (!bolted && LocalPlayerMayAct(game))
				{
					GameAction bolt = GameAction.BuildCastSpell(me.hand[0], game.GetPlayer(1).BuildActionTarget());
					bolted = GameSimulator.ValidateAction(game, 0, bolt, out _, out _) == null;
					Assert.Null(GamePerformer.Instance.Perform(local, bolted ? bolt : me.IsBurnActionAvailable ? GameAction.BuildBurn(me.hand[0]) : GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
				}
				return bolted && GamePerformer.Instance.PresentationQueueEmpty;
			});
			int hit = board.SynchedSGame.GetPlayer(1).CurHealth;
			Assert.True(hit < health);
			// The delta reads hit minus health: from 20 down to 17 it shows "-3".
			Assert.Equal(new[] { hit.ToString(), (hit - health).ToString() }, shown(1));
			Assert.Equal(health.ToString(), shown(0)[0]);

			// the visual history's tile of the bolt, hovered, shows its text
			VisualHistoryTile tile = board.VisualHistory.GetComponentsInChildren<VisualHistoryTile>().Last();
			tile.OnPointerEnter(null);
			Assert.NotEmpty(tile.Text);
			Assert.Equal(tile.Text, board.VisualHistory.Label.text);
		});
		Assert.Empty(faults);
	}

	// The story game with each seat's library of the cards (the first of them on top, in that order, when ordered).
	private static GameController BeginWithLibraries(params (int seat, ulong card, uint count, bool ordered)[] libraries)
	{
		return BeginStoryOnTheBoard(built =>
		{
			var players = CombatSceneParameters.Instance.GameSetup.players;
			// Seats not named keep their setup's deck. Each named seat's library is one Deck of
			// all its entries, and only ordered entries make up deckOrdered, each repeated count
			// times: (0, 1006, 3, true) with (0, 2001, 17, false) gives a 20-card deck whose order
			// begins with three 1006s.
			foreach (int seat in libraries.Select(library => library.seat).Distinct())
			{
				var deck = new Deck();
				foreach (var library in libraries.Where(library => library.seat == seat))
				{
					deck.SetCardCount(new GUID(library.card), library.count);
				}
				players[seat].ConfigureDeck(deck);
				players[seat].deckOrdered = libraries.Where(library => library.seat == seat && library.ordered).SelectMany(library => Enumerable.Repeat(new GUID(library.card), (int)library.count)).ToList();
			}
		});
	}

	[Fact]
	public void ACardDrawnByAnEnterPlayAbilityAndBurntOrCastAtOnceIsShownUsedFromTheHand()
	{
		TestHost.FreshData("BoardDrawAndUse");
		int used = 0;
		var faults = TestHost.Faults(() =>
		{
			// the local player's hand holds its Wayfinder Scouts (enter play: draw a card), its library Fire Bolts; the AI only
			// burns its Smouldering Fields, so that the game goes the same way each time
			var board = BeginWithLibraries((0, 1006, 3, true), (0, 2001, 17, false), (1, 4003, 20, false));
			Player local = GameController.GetPlayer(0);
			// as the AI plays, it summons a Scout and uses the card it draws at once, before the board has shown the draw:
			// burns it (with two mana and its burn of the turn left, once the card on top of its library was never burnt: a
			// burnt card is shuffled back and can't be burnt again), then casts it (with four); it burns a bolt otherwise
			Step(20000, () =>
			{
				SGame game = board.SynchedSGame;
				SPlayer me = game.GetPlayer(0);
				if (used < 2 && LocalPlayerMayAct(game))
				{
					// The first use needs two mana, a burn left and a top library card never
					// burnt; the second needs four mana for the cast.
					if (used == 0 ? me.TotalMana >= 2 && me.IsBurnActionAvailable && me.library[0].BurnState == BurnState.Available : me.TotalMana >= 4)
					{
						// The hand as it was before the summon, so that the drawn card is the one
						// new Iid.
						var hand = me.hand.ToList();
						// First throws if every lane is taken.
						int lane = Enumerable.Range(0, game.LanesPerSide).First(free => me.Team.GetCreatureFromLane(free) == null);
						Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildSummon(me.hand.First(card => card.CardData.guid == new GUID(1006)), me.TeamIndex, lane)));
						// Read from the game right after the summon, before the board shows the
						// draw; Single requires exactly one new card.
						SCard drawn = board.SynchedSGame.GetPlayer(0).hand.Single(card => !hand.Exists(held => held.Iid == card.Iid));
						// used++ == 0 burns the drawn card on the first use and casts it at seat 1
						// on the second.
						Assert.Null(GamePerformer.Instance.Perform(local, used++ == 0 ? GameAction.BuildBurn(drawn) : GameAction.BuildCastSpell(drawn, board.SynchedSGame.GetPlayer(1).BuildActionTarget())));
					}
					else
					{
						Assert.Null(GamePerformer.Instance.Perform(local, me.IsBurnActionAvailable ? GameAction.BuildBurn(me.hand.First(card => card.CardData.guid == new GUID(2001))) : GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
					}
				}
				return used == 2 && GamePerformer.Instance.PresentationQueueEmpty;
			});
			// 120 more frames let the board finish showing the moves before it is checked against
			// the game.
			Step(120, () => false);
			Assert.True(local.Validate(board.SynchedSGame.GetPlayer(0)));
		});
		Assert.Equal(2, used);
		Assert.Empty(faults);
	}

	// The local player holds Mind Sways, the AI creatures of the card: the local player burns a card each turn, and once
	// it may sways the first of the AI's creatures that the test chooses (its lane across is free); the board once shown.
	private static (SCreature swayed, Creature shown) SwayedOnTheBoard(ulong aiCard, Func<SCreature, bool> chosen)
	{
		var board = BeginWithLibraries((0, 2004, 20, false), (1, aiCard, 20, false));
		Player local = GameController.GetPlayer(0);
		IID taken = IID.Invalid;
		Step(20000, () =>
		{
			SGame game = board.SynchedSGame;
			SPlayer me = game.GetPlayer(0);
			if (!taken.IsValid && LocalPlayerMayAct(game))
			{
				SCreature target = Enumerable.Range(0, game.LanesPerSide).Select(lane => game.GetPlayer(1).Team.GetCreatureFromLane(lane)).FirstOrDefault(creature => creature != null && chosen(creature));
				GameAction sway = target != null ? GameAction.BuildCastSpell(me.hand[0], target.BuildActionTarget()) : GameAction.Invalid;
				// taken is set only when the sway validates; otherwise the player burns or ends
				// its turn.
				taken = sway != GameAction.Invalid && GameSimulator.ValidateAction(game, 0, sway, out _, out _) == null ? target.Iid : IID.Invalid;
				Assert.Null(GamePerformer.Instance.Perform(local, taken.IsValid ? sway : me.IsBurnActionAvailable ? GameAction.BuildBurn(me.hand[0]) : GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
			}
			return taken.IsValid && GamePerformer.Instance.PresentationQueueEmpty;
		});
		Step(120, () => false);
		Assert.True(taken.IsValid);
		// The creature now belongs to seat 0.
		Assert.Equal(0, board.SynchedSGame.GetEntity<SCreature>(taken).GetPlayerIdx(board.SynchedSGame));
		return (board.SynchedSGame.GetEntity<SCreature>(taken), board.GetObject<Creature>(taken));
	}

	[Fact]
	public void ACreatureTakenWithMindSwayShowsOnTheBoardThatItHasNoActionsLeftThisTurn()
	{
		TestHost.FreshData("BoardMindSway");
		var faults = TestHost.Faults(() =>
		{
			// an Ember Whelp with its move left from the AI's turn
			var (swayed, shown) = SwayedOnTheBoard(1001, creature => creature.MoveActions > 0);
			Assert.Equal((swayed.StandardActions, swayed.MoveActions), (shown.StandardActions, shown.MoveActions));
		});
		Assert.Empty(faults);
	}

	[Fact]
	public void AStealthedCreatureTakenWithMindSwayIsRevealedOnTheBoard()
	{
		TestHost.FreshData("BoardMindSwayStealth");
		var faults = TestHost.Faults(() =>
		{
			// a Veiled Stalker still in stealth (its identity hidden from the local player)
			var (swayed, shown) = SwayedOnTheBoard(1092, creature => creature.HasStealth);
			Assert.True(swayed.HasBrokenStealth && shown.HasBrokenStealth);
			// Once the creature is revealed, its power text shows the game's attack value.
			Assert.Equal(swayed.Attack.ToString(), shown.PowerText.Text.Text);
		});
		Assert.Empty(faults);
	}

	[Fact]
	public void ACreatureTakenWithMindSwayKeepsItsOwnersCardOnABoardReloadedUnderWay()
	{
		TestHost.FreshData("BoardMindSwayReload");
		var faults = TestHost.Faults(() =>
		{
			// the AI's Ember Whelp, taken by the local player; the game reloaded as the client brings back a game under way
			var (swayed, _) = SwayedOnTheBoard(1001, creature => true);
			SGame game = GameController.Instance.SynchedSGame;
			var board = ReloadedOnTheBoard(() => ClientController.Instance.ReloadCombatScene(ReplayType.Live, game.Clone(false), GameController.Instance.History.Clone(), game.GameSetup.players[0].controller));
			// The card's owner stays the AI while seat 0 holds the creature.
			Assert.Equal(swayed.SCard.owner, board.GetObject<Creature>(swayed.Iid).Card.OwnerIndex);
		});
		Assert.Empty(faults);
	}

	[Fact]
	public void APlayedOutGameIsReplayedOnTheBoardToItsEndEachAttackBegunByACreatureAtRest()
	{
		TestHost.FreshData("BoardReplay");
		var busy = new List<string>();
		var faults = TestHost.Faults(() =>
		{
			// a story game played out (the local player's moves the default AI's choice), whose seed has a creature attack
			// soon after its attack of the turn before
			var board = BeginStoryOnTheBoard(built => CombatSceneParameters.Instance.GameSetup.rngSeed = 4);
			Step(60000, () =>
			{
				if (LocalPlayerMayAct(board.SynchedSGame))
				{
					Assert.Null(GamePerformer.Instance.Perform(GameController.GetPlayer(0), LocalPlayersChoice(board.SynchedSGame)));
				}
				return board.SynchedSGame.IsGameOver && GamePerformer.Instance.PresentationQueueEmpty;
			});
			SGame played = board.SynchedSGame;
			GameHistory history = board.History;

			// watched again, as the match history's Watch loads a game played: replayed from its start to its end, each move
			// once the board has shown the one before, so that no attack begins while its creature still shows its last
			// (the board's warning)
			Application.LogCallback onWarning = (text, stack, type) => { if (text.Contains("expected to be IdleInPlay")) busy.Add(text); };
			Application.logMessageReceived += onWarning;
			board = ReloadedOnTheBoard(() => ClientController.Instance.LoadCombatSceneReplay(null, null, played, history, played.GameSetup.players[0].controller, ReplayType.Replay));
			Assert.True(board.IsReplay);
			Step(60000, () => board.SynchedSGame.IsGameOver && GamePerformer.Instance.PresentationQueueEmpty);
			Application.logMessageReceived -= onWarning;
			Assert.Equal(history.Count, board.History.Count);
			// The replay must reach the same number of moves and the same final checksum as the
			// game played.
			Assert.Equal(played.Checksum(0), board.SynchedSGame.Checksum(0));
		});
		// busy is checked outside Faults, after the whole run.
		Assert.Empty(busy);
		Assert.Empty(faults);
	}

	[Fact]
	public void StandAloneStoryGameIsPlayedToAWinnerOnTheBoardAndBackToTheMainMenuWithoutAFault()
	{
		TestHost.FreshData("Board");
		// each exception and failed Verify reaches the host's log as an error or exception
		var faults = TestHost.Faults(() =>
		{
			var board = BeginStoryOnTheBoard();
			Assert.NotNull(board);
			// no part of the test payment form shows on the board
			Assert.Empty(TestHost.PaymentFormShown());
			Assert.Equal(BrisaTec.Ccg.MatchType.Story, board.SynchedSGame.GameSetup.MatchType);
			Player local = GameController.GetPlayer(0), ai = GameController.GetPlayer(1);
			Assert.True(local.IsLocal && !local.IsAi && ai.IsAi);
			// the local player's moves are the default AI's choice on the game as the board has it, performed as its UI
			// would; the AI component plays the other seat. Each frame until the game is over and the board has shown it.
			Step(60000, () =>
			{
				SGame game = board.SynchedSGame;
				if (LocalPlayerMayAct(game))
				{
					Assert.Null(GamePerformer.Instance.Perform(local, LocalPlayersChoice(game)));
				}
				return game.IsGameOver && GamePerformer.Instance.PresentationQueueEmpty;
			});

			Assert.True(board.SynchedSGame.IsGameOver);
			Assert.Single(board.SynchedSGame.Winners);
			// the win/lose screen waits for the stand-alone client's results, shows the rewards panel (Story001's gold and
			// daily missions unlocked when the local player won, the latter tapped on), then its buttons: a won Story001
			// offers only its next mission (MetaTests follow it), a lost one its main menu button, which leaves the combat
			// scene for the main menu
			var winLose = board.WinLoseController;
			Step(3000, () =>
			{
				// Each reward is tapped while it waits for a click to clear it, so the screen can
				// reach its buttons.
				if (ModalStates.Instance.IsActive(ModalState.DisplayReward) && ModalStates.Instance.IsClickToClear)
				{
					FullScreenOverlay.Instance.Click();
				}
				return winLose.LerpToggleButtonPanel.IsOn;
			});
			Assert.True(board.ReceivedGameResults && winLose.LerpToggleButtonPanel.IsOn);
			if (board.SynchedSGame.GetPlayer(0).IsWinner)
			{
				Assert.Equal("WinLose_NextMission", winLose.ButtonCenter.Text);
				// A win ends the test here, on the next-mission button.
				return;
			}
			// Exactly one of the left and centre buttons must be the active Main Menu.
			var mainMenu = new[] { winLose.ButtonLeft, winLose.ButtonCenter }.Single(button => button.gameObject.activeSelf && button.Text == "WinLose_MainMenu");
			mainMenu.Instance.onClick.Invoke();
			Step(600, () => SceneManager.GetActiveScene().name != "combat");
			Assert.Equal("MainMenu2", SceneManager.GetActiveScene().name);
		});
		Assert.Empty(faults);
	}

	[Fact]
	public void QuickCallsChoiceShowsTheDeclinePanelsSkipButtonWhichGoesOnWithTheGame()
	{
		TestHost.FreshData("BoardDecline");
		SGame game = null;
		var faults = TestHost.Faults(() =>
		{
			// the local player's library holds only Quick Call (ability 112, PlayCardOutOfTurn); the AI only burns
			var board = BeginWithLibraries((0, 2006, 20, false), (1, 4003, 20, false));
			Player local = GameController.GetPlayer(0);
			// the local player burns a Quick Call, then casts one on itself: it may play a card now, or skip
			Step(20000, () =>
			{
				game = board.SynchedSGame;
				if (LocalPlayerMayAct(game))
				{
					SCard card = game.GetPlayer(0).hand.First();
					GameAction cast = GameAction.BuildCastSpell(card, game.GetPlayer(0).BuildActionTarget());
					// Casts the Quick Call when the cast validates, and burns it otherwise.
					Assert.Null(GamePerformer.Instance.Perform(local, GameSimulator.ValidateAction(game, 0, cast, out _, out _) == null ? cast : GameAction.BuildBurn(card)));
				}
				return game.GamePhase == GamePhaseT.PlayCardOutOfTurn && GamePerformer.Instance.PresentationQueueEmpty;
			});
			var decline = board.DeclineActionPanelTarget.GetComponentInChildren<DeclineActionPanel>();
			Assert.True(decline.IsActive());
			// true includes inactive children in the search.
			Assert.Equal("Skip", decline.Button.Instance.GetComponentInChildren<UnityEngine.UI.Text>(true).text);
			TestHost.Click(decline.Button);
			Step(600, () => board.SynchedSGame.GamePhase == GamePhaseT.Play && GamePerformer.Instance.PresentationQueueEmpty);
			Assert.Equal(GamePhaseT.Play, board.SynchedSGame.GamePhase);
			Assert.False(decline.IsActive());
		});
		Assert.Empty(faults);
	}

	// Casual 2v2, signed in: the 2v2 panel's Play, alone with the AI allowed (as the panel's toggle starts), queues
	// for a Two-Headed Giant, which the server starts with the player's ally and both opponents its AI players; the board
	// shows each team's 13 lanes and the four seats. A summon in the ally's half of the lanes is refused by the board and by
	// the server's game; the local player summons a creature in its half and attacks with it (a game lost before that is
	// followed by another, queued with the win/lose screen's Requeue); conceded, the team loses and the win/lose screen
	// shows its 2v2 buttons.
	[Fact]
	public void TwoVersusTwoPanelsPlayStartsATwoHeadedGiantOfFourSeatsOnThirteenLanesASidePlayedToItsWinLoseScreen()
	{
		using var server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("TwoHeadedGiant", server);
			MainMenu2.Instance.MenuClick(EPanel.Casual2v2, true, null);
			EngineLoop.Step(1f / 60f);
			var panel = MainMenu2.Instance.GetComponentInChildren<Casual2v2Panel>();
			Assert.True(panel.AllowAiMatchToggle.isOn);
			GameController board = MenusTests.OnTheBoard(() => TestHost.Click(panel.OkButton));
			SGame game = board.SynchedSGame;
			Assert.Equal((MatchType.TwoHG, GameMode.TwoHeadedGiant, 4), (game.MatchType, game.GameMode, game.players.Count));
			Assert.Equal(client.AccountId, game.GameSetup.players[0].id);
			Assert.All(game.GameSetup.players.Skip(1), seat => Assert.True(seat.id.IsMob && seat.controller == seat.id && seat.MatchType == MatchType.TwoHG));
			Assert.Equal((90, StandaloneSettingsHandle.Instance.ServerSettings.GameSettings.DefaultPlayerHealth2v2), (game.GameSetup.players[0].TurnTime, game.GetPlayer(0).InitialHealth));
			Assert.Equal(new[] { 13, 13 }, new[] { 0, 1 }.Select(team => GameController.GetTeam(team).Lanes.Count));
			Assert.Equal(4, board.Players.Count(player => player.gameObject.activeInHierarchy));
			Assert.True(GameController.GetPlayer(0).IsLocal && !GameController.GetPlayer(1).IsLocal);

			GameErrorMessage_FeCl refusal = null;
			client.MessageHandler.Register(EMessage.GameError, message => refusal = (GameErrorMessage_FeCl)message);
			GameAction outside = GameAction.Invalid;
			bool summoned = false, attacked = false;
			// played counts the games; a fifth game without an attack fails the assert below.
			for (int played = 1; !attacked; played++)
			{
				// sent holds the history count at the last move sent; nothing more is sent until
				// the history has grown past it.
				int sent = -1;
				summoned = false;
				for (int runs = 0; runs < 9 && !attacked && !board.SynchedSGame.IsGameOver; runs++)
				{
					TestHost.Run(() =>
					{
						game = board.SynchedSGame;
						// Also waits while the outside summon's refusal has not yet arrived.
						if (game.IsGameOver || !GameController.CanPerformNormalTurnActions(0) || !GamePerformer.Instance.PresentationQueueEmpty || sent == board.History.Count
							|| outside != GameAction.Invalid && refusal == null)
						{
							return attacked || game.IsGameOver;
						}
						SCard creature = game.GetPlayer(0).hand.FirstOrDefault(card => card.CardData.type == CardType.Creature);
						if (outside == GameAction.Invalid && creature != null)
						{
							// Lane 10 lies in the ally's half: Summon uses lanes 0 to 5 of 13 (13
							// / 2 = 6), and lane 6 is the shared middle.
							outside = GameAction.BuildSummon(creature, 0, 10);
							// The board refuses this summon, so Perform must return an error.
							Assert.NotNull(GamePerformer.Instance.Perform(GameController.GetPlayer(0), outside));
							// Sent straight to the server, so that the server's game refuses it
							// too.
							client.SendGameAction(board.History.Count, 0, outside, 0, 0, 0);
							return false;
						}
						// Attack first, then summon, then a burn toward a creature; the default AI
						// chooses only when none of these applies.
						GameAction action = new[] { Attack(game), Summon(game), BurnForACreature(game) }.Where(move => move != GameAction.Invalid).DefaultIfEmpty(GameAction.Invalid).First();
						if (action == GameAction.Invalid)
						{
							var sai = new SAIDefault(AIData.Default, game, 0, (ulong)game.turn);
							sai.Think(1000, 0, CancellationToken.None);
							action = sai.BestAction;
						}
						sent = board.History.Count;
						Assert.Null(GamePerformer.Instance.Perform(GameController.GetPlayer(0), action));
						summoned |= action.type == GameAction.Type.Summon;
						attacked |= action.type == GameAction.Type.Attack;
						return false;
					});
				}
				if (!attacked)
				{
					// lost first: the Requeue button queues for another 2v2, whose match on deck the 2v2 panel accepts
					Assert.True(board.SynchedSGame.IsGameOver && played < 5);
					var lost = WinLoseButtonsShown(board);
					// The right button, Requeue, then the left one; the wait after them is for the
					// main menu with a match on deck.
					TestHost.Click(lost.ButtonRight);
					TestHost.Click(lost.ButtonLeft);
					TestHost.Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu) && client.IsMatchOnDeck);
					MainMenu2.Instance.MenuClick(EPanel.Casual2v2, true, null);
					EngineLoop.Step(1f / 60f);
					board = MenusTests.OnTheBoard(() => TestHost.Click(MainMenu2.Instance.GetComponentInChildren<Casual2v2Panel>().OkButton));
				}
			}
			Assert.True(summoned, "no creature summoned in the game played");
			Assert.True(refusal != null && refusal.Error != null && refusal.Action == outside, "the summon outside the player's lanes not refused");
			// the players of a team share one health
			Assert.Equal((game.GetPlayer(0).CurHealth, game.GetPlayer(2).CurHealth), (game.GetPlayer(1).CurHealth, game.GetPlayer(3).CurHealth));

			TestHost.Run(() => GamePerformer.Instance.PresentationQueueEmpty);
			MenusTests.EscapeMenuClick(board, menu => menu.Concede);
			var winLose = WinLoseButtonsShown(board);
			// After the concession seats 2 and 3 win, and seat 1, the ally, loses along with the
			// player.
			Assert.True(board.SynchedSGame.players[2].IsWinner && board.SynchedSGame.players[3].IsWinner && !board.SynchedSGame.players[1].IsWinner);
			Assert.Equal(("WinLose_MainMenu", "WinLose_Requeue"), (winLose.ButtonLeft.Text, winLose.ButtonRight.Text));
			MenusTests.WinLoseToTheMainMenu(board);
		}));
	}

	// The win/lose screen of a 2v2 once the server's result has come, each reward it shows tapped on as the player does,
	// until its buttons show (Main Menu on the left).
	private static WinLoseController WinLoseButtonsShown(GameController board)
	{
		var winLose = board.WinLoseController;
		TestHost.Run(() =>
		{
			if (ModalStates.Instance.IsActive(ModalState.DisplayReward) && ModalStates.Instance.IsClickToClear)
			{
				FullScreenOverlay.Instance.Click();
			}
			// Waits for the server's result as well as for the left button to read Main Menu.
			return board.ReceivedGameResults && winLose.LerpToggleButtonPanel.IsOn && winLose.ButtonLeft.gameObject.activeSelf && winLose.ButtonLeft.Text == "WinLose_MainMenu";
		});
		return winLose;
	}

	// A summon of a creature of the local player's hand in a lane of its half (the first it may; the middle lane is its
	// ally's too), or none.
	private static GameAction Summon(SGame game)
	{
		SPlayer me = game.GetPlayer(0);
		return me.hand.Where(card => card.CardData.type == CardType.Creature)
			.SelectMany(card => Enumerable.Range(0, game.LanesPerSide / 2).Select(lane => GameAction.BuildSummon(card, 0, lane)))
			.Where(summon => GameSimulator.ValidateAction(game, 0, summon, out _, out _) == null).DefaultIfEmpty(GameAction.Invalid).First();
	}

	// A burn of a card of the local player's hand for the mana that a creature of its hand costs, or none.
	private static GameAction BurnForACreature(SGame game)
	{
		List<SCard> hand = game.GetPlayer(0).hand;
		// A card is burnt only when another creature in the hand has the same burn value.
		return hand.Where(card => hand.Any(creature => creature != card && creature.CardData.type == CardType.Creature && creature.CardData.burn == card.CardData.burn))
			.Select(GameAction.BuildBurn).Where(burn => GameSimulator.ValidateAction(game, 0, burn, out _, out _) == null).DefaultIfEmpty(GameAction.Invalid).First();
	}

	// An attack of a creature in the local player's half of the lanes on what stands across its lane (a creature, or the
	// opponent of that lane), or none.
	private static GameAction Attack(SGame game)
	{
		SPlayer me = game.GetPlayer(0);
		return Enumerable.Range(0, game.LanesPerSide / 2).Select(lane => (lane, creature: me.Team.GetCreatureFromLane(lane))).Where(pair => pair.creature != null)
			.SelectMany(pair => new[] { 2, 3 }.Select(opponent => GameAction.BuildAttack(pair.creature, SGame.GetAttackTarget(game.GetPlayer(opponent), pair.lane))))
			.Where(attack => GameSimulator.ValidateAction(game, 0, attack, out _, out _) == null).DefaultIfEmpty(GameAction.Invalid).First();
	}
}
