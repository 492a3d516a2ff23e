/*
 * Leaves the matchmaking queue named by MatchSessionId.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Leaves a matchmaking queue.</summary>
	[Serializable]
	public class CancelMatchmakingQueue_ClFe : NetMessage
	{
		public DBID MatchSessionId;

		public CancelMatchmakingQueue_ClFe()
		{
			EMessage = EMessage.CancelMatchmakingQueue;
		}

		/// <summary>
		/// Sets no Token, unlike most requests here.
		/// </summary>
		public CancelMatchmakingQueue_ClFe(DBID matchSessionId) : this()
		{
			MatchSessionId = matchSessionId;
		}
	}
}
