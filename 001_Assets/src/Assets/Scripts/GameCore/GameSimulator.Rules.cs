using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The rules that drive a game: its setup from the GameSetup, the start, each GameAction validated and applied (by the
	/// per-action methods of the other parts), the end of a turn and the change of turn, and the end of the game.
	/// </summary>
	public partial class GameSimulator
	{
		static readonly ParamGuard guard = ParamGuard.Guard;

		/// <summary>
		/// the caller's file and line are passed on, so a failed check names the caller.
		/// </summary>
		static bool Verify( bool condition, ParamGuard gg = default( ParamGuard ), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0 )
		{
			return XDebug.Verify( condition, gg, file, line );
		}

		static bool Verify( bool condition, string message, ParamGuard gg = default( ParamGuard ), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0 )
		{
			return XDebug.Verify( condition, message, gg, file, line );
		}

		public static string ProcessTriggerQueue( SGame sgame )
		{
			return ProcessTriggerQueue( sgame, false );
		}

		// .. setup ..

		/// <summary>
		/// Makes the game's players from its setup when it has none yet (each library from its deck, shuffled with the game's
		/// generator), rolls who starts and deals the opening hands; a game that already has its players (loaded or
		/// cloned) keeps them. The game stays in its Begin phase until BeginGame.
		/// </summary>
		public static void SetupGame( SGame sgame, DBID localController, bool simulation )
		{
			if ( !XDebug.Verify( sgame != null && sgame.GameSetup != null, "SetupGame: no game setup" ) )
			{
				return;
			}

			if ( sgame.players.Count == 0 )
			{
				var setup = sgame.GameSetup;
				for ( int i = 0; i < setup.players.Count; i++ )
				{
					sgame.AddPlayer( new SPlayer( sgame, i, setup.players[i] ) );
				}
				// the teams exist before the starting cards are placed, as those go on the lanes
				// of the player's team.
				for ( int t = 0; t < sgame.teams.Length; t++ )
				{
					sgame.teams[t] = new STeam( sgame, t );
				}
				sgame.RollInitiative();
				foreach ( var splayer in sgame.players )
				{
					placeStartingInPlayCards( sgame, splayer );
				}
				foreach ( var splayer in sgame.players )
				{
					int handsize = splayer.SetupData != null ? splayer.SetupData.handsize : 0;
					// a library that runs out deals a shorter hand; a seat with no setup data
					// deals none.
					for ( int n = 0; n < handsize && splayer.library.Count > 0; n++ )
					{
						splayer.DrawCard();
					}
				}
				ProcessTriggerQueue( sgame, false );
				// the setup's game script (a mission's or a tutorial's) runs on the game's events from here on
				sgame.SetScenarioScript( sgame.GameSetup.Scenario );
			}
			else
			{
				// a loaded or cloned game keeps its teams and gets one only where it has none.
				for ( int t = 0; t < sgame.teams.Length; t++ )
				{
					if ( sgame.teams[t] == null )
					{
						sgame.teams[t] = new STeam( sgame, t );
					}
				}
			}

			var inits = new List<PlayerInit>();
			var hands = new List<SCard[]>();
			var graveyards = new List<SCard[]>();
			foreach ( var splayer in sgame.players )
			{
				var init = new PlayerInit( splayer.Index, splayer, localController );
				inits.Add( init );
				hands.Add( splayer.Hand.ToArray() );
				graveyards.Add( System.Linq.Enumerable.ToArray( splayer.Graveyard.Cards ) );
				XDebug.Log( "SetupGame {0}: player {1} {2}{3} library:{4} health:{5}", sgame.GameId, init.playerIndex, init.setupData != null ? init.setupData.name : "",
					init.isLocal ? " (local)" : init.isAi ? " (AI)" : "", init.libraryCount, init.curHealth );
			}
			// a game shown on the board hands each seat on to its Player object and each team to its Team (GameController
			// connected them), once the board has the game; each seat's hand, path and power are on the board from the start
			using ( var presentation = Presentation.Build( sgame, "GameSimulator.SetupGame" ) )
			{
				// with no board (a simulation or a validation) nothing is shown.
				if ( presentation.IsActive )
				{
					GameSetup setup = sgame.GameSetup;
					int laneCount = sgame.LanesPerSide;
					// each card's values are taken now; the sequence runs later, when the game may
					// have changed them.
					Converter<SCard[], (IID Iid, GUID Guid, BurnState BurnState, uint revealed, uint revealedStealth, CardFlags Flags)[]> shown =
						cards => Array.ConvertAll( cards, card => (card.Iid, card.Guid, card.BurnState, card.revealed, card.revealedStealth, card.Flags) );
					var handCards = hands.ConvertAll( shown );
					// and a game under way its graveyards
					var graveyardCards = graveyards.ConvertAll( shown );
					// a game resumed or loaded has its mana and gems already, and its creatures and lane enchantments in play
					var manas = sgame.players.ConvertAll( splayer => new { mana = (int[])splayer.mana.Clone(), gems = (int[])splayer.manaGems.Clone() } );
					var inPlay = new List<Action>();
					foreach ( var steam in sgame.teams )
					{
						for ( int lane = 0; lane < laneCount; lane++ )
						{
							SCreature screature = steam.GetCreatureFromLane( lane );
							if ( screature != null )
							{
								IID iid = screature.Iid;
								int line = screature.GetLaneLine(), attack = screature.Attack, health = screature.CurHealth, maxHealth = screature.MaxHealth;
								ushort actions = screature.StandardActions, moves = screature.MoveActions;
								var flags = screature.flags & SCreature.CreatureFlags.PresentMask;
								var screenFlags = screature.GetPresentationFlags( sgame );
								inPlay.Add( presentInPlay( screature.GetPlayerIdx( sgame ), screature.SCard, lane, ( player, card, boardLane ) =>
									player.Summon( iid, card, boardLane, line, actions, moves, flags, screenFlags, attack, health, maxHealth ) ) );
							}
							SLaneEnchantment senchantment = steam.GetEnchantmentFromLane( lane );
							if ( senchantment != null )
							{
								IID iid = senchantment.Iid;
								inPlay.Add( presentInPlay( senchantment.GetPlayerIdx( sgame ), senchantment.SCard, lane, ( player, card, boardLane ) => player.Enchant( iid, card, boardLane ) ) );
							}
						}
					}
					// and its artifacts in their slots, as a cast shows one (one stacked on another shown after the one under it)
					foreach ( var splayer in sgame.players )
					{
						for ( int slot = 0; slot < splayer.PlayerModifiers.Length; slot++ )
						{
							// at is fixed before the chain is walked and every artifact is
							// inserted there, so the chain comes out deepest first: slot holds A,
							// A stacks on B and B on C, and the board is given C, then B, then A.
							// slotIndex gives each closure its own copy, as a for loop has one
							// slot variable for all its iterations.
							int at = inPlay.Count, slotIndex = slot;
							for ( var sartifact = splayer.PlayerModifiers[slot]; sartifact != null; sartifact = sartifact.SubEntity as SPlayerModifier )
							{
								IID iid = sartifact.Iid;
								int durability = sartifact.Durability, maxDurability = sartifact.MaxDurability;
								bool hasAction = sartifact.HasAction;
								inPlay.Insert( at, presentInPlay( splayer.Index, sartifact.SCard, -1, ( player, card, noLane ) =>
								{
									PlayerModifier artifact = player.SetPlayerModifier( iid, card.Iid, slotIndex );
									artifact.UpdateDurability( durability, maxDurability );
									artifact.UpdateHasAction( hasAction );
								} ) );
							}
						}
					}
					presentation.Sequence( IID.Invalid, 0f, () =>
					{
						foreach ( var init in inits )
						{
							Player player = GameController.GetPlayer( init.playerIndex );
							player.Init( setup, init.iid, init.playerIndex, init.setupData, init.isAi, init.isLocal,
								init.playerModifierSlotStartIid, init.libraryIid, init.graveyardIid, init.curHealth, init.libraryCount );
							// the deck tracker starts from the library the seat was dealt
							if ( GameController.Instance.CardTracker != null )
							{
								GameController.Instance.CardTracker.InitLibrary( init.playerIndex, init.libraryCardList, init.deckCardList );
							}
							// handCards, graveyardCards and manas are in the order of
							// sgame.players and are read by playerIndex, so a player's Index has
							// to equal its place in the list, as AddPlayer makes them in
							// SetupGame.
							foreach ( var card in handCards[init.playerIndex] )
							{
								player.Hand.PutCardInHand( player.Library.InstantiateCardAtTop( card.Iid, card.Guid, card.BurnState, card.revealed, card.revealedStealth,
									card.Flags, CardTracker.TrackedZone.Hand ), 0f );
							}
							foreach ( var card in graveyardCards[init.playerIndex] )
							{
								player.Graveyard.Add( player.Library.InstantiateCardAtTop( card.Iid, card.Guid, card.BurnState, card.revealed, card.revealedStealth,
									card.Flags, CardTracker.TrackedZone.Graveyard ), 0f );
							}
						}
						// the board always has two teams, set up after the players and before the
						// mana and the cards in play.
						for ( int t = 0; t < 2; t++ )
						{
							GameController.GetTeam( t ).Init( setup, t, laneCount );
						}
						foreach ( var init in inits )
						{
							GameController.GetPlayer( init.playerIndex ).UpdateMana( ManaBarBase.RefreshCause.Refresh, manas[init.playerIndex].mana, null, manas[init.playerIndex].gems );
						}
						// the cards in play come last, once every player and team is set up, as
						// each is made from its owner's library and put on a lane of its
						// controller.
						inPlay.ForEach( present => present() );
						// the board is seen from its front player (the local one)
						GameController.Instance.CurrentInViewPlayer = GameController.Instance.FrontPlayer;
					} );
					// the deck's path and power are in play from the start
					foreach ( var splayer in sgame.players )
					{
						// the path and power are shown after the setup sequence.
						splayer.Path?.Present( sgame, presentation );
						splayer.Power?.Present( sgame, presentation );
					}
				}
			}
		}

		/// <summary>
		/// A card in play on a lane (none for an artifact; its values taken now), put there on the board: its card made (its
		/// owner's, as a creature taken by the other player stays), then its entity.
		/// </summary>
		static Action presentInPlay( int playerIndex, SCard scard, int lane, Action<Player, Card, Lane> put )
		{
			// the card's values are taken when this is called, not when the board runs it.
			int owner = scard.owner;
			IID cardIid = scard.Iid;
			GUID guid = scard.Guid;
			BurnState burnState = scard.BurnState;
			uint revealed = scard.revealed, revealedStealth = scard.revealedStealth;
			CardFlags flags = scard.Flags;
			return () =>
			{
				Player player = GameController.GetPlayer( playerIndex );
				// the card is made from the owner's library and put by the controlling player;
				// lane -1 gives no lane.
				put( player, GameController.GetPlayer( owner ).Library.InstantiateCardAtTop( cardIid, guid, burnState, revealed, revealedStealth, flags, CardTracker.TrackedZone.InPlay ), lane >= 0 ? player.GetLaneByIndex( lane ) : null );
			};
		}

		/// <summary>
		/// The cards a seat starts with in play (a mob's): each creature in the first free lane of the player, each lane
		/// enchantment in the first lane without one, each artifact in the first free slot.
		/// </summary>
		static void placeStartingInPlayCards( SGame sgame, SPlayer splayer )
		{
			var guids = splayer.SetupData != null ? splayer.SetupData.StartingInPlayCards : null;
			if ( guids == null )
			{
				return;
			}
			splayer.GetLaneIndexes( out int minLane, out int maxLane );
			foreach ( var guid in guids )
			{
				// a card the database does not know is skipped without a report.
				var cardData = CardDatabase.Instance.GetCardData( guid, "StartingInPlayCards" );
				if ( cardData == null )
				{
					continue;
				}
				var scard = new SCard( sgame, guid, splayer.Index, CardFlags.None, true, true );
				string error = null;
				int lane = -1;
				switch ( cardData.type )
				{
					case CardType.Creature:
						// the search covers minLane to maxLane, both included, and stops at the
						// first free lane, as an occupied lane sets lane back to -1.
						for ( int i = minLane; i <= maxLane && lane < 0; i++ )
						{
							lane = splayer.Team.GetCreatureFromLane( i ) == null ? i : -1;
						}
						// nothing is shown here: the board gets the starting cards from the cards
						// in play when SetupGame presents the game.
						error = lane < 0 ? "no free lane" : SummonCreature( sgame, sgame.GenerateIID(), scard, splayer, lane, Presentation.NullInstance );
						break;
					case CardType.LaneEnchantment:
						for ( int i = minLane; i <= maxLane && lane < 0; i++ )
						{
							lane = splayer.Team.GetEnchantmentFromLane( i ) == null ? i : -1;
						}
						error = lane < 0 ? "no free lane" : EnchantLane( sgame, sgame.GenerateIID(), scard, splayer, lane );
						break;
					case CardType.Artifact:
						int slot = splayer.GetOpenPlayerModifierSlotIndex();
						if ( slot < 0 )
						{
							error = "no free slot";
						}
						else
						{
							// an artifact goes straight into its slot, with no cast and no cost.
							splayer.SetPlayerModifier( sgame, new SPlayerModifier( sgame, scard, slot ), slot );
						}
						break;
					default:
						error = "not a card that stays in play";
						break;
				}
				// a card that could not be placed is reported and left out of play.
				XDebug.Verify( error == null, "SetupGame: starting card {0} of player {1}: {2}", cardData, splayer.Index, error );
			}
		}

		/// <summary>Starts the game: the play phase of the player who won the initiative.</summary>
		public static void BeginGame( SGame sgame )
		{
			// calling it again on a started game does nothing.
			if ( sgame.IsGameStarted )
			{
				return;
			}
			sgame.GamePhase = GamePhaseT.Play;
			using ( var presentation = Presentation.Build( sgame, "GameSimulator.BeginGame" ) )
			{
				// the first turn of the game draws no card; the later ones draw in
				// FinalizeEndTurn.
				beginTurn( sgame, draw: false );
			}
		}

		/// <summary>Goes on with a loaded game: a decision that waits to be offered is offered.</summary>
		public static void ResumeGame( SGame sgame )
		{
			using ( var presentation = Presentation.Build( sgame, "GameSimulator.ResumeGame" ) )
			{
				// the queue a loaded game saved is resolved first, then the decision on top is
				// offered again.
				ProcessTriggerQueue( sgame, true );
				var phaseState = sgame.CurrentPhaseState;
				if ( phaseState != null )
				{
					phaseState.Present( sgame, presentation, true );
				}
			}
			if ( sgame.IsGameOn )
			{
				// the board's begin turn is shown again as a resumed one.
				presentBeginTurn( sgame, true );
			}
		}

		// .. actions ..

		/// <summary>Applies the action to a copy of the game: null if it is valid, else why not.</summary>
		public static string ValidateAction( SGame sgame, int playerIdx, GameAction action, out SGame validatedGame, out uint postChecksum )
		{
			validatedGame = null;
			postChecksum = 0;
			if ( sgame == null )
			{
				return "no game";
			}
			// a concede, a retry, a forced decision and an event are checked even when the player
			// may not act now.
			if ( !isAlwaysAllowed( action.type ) && !sgame.CanPerformAnyAction( playerIdx ) )
			{
				return string.Format( "player {0} cannot act now (phase {1})", playerIdx, sgame.GamePhase );
			}
			// the action is applied to a clone, never to sgame itself; the checksum is taken from
			// the clone even when the action fails and may have half changed it.
			validatedGame = sgame.CloneForValidation();
			validatedGame.IsValidateAction = true;
			string error = ApplyAction( validatedGame, playerIdx, action, false );
			postChecksum = validatedGame.Checksum( 0 );
			return error;
		}

		static bool isAlwaysAllowed( GameAction.Type type )
		{
			return type == GameAction.Type.Concede || type == GameAction.Type.Retry || type == GameAction.Type.ForceDecision || type == GameAction.Type.Event;
		}

		/// <summary>
		/// Applies one action of a player to the game, then resolves what it set off (the trigger queue, creatures that died)
		/// and ends the game when a side has won. Null when done, else the error (the game may be partly changed).
		/// </summary>
		public static string ApplyAction( SGame sgame, int playerIdx, GameAction action, bool isLocalUIAction, Presentation presentation = null )
		{
			if ( !sgame.IsValidPlayerIndex( playerIdx ) )
			{
				return "invalid player index " + playerIdx;
			}
			// only an event still applies once the game is over.
			if ( sgame.IsGameOver && action.type != GameAction.Type.Event )
			{
				return "the game is over";
			}

			int previousActingPlayer = sgame.ActingPlayer;
			var previousAction = sgame.CurrentGameAction;
			sgame.ActingPlayer = playerIdx;
			sgame.CurrentGameAction = action;
			sgame.LastAction = action.ToString();

			// a presentation given by the caller stays the caller's to dispose; only one built
			// here is disposed here.
			Presentation owned = presentation == null ? (presentation = Presentation.Build( sgame, "GameSimulator.ApplyAction" )) : null;
			string error;
			try
			{
				error = applyAction( sgame, playerIdx, action, presentation, isLocalUIAction );
				if ( error == null )
				{
					error = resolveAftermath( sgame, isLocalUIAction );
				}
			}
			finally
			{
				if ( owned != null )
				{
					owned.Dispose();
				}
				// the acting player and the action are put back for a nested call; when there was
				// no acting player before, this player stays the acting one.
				sgame.ActingPlayer = previousActingPlayer < 0 ? playerIdx : previousActingPlayer;
				sgame.CurrentGameAction = previousAction;
			}
			return error;
		}

		static string applyAction( SGame sgame, int playerIdx, GameAction action, Presentation presentation, bool isLocalUIAction )
		{
			switch ( action.type )
			{
				case GameAction.Type.EndTurn:
					// a puzzle is played in one turn: its rules refuse an end of turn (its End Turn button retries it)
					return sgame.MatchType == MatchType.Puzzle ? Puzzle.ApplyEndTurnAction( sgame, action, presentation, isLocalUIAction ) : applyEndTurnAction( sgame, action, presentation, isLocalUIAction );
				case GameAction.Type.Burn:
					return applyBurnAction( sgame, action, presentation );
				case GameAction.Type.Summon:
					return ApplySummonAction( sgame, action, presentation, isLocalUIAction );
				case GameAction.Type.EnchantLane:
					return ApplyEnchantLaneAction( sgame, action, presentation, isLocalUIAction );
				case GameAction.Type.CastSpell:
					return ApplyCastSpellAction( sgame, action, presentation, isLocalUIAction );
				case GameAction.Type.CastArtifact:
				{
					SPlayer splayer = GetActingPlayerAndCheckTurn( sgame, action );
					return splayer == null ? "invalid CastArtifact action: invalid acting player" : ApplyCastArtifactCommon( sgame, splayer, action, presentation, isLocalUIAction );
				}
				case GameAction.Type.SummonOutOfTurn:
				case GameAction.Type.EnchantLaneOutOfTurn:
				case GameAction.Type.CastSpellOutOfTurn:
				case GameAction.Type.CastArtifactOutOfTurn:
				case GameAction.Type.NoActionOutOfTurn:
					return PlayCardOutOfTurnEffect.ApplyAction( sgame, action, presentation, isLocalUIAction );
				case GameAction.Type.Attack:
					return ApplyAttackAction( sgame, action, presentation, isLocalUIAction );
				case GameAction.Type.Move:
					return applyMoveAction( sgame, action, presentation );
				case GameAction.Type.SwapMove:
					return applySwapMoveAction( sgame, action, presentation );
				case GameAction.Type.ActivateAbility:
					return ApplyActivateAbilityAction( sgame, action, presentation, isLocalUIAction );
				case GameAction.Type.ActivateTriggeredAbility:
				{
					ISEntity sactor = GetEntityFromActionTarget( sgame, action.actor );
					return sactor == null ? "invalid ActivateTriggeredAbility action: invalid actor" : ApplyActivateTriggeredAbilityAction( sgame, action, presentation, isLocalUIAction, sactor );
				}
				case GameAction.Type.Discard:
					return applyDiscardAction( sgame, sgame.GetPlayer( playerIdx ), sgame.GetPlayer( playerIdx ), action );
				case GameAction.Type.DiscardEffect:
				{
					var phaseState = sgame.CurrentPhaseState as DiscardEffectPhaseState;
					if ( phaseState == null || phaseState.actingPlayerIndex != playerIdx )
					{
						return "invalid DiscardEffect action: no discard decision of this player";
					}
					// the decision is closed before the error is returned, whether or not the
					// discard succeeded.
					string error = applyDiscardAction( sgame, sgame.GetPlayer( playerIdx ), sgame.GetPlayer( phaseState.targetPlayerIndex ), action );
					closeDecision( sgame, phaseState );
					return error;
				}
				case GameAction.Type.DivinationChoice:
					return applyDivinationChoice( sgame, playerIdx, action );
				case GameAction.Type.ShuffleHandCardsIntoLibrary:
					return applyShuffleHandCardsIntoLibrary( sgame, playerIdx, action );
				case GameAction.Type.Pillage:
					return applyPillage( sgame, playerIdx, action );
				case GameAction.Type.ForceDecision:
				{
					var phaseState = sgame.CurrentPhaseState;
					if ( phaseState == null )
					{
						return "invalid ForceDecision action: no decision pending";
					}
					// the phase state's own result is the action's result.
					return phaseState.HardClose( sgame, isLocalUIAction );
				}
				case GameAction.Type.Concede:
				{
					// the sending player concedes (the escape menu's Concede sends it for the local player), and with it its team
					int loserTeam = sgame.GetTeamIndex( playerIdx );
					foreach ( var splayer in sgame.players )
					{
						if ( splayer.TeamIndex == loserTeam )
						{
							splayer.conceded = true;
						}
					}
					return null;
				}
				case GameAction.Type.Retry:
					// a retry marks only the sender as conceded; resolveAftermath ends the game on
					// it.
					sgame.Retry = true;
					sgame.GetPlayer( playerIdx ).conceded = true;
					return null;
				case GameAction.Type.Event:
					return null;
				default:
					return "unhandled action type " + action.type;
			}
		}

		/// <summary>What an action left behind: queued triggers, creatures brought to no health, and a winner.</summary>
		static string resolveAftermath( SGame sgame, bool isLocalUIAction )
		{
			// at most 100 passes; each pass resolves the queue, then kills the creatures left at
			// no health. Another pass runs only if a creature died or the queue filled again;
			// after 100 passes it goes on without an error.
			for ( int pass = 0; pass < 100; pass++ )
			{
				string error = ProcessTriggerQueue( sgame, true );
				if ( error != null )
				{
					return error;
				}
				bool killed = false;
				foreach ( var steam in sgame.teams )
				{
					if ( steam == null )
					{
						continue;
					}
					for ( int lane = 0; lane < sgame.LanesPerSide; lane++ )
					{
						var screature = steam.GetCreatureFromLane( lane );
						// a creature already marked for death or banishment is left to that, so it
						// is not killed twice.
						if ( screature != null && screature.CurHealth <= 0 && !screature.IsMarkedForDeath && !screature.IsMarkedForBanish )
						{
							error = KillCreature( sgame, screature, out bool success );
							if ( error != null )
							{
								return error;
							}
							killed |= success;
						}
					}
				}
				if ( !killed && sgame.IsTriggerQueueEmpty )
				{
					break;
				}
			}

			// a decision taken at the end of a turn lets the turn change go on
			var top = sgame.CurrentPhaseState;
			// only a decision taken in the end of turn phase, not the base state, lets the turn
			// change go on.
			if ( !sgame.IsGameOver && sgame.GamePhase == GamePhaseT.EndTurn && top != null && top.GamePhase == GamePhaseT.EndTurn && !(top is BasePhaseState) )
			{
				FinalizeEndTurn( sgame, isLocalUIAction );
			}

			// a dead player alone does not end the game: it ends on a retry, when a player is a
			// winner or when no player lives.
			if ( !sgame.IsGameOver && sgame.players.Count > 0 && (!sgame.AreAllPlayersAlive() || sgame.Retry) )
			{
				bool decided = sgame.Retry;
				foreach ( var splayer in sgame.players )
				{
					decided |= splayer.IsWinner;
				}
				decided |= sgame.players.TrueForAll( splayer => !splayer.IsAlive );
				if ( decided )
				{
					EndGame( sgame, isLocalUIAction );
				}
			}
			return null;
		}

		/// <summary>The acting player of the action, when that player may act now (its turn, or its decision); else null.</summary>
		public static SPlayer GetActingPlayerAndCheckTurn( SGame sgame, GameAction action )
		{
			// the player comes from the game's acting player, which ApplyAction set for this
			// action, not from the action itself.
			int playerIdx = sgame.ActingPlayer;
			if ( !sgame.IsValidPlayerIndex( playerIdx ) || !sgame.CanPerformAnyAction( playerIdx ) )
			{
				return null;
			}
			return sgame.GetPlayer( playerIdx );
		}

		/// <summary>The named values chosen with the action (a casting choice, an amount, ...) go to the abilities it sets off.</summary>
		static void CopyActionValueStoreToContext( GameAction action, ref SActivationContext context )
		{
			// with no values no value store is made.
			if ( action.values == null || action.values.Count == 0 )
			{
				return;
			}
			var valueStore = context.GetOrCreateValueStore();
			foreach ( var pair in action.values )
			{
				// a name given again overwrites the value stored under it.
				valueStore[pair.Key] = pair.Value;
			}
		}

		/// <summary>A player who had softly ended the turn and acts again takes the end back.</summary>
		static void cancelSoftEndTurn( SGame sgame, SPlayer splayer, Presentation presentation )
		{
			// only a soft end is taken back; a player past that stage stays there.
			if ( splayer != null && splayer.EndTurnStage == EndTurnStage.Soft )
			{
				splayer.EndTurnStage = EndTurnStage.Idle;
			}
		}

		public static string ApplyCastArtifactOutOfTurn( SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction )
		{
			if ( splayer == null )
			{
				return "invalid CastArtifactOutOfTurn action: invalid acting player";
			}
			return ApplyCastArtifactCommon( sgame, splayer, action, presentation, isLocalUIAction );
		}

		// .. burn, move, discard ..

		static string applyBurnAction( SGame sgame, GameAction action, Presentation presentation )
		{
			SPlayer splayer = GetActingPlayerAndCheckTurn( sgame, action );
			if ( splayer == null )
			{
				return "invalid Burn action: invalid acting player";
			}
			SCard scard = GetTargetCard( splayer, action.actor, false );
			if ( scard == null || splayer.GetIndexInHand( scard ) < 0 )
			{
				return "invalid Burn action: card is not in hand";
			}
			if ( !splayer.Burn( scard ) )
			{
				return "invalid Burn action: cannot burn the card";
			}
			if ( presentation.IsActive )
			{
				int playerIndex = splayer.Index;
				IID cardIid = scard.Iid;
				bool ephemeral = scard.IsEphemeral;
				int[] mana = (int[])splayer.mana.Clone();
				int[] manaTemporary = splayer.ManaTemporary != null ? (int[])splayer.ManaTemporary.Clone() : null;
				int[] manaGems = (int[])splayer.manaGems.Clone();
				// the card too, as a cast holds it: a card burnt as soon as it is drawn is burnt once the board has drawn it
				presentation.Block( cardIid, PresentationChannel.Position, 0f, 0.1f );
				presentation.Sequence( splayer.Iid, PresentationChannel.ManaBar, 0f, 0.1f, () =>
				{
					Player player = GameController.GetPlayer( playerIndex );
					Card card = SceneSingleton<GameController>.Instance.TryGetObject<Card>( cardIid );
					if ( XDebug.Verify( player != null ) )
					{
						if ( card != null )
						{
							player.Burn( card, ephemeral );
						}
						player.UpdateMana( ManaBarBase.RefreshCause.Burn, mana, manaTemporary, manaGems );
					}
				} );
			}
			cancelSoftEndTurn( sgame, splayer, presentation );
			return null;
		}

		static string applyMoveAction( SGame sgame, GameAction action, Presentation presentation )
		{
			SPlayer splayer = GetActingPlayerAndCheckTurn( sgame, action );
			if ( splayer == null )
			{
				return "invalid Move action: invalid acting player";
			}
			SCreature screature = GetTargetCreature( splayer, action.actor );
			if ( screature == null )
			{
				return "invalid Move action: invalid creature";
			}
			var target = action.Target;
			int teamIndex = target.TeamIdx >= 0 ? target.TeamIdx : screature.TeamIndex;
			int lanePlayer = sgame.GetDefaultPlayerIndexFromTeamAndLaneIndex( teamIndex, target.index );
			if ( !screature.CanMoveToLane( sgame, splayer.Index, lanePlayer, teamIndex, target.index ) )
			{
				return "invalid Move action: creature cannot move there";
			}
			STeam steam = screature.Team;
			// the lane is checked on the creature's own team, where moveCreature puts it.
			if ( steam.GetCreatureFromLane( target.index ) != null )
			{
				return "invalid Move action: target lane occupied";
			}
			// the lane is taken before moveCreature changes it.
			int from = screature.Lane;
			moveCreature( sgame, screature, target.index );
			presentMove( presentation, screature, from, target.index );
			cancelSoftEndTurn( sgame, splayer, presentation );
			return null;
		}

		static string applySwapMoveAction( SGame sgame, GameAction action, Presentation presentation )
		{
			SPlayer splayer = GetActingPlayerAndCheckTurn( sgame, action );
			if ( splayer == null )
			{
				return "invalid SwapMove action: invalid acting player";
			}
			SCreature screature = GetTargetCreature( splayer, action.actor );
			SCreature other = GetTargetCreature( sgame, action.Target );
			if ( screature == null || other == null || other == screature || other.TeamIndex != screature.TeamIndex )
			{
				return "invalid SwapMove action: invalid creatures";
			}
			int from = screature.Lane;
			int to = other.Lane;
			// the acting player has to be able to move its creature to the other's lane and to
			// control the other creature there.
			if ( !screature.CanMoveToLane( sgame, splayer.Index, sgame.GetDefaultPlayerIndexFromTeamAndLaneIndex( screature.TeamIndex, to ), screature.TeamIndex, to )
				|| !sgame.CanControl( splayer.Index, other.PlayerIdx, other.TeamIndex, to ) )
			{
				return "invalid SwapMove action: creature cannot move there";
			}
			STeam steam = screature.Team;
			// the other creature leaves its lane first, so the lane is free for the mover, and it
			// takes the mover's lane once moveCreature has freed it.
			steam.RemoveCreatureFromLane( other );
			moveCreature( sgame, screature, to );
			steam.AddCreatureToLane( other, from );
			presentMove( presentation, screature, from, to );
			presentMove( presentation, other, to, from );
			// only the mover spends a move; the other creature's move triggers fire here, with no
			// move spent and no moved flag.
			SAbilities.TriggerAbilities( new SActivationContext( sgame, other, Trigger.Move, other, to, from ) );
			cancelSoftEndTurn( sgame, splayer, presentation );
			return null;
		}

		/// <summary>
		/// The board moves the creature from one lane of its side to another. The creature is idle again only once its move
		/// has ended, in a frame after the move's time: its next sequence (an attack needs it idle) waits for that too.
		/// </summary>
		static void presentMove( Presentation presentation, SCreature screature, int from, int to )
		{
			if ( !presentation.IsActive )
			{
				return;
			}
			const float moveTime = 0.5f, settleTime = 0.1f;
			IID creatureIid = screature.Iid;
			int teamIndex = screature.TeamIndex;
			var flags = screature.flags;
			ushort moveActions = screature.MoveActions;
			// the sequence runs for the move and the settle time, 0.5 + 0.1 = 0.6, so the
			// creature's next sequence waits for it to be idle.
			presentation.Sequence( creatureIid, PresentationChannel.Position, 0f, moveTime + settleTime, () =>
			{
				Creature creature = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( creatureIid );
				Team team = GameController.GetTeam( teamIndex );
				if ( creature != null && team != null )
				{
					// its flags and move actions as the move leaves them
					creature.Flags = flags;
					creature.MoveActions = moveActions;
					creature.MoveToLane( team.GetLaneByIndex( from ), team.GetLaneByIndex( to ), to, moveTime, null );
				}
			} );
		}

		/// <summary>The creature takes the lane of its side (spending its move) and its move abilities fire.</summary>
		static void moveCreature( SGame sgame, SCreature screature, int lane )
		{
			int from = screature.Lane;
			STeam steam = screature.Team;
			// the creature leaves its lane only if it is in it.
			if ( steam.GetCreatureFromLane( from ) == screature )
			{
				steam.RemoveCreatureFromLane( screature );
			}
			steam.AddCreatureToLane( screature, lane );
			// MoveActions is a ushort, so a move with none left keeps it at 0 instead of wrapping
			// round.
			if ( screature.MoveActions > 0 )
			{
				screature.MoveActions--;
			}
			screature.flags |= SCreature.CreatureFlags.MovedThisTurn;
			SAbilities.TriggerAbilities( new SActivationContext( sgame, screature, Trigger.Move, screature, from, lane ) );
		}

		/// <summary>The target cards leave the hand of the target player for its graveyard.</summary>
		static string applyDiscardAction( SGame sgame, SPlayer actingPlayer, SPlayer targetPlayer, GameAction action )
		{
			if ( actingPlayer == null || targetPlayer == null )
			{
				return "invalid Discard action: invalid player";
			}
			// the cards are discarded one by one; at the first card not in the hand it stops, and
			// the ones before stay discarded.
			for ( int i = 0; i < action.TargetCount; i++ )
			{
				SCard scard = GetTargetCard( targetPlayer, action.targets[i], false );
				if ( scard == null || targetPlayer.GetIndexInHand( scard ) < 0 )
				{
					return "invalid Discard action: card is not in hand";
				}
				scard.RevealAll( sgame );
				targetPlayer.SendCardToGraveyard( sgame, scard );
				SAbilities.TriggerAbilities( new SActivationContext( sgame, scard, Trigger.Discard, targetPlayer ) );
			}
			return null;
		}

		// .. decisions ..

		static void closeDecision( SGame sgame, PhaseState phaseState )
		{
			// the decision is no longer pending even when it is not on top; it is popped only when
			// it is.
			phaseState.Pending = false;
			if ( sgame.CurrentPhaseState == phaseState )
			{
				sgame.PopPhaseState();
			}
		}

		/// <summary>The chosen card of a divination goes to the hand (DivinationAndDraw) or on top of the library; the others below.</summary>
		static string applyDivinationChoice( SGame sgame, int playerIdx, GameAction action )
		{
			var phaseState = sgame.CurrentPhaseState as DivinationPhaseState;
			if ( phaseState == null || phaseState.actingPlayerIndex != playerIdx )
			{
				return "invalid DivinationChoice action: no divination of this player";
			}
			SPlayer target = sgame.GetPlayer( phaseState.targetPlayerIndex );
			SCard chosen = phaseState.Candidates.Find( card => card.Iid == action.Target.iid );
			if ( target == null || chosen == null )
			{
				return "invalid DivinationChoice action: not a candidate";
			}
			foreach ( var card in phaseState.Candidates )
			{
				if ( card != chosen )
				{
					// the other candidates go to the bottom in their order, before the chosen card
					// is placed.
					target.library.AddCardToBottom( card );
				}
			}
			if ( phaseState.GamePhase == GamePhaseT.DivinationAndDraw )
			{
				target.AddCardToHand( chosen );
				SAbilities.TriggerAbilities( new SActivationContext( sgame, target, Trigger.Draw, chosen ) );
			}
			else
			{
				// the chosen card is put back revealed to the player who chose it.
				target.library.AddCardToTop( chosen, sgame.RevealMask( playerIdx ) );
			}
			phaseState.Candidates.Clear();
			closeDecision( sgame, phaseState );
			return null;
		}

		/// <summary>The chosen cards of the hand are shuffled into the library (the draw of the effect came first).</summary>
		static string applyShuffleHandCardsIntoLibrary( SGame sgame, int playerIdx, GameAction action )
		{
			var phaseState = sgame.CurrentPhaseState as DrawCardAndShufflePhaseState;
			if ( phaseState == null || phaseState.actingPlayerIndex != playerIdx )
			{
				return "invalid ShuffleHandCardsIntoLibrary action: no such decision of this player";
			}
			// the count bounds are inclusive.
			if ( action.TargetCount < phaseState.minCount || action.TargetCount > phaseState.maxCount )
			{
				return "invalid ShuffleHandCardsIntoLibrary action: wrong number of cards";
			}
			SPlayer target = sgame.GetPlayer( phaseState.targetPlayerIndex );
			for ( int i = 0; i < action.TargetCount; i++ )
			{
				SCard scard = GetTargetCard( target, action.targets[i], false );
				// as with a discard, the cards before a bad one stay shuffled in.
				if ( scard == null || !target.TryRemoveCardFromHand( scard ) )
				{
					return "invalid ShuffleHandCardsIntoLibrary action: card is not in hand";
				}
				target.library.AddCardShuffled( sgame.rng, scard );
			}
			closeDecision( sgame, phaseState );
			return null;
		}

		/// <summary>The acting player takes the pillaged artifact into the slot of the action.</summary>
		static string applyPillage( SGame sgame, int playerIdx, GameAction action )
		{
			var phaseState = sgame.CurrentPhaseState as PillagePhaseState;
			if ( phaseState == null || phaseState.actingPlayerIndex != playerIdx )
			{
				return "invalid Pillage action: no pillage of this player";
			}
			SPlayer splayer = sgame.GetPlayer( playerIdx );
			var pillaged = sgame.GetEntity<SPlayerModifier>( action.Target.iid );
			int slotIndex = action.value0;
			// the artifact has to be the one the decision offered, and the slot one of the
			// player's.
			if ( pillaged == null || pillaged.Iid != phaseState.TargetPlayerModifierIid || slotIndex < 0 || slotIndex >= splayer.PlayerModifiers.Length )
			{
				return "invalid Pillage action: invalid artifact or slot";
			}
			SPlayer victim = sgame.GetPlayer( pillaged.GetPlayerIdx( sgame ) );
			// the artifact leaves its victim before it is placed; an artifact already in the
			// chosen slot is destroyed, and the controller is set before the change of controller
			// triggers fire.
			victim.RemovePlayerModifier( sgame, pillaged );
			var replaced = splayer.GetPlayerModifier( slotIndex );
			if ( replaced != null )
			{
				DestroyPlayerModifier( sgame, replaced );
			}
			pillaged.Controller = playerIdx;
			splayer.SetPlayerModifier( sgame, pillaged, slotIndex );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, pillaged, Trigger.ChangeController, pillaged ) );
			closeDecision( sgame, phaseState );
			return null;
		}

		/// <summary>The game is over: every decision still open is closed as it stands.</summary>
		static void closeOpenPhases( SGame sgame, bool isLocalUIAction )
		{
			// PhaseStates[0] is the top; a base state is hard closed, any other is just removed,
			// unless closing it already took it off. At most 32 states are closed.
			for ( int guardCount = 0; sgame.PhaseStates != null && sgame.PhaseStates.Count > 0 && guardCount < 32; guardCount++ )
			{
				var top = sgame.PhaseStates[0];
				top.Pending = false;
				if ( top is BasePhaseState )
				{
					top.HardClose( sgame, isLocalUIAction );
				}
				if ( sgame.PhaseStates.Count > 0 && sgame.PhaseStates[0] == top )
				{
					sgame.PhaseStates.RemoveAt( 0 );
				}
			}
			sgame.GamePhase = GamePhaseT.GameOver;
		}

		// .. turns ..

		static string applyEndTurnAction( SGame sgame, GameAction action, Presentation presentation, bool isLocalUIAction )
		{
			SPlayer splayer = GetActingPlayerAndCheckTurn( sgame, action );
			if ( splayer == null || !splayer.IsCurrentTurn )
			{
				return "invalid EndTurn action: invalid acting player";
			}
			var stage = (EndTurnStage)action.value0;
			if ( stage <= EndTurnStage.Idle )
			{
				return "invalid EndTurn action: invalid stage " + stage;
			}
			// the stage only rises: a lower one sent later leaves it as it is.
			if ( stage > splayer.EndTurnStage )
			{
				splayer.EndTurnStage = stage;
			}

			// the turn ends when every living player whose turn it is has ended it (by the timer, ready, softly or hard)
			foreach ( var other in sgame.players )
			{
				// one living player of the current turn below the Timer stage keeps the turn
				// going.
				if ( other.IsCurrentTurn && other.IsAlive && other.EndTurnStage < EndTurnStage.Timer )
				{
					return null;
				}
			}

			// the end of turn phase state is pushed first; the game's phase changes only if that
			// state is on top. A decision that EndTurn pushes stops FinalizeEndTurn, and
			// resolveAftermath finalizes once it is taken.
			sgame.PushEndTurnPhaseState();
			if ( sgame.CurrentPhaseState != null && sgame.CurrentPhaseState.GamePhase == GamePhaseT.EndTurn )
			{
				sgame.GamePhase = GamePhaseT.EndTurn;
			}
			EndTurn( sgame, presentation, isLocalUIAction );
			if ( sgame.GamePhase == GamePhaseT.EndTurn )
			{
				FinalizeEndTurn( sgame, isLocalUIAction );
			}
			return null;
		}

		/// <summary>
		/// The end of the turn of the players whose turn it is: a hand over its limit is discarded down at random, and the
		/// end of play phase abilities of all creatures fire (temporary health goes).
		/// </summary>
		public static void EndTurn( SGame sgame, Presentation presentation, bool isLocalUIAction )
		{
			foreach ( var splayer in sgame.players )
			{
				if ( !splayer.IsCurrentTurn )
				{
					continue;
				}
				// cards are discarded at random with the game's generator, each revealed to all
				// first, until the hand is at its limit.
				while ( splayer.HandCount > splayer.HandCountMax )
				{
					SCard scard = splayer.hand[sgame.rng.GenerateInt( splayer.HandCount )];
					scard.RevealAll( sgame );
					splayer.SendCardToGraveyard( sgame, scard );
					SAbilities.TriggerAbilities( new SActivationContext( sgame, scard, Trigger.Discard, splayer ) );
				}
			}
			int currentTeam = sgame.GetTeamIndex( sgame.CurrentPlayerIdx );
			foreach ( var steam in sgame.teams )
			{
				steam?.Lanes.EndPlayPhase( sgame, steam.TeamIndex == currentTeam );
			}
			foreach ( var splayer in sgame.players )
			{
				splayer.Path?.EndPlayPhase( sgame, splayer.IsCurrentTurn );
				splayer.Power?.EndPlayPhase( sgame, splayer.IsCurrentTurn );
			}
			// the end of turn triggers resolve before the board is told the turn ended.
			ProcessTriggerQueue( sgame, true );
			if ( presentation.IsActive )
			{
				presentation.Sequence( IID.Invalid, 0f, () =>
				{
					GameController.Instance.OnEndTurn();
					GameController.Instance.OnTurnEndedPresentation();
				} );
			}
		}

		/// <summary>
		/// Once nothing is left to decide, the end of turn phase goes and the next living player's turn begins: its mana comes
		/// back, it draws a card, its creatures get their actions back.
		/// </summary>
		public static void FinalizeEndTurn( SGame sgame, bool isLocalUIAction )
		{
			var top = sgame.CurrentPhaseState;
			// any other state on top is a decision still open, so the turn change waits.
			if ( top != null && (top.GamePhase != GamePhaseT.EndTurn || top is BasePhaseState) )
			{
				return; // a decision comes first
			}
			// every end of turn state on top is taken off, down to the first that is not one.
			while ( sgame.CurrentPhaseState != null && sgame.CurrentPhaseState.GamePhase == GamePhaseT.EndTurn && !(sgame.CurrentPhaseState is BasePhaseState) )
			{
				sgame.PhaseStates.RemoveAt( 0 );
			}
			if ( sgame.IsGameOver || sgame.players.TrueForAll( splayer => !splayer.IsAlive ) )
			{
				return;
			}
			// the turn moves on at most once per player, which is enough to find the living player
			// that the check above ensures.
			for ( int n = 0; n < sgame.players.Count; n++ )
			{
				sgame.NextTurn();
				if ( sgame.GetPlayer( sgame.CurrentPlayerIdx ).IsAlive )
				{
					break;
				}
			}
			sgame.GamePhase = GamePhaseT.Play;
			beginTurn( sgame, draw: true );
		}

		static void beginTurn( SGame sgame, bool draw )
		{
			foreach ( var splayer in sgame.players )
			{
				if ( splayer.IsCurrentTurn )
				{
					splayer.BeginTurn();
					// a dead player whose turn it is begins it but draws no card.
					if ( draw && splayer.IsAlive )
					{
						splayer.DrawCard();
					}
				}
				else
				{
					// the players whose turn it is not get their end turn stage reset.
					splayer.EndTurnStage = EndTurnStage.None;
				}
			}
			// the lanes (creatures and enchantments), the relics and the artifacts begin the play phase
			int currentTeam = sgame.GetTeamIndex( sgame.CurrentPlayerIdx );
			foreach ( var steam in sgame.teams )
			{
				steam?.Lanes.BeginPlayPhase( sgame, steam.TeamIndex == currentTeam );
			}
			foreach ( var splayer in sgame.players )
			{
				splayer.Path?.BeginPlayPhase( sgame, splayer.IsCurrentTurn );
				splayer.Power?.BeginPlayPhase( sgame, splayer.IsCurrentTurn );
				foreach ( var modifier in splayer.PlayerModifiers )
				{
					// only the current players' artifacts get their action back.
					if ( modifier != null && splayer.IsCurrentTurn )
					{
						modifier.HasAction = true;
					}
				}
			}
			// the begin turn triggers resolve before the board is shown the turn, so it shows the
			// values they leave.
			ProcessTriggerQueue( sgame, true );
			presentBeginTurn( sgame, false );
		}

		/// <summary>
		/// The board begins the turn (its timer, the play phase of its objects): the mana bar of each player whose turn it is
		/// (both of a team in a 2v2) shows its mana as the turn refills it, and each creature its actions and flags as the
		/// turn begins them.
		/// </summary>
		static void presentBeginTurn( SGame sgame, bool resumeGame )
		{
			using ( var presentation = Presentation.Build( sgame, "GameSimulator.BeginTurn" ) )
			{
				if ( presentation.IsActive )
				{
					foreach ( var splayer in sgame.players )
					{
						if ( !splayer.IsCurrentTurn )
						{
							continue;
						}
						int playerIndex = splayer.Index;
						int[] mana = (int[])splayer.mana.Clone(), manaGems = (int[])splayer.manaGems.Clone();
						presentation.Sequence( splayer.Iid, PresentationChannel.ManaBar, 0f, 0f, () =>
							GameController.GetPlayer( playerIndex )?.UpdateMana( ManaBarBase.RefreshCause.Refresh, mana, null, manaGems ) );
					}
					foreach ( var steam in sgame.teams )
					{
						foreach ( var screature in creaturesOf( sgame, steam ) )
						{
							IID creatureIid = screature.Iid;
							var flags = screature.flags;
							ushort standardActions = screature.StandardActions, moveActions = screature.MoveActions;
							presentation.Sequence( creatureIid, PresentationChannel.Property, 0f, 0f, () =>
							{
								Creature creature = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( creatureIid );
								if ( creature != null )
								{
									creature.Flags = flags;
									creature.StandardActions = standardActions;
									creature.MoveActions = moveActions;
								}
							} );
						}
					}
					presentation.Sequence( IID.Invalid, 0f, () =>
					{
						GameController.Instance.OnBeginTurn();
						GameController.Instance.OnBeginTurnPresentation( resumeGame );
					} );
				}
			}
		}

		static List<SCreature> creaturesOf( SGame sgame, STeam steam )
		{
			var creatures = new List<SCreature>();
			// a missing team has no creatures.
			if ( steam == null )
			{
				return creatures;
			}
			for ( int lane = 0; lane < sgame.LanesPerSide; lane++ )
			{
				var screature = steam.GetCreatureFromLane( lane );
				if ( screature != null )
				{
					creatures.Add( screature );
				}
			}
			return creatures;
		}

		// .. combat ..

		/// <summary>The bonus a focused creature gets when it fights in the lane in front of it.</summary>
		static int GetFocus( SCreature screature, int laneIndex )
		{
			// the focus bonus counts only in the creature's own lane.
			return screature != null && screature.Lane == laneIndex ? screature.GetCachedValue( CardEffect.EffectCache.Focused ) : 0;
		}

		/// <summary>An attacker that has stealth loses it by attacking (the creature is then shown to all).</summary>
		static void tryRevealCreatureStealth( SGame sgame, SCreature screature, ref List<SCreature> stealthedCreatures )
		{
			if ( screature == null || !screature.HasStealth )
			{
				return;
			}
			screature.flags |= SCreature.CreatureFlags.StealthBroken;
			// stealth is broken for all players.
			screature.SCard.revealedStealth = sgame.AllPlayersRevealedFlags;
			SAbilities.TriggerAbilities( new SActivationContext( sgame, screature, Trigger.BreakStealth, screature ) );
			(stealthedCreatures ?? (stealthedCreatures = new List<SCreature>())).Add( screature );
		}

		/// <summary>The defenders' values are taken at the start of the combat; a defender with stealth is revealed.</summary>
		static void resolveCombatPrepareDefenders( SGame sgame, ref CombatContext context, ref List<SCreature> stealthedCreatures )
		{
			for ( int i = 0; i < context.defenders.Length; i++ )
			{
				context.defenders[i].Initialize();
				tryRevealCreatureStealth( sgame, context.defenders[i].Defender, ref stealthedCreatures );
			}
			if ( context.attacker != null )
			{
				context.attackerBaseHealth = context.attacker.BaseHealth;
				context.attackerTemporaryHealth = context.attacker.TemporaryHealth;
			}
			context.attackingPlayerHealth = context.attackingPlayer.CurHealth;
			// a defending team with no primary player counts 0 health.
			context.defendingPlayerHealth = context.defendingTeamPrimaryPlayer != null ? context.defendingTeamPrimaryPlayer.CurHealth : 0;
		}

		/// <summary>A creature attacks the player across its lane: its power is dealt to the player.</summary>
		static string ResolveAttackPlayer( SGame sgame, SPlayer attPlayer, SCreature attacker, ActionTarget target, Presentation presentation )
		{
			SPlayer defPlayer = GetTargetPlayer( sgame, target );
			if ( defPlayer == null || defPlayer.TeamIndex == attPlayer.TeamIndex )
			{
				return "invalid Attack action: invalid defending player";
			}
			// a negative index means the attacker's own lane.
			int lane = target.index >= 0 ? target.index : attacker.Lane;
			if ( !attacker.CanAttackPlayerThroughLane( sgame, defPlayer.TeamIndex, lane ) )
			{
				return "invalid Attack action: attacker cannot reach the player";
			}
			// the attack action is spent and the stealth broken before the flags and actions below
			// are taken for the board, so the board shows them as the attack leaves them.
			attacker.ConsumeAttackAction();
			List<SCreature> stealthed = null;
			tryRevealCreatureStealth( sgame, attacker, ref stealthed );
			if ( presentation.IsActive )
			{
				// the attacker strikes at the player across the lane, its actions and flags as the attack leaves them
				IID attackerIid = attacker.Iid;
				// this power is the one shown on the board, taken before the pre-combat triggers
				// run; the damage dealt below is worked out again after them, so the two can
				// differ.
				int defenderIndex = defPlayer.Index, power = attacker.Attack + GetFocus( attacker, lane );
				var flags = attacker.flags;
				ushort standardActions = attacker.StandardActions, moveActions = attacker.MoveActions;
				float attackLength = Combat.GetAttackPlayerTime( power );
				presentation.Sequence( attackerIid, PresentationChannel.All, 0f, attackLength, () =>
				{
					Creature attacking = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( attackerIid );
					if ( attacking != null )
					{
						Combat.BeginAttackPlayer( attacking, GameController.GetPlayer( defenderIndex ), power, lane );
						attacking.Flags = flags;
						attacking.StandardActions = standardActions;
						attacking.MoveActions = moveActions;
						attacking.Controller?.UpdateCreatureActionIndicators();
					}
				} );
				// the board's time moves past the attack, so the end of the attack animation and
				// whatever the triggers show come after it.
				presentation.SetCurrentTime( attackLength );
				int line = attacker.GetLaneLine();
				presentation.Sequence( attackerIid, PresentationChannel.All, 0f, 0f, () =>
				{
					Creature attacking = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( attackerIid );
					Player defending = GameController.GetPlayer( defenderIndex );
					if ( attacking != null && defending != null )
					{
						attacking.EndAttackPlayerAnimation( defending.Team.Lanes.Get( lane ), power, line );
					}
				} );
			}
			SAbilities.TriggerAbilities( new SActivationContext( sgame, attacker, Trigger.PreCombatAttack, defPlayer, attacker.Lane, lane ) );
			// the pre-combat triggers resolve before any damage, and an attacker they kill deals
			// none and fires no post-combat triggers; its attack action is spent all the same.
			ProcessTriggerQueue( sgame, false );
			if ( attacker.IsAlive )
			{
				int damage = attacker.Attack + GetFocus( attacker, lane );
				// the player may take less than the damage; life steal heals only what was dealt.
				int dealt = defPlayer.TakeDamage( damage );
				// shown on the defending team's primary player, whose health its players share (2v2), as an overrun's is
				dealCombatDamageToPlayer( presentation, defPlayer.PrimaryPlayer, defPlayer.CurHealth, -dealt, null, 0f );
				if ( dealt > 0 )
				{
					if ( attacker.HasEffectFlag( CardEffectFlag.LifeSteal ) || attacker.HasEffectFlag( CardEffectFlag.LifeLink ) )
					{
						attPlayer.Heal( dealt );
					}
					SAbilities.TriggerAbilities( new SActivationContext( sgame, attacker, Trigger.DealCombatDamageToPlayer, defPlayer ) );
				}
				SAbilities.TriggerAbilities( new SActivationContext( sgame, attacker, Trigger.PostCombatAttack, defPlayer ) );
			}
			cancelSoftEndTurn( sgame, attPlayer, presentation );
			return null;
		}

		public partial struct CombatContext
		{
			/// <summary>
			/// The strikes: the attacker and each defender deal their power to each other (first strike before the others; a
			/// defender that does not strike back deals none); the excess of an overrun attacker goes to the defending player.
			/// </summary>
			public void ResolveCombat()
			{
				if ( attacker == null || !attacker.IsAlive )
				{
					return;
				}
				using var presentation = Presentation.Build( sgame, "GameSimulator.ResolveCombat" );
				bool defendersStrike = !attacker.HasEffectFlag( CardEffectFlag.DefenderDoesntStrike );
				bool attackerFirst = attacker.HasEffectFlag( CardEffectFlag.FirstStrike );
				// with double strike the attacker strikes twice, but the defenders strike back
				// only in the first round (counter is 0 after it), and the rounds stop once the
				// attacker is dead.
				int rounds = attacker.DoubleStrike ? 2 : 1;
				for ( int round = 0; round < rounds && attacker.IsAlive; round++ )
				{
					for ( int i = 0; i < defenders.Length; i++ )
					{
						SCreature defender = defenders[i].Defender;
						if ( defender == null || !defender.IsAlive )
						{
							continue;
						}
						bool defenderFirst = defender.HasEffectFlag( CardEffectFlag.FirstStrike );
						// the attack is worked out again for each defender and each round, so
						// changes from earlier strikes (an ability fired by a kill, say) count for
						// the next ones.
						int attack = attacker.Attack + GetFocus( attacker, primaryLaneIndex ) + attacker.GetCachedValue( CardEffect.EffectCache.Slayer );
						int counter = defendersStrike && round == 0 ? defender.Attack + GetFocus( defender, attackerLaneIndex ) + defender.GetCachedValue( CardEffect.EffectCache.Slayer ) : 0;
						int healthBefore = defender.CurHealth;
						// a first striker strikes alone first and its target strikes back only if
						// it still has health; when both or neither have first strike, both
						// strikes land whatever the first one did.
						if ( attackerFirst && !defenderFirst )
						{
							strike( presentation, attacker, defender, attack, ref defenders[i] );
							if ( defender.CurHealth > 0 )
							{
								strike( presentation, defender, attacker, counter, ref defenders[i] );
							}
						}
						else if ( defenderFirst && !attackerFirst )
						{
							strike( presentation, defender, attacker, counter, ref defenders[i] );
							if ( attacker.CurHealth > 0 )
							{
								strike( presentation, attacker, defender, attack, ref defenders[i] );
							}
						}
						else
						{
							strike( presentation, attacker, defender, attack, ref defenders[i] );
							strike( presentation, defender, attacker, counter, ref defenders[i] );
						}
						if ( attacker.HasEffectFlag( CardEffectFlag.Overrun ) && defender.CurHealth <= 0 )
						{
							// the excess is the part of the strike the defender's health did not
							// absorb: a strike of 5 on a defender at 3 health adds 2, and a
							// defender already at 0 or below adds the whole 5. healthBefore is
							// taken before either strike of the pair, so a defender that struck
							// first and was hurt in return still counts from its health at the
							// start.
							overrunDamage += Math.Max( 0, attack - Math.Max( 0, healthBefore ) );
						}
					}
				}
				// the overrun excess builds up over every defender and every round and is dealt
				// once, to the defending team's primary player; with no primary player it is not
				// dealt.
				if ( overrunDamage > 0 && defendingTeamPrimaryPlayer != null )
				{
					int dealt = defendingTeamPrimaryPlayer.TakeDamage( overrunDamage );
					dealCombatDamageToPlayer( presentation, defendingTeamPrimaryPlayer, defendingTeamPrimaryPlayer.CurHealth, -dealt, null, 0f, true );
					SAbilities.TriggerAbilities( new SActivationContext( sgame, attacker, Trigger.DealCombatDamageToPlayer, defendingTeamPrimaryPlayer ) );
				}
				presentCombatEnd( presentation );
				// the post-combat triggers fire for every defender, alive or dead, and for the
				// attacker against each.
				foreach ( var defender in defenders )
				{
					if ( defender.Defender != null )
					{
						SAbilities.TriggerAbilities( new SActivationContext( sgame, defender.Defender, Trigger.PostCombatDefend, attacker ) );
						SAbilities.TriggerAbilities( new SActivationContext( sgame, attacker, Trigger.PostCombatAttack, defender.Defender ) );
					}
				}
			}

			/// <summary>The creatures that live through the combat unwind from it on the board and are idle again.</summary>
			void presentCombatEnd( Presentation presentation )
			{
				// the board unwinds the combat against the first defender only.
				if ( !presentation.IsActive || defenders.Length == 0 || defenders[0].Defender == null )
				{
					return;
				}
				int power = PresentationAttack + PresentationAttackModifier, attackerLane = attacker.Lane, defenderLane = defenders[0].LaneIndex;
				int attackerLine = attacker.GetLaneLine();
				IID attackerIid = attacker.Iid, defenderIid = defenders[0].Defender.Iid;
				if ( attacker.CurHealth > 0 )
				{
					presentation.Sequence( attackerIid, PresentationChannel.All, 0f, 0f, () =>
					{
						Creature attacking = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( attackerIid );
						Creature defending = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( defenderIid );
						if ( attacking != null && defending != null )
						{
							attacking.EndAttackCreatureAnimation( defending, attackerLane, defenderLane, power, attackerLine );
						}
					} );
				}
				foreach ( var defender in defenders )
				{
					if ( defender.Defender != null && defender.Defender.CurHealth > 0 )
					{
						IID iid = defender.Defender.Iid;
						int line = defender.Defender.GetLaneLine();
						presentation.Sequence( iid, PresentationChannel.All, 0f, 0f, () =>
						{
							Creature attacking = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( attackerIid );
							Creature defending = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( iid );
							if ( attacking != null && defending != null )
							{
								defending.DefendAnimationEnd( attacking.lane, power, line );
							}
						} );
					}
				}
			}

			void strike( Presentation presentation, SCreature striker, SCreature struck, int amount, ref DefenderContext defender )
			{
				// a strike of 0 or less does nothing and fires no triggers.
				if ( amount <= 0 )
				{
					return;
				}
				int dealt = struck.TakeDamage( amount );
				if ( striker.HasEffectFlag( CardEffectFlag.DeathTouch ) && dealt > 0 )
				{
					// death touch raises the damage to at least the creature's max health.
					struck.damage = Math.Max( struck.damage, struck.MaxHealth );
				}
				// a strike on the attacker counts as damage this defender dealt; a strike on the
				// defender counts as damage it took, and ReceivedLethalDamage keeps the result of
				// the last one.
				if ( struck == attacker )
				{
					defender.DamageDealtThisRound += dealt;
				}
				else
				{
					defender.DamageTakenThisRound += dealt;
					defender.ReceivedLethalDamage = struck.CurHealth <= 0;
				}
				bool lifeSteal = striker.HasEffectFlag( CardEffectFlag.LifeSteal ) || striker.HasEffectFlag( CardEffectFlag.LifeLink );
				// amount - dealt is what the struck creature did not take: a strike of 4 that
				// deals 1 shows 3.
				dealCombatDamageToCreature( sgame, presentation, struck, striker, struck.CurHealth, -dealt, dealt, amount - dealt, lifeSteal ? dealt : 0, 0f );
				if ( dealt > 0 )
				{
					if ( lifeSteal )
					{
						sgame.GetPlayer( striker.PlayerIdx ).Heal( dealt );
					}
					SAbilities.TriggerAbilities( new SActivationContext( sgame, striker, Trigger.DealCombatDamageToCreature, struck ) );
					SAbilities.TriggerAbilities( new SActivationContext( sgame, struck, Trigger.TakeCombatDamage, striker ) );
					// a kill fires only from a strike that dealt damage.
					if ( struck.CurHealth <= 0 )
					{
						SAbilities.TriggerAbilities( new SActivationContext( sgame, striker, Trigger.CombatKill, struck ) );
					}
				}
			}
		}
	}
}
