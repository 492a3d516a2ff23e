using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A ranked season: its name, dates and welcome text, and its leagues by tier. A league's id tells its season, tier
	/// and index: MakeLeagueDbid writes them in the id's incrementor (season * 10000 + tier * 100 + index).
	/// </summary>
	[Serializable]
	public class SeasonInfo
	{
		[Serializable]
		public class League
		{
			public int Index;
			public DBID Dbid;
			public string Name;
		}

		[Serializable]
		public class TierInfo
		{
			public Dictionary<DBID, League> Leagues = new Dictionary<DBID, League>();
		}

		public int Index;
		public string Name;
		public DateTime Start;
		public DateTime End;
		public string Welcome;
		public Dictionary<RankTier, TierInfo> Tiers = new Dictionary<RankTier, TierInfo>();

		public TierInfo GetTier(RankTier tier)
		{
			TierInfo tierInfo;
			return Tiers != null && Tiers.TryGetValue(tier, out tierInfo) ? tierInfo : null;
		}

		public static DBID MakeLeagueDbid(int season, RankTier tier, int index)
		{
			return DBID.Generate(DBID.Class.Other, season * 10000 + (int)tier * 100 + index);
		}

		public static int GetSeasonFromLeagueDbid(DBID dbid)
		{
			return (int)(dbid.GetIncrementor() / 10000);
		}

		public static RankTier GetTierFromLeagueDbid(DBID dbid)
		{
			return (RankTier)(int)(dbid.GetIncrementor() / 100 % 100);
		}

		public static int GetIndexFromLeagueDbid(DBID dbid)
		{
			return (int)(dbid.GetIncrementor() % 100);
		}

		public static bool IsValidLeagueDbid(DBID dbid, int season, RankTier tier, int index)
		{
			return dbid.IsValid && dbid.GetClass() == DBID.Class.Other && dbid == MakeLeagueDbid(season, tier, index);
		}
	}
}
