using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>A ranked league as the server sends it: its tier, its ladder (best first) and the player's ranked matches in it.</summary>
	[Serializable]
	public class LeagueInfo
	{
		/// <summary>A player on the ladder: rank points now, at the last update (Prev) and at best, wins, losses, ties and streak.</summary>
		[Serializable]
		public class LadderEntry
		{
			public DBID Id;
			public string Name;
			public GUID Pic;
			public int RP;
			public int Prev;
			public int Peak;
			public int W;
			public int L;
			public int T;
			public int S;
			public DateTime Last;

			public int PrevRP
			{
				get { return Prev; }
			}
		}

		public DBID Dbid;
		public RankTier Tier;
		public List<LadderEntry> Ladder = new List<LadderEntry>();
		public List<RnkMatchEntry> Matches = new List<RnkMatchEntry>();

		public LadderEntry FindLadderEntry(DBID accountId)
		{
			return Ladder != null ? Ladder.Find(entry => entry.Id == accountId) : null;
		}
	}
}
