using System;

namespace BrisaTec.Ccg
{
	/// <summary>A friend who challenged the player, and whether the player accepted.</summary>
	[Serializable]
	public class Challenger
	{
		public NameIdPair Other;
		public DBID MatchGroupId;
		public MatchType MatchType;
		/// <summary>
		/// True once the player has accepted this friend's challenge.
		/// </summary>
		public bool Accepted;
	}
}
