using System;

namespace BrisaTec.Ccg
{
	/// <summary>A challenge the player sent to a friend: the match type and the match group its game is queued in.</summary>
	[Serializable]
	public class Challenge
	{
		/// <summary>
		/// Identifies the match group the challenged game is queued in.
		/// </summary>
		public DBID MatchGroupId;
		public MatchType MatchType;
	}
}
