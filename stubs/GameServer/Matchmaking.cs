// The game server's stand-in (not the real server rebuilt): matchmaking for the multiplayer games (casual, ranked). A
// player who enters a queue is matched with another player waiting in it for the same kind of game, or, with no other
// player on this machine, with the AI when the player allows it; a two-headed giant (TwoHG) match takes the four players
// waiting in its queue, or those waiting when each allows the AI. The match is put on deck, and once its players have
// accepted it, its game starts, set up in the plainest way from the first commit's pieces (GameSetup's mode, seat count
// and turn time for its match type): each player's seat with its deck in the player's place, and in each seat left an AI
// player (BaseGameMode.PickMob/GetMobPlayerSetup) that the server plays (it controls itself).
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		private const long OnDeckExpiration = 30000;

		private readonly List<QueueEntry> queue = new List<QueueEntry>();
		private readonly Dictionary<DBID, Match> onDeck = new Dictionary<DBID, Match>();

		/// <summary>A player waiting in a queue: the kind of game, the deck and whom the player accepts to be matched with.</summary>
		private class QueueEntry
		{
			public Account Account;
			public DBID SessionId;
			public MatchType MatchType;
			public DBID DeckId;
			public MatchFlags Flags;
			public ulong Token;
			/// <summary>The player's place in the game (the index of its seat).</summary>
			public int Seat;
		}

		/// <summary>A match on deck: its game's id, its players and those of them who accepted it.</summary>
		private class Match
		{
			public DBID GameId;
			public MatchType MatchType;
			/// <summary>The challenge whose game it is (invalid for a queue's match).</summary>
			public DBID MatchGroupId;
			public List<QueueEntry> Entries;
			public readonly HashSet<Account> Ready = new HashSet<Account>();
		}

		private void registerMatchmaking()
		{
			On<EnterMatchmakingQueue_ClFe>(enterQueue);
			On<CancelMatchmakingQueue_ClFe>((session, request) => queue.RemoveAll(entry => entry.SessionId == request.MatchSessionId && entry.Account == session.Account));
			On<MatchOnDeck_ClFe>(matchOnDeck);
		}

		private void enterQueue(Session session, EnterMatchmakingQueue_ClFe request)
		{
			queue.RemoveAll(waiting => waiting.Account == session.Account);
			var entry = new QueueEntry { Account = session.Account, SessionId = DBID.Generate(DBID.Class.Other), MatchType = request.MatchType, DeckId = request.DeckId, Flags = request.MatchFlags, Token = request.Token };
			session.Reply(request, new EnterMatchmakingQueue_FeCl(0, entry.SessionId, entry.MatchType, 0, entry.DeckId));
			if (entry.MatchType == MatchType.Ranked && !Ranking.HasRanking(session.Account.Data.Ranking, currentSeason.Index))
			{
				session.Send(joinLeague(session.Account));
			}
			QueueEntry other = queue.Find(waiting => waiting.MatchType == entry.MatchType);
			queue.Add(entry);
			if (entry.MatchType == MatchType.TwoHG)
			{
				// the players waiting take the places in the order they came: the first two face each other, the next are
				// their allies
				List<QueueEntry> waiting = queue.FindAll(w => w.MatchType == MatchType.TwoHG);
				if (waiting.Count == 4 || waiting.TrueForAll(w => (w.Flags & MatchFlags.AllowAi) != 0))
				{
					putOnDeck(DBID.Invalid, waiting.ToArray(), new[] { 0, 2, 1, 3 });
				}
			}
			else if (other != null)
			{
				putOnDeck(other, entry);
			}
			else if ((entry.Flags & MatchFlags.AllowAi) != 0)
			{
				putOnDeck(entry);
			}
		}

		// A challenge's game: its two players, queued with no session of the queue's, each with their equipped deck, in
		// the places given.
		private void putChallengeOnDeck(MatchType matchType, DBID matchGroupId, Account[] players, int[] seats)
		{
			putOnDeck(matchGroupId, players.Select(player => new QueueEntry { Account = player, MatchType = matchType, DeckId = player.Data.EquippedDeckId }).ToArray(), seats);
		}

		private void putOnDeck(params QueueEntry[] entries)
		{
			putOnDeck(DBID.Invalid, entries, Enumerable.Range(0, entries.Length).ToArray());
		}

		private void putOnDeck(DBID matchGroupId, QueueEntry[] entries, int[] seats)
		{
			var match = new Match { GameId = DBID.Generate(DBID.Class.Game), MatchType = entries[0].MatchType, MatchGroupId = matchGroupId, Entries = entries.ToList() };
			queue.RemoveAll(match.Entries.Contains);
			onDeck[match.GameId] = match;
			for (int i = 0; i < entries.Length; i++)
			{
				entries[i].Seat = seats[i];
				entries[i].Account.Session?.Send(new MatchOnDeck_FeCl(entries[i].Token, entries[i].SessionId, match.GameId, match.MatchType, seatCount(match.MatchType), OnDeckExpiration, true));
			}
		}

		// A ranked game is a versus game whose players play for rank points.
		private static MatchType gameMatchType(MatchType matchType)
		{
			return matchType == MatchType.Ranked ? MatchType.Versus : matchType;
		}

		private static int seatCount(MatchType matchType)
		{
			return GameSetup.GetPlayerCountFromMatchType(gameMatchType(matchType));
		}

		// A player accepts the match on deck (its game starts when all have) or declines it (the others wait in the queue again).
		private void matchOnDeck(Session session, MatchOnDeck_ClFe request)
		{
			Match match;
			if (!onDeck.TryGetValue(request.GameId, out match) || !match.Entries.Exists(entry => entry.Account == session.Account))
			{
				return;
			}
			if (!request.Ready)
			{
				onDeck.Remove(match.GameId);
				foreach (QueueEntry entry in match.Entries.Where(entry => entry.Account != session.Account))
				{
					entry.Account.Session?.Send(new MatchOnDeckUpdate_FeCl { GameId = match.GameId, ReturnToQueue = true });
					queue.Add(entry);
				}
				return;
			}
			match.Ready.Add(session.Account);
			foreach (QueueEntry entry in match.Entries)
			{
				int seats = seatCount(match.MatchType);
				entry.Account.Session?.Send(new MatchOnDeckUpdate_FeCl { GameId = match.GameId, PlayerTotal = seats, ReadyCount = match.Ready.Count + seats - match.Entries.Count });
			}
			if (match.Ready.Count == match.Entries.Count)
			{
				onDeck.Remove(match.GameId);
				startMatch(match);
			}
		}

		private void startMatch(Match match)
		{
			MatchType matchType = gameMatchType(match.MatchType);
			var setup = new GameSetup(match.GameId, 1 + rng.GenerateUint(uint.MaxValue - 1), matchType, GameSetup.GetGameModeFromMatchType(matchType));
			var seats = new PlayerSetup[seatCount(match.MatchType)];
			foreach (QueueEntry entry in match.Entries)
			{
				PlayerData data = entry.Account.Data;
				PlayerSetup seat = GameModes.PlayerSeat(data, match.MatchType == MatchType.Arena ? beginArenaBout(data, match.GameId) : data.DeckList.Get(entry.DeckId), match.MatchType);
				if (data.Ranking != null && data.Ranking.Data.Count > 0)
				{
					seat.RP = data.Ranking.Data[0].RP;
					seat.MMR = data.Ranking.MMR;
				}
				seat.MatchGroupId = match.MatchGroupId;
				seat.TurnTime = setup.GetPlayerTurnTimer(seat, match.MatchType == MatchType.Ranked, seats.Length > match.Entries.Count);
				seats[entry.Seat] = seat;
			}
			PlayerData first = match.Entries[0].Account.Data;
			for (int index = 0; index < seats.Length; index++)
			{
				if (seats[index] == null)
				{
					MobSelector.MobEntry mob = BaseGameMode.PickMob(rng, first.Level);
					PlayerSetup ai = BaseGameMode.GetMobPlayerSetup(first.AccountId, index, first.Difficulty, mob.MobData, mob.Deck, Localization.Get(MTSingleton<Localization>.Instance.language, mob.MobData.NameKey));
					ai.controller = ai.id;
					ai.MatchType = match.MatchType;
					seats[index] = ai;
				}
			}
			setup.players.AddRange(seats);
			if (match.MatchGroupId.IsValid)
			{
				endChallenge(match.MatchGroupId);
			}
			Game game = startGame(setup, match.Entries.Select(entry => entry.Account).ToArray());
			foreach (Account account in game.Players)
			{
				account.Session?.Send(new StartMultiplayerGame_FeCl { AccountId = account.Data.AccountId, GameSetup = setup });
			}
			playServerSeats(game);
		}
	}
}
