using System;

namespace BrisaTec.Ccg
{
	/// <summary>Enters a matchmaking queue of the demo, with a premade deck.</summary>
	[Serializable]
	public class EnterMatchmakingQueueDemo_ClFe : NetMessage
	{
		public DBID MatchSessionId;
		public MatchType MatchType;
		public GUID DeckGuid;

		public EnterMatchmakingQueueDemo_ClFe()
		{
			EMessage = EMessage.EnterMatchmakingQueue;
		}

		public EnterMatchmakingQueueDemo_ClFe(DBID matchSessionId, MatchType matchType, GUID deckGuid) : this()
		{
			MatchSessionId = matchSessionId;
			MatchType = matchType;
			DeckGuid = deckGuid;
		}
	}
}
