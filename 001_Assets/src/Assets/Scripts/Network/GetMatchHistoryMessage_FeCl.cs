/*
 * Reply under EMessage.GetMatchHistory, naming the Account whose history it carries.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player's match history.</summary>
	[Serializable]
	public class GetMatchHistoryMessage_FeCl : NetMessage
	{
		public DBID Account;
		public MatchHistory MatchHistory;

		public GetMatchHistoryMessage_FeCl()
		{
			EMessage = EMessage.GetMatchHistory;
		}
	}
}
