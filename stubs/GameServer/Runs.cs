// The game server's stand-in (not the real server rebuilt): the Arena and Gauntlet runs. Each account keeps its
// ArenaState and GauntletState (the Gauntlet's level kept from run to run), moved with the shared code's own methods
// (Begin, SetDeck, HandleNextBout, HandleBoutResult, Complete, CompleteLevel, GetRewards, GetFinalRewards). What no
// shared code does is done here in the plainest way with the first commit's pieces: a draft's options are drawn from the
// draft parameters' card pool of the round (CardPool.GenerateOptions) and a pick goes into the run through
// SDraft.HandlePickResponse; an arena bout is a match of the queue (against the AI when no other arena player waits); a
// Gauntlet bout is set up as a practice game is, against a mob of GauntletMobDb.json whose AI the client plays. A bout
// left under way (the program closed during it) is resumed where it stands by the Gauntlet's Continue and the Arena's Next.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		// The draft parameters' card pools by DraftPool, which the shared code keeps to itself.
		private static readonly FieldInfo cardPools = typeof(SDraftParameters).GetField("cardPools", BindingFlags.NonPublic | BindingFlags.Instance);

		// The game modes' pieces that the runs use.
		private class RunModes : BaseGameMode
		{
			public static Deck MobDeck(IRng rng, MobData mob) => selectMobDeck(rng, mob);
		}

		private void registerRuns()
		{
			On<GetArenaState_ClFe>((session, request) => session.Reply(request, new GetArenaState_FeCl { ArenaState = arenaOf(session.Account) }));
			On<ArenaAction_ClFe>(arenaAction);
			On<ArenaActionSendDeck_ClFe>((session, request) =>
			{
				PlayerData data = session.Account.Data;
				ArenaState arena = arenaOf(session.Account);
				string error = arena.CanEditDeck ? arena.SetDeck(request.Cards, request.PlayerModifiers, request.Name, request.Art, request.Cardback, data.UnlockedCardbacks) : "ErrorNoRun";
				session.Reply(request, new ArenaAction_FeCl { Action = ArenaState.EAction.Deck, Value = error == null ? 1 : 0 });
			});
			On<GetGauntletState_ClFe>((session, request) => session.Reply(request, new GetGauntletState_FeCl { GauntletState = gauntletOf(session.Account) }));
			On<GauntletAction_ClFe>(gauntletAction);
			On<GauntletActionSendDeck_ClFe>((session, request) =>
			{
				PlayerData data = session.Account.Data;
				GauntletState gauntlet = gauntletOf(session.Account);
				bool editable = gauntlet.State == GauntletState.EState.Drafting || gauntlet.State == GauntletState.EState.OnDeck;
				string error = editable ? gauntlet.SetDeck(request.Cards, request.PlayerModifiers, request.Name, request.Art, request.Cardback, data.UnlockedCardbacks) : "ErrorNoRun";
				session.Reply(request, new GauntletAction_FeCl { Action = GauntletState.EAction.Deck, Value = error == null ? 1 : 0 });
			});
			On<DraftPick_ClFe>(draftPick);
		}

		private static ArenaState arenaOf(Account account)
		{
			return account.Data.ArenaState ?? (account.Data.ArenaState = new ArenaState());
		}

		private static GauntletState gauntletOf(Account account)
		{
			return account.Data.GauntletState ?? (account.Data.GauntletState = new GauntletState());
		}

		// A run begins, once its fee is paid (gold or mythril; the client told its currencies) and its state has begun: its
		// draft's first options are drawn, and the player is in the run. Null when begun, else why not.
		private static string beginRun(Session session, bool inProgress, bool gold, int fee, Func<SDraft> begin, PlayerDataStatusFlags inRun)
		{
			PlayerData data = session.Account.Data;
			if (inProgress || (gold ? data.Gold : data.Premium) < fee)
			{
				return inProgress ? "ErrorRunInProgress" : gold ? "NotEnoughGold" : "NotEnoughMythril";
			}
			session.Send(gold ? propertyChange(Property.Gold, data.Gold -= fee) : propertyChange(Property.Mythril, data.Premium -= fee));
			SDraft draft = begin();
			if (draft == null)
			{
				return "InternalError";
			}
			drawOptions(draft, "DraftParameters");
			data.SetFlag(inRun);
			return null;
		}

		// A run is over: its rewards go into the account and the player is no longer in it (the state is made anew by the
		// caller: the state's Reset would save a stand-alone client's player). What the client is told after the answer
		// that carries the rewards is returned (the caller adds the new state).
		private List<NetMessage> endRun(Session session, Rewards rewards, MatchType matchType, PlayerDataStatusFlags inRun)
		{
			var later = new List<NetMessage>();
			giveRewards(session.Account, rewards, matchType, matchType + "Rewards", later);
			session.Account.Data.SetFlag(inRun, false);
			return later;
		}

		private void arenaAction(Session session, ArenaAction_ClFe request)
		{
			PlayerData data = session.Account.Data;
			ArenaState arena = arenaOf(session.Account);
			GameSettings settings = serverSettings.GameSettings;
			NetMessage reply = null;
			List<NetMessage> later = null;
			string error = "ErrorInvalidAction";
			switch (request.Action)
			{
				case ArenaState.EAction.Start:
					bool gold = request.Value == 0;
					error = beginRun(session, arena.InProgress, gold, gold ? settings.ArenaEntryFeeGold : settings.ArenaEntryFeeMythril, () => arena.Begin(rng) ? arena.DraftState : null, PlayerDataStatusFlags.ArenaInProgress);
					reply = error == null ? new GetArenaState_FeCl { ArenaState = arena } : null;
					break;
				case ArenaState.EAction.Next when arena.IsReady && arena.Stage < 9:
					// a bout left under way (the program closed during it) goes on where it stands: its own game resumed
					if (boutUnderWay(session.Account, arena.Stages?[arena.Stage]?.Id ?? DBID.Invalid) is Game bout)
					{
						reply = resumed(bout);
						break;
					}
					// else the bout is a match of the arena's queue, with the AI when no other arena player waits
					enterQueue(session, new EnterMatchmakingQueue_ClFe(request.Token, MatchType.Arena, DBID.Invalid, MatchFlags.AllowAi));
					return;
				case ArenaState.EAction.CollectReward when arena.InProgress:
					Rewards rewards = (arena.State >= ArenaState.EState.BonusDraft ? arena.GetFinalRewards(serverSettings, data, rng) : null) ?? new Rewards();
					later = endRun(session, rewards, MatchType.Arena, PlayerDataStatusFlags.ArenaInProgress);
					data.ArenaState = new ArenaState();
					reply = new ArenaActionRewards_FeCl { Action = request.Action, Rewards = rewards };
					// after the rewards, the client is told that the run is over (its panel resets its run only once it has
					// shown them)
					later.Add(new GetArenaState_FeCl { ArenaState = data.ArenaState });
					break;
			}
			session.Reply(request, reply ?? new ErrorMessage(0, error));
			send(session, later);
		}

		/// <summary>
		/// An arena match starts (matchmaking's): the run's next bout is that game, its stage still to be played until its
		/// result (the client's ArenaPanel knows no stage in progress); the player plays the run's deck.
		/// </summary>
		private static Deck beginArenaBout(PlayerData data, DBID gameId)
		{
			ArenaState arena = data.ArenaState;
			arena.HandleNextBout(new ArenaState.ArenaStage(arena.Stage, gameId));
			return arena.Deck;
		}

		private void gauntletAction(Session session, GauntletAction_ClFe request)
		{
			PlayerData data = session.Account.Data;
			GauntletState gauntlet = gauntletOf(session.Account);
			NetMessage reply = null;
			List<NetMessage> later = null;
			string error = "ErrorInvalidAction";
			switch (request.Action)
			{
				case GauntletState.EAction.Start:
					// its fee is gold only
					error = beginRun(session, gauntlet.InProgress, true, request.Value == 0 ? serverSettings.GameSettings.GauntletEntryFeeGold : int.MaxValue,
						() => gauntlet.Begin(rng, false) ? gauntlet.DraftState : null, PlayerDataStatusFlags.GauntletInProgress);
					reply = error == null ? new GetGauntletState_FeCl { GauntletState = gauntlet } : null;
					break;
				case GauntletState.EAction.Next when gauntlet.State == GauntletState.EState.OnDeck && gauntlet.IsDeckValid:
					GameSetup setup = gauntletBout(data, gauntlet);
					var stage = setup != null ? new GauntletState.GauntletStage(gauntlet.Level, gauntlet.Stage, setup.id)
					{
						Name = setup.players[1].name,
						Art = setup.players[1].portrait,
						State = GauntletState.GauntletStage.EState.InProgress,
					} : null;
					error = "ErrorNoBout";
					if (stage != null && gauntlet.HandleNextBout(stage))
					{
						Game game = startGame(setup, session.Account);
						reply = new GauntletActionNextBout_FeCl { Action = request.Action, Value = gauntlet.Stage, GameSetup = game.SGame.GameSetup, Stage = stage };
					}
					break;
				case GauntletState.EAction.Continue when gauntlet.InCombat:
					// the bout left under way (the program closed during it) goes on where it stands: its own game resumed
					error = "ErrorNoBout";
					reply = boutUnderWay(session.Account, gauntlet.Stages[gauntlet.Stage].Id) is Game bout ? resumed(bout) : null;
					break;
				case GauntletState.EAction.CollectReward when gauntlet.State == GauntletState.EState.Complete || gauntlet.State == GauntletState.EState.OnDeck:
					Rewards rewards = gauntlet.GetFinalRewards(serverSettings, data, rng) ?? new Rewards();
					Rewards.Reward level = rewards.rewards.Find(reward => reward.type == Rewards.Type.GauntletLevel);
					if (level != null)
					{
						gauntlet.CompleteLevel(level.value.iValue, new DBID(level.value.ulValue));
					}
					later = endRun(session, rewards, MatchType.Gauntlet, PlayerDataStatusFlags.GauntletInProgress);
					// the level is kept for the next run
					data.GauntletState = new GauntletState { Level = gauntlet.Level };
					reply = new GauntletActionRewards_FeCl { Action = request.Action, Rewards = rewards };
					// after the rewards (from which the client completes its level), the run's end
					later.Add(new GetGauntletState_FeCl { GauntletState = data.GauntletState });
					break;
			}
			session.Reply(request, reply ?? new ErrorMessage(0, error));
			send(session, later);
		}

		// The account's game of a run's bout while it is under way; null once it is over or if there is none.
		private Game boutUnderWay(Account account, DBID gameId)
		{
			Game game;
			return games.TryGetValue(gameId, out game) && !game.SGame.IsGameOver && game.Players.Contains(account) ? game : null;
		}

		// A Gauntlet bout, set up as a practice game is: the run's deck against a mob of the run's level (GauntletMobDb.json)
		// whose AI the player's client plays, as in a brawl.
		private GameSetup gauntletBout(PlayerData data, GauntletState gauntlet)
		{
			List<MobData> mobs = MTSingleton<WorldDatabase>.Instance.GetGauntletMobs().data;
			List<MobData> ofLevel = mobs.FindAll(mob => mob.Level == gauntlet.Level);
			MobData mobData = (ofLevel.Count > 0 ? ofLevel : mobs).ElementAtOrDefault(rng.GenerateInt((ofLevel.Count > 0 ? ofLevel : mobs).Count));
			Deck mobDeck = mobData != null ? RunModes.MobDeck(rng, mobData) : null;
			if (mobDeck == null)
			{
				return null;
			}
			var setup = new GameSetup(DBID.Generate(DBID.Class.Game), 1 + rng.GenerateUint(uint.MaxValue - 1), MatchType.Gauntlet, GameMode.FreeForAll);
			setup.players.Add(GameModes.PlayerSeat(data, gauntlet.Deck, MatchType.Gauntlet));
			setup.players.Add(BaseGameMode.GetMobPlayerSetup(data.AccountId, 1, data.Difficulty, mobData, mobDeck, Localization.Get(MTSingleton<Localization>.Instance.language, mobData.NameKey)));
			setup.players[1].MatchType = MatchType.Gauntlet;
			return setup.players.Contains(null) ? null : setup;
		}

		/// <summary>
		/// A game is over (the games' concern calls this for each of its players, once the rewards are given): an arena
		/// bout's result goes into the run and is told to the player; a Gauntlet bout completes its stage, as the client
		/// completes it from the rewards (a last life lost on the first stage ends the run here: GauntletState.Complete
		/// would save a stand-alone client's player), and the run's state is told after the game's result (later): the
		/// client applies the result only while on that game's board, and a bout left or whose result came once the player
		/// had left the board would keep its lives and stage as they were.
		/// </summary>
		private static void runBoutOver(Account account, GameSetup setup, GameResultPlayer player, List<NetMessage> later)
		{
			PlayerData data = account.Data;
			ArenaState arena = data.ArenaState;
			GauntletState gauntlet = data.GauntletState;
			if (player.MatchType == MatchType.Arena && arena != null && arena.State == ArenaState.EState.OnDeck && arena.Stages?[arena.Stage]?.Id == setup.id)
			{
				ArenaState.ArenaStage stage = arena.Stages[arena.Stage];
				PlayerSetup opponent = setup.players.Find(seat => seat.id != data.AccountId);
				stage.Name = opponent?.name;
				stage.Art = opponent != null ? opponent.portrait : GUID.Invalid;
				stage.State = player.IsWinner ? ArenaState.ArenaStage.EState.Won : ArenaState.ArenaStage.EState.Lost;
				var result = new ArenaActionBoutResult_FeCl
				{
					Action = ArenaState.EAction.Result, Stage = stage, State = arena.State,
					Wins = arena.Wins + (player.IsWinner ? 1 : 0), Losses = arena.Losses + (player.IsLoser ? 1 : 0),
				};
				arena.HandleBoutResult(result);
				result.State = arena.State;
				account.Session?.Send(result);
			}
			else if (player.MatchType == MatchType.Gauntlet && gauntlet != null && gauntlet.InCombat && gauntlet.Stages[gauntlet.Stage].Id == setup.id)
			{
				if (player.IsLoser && gauntlet.Lives <= 1 && gauntlet.Stage == 0)
				{
					data.GauntletState = new GauntletState { Level = gauntlet.Level };
					data.SetFlag(PlayerDataStatusFlags.GauntletInProgress, false);
				}
				else
				{
					gauntlet.Complete(gauntlet.Stage, setup.id, player.IsWinner, player.IsLoser);
				}
				later.Add(new GetGauntletState_FeCl { GauntletState = data.GauntletState });
			}
		}

		/// <summary>
		/// A test's own call: the AI seats of the account's game concede it (the stand-in's AI plays on to the end; a
		/// concession goes through the game as the AI's own move would).
		/// </summary>
		public void AiConcedes(DBID accountId)
		{
			post(() =>
			{
				Game game = games.Values.FirstOrDefault(played => !played.SGame.IsGameOver && played.Players.Exists(account => account.Data.AccountId == accountId));
				SPlayer ai = game?.SGame.players.Find(seat => !game.Players.Exists(account => account.Data.AccountId == game.SGame.GameSetup.players[seat.Index].controller));
				if (ai != null)
				{
					play(game, ai.Index, new GameAction(GameAction.Type.Concede, ai.BuildActionTarget(), null, 0), 0);
				}
			});
		}

		// The draft's next options: cards of the round's pool (the draft parameters' CardPools, the last for the rounds
		// beyond), as many as the parameters offer at once, drawn by the pool for the run's collection.
		private static void drawOptions(SDraft draft, string parametersName)
		{
			SDraftParameters parameters = SDraftParameters.GetOrLoadFromResource(parametersName);
			DraftPool pool = parameters.CardPools[System.Math.Min(draft.Round, parameters.CardPools.Count - 1)];
			int count = pool >= DraftPool.Path ? parameters.ConcurrentRelicOptions : parameters.ConcurrentOptions;
			var byColour = new int[7];
			foreach (var card in draft.Collection)
			{
				byColour[(int)MTSingleton<CardDatabase>.Instance.GetCardData(card.Key, "Draft").burn]++;
			}
			object cardPool = ((IDictionary)cardPools.GetValue(parameters))[pool];
			var options = (List<CardData>)cardPool.GetType().GetMethod("GenerateOptions").Invoke(cardPool, new object[] { draft.rng, count, draft.Collection, byColour, null });
			draft.CurrentOptions = options?.Select(card => card.guid).ToList() ?? new List<GUID>();
			draft.CurrentPicks = 0;
		}

		// A pick of the options of the run drafting (the one that offers the card): it joins the run's cards, and once the
		// round's picks are made the next round's options are drawn, until the draft is done.
		private void draftPick(Session session, DraftPick_ClFe request)
		{
			PlayerData data = session.Account.Data;
			SDraft draft = new[] { data.ArenaState?.DraftState, data.GauntletState?.DraftState }.FirstOrDefault(run => optionOf(run, request) >= 0);
			var response = new DraftResponse { Round = request.Round, CurrentOptions = new List<GUID>() };
			if (draft == null)
			{
				response.Error = "ErrorInvalidPick";
				session.Reply(request, new DraftResponse_FeCl { Response = response });
				return;
			}
			int index = optionOf(draft, request);
			int picks = draft.ConcurrentPicks;
			draft.CurrentPicks |= 1u << index;
			response.PickedCard = request.CardGuid;
			draft.HandlePickResponse(response);
			if (draft.PickedCount >= picks)
			{
				++draft.Round;
				response.PickRoundDone = true;
				response.DraftDone = draft.Done;
				if (draft.Done)
				{
					draft.CurrentOptions = new List<GUID>();
					draft.CurrentPicks = 0;
				}
				else
				{
					drawOptions(draft, draft == data.GauntletState?.DraftState && data.GauntletState.Purple ? "DraftParametersPurple" : "DraftParameters");
				}
			}
			response.Round = draft.Round;
			response.TargetRounds = draft.TargetRounds;
			response.CurrentOptions = new List<GUID>(draft.CurrentOptions);
			response.CurrentPicks = draft.CurrentPicks;
			response.ConcurrentPicks = draft.CurrentOptions.Count > 0 ? draft.ConcurrentPicks : 0;
			response.Selections = draft.Collection;
			session.Reply(request, new DraftResponse_FeCl { Response = response });
		}

		// The option that the pick takes: the draft's, at the pick's round, of the card and not yet picked; -1 if none.
		private static int optionOf(SDraft draft, DraftPick_ClFe pick)
		{
			if (draft == null || draft.Done || draft.Round != pick.Round || draft.CurrentOptions == null)
			{
				return -1;
			}
			return Enumerable.Range(0, draft.CurrentOptions.Count).FirstOrDefault(i => draft.CurrentOptions[i] == pick.CardGuid && (draft.CurrentPicks & (1u << i)) == 0, -1);
		}
	}
}
