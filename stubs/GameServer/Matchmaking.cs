// The game server's stand-in (not the real server rebuilt): matchmaking for the multiplayer games (casual, ranked). A
// player who enters a queue is matched with another player waiting in it for the same kind of game, or, with no other
// player on this machine, with the AI when the player allows it; the match is put on deck, and once its players have
// accepted it, its game starts, set up in the plainest way from the first commit's pieces: each player's seat with its
// deck, and an AI opponent (BaseGameMode.PickMob/GetMobPlayerSetup) that the server plays (it controls itself).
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
			if (other != null)
			{
				putOnDeck(other, entry);
			}
			else if ((entry.Flags & MatchFlags.AllowAi) != 0)
			{
				putOnDeck(entry);
			}
		}

		// A challenge's game: its two players, queued with no session of the queue's, each with their equipped deck.
		private void putChallengeOnDeck(MatchType matchType, DBID matchGroupId, params Account[] players)
		{
			putOnDeck(matchGroupId, players.Select(player => new QueueEntry { Account = player, MatchType = matchType, DeckId = player.Data.EquippedDeckId }).ToArray());
		}

		private void putOnDeck(params QueueEntry[] entries)
		{
			putOnDeck(DBID.Invalid, entries);
		}

		private void putOnDeck(DBID matchGroupId, QueueEntry[] entries)
		{
			var match = new Match { GameId = DBID.Generate(DBID.Class.Game), MatchType = entries[0].MatchType, MatchGroupId = matchGroupId, Entries = entries.ToList() };
			queue.RemoveAll(match.Entries.Contains);
			onDeck[match.GameId] = match;
			foreach (QueueEntry entry in entries)
			{
				entry.Account.Session?.Send(new MatchOnDeck_FeCl(entry.Token, entry.SessionId, match.GameId, match.MatchType, 2, OnDeckExpiration, true));
			}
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
				entry.Account.Session?.Send(new MatchOnDeckUpdate_FeCl { GameId = match.GameId, PlayerTotal = 2, ReadyCount = match.Ready.Count + 2 - match.Entries.Count });
			}
			if (match.Ready.Count == match.Entries.Count)
			{
				onDeck.Remove(match.GameId);
				startMatch(match);
			}
		}

		private void startMatch(Match match)
		{
			// a ranked game is a versus game whose players play for rank points
			var setup = new GameSetup(match.GameId, 1 + rng.GenerateUint(uint.MaxValue - 1), match.MatchType == MatchType.Ranked ? MatchType.Versus : match.MatchType, GameMode.FreeForAll);
			foreach (QueueEntry entry in match.Entries)
			{
				PlayerData data = entry.Account.Data;
				PlayerSetup seat = GameModes.PlayerSeat(data, match.MatchType == MatchType.Arena ? beginArenaBout(data, match.GameId) : data.DeckList.Get(entry.DeckId), match.MatchType);
				if (data.Ranking != null && data.Ranking.Data.Count > 0)
				{
					seat.RP = data.Ranking.Data[0].RP;
					seat.MMR = data.Ranking.MMR;
				}
				setup.players.Add(seat);
			}
			if (match.Entries.Count == 1)
			{
				PlayerData data = match.Entries[0].Account.Data;
				MobSelector.MobEntry mob = BaseGameMode.PickMob(rng, data.Level);
				PlayerSetup opponent = BaseGameMode.GetMobPlayerSetup(data.AccountId, 1, data.Difficulty, mob.MobData, mob.Deck, Localization.Get(MTSingleton<Localization>.Instance.language, mob.MobData.NameKey));
				opponent.controller = opponent.id;
				opponent.MatchType = match.MatchType;
				setup.players.Add(opponent);
			}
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
