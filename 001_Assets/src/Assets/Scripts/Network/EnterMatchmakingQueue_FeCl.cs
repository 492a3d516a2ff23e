/*
 * Confirms a queue entry with its MatchSessionId, the kind of id CancelMatchmakingQueue_ClFe
 * takes, plus the match type, deck and an estimated wait.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player entered a matchmaking queue.</summary>
	[Serializable]
	public class EnterMatchmakingQueue_FeCl : NetMessage
	{
		public DBID MatchSessionId;
		public MatchType MatchType;
		public int EstimatedWait;
		public DBID DeckId;

		public EnterMatchmakingQueue_FeCl()
		{
			EMessage = EMessage.EnterMatchmakingQueue;
		}

		/// <summary>
		/// Sets every field, Token included, from its arguments.
		/// </summary>
		public EnterMatchmakingQueue_FeCl(ulong token, DBID matchSessionId, MatchType matchType, int estimatedWait, DBID deckId) : this()
		{
			Token = token;
			MatchSessionId = matchSessionId;
			MatchType = matchType;
			EstimatedWait = estimatedWait;
			DeckId = deckId;
		}
	}
}
