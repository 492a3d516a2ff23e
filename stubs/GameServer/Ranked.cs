// The game server's stand-in (not the real server rebuilt): ranked play. The season is the game's own (SeasonsDb.json,
// through WorldDatabase's SeasonDatabase), with a league for each tier; a player is placed in the league of its tier
// (Ranking.JoinLeague) when it first queues for a ranked game or asks to join; a ranked game's rank points
// (Ranked.GetRpReward, GetMmrReward) and its win or loss go into the player's ranking, and a league's ladder is the
// accounts in it, best first.
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		/// <summary>The season's data does not change while the stand-in runs.</summary>
		private const uint SeasonSequence = 1;

		/// <summary>Counts the changes of the leagues' ladders (a client asks again for a league it has an older one of).</summary>
		private uint ladderSequence = 1;

		private void registerRanked()
		{
			On<GetRankedInfo_ClFe>(getRankedInfo);
			On<JoinLeague_ClFe>((session, request) => session.Reply(request, joinLeague(session.Account)));
		}

		private static SeasonData currentSeason => MTSingleton<WorldDatabase>.Instance.seasondb.GetCurrent();

		private static string leagueName(RankTier tier)
		{
			return Ranking.GetTierName(tier) + " 1";
		}

		private void getRankedInfo(Session session, GetRankedInfo_ClFe request)
		{
			SeasonData season = currentSeason;
			var reply = new GetRankedInfo_FeCl { LeagueId = request.LeagueId, SequenceId = request.LeagueId.IsValid ? ladderSequence : SeasonSequence };
			if (!request.LeagueId.IsValid && request.SeasonSequenceId != SeasonSequence)
			{
				var info = new SeasonInfo { Index = season.Index, Name = season.Name, Start = season.Start, End = season.End, Welcome = Localization.Get(MTSingleton<Localization>.Instance.language, "SeasonWelcome") };
				for (RankTier tier = RankTier.Bronze; tier <= RankTier.Mythril; tier++)
				{
					DBID league = SeasonInfo.MakeLeagueDbid(season.Index, tier, 0);
					info.Tiers[tier] = new SeasonInfo.TierInfo { Leagues = { [league] = new SeasonInfo.League { Index = 0, Dbid = league, Name = leagueName(tier) } } };
				}
				reply.Data = Json.Write(info, JsonFlags);
			}
			else if (request.LeagueId.IsValid && request.LeagueSequenceId != ladderSequence)
			{
				var league = new LeagueInfo { Dbid = request.LeagueId, Tier = SeasonInfo.GetTierFromLeagueDbid(request.LeagueId) };
				foreach (PlayerData data in accounts.Values.Select(account => account.Data).Where(data => data.Ranking != null && data.Ranking.GetLeague(season.Index) == request.LeagueId))
				{
					Ranking.Node node = data.Ranking.Data[0];
					league.Ladder.Add(new LeagueInfo.LadderEntry { Id = data.AccountId, Name = data.Name, Pic = data.Portrait, RP = node.RP, Prev = node.RP, Peak = node.HighestRP, W = node.W, L = node.L, T = node.T });
				}
				league.Ladder.Sort((a, b) => b.RP.CompareTo(a.RP));
				// the player's ranked games in the league
				MatchHistory history = session.Account.Data.MatchHistory;
				foreach (MatchEntry match in history != null && history.Matches != null ? history.Matches.Where(match => match.MatchType == MatchType.Ranked) : Enumerable.Empty<MatchEntry>())
				{
					league.Matches.Add(new RnkMatchEntry(match.GameId) { Players = match.Players, Result = match.Result, Time = match.Time });
				}
				reply.Data = Json.Write(league, JsonFlags);
			}
			session.Reply(request, reply);
		}

		// The player enters the league of its tier this season (its rank points are kept).
		private JoinLeague_FeCl joinLeague(Account account)
		{
			PlayerData data = account.Data;
			int season = currentSeason.Index;
			Ranking ranking = data.Ranking ?? (data.Ranking = new Ranking());
			int rp = ranking.HasRanking(season) ? ranking.Data[0].RP : 0;
			RankTier tier = Ranking.GetRankTierFromRP(rp);
			DBID league = SeasonInfo.MakeLeagueDbid(season, tier, 0);
			ranking.JoinLeague(season, league, leagueName(tier), rp);
			++ladderSequence;
			return new JoinLeague_FeCl { Season = season, League = league, Name = leagueName(tier), RP = rp };
		}

		// A ranked game's rank points for the player, and its win, loss or tie in its ranking.
		private Rewards rankedRewards(Account account, SGame sgame)
		{
			int seat = sgame.GetPlayer(account.Data.AccountId);
			SPlayer player = sgame.GetPlayer(seat);
			Ranking.Node node = account.Data.Ranking.Data[0];
			node.W += player.IsWinner ? 1 : 0;
			node.L += player.IsLoser ? 1 : 0;
			node.T += player.IsWinner || player.IsLoser ? 0 : 1;
			++ladderSequence;
			return Rewards.Merge(Ranked.GetRpReward(serverSettings, sgame, player), Ranked.GetMmrReward(serverSettings, sgame, player));
		}
	}
}
