/*
 * Queues with a saved deck, by DeckId; EnterMatchmakingQueueDemo_ClFe shares
 * EMessage.EnterMatchmakingQueue but sends a MatchSessionId and a DeckGuid instead.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Enters a matchmaking queue with a deck.</summary>
	[Serializable]
	public class EnterMatchmakingQueue_ClFe : NetMessage
	{
		public MatchType MatchType;
		public DBID DeckId;
		public MatchFlags MatchFlags;

		public EnterMatchmakingQueue_ClFe()
		{
			EMessage = EMessage.EnterMatchmakingQueue;
		}

		/// <summary>
		/// Unlike the demo request's constructor, this one sets Token.
		/// </summary>
		public EnterMatchmakingQueue_ClFe(ulong token, MatchType matchType, DBID deckId, MatchFlags matchFlags) : this()
		{
			Token = token;
			MatchType = matchType;
			DeckId = deckId;
			MatchFlags = matchFlags;
		}
	}
}
