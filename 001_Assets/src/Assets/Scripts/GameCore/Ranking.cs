using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player's ranked standing: one node per season played, the latest first (Data[0]), and the matchmaking rating.
	/// RP are kept in tenths of a point: each rank level spans RPPerLevel, each tier (Bronze to Mythril) LevelsPerTier
	/// levels; Mythril has no top.
	/// </summary>
	[Serializable]
	public class Ranking
	{
		public const int RPPerLevel = 1000;
		public const int LevelsPerTier = 5;

		[Serializable]
		public class Node
		{
			public int Season;
			public DBID League;
			public string LeagueName;
			public DBID Deck;
			public int RP;
			public int HighestRP;
			public int W;
			public int L;
			public int T;

			public Node()
			{
			}

			public Node(int season, DBID league, int rp, int highestRP)
			{
				Season = season;
				League = league;
				RP = rp;
				HighestRP = highestRP;
			}
		}

		public List<Node> Data = new List<Node>();
		public int MMR;

		public static RankTier GetRankTierFromRP(int rp)
		{
			int tier = XMath.Clamp(Math.Max(rp, 0) / (RPPerLevel * LevelsPerTier), 0, RankTier.Mythril - RankTier.Bronze);
			return RankTier.Bronze + tier;
		}

		/// <summary>The level within the tier, from 1.</summary>
		public static int GetRankLevelFromRP(int rp)
		{
			int tierStart = (GetRankTierFromRP(rp) - RankTier.Bronze) * RPPerLevel * LevelsPerTier;
			return (Math.Max(rp, 0) - tierStart) / RPPerLevel + 1;
		}

		/// <summary>The tier's letter then the level: "B1", "G3", ...</summary>
		public static string GetRankCode(RankTier tier, int level)
		{
			return SeasonDatabase.GetTierCode(tier).ToString() + level;
		}

		public static Color GetRankColor(RankTier tier)
		{
			switch (tier)
			{
				case RankTier.Bronze: return new Color(0.80f, 0.50f, 0.20f);
				case RankTier.Silver: return new Color(0.75f, 0.75f, 0.80f);
				case RankTier.Gold: return new Color(1.00f, 0.84f, 0.00f);
				case RankTier.Mythril: return new Color(0.40f, 0.80f, 1.00f);
			}
			return Color.white;
		}

		public static string GetTierName(RankTier tier)
		{
			return Localization.Get("RankTier_" + tier);
		}

		public static bool HasRanking(Ranking ranking, int season)
		{
			return ranking != null && ranking.HasRanking(season);
		}

		public static RankTier GetRankTier(Ranking ranking, int season)
		{
			return HasRanking(ranking, season) ? ranking.GetRankTier(season) : RankTier.None;
		}

		/// <summary>The tier of the league the player joined this season.</summary>
		public static RankTier GetLeagueTier(Ranking ranking, int season)
		{
			return HasRanking(ranking, season) ? SeasonInfo.GetTierFromLeagueDbid(ranking.Data[0].League) : RankTier.None;
		}

		/// <summary>The points within the current level, in whole points.</summary>
		public static string GetRankPointsShort(Ranking ranking, int season)
		{
			if (!HasRanking(ranking, season))
			{
				return "-";
			}
			int rp = Math.Max(ranking.Data[0].RP, 0);
			return ((rp % RPPerLevel) / 10).ToString();
		}

		/// <summary>Wins-losses-ties of the season.</summary>
		public static string GetRecordText(Ranking ranking, int season)
		{
			if (!HasRanking(ranking, season))
			{
				return "-";
			}
			Node node = ranking.Data[0];
			return string.Format("{0}-{1}-{2}", node.W, node.L, node.T);
		}

		public bool HasRanking(int season)
		{
			return Data != null && Data.Count > 0 && Data[0] != null && Data[0].Season == season;
		}

		public RankTier GetRankTier(int season)
		{
			return HasRanking(season) ? GetRankTierFromRP(Data[0].RP) : RankTier.None;
		}

		public DBID GetLeague(int season)
		{
			return HasRanking(season) ? Data[0].League : DBID.Invalid;
		}

		public string GetRankCode(int season)
		{
			if (!HasRanking(season))
			{
				return "";
			}
			int rp = Data[0].RP;
			return GetRankCode(GetRankTierFromRP(rp), GetRankLevelFromRP(rp));
		}

		/// <summary>The name of the league joined this season: as given when joining, else as the season's info names it.</summary>
		public string GetLeagueName(SeasonInfo seasonInfo, int season)
		{
			if (!HasRanking(season))
			{
				return null;
			}
			Node node = Data[0];
			if (!string.IsNullOrEmpty(node.LeagueName))
			{
				return node.LeagueName;
			}
			var tierInfo = seasonInfo != null ? seasonInfo.GetTier(SeasonInfo.GetTierFromLeagueDbid(node.League)) : null;
			if (tierInfo != null && tierInfo.Leagues != null && tierInfo.Leagues.TryGetValue(node.League, out var league))
			{
				return league.Name;
			}
			return null;
		}

		/// <summary>The season, deck and RP of the latest season played (season -1 if none).</summary>
		public void GetLatestInfo(out int season, out DBID deckid, out int rp)
		{
			if (Data == null || Data.Count == 0 || Data[0] == null)
			{
				season = -1;
				deckid = DBID.Invalid;
				rp = 0;
				return;
			}
			season = Data[0].Season;
			deckid = Data[0].Deck;
			rp = Data[0].RP;
		}

		/// <summary>Enters the league for the season: a new node first in Data, or the season's node moved to that league.</summary>
		public void JoinLeague(int season, DBID leagueId, string leagueName, int rp)
		{
			if (Data == null)
			{
				Data = new List<Node>();
			}
			if (!HasRanking(season))
			{
				Data.Insert(0, new Node(season, leagueId, rp, rp));
			}
			Node node = Data[0];
			node.League = leagueId;
			node.LeagueName = leagueName;
			node.RP = rp;
			node.HighestRP = Math.Max(node.HighestRP, rp);
		}
	}
}
