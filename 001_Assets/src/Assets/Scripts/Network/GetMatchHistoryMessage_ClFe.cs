/*
 * Requests the match history of the given account; neither constructor sets Token, so it stays 0.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for a player's match history.</summary>
	[Serializable]
	public class GetMatchHistoryMessage_ClFe : NetMessage
	{
		public DBID Account;

		public GetMatchHistoryMessage_ClFe()
		{
			EMessage = EMessage.GetMatchHistory;
		}

		public GetMatchHistoryMessage_ClFe(DBID account) : this()
		{
			Account = account;
		}
	}
}
