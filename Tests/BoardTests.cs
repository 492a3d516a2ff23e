using System;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// A game against the AI on the board (job 3, area board): the client starts a stand-alone game, the start builds the
// combat scene's roots (Program.BuildCombatScene), GameController sets the game up and the AI component plays its
// player's turns.
public class BoardTests
{
	public BoardTests()
	{
		EngineLoop.Reset();
	}

	internal static void Step(int frames, Func<bool> done)
	{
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
		return GameController.CanPerformNormalTurnActions(0) && !game.IsGameOver && GamePerformer.Instance.PresentationQueueEmpty;
	}

	// The local player's move: the default AI's choice on the game as the board has it; an artifact is cast as soon as it
	// may be (the default AI sees no worth in one without abilities).
	private static GameAction LocalPlayersChoice(SGame game)
	{
		SPlayer me = game.GetPlayer(0);
		GameAction action = me.hand.Where(card => card.CardData.type == CardType.Artifact)
			.Select(card => GameAction.BuildCastArtifact(card, me.PlayerModifierSlots[Math.Max(0, me.GetCastPlayerModifierSlotIndex(card))]))
			.Where(cast => GameSimulator.ValidateAction(game, 0, cast, out _, out _) == null).DefaultIfEmpty(GameAction.Invalid).First();
		if (action == GameAction.Invalid)
		{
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
				if (opponent.Team.GetCreatureFromLane(lane) != null && GameSimulator.ValidateAction(game, 0, move, out SGame moved, out _) == null)
				{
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
					if (move == GameAction.Invalid)
					{
						Assert.Null(GamePerformer.Instance.Perform(local, LocalPlayersChoice(game)));
						return false;
					}
					// once the board shows the move, its creature has spent its move; the attack is performed while it moves
					Assert.Null(GamePerformer.Instance.Perform(local, move));
					Creature creature = board.GetObject<Creature>(move.actor.iid);
					Step(600, () => creature.Lane == move.Target.index);
					Assert.Equal(board.SynchedSGame.GetEntity<SCreature>(creature.Iid).MoveActions, creature.MoveActions);
					Assert.Null(GamePerformer.Instance.Perform(local, attack));
					attacked = true;
				}
				return (attacked || game.IsGameOver) && GamePerformer.Instance.PresentationQueueEmpty;
			});
		});
		Assert.True(attacked);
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
			var board = BeginStoryOnTheBoard(built =>
			{
				var players = CombatSceneParameters.Instance.GameSetup.players;
				foreach (var (seat, card, count) in new[] { (0, 1002ul, 8u), (1, 4003ul, 20u) })
				{
					var deck = new Deck();
					deck.SetCardCount(new GUID(card), count);
					players[seat].ConfigureDeck(deck);
					players[seat].deckOrdered = null;
				}
			});
			Player local = GameController.GetPlayer(0);
			// the local player only ends its turns until a draw from its empty library has dealt its damage
			Step(20000, () =>
			{
				game = board.SynchedSGame;
				if (LocalPlayerMayAct(game))
				{
					Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
				}
				return game.GetPlayer(0).EmptyDrawDamage > 0 && GamePerformer.Instance.PresentationQueueEmpty;
			});
			Assert.True(game.GetPlayer(0).CurHealth < game.GameSetup.players[0].health);
			Assert.True(local.Validate(game.GetPlayer(0)));
		});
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
			// the win/lose screen waits for the stand-alone client's results, shows the rewards panel (Story001's gold when
			// the local player won), then its buttons; its main menu button leaves the combat scene for the main menu
			var winLose = board.WinLoseController;
			Step(3000, () => winLose.LerpToggleButtonPanel.IsOn);
			Assert.True(board.ReceivedGameResults && winLose.LerpToggleButtonPanel.IsOn);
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
			var board = BeginStoryOnTheBoard(built =>
			{
				var players = CombatSceneParameters.Instance.GameSetup.players;
				foreach (var (seat, card) in new[] { (0, 2006ul), (1, 4003ul) })
				{
					var deck = new Deck();
					deck.SetCardCount(new GUID(card), 20);
					players[seat].ConfigureDeck(deck);
					players[seat].deckOrdered = null;
				}
			});
			Player local = GameController.GetPlayer(0);
			// the local player burns a Quick Call, then casts one on itself: it may play a card now, or skip
			Step(20000, () =>
			{
				game = board.SynchedSGame;
				if (LocalPlayerMayAct(game))
				{
					SCard card = game.GetPlayer(0).hand.First();
					GameAction cast = GameAction.BuildCastSpell(card, game.GetPlayer(0).BuildActionTarget());
					Assert.Null(GamePerformer.Instance.Perform(local, GameSimulator.ValidateAction(game, 0, cast, out _, out _) == null ? cast : GameAction.BuildBurn(card)));
				}
				return game.GamePhase == GamePhaseT.PlayCardOutOfTurn && GamePerformer.Instance.PresentationQueueEmpty;
			});
			var decline = board.DeclineActionPanelTarget.GetComponentInChildren<DeclineActionPanel>();
			Assert.True(decline.IsActive());
			Assert.Equal("Skip", decline.Button.Instance.GetComponentInChildren<UnityEngine.UI.Text>(true).text);
			TestHost.Click(decline.Button);
			Step(600, () => board.SynchedSGame.GamePhase == GamePhaseT.Play && GamePerformer.Instance.PresentationQueueEmpty);
			Assert.Equal(GamePhaseT.Play, board.SynchedSGame.GamePhase);
			Assert.False(decline.IsActive());
		});
		Assert.Empty(faults);
	}
}
