// The game server's stand-in (not the real server rebuilt): the games. A game is set up by the first commit's own
// builders and played on the server's side with the project's own simulation (GameSimulator on an SGame of its own):
// each action that a client sends is validated and applied there, a refused one answered with the game's record to
// resync from; a seat whose controller is no signed-in player is played by the AI that its setup names (AI.Create),
// its moves sent to the players; when the game is over, its result carries each player's rewards (BaseGameMode.GetRewards),
// which go into the player's account (SRewardsController).
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private readonly Dictionary<DBID, Game> games = new Dictionary<DBID, Game>();
		private readonly Rng rng = new Rng(Rng.GetClockSeed());

		private static IServerSettings serverSettings => MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings;

		/// <summary>A game on the server: its state, the moves played, and the signed-in players in it.</summary>
		private class Game
		{
			public SGame SGame;
			/// <summary>The game as it began, for a replay.</summary>
			public SGame Begun;
			public readonly GameHistory History = new GameHistory();
			public readonly List<Account> Players = new List<Account>();

			public GameRecord Record => new GameRecord { GameState = SGame.Clone(false), History = History.Clone() };
		}

		// The game modes' set-up of a seat for a signed-in player, which the server's builders leave to their callers.
		private class GameModes : BaseGameMode
		{
			public static PlayerSetup PlayerSeat(PlayerData data, Deck deck, MatchType matchType)
			{
				var seat = new PlayerSetup { id = data.AccountId, name = data.Name, portrait = data.Portrait, Level = data.Level, MatchType = matchType, deckId = deck.Dbid, cardback = deck.Cardback };
				seat.ConfigureDeck(deck);
				return initializePlayer(serverSettings.GameSettings, seat) ? seat : null;
			}
		}

		private void registerGames()
		{
			On<StartSinglePlayerGameMessage_ClFe>(startSinglePlayerGame);
			On<EnterGameMessage>((session, entered) => XDebug.Log("GameServer: {0} entered game {1}", session.Account.Data.AccountId, entered.GameId));
			On<GameActionMessage>(gameAction);
			On<ExitGameMessage_ClFe>(exitGame);
			On<ResumeGameMessage_ClFe>(resumeGame);
			On<GetMatchHistoryMessage_ClFe>((session, request) => session.Reply(request, new GetMatchHistoryMessage_FeCl { Account = request.Account,
				MatchHistory = accounts.TryGetValue(request.Account, out Account account) ? matchHistoryOf(account.Data) : null }));
			On<Replay_ClFe>(replay);
		}

		private void startSinglePlayerGame(Session session, StartSinglePlayerGameMessage_ClFe request)
		{
			PlayerData data = session.Account.Data;
			string locale = MTSingleton<Localization>.Instance.language;
			if (request.MatchType == MatchType.Puzzle)
			{
				// a puzzle is a game under way, from its file (Puzzles/), once the player has unlocked it
				PuzzleData puzzle = WorldDatabase.GetPuzzleData(request.MissionGuid);
				SGame sgame = puzzle != null && Puzzle.IsUnlocked(data.PuzzleProgress, puzzle.guid) ? Puzzle.BuildGame(rng, puzzle, data.AccountId, locale) : null;
				if (sgame == null)
				{
					session.Reply(request, new ErrorMessage(0, "ErrorCannotStartGame"));
					return;
				}
				sgame.IsSimulation = true;
				endGamesReplaced(session.Account, true);
				startGame(sgame, session.Account);
				session.Reply(request, new StartSinglePlayerGameMessage_FeCl { AccountId = data.AccountId, Game = sgame.Clone(false) });
				return;
			}
			Deck deck = data.DeckList.Get(request.DeckId);
			GameSetup setup = null;
			if (deck != null && request.MatchType == MatchType.Practice)
			{
				// the practice opponent plays another of the player's decks
				Deck opponentDeck = data.DeckList.Get(request.OpponentDeckId);
				var opponent = new PlayerSetup { name = opponentDeck?.Name, deckId = request.OpponentDeckId };
				opponent.ConfigureDeck(opponentDeck);
				setup = Practice.BuildGameSetup(rng, serverSettings.GameSettings, GameModes.PlayerSeat(data, deck, MatchType.Practice), opponent, locale);
			}
			else if (deck != null && request.MatchType == MatchType.Brawl)
			{
				MobSelector.MobEntry mob = BaseGameMode.PickMob(rng, data.Level);
				setup = new GameSetup(DBID.Generate(DBID.Class.Game), 0, MatchType.Brawl, GameMode.FreeForAll);
				setup.players.Add(GameModes.PlayerSeat(data, deck, MatchType.Brawl));
				setup.players.Add(BaseGameMode.GetMobPlayerSetup(data.AccountId, 1, data.Difficulty, mob.MobData, mob.Deck, Localization.Get(locale, mob.MobData.NameKey)));
				setup.players[1].MatchType = MatchType.Brawl;
			}
			else if (request.MatchType == MatchType.Story)
			{
				setup = storySetup(data, request.MissionGuid, locale);
			}
			if (setup == null || setup.players.Contains(null))
			{
				session.Reply(request, new ErrorMessage(0, "ErrorCannotStartGame"));
				return;
			}
			// the game's generator is set here, so that the client's game and the server's draw alike
			setup.rngSeed = 1 + rng.GenerateUint(uint.MaxValue - 1);
			endGamesReplaced(session.Account, true);
			Game game = startGame(setup, session.Account);
			session.Reply(request, new StartSinglePlayerGameMessage_FeCl { AccountId = data.AccountId, GameSetup = game.SGame.GameSetup });
		}

		private Game startGame(GameSetup setup, params Account[] players)
		{
			return startGame(new SGame(setup, true), players);
		}

		// A game set up from its setup, or one under way (a puzzle's), begins on the server.
		private Game startGame(SGame sgame, params Account[] players)
		{
			GameSetup setup = sgame.GameSetup;
			foreach (Account account in players)
			{
				endGamesReplaced(account, false);
			}
			addDailyMissions(sgame, players);
			var game = new Game { SGame = sgame };
			game.Players.AddRange(players);
			GameSimulator.SetupGame(game.SGame, DBID.Invalid, true);
			game.Begun = game.SGame.Clone(false);
			GameSimulator.BeginGame(game.SGame);
			game.History.Init(0);
			games[setup.id] = game;
			foreach (Account account in players)
			{
				PlayerData data = account.Data;
				matchHistoryOf(data).EnterGame(setup, data.AccountId);
				data.SetFlag(PlayerDataStatusFlags.BrawlGameInProgress, setup.MatchType == MatchType.Brawl || data.GetFlag(PlayerDataStatusFlags.BrawlGameInProgress));
				data.SetFlag(PlayerDataStatusFlags.StoryGameInProgress, setup.MatchType == MatchType.Story || data.GetFlag(PlayerDataStatusFlags.StoryGameInProgress));
				data.InProgressGuid = setup.MatchType == MatchType.Story ? setup.MissionGuid : data.InProgressGuid;
			}
			XDebug.Log("GameServer: game {0} ({1}) begins", setup.id, setup.MatchType);
			return game;
		}

		// The account's match history: an empty one until its first game.
		private static MatchHistory matchHistoryOf(PlayerData data)
		{
			return data.MatchHistory ?? (data.MatchHistory = new MatchHistory(data.AccountId) { Matches = new List<MatchEntry>() });
		}

		private void gameAction(Session session, GameActionMessage request)
		{
			Game game;
			if (!games.TryGetValue(request.GameId, out game) || !game.Players.Contains(session.Account))
			{
				session.Reply(request, new ErrorMessage(0, "ErrorNoGame"));
				return;
			}
			string error = play(game, request.Player, request.Action, request.Token);
			if (error != null)
			{
				XDebug.Log("GameServer: game {0} refuses {1}: {2}", game.SGame.GameId, request.Action, error);
				// a client that applied the move itself (a single player game) resyncs from the server's game
				session.Reply(request, new GameErrorMessage_FeCl { GameId = game.SGame.GameId, Error = error, Index = request.Index, Player = request.Player, Action = request.Action,
					PreChecksum = request.PreChecksum, PostChecksum = request.PostChecksum, GameRecord = game.SGame.GameSetup.UseTrueClientServer ? null : game.Record, GameSyncCounter = request.GameSyncCounter });
				return;
			}
			playServerSeats(game);
		}

		// The seats that no player in the game controls play their AI's moves while they may act; one that has ended its
		// part of a team's turn (2v2) waits for the other player of its turn.
		private void playServerSeats(Game game)
		{
			SGame sgame = game.SGame;
			for (int moves = 0; moves < 1000 && !sgame.IsGameOver; moves++)
			{
				int seat = sgame.players.FindIndex(player => sgame.CanPerformAnyAction(player.Index) && !(player.EndTurnReady && sgame.CanPerformNormalTurnActions(player.Index))
					&& !game.Players.Exists(account => account.Data.AccountId == sgame.GameSetup.players[player.Index].controller));
				if (seat < 0)
				{
					return;
				}
				SAIBase ai = AI.Create(sgame, seat);
				ai.Think(1000, 0, CancellationToken.None);
				string error = ai.HasBestAction ? play(game, seat, ai.BestAction, 0) : "no action: " + ai.ThinkError;
				if (!XDebug.Verify(error == null, "GameServer: the AI of seat {0} in game {1}: {2}", seat, sgame.GameId, error))
				{
					return;
				}
			}
		}

		// Validates and applies a seat's action to the server's game and records it; in a game that the server decides
		// (a multiplayer game), each player is sent the move. Null when done, else why not.
		private string play(Game game, int playerIndex, GameAction action, ulong token)
		{
			SGame sgame = game.SGame;
			if (!sgame.IsValidPlayerIndex(playerIndex))
			{
				return "invalid player " + playerIndex;
			}
			uint preChecksum = sgame.Checksum(0);
			string error = GameSimulator.ValidateAction(sgame, playerIndex, action, out _, out uint postChecksum);
			if (error != null)
			{
				return error;
			}
			error = GameSimulator.ApplyAction(sgame, playerIndex, action, false);
			if (error != null)
			{
				return error;
			}
			game.History.Add(token, sgame.GameSetup.players[playerIndex].id, action, preChecksum, postChecksum, null, 0);
			if (sgame.GameSetup.UseTrueClientServer)
			{
				foreach (Account account in game.Players)
				{
					account.Session?.Send(new GameActionMessage_FeCl { GameId = sgame.GameId, Player = playerIndex, Index = game.History.Count - 1, Action = action, PreChecksum = preChecksum, PostChecksum = postChecksum });
				}
			}
			if (sgame.IsGameOver)
			{
				endGame(game);
			}
			return null;
		}

		// The result of the game to its players, each with the rewards of its mode.
		private void endGame(Game game)
		{
			SGame sgame = game.SGame;
			GameResult result = GameResult.Build(sgame);
			// what the client is told after the result, from which it applies its rewards itself
			var later = game.Players.ToDictionary(account => account, account => new List<NetMessage>());
			foreach (Account account in game.Players)
			{
				GameResultPlayer player = result.GetPlayerResult(account.Data.AccountId);
				player.Rewards = BaseGameMode.GetRewards(rng, sgame.GameSetup, serverSettings, System.DateTime.UtcNow, result, account.Data);
				if (player.MatchType == MatchType.Ranked)
				{
					player.Rewards = Rewards.Merge(player.Rewards, rankedRewards(account, sgame));
				}
				giveRewards(account, player.Rewards, player.MatchType, sgame.MatchType + " game", later[account]);
				progressDailyMissions(account, sgame);
				crucibleGameOver(account, sgame);
				account.Data.MatchHistory.RecordResult(result, player);
				account.Data.SetFlag(PlayerDataStatusFlags.BrawlGameInProgress, account.Data.GetFlag(PlayerDataStatusFlags.BrawlGameInProgress) && sgame.MatchType != MatchType.Brawl);
				account.Data.SetFlag(PlayerDataStatusFlags.StoryGameInProgress, account.Data.GetFlag(PlayerDataStatusFlags.StoryGameInProgress) && sgame.MatchType != MatchType.Story);
				if (sgame.MatchType == MatchType.Brawl || sgame.MatchType == MatchType.Story || sgame.MatchType == MatchType.Puzzle)
				{
					// the single player game that the client kept in progress is over (a reset of any other also ends the runs)
					account.Session?.Send(new ResetSaveStateMessage(0, sgame.MatchType));
				}
				runBoutOver(account, sgame.GameSetup, player, later[account]);
			}
			XDebug.Log("GameServer: game {0} is over, won by {1}", sgame.GameId, string.Join(", ", result.Players.Where(p => p.IsWinner).Select(p => p.Name)));
			foreach (Account account in game.Players)
			{
				account.Session?.Send(new GameResultMessage_FeCl { GameResult = result });
				send(account.Session, later[account]);
			}
		}

		// The player leaves the game: one in progress that the client can resume waits for it, another ends as the player's
		// concession; one over is kept for its replays.
		private void exitGame(Session session, ExitGameMessage_ClFe request)
		{
			Game game;
			if (games.TryGetValue(request.GameId, out game) && !resumable(game.SGame.MatchType))
			{
				concede(game, session.Account);
			}
			session.Reply(request, new ExitGameMessage_FeCl { AccountId = session.Account.Data.AccountId });
		}

		// The games that the client resumes, left with the escape menu's suspend: the brawl's and the story's (the brawl
		// panel's Continue and the story's ask for any with MatchType.None), a puzzle's. One waits until resumed or
		// replaced.
		private static bool resumable(MatchType matchType)
		{
			return matchType == MatchType.Brawl || matchType == MatchType.Story || matchType == MatchType.Puzzle;
		}

		// A new game begins for the player: the player's games in progress that the client cannot resume end as the
		// player's concession; with savedToo, the one that it could too (a single player game's start makes the client
		// forget its saved game: handleStartSinglePlayerGameMessage's resetSaveState).
		private void endGamesReplaced(Account account, bool savedToo)
		{
			foreach (Game game in games.Values.Where(g => g.Players.Contains(account) && !g.SGame.IsGameOver && (savedToo || !resumable(g.SGame.MatchType))).ToList())
			{
				concede(game, account);
			}
		}

		// The player's seat concedes the game in progress, as the escape menu's Concede does: the game ends with its result.
		private void concede(Game game, Account account)
		{
			int seat = game.SGame.GameSetup.players.FindIndex(player => player.id == account.Data.AccountId);
			if (seat >= 0 && !game.SGame.IsGameOver && game.Players.Contains(account))
			{
				XDebug.Log("GameServer: {0} concedes game {1} ({2}), left or replaced", account.Data.AccountId, game.SGame.GameId, game.SGame.MatchType);
				play(game, seat, new GameAction(GameAction.Type.Concede, game.SGame.players[seat].BuildActionTarget(), null, 0), 0);
			}
		}

		// The player's game in progress (of the match type, or any) goes on where it stood.
		private void resumeGame(Session session, ResumeGameMessage_ClFe request)
		{
			Game game = games.Values.FirstOrDefault(g => g.Players.Contains(session.Account) && !g.SGame.IsGameOver && resumable(g.SGame.MatchType)
				&& (request.MatchType == MatchType.None || g.SGame.MatchType == request.MatchType));
			if (game == null)
			{
				session.Reply(request, new ErrorMessage(0, "ErrorNoGameInProgress"));
				return;
			}
			session.Reply(request, resumed(game));
		}

		// The game to go on with where it stands: its record and its turn's time.
		private static ResumeGameMessage_FeCl resumed(Game game)
		{
			return new ResumeGameMessage_FeCl { GameRecord = game.Record, GameAuxInfo = new GameAuxInfo { Turn = game.SGame.turn }, PlayerGameAuxInfo = new PlayerGameAuxInfo(),
				TurnTimeOffset = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - game.History.BeginTime };
		}

		// A game played, to watch: the game as it began, and the moves played since (checked by the client as it replays them).
		private void replay(Session session, Replay_ClFe request)
		{
			Game game;
			if (!games.TryGetValue(request.GameId, out game))
			{
				session.Reply(request, new ErrorMessage(0, "ReplayError"));
				return;
			}
			var begun = new GameRecord { GameState = game.Begun, History = new GameHistory { BeginTime = game.History.BeginTime } };
			session.Reply(request, new Replay_FeCl { GameId = request.GameId, GameRecord = Json.Write(begun, JsonFlags), AdditionalHistory = game.History.history });
		}
	}
}
