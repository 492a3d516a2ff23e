using System;

namespace BrisaTec.Ccg
{
	/// <summary>Starts a single player game: a story mission or puzzle (MissionGuid), practice against a deck, a brawl.</summary>
	[Serializable]
	public class StartSinglePlayerGameMessage_ClFe : NetMessage
	{
		public MatchType MatchType;
		public GUID MissionGuid;
		public DBID DeckId;
		public DBID OpponentDeckId;

		public StartSinglePlayerGameMessage_ClFe()
		{
			EMessage = EMessage.StartSinglePlayerGame;
		}

		public StartSinglePlayerGameMessage_ClFe(MatchType matchType, GUID missionGuid, DBID deckId) : this()
		{
			MatchType = matchType;
			MissionGuid = missionGuid;
			DeckId = deckId;
		}

		public StartSinglePlayerGameMessage_ClFe(MatchType matchType, GUID missionGuid, DBID deckId, DBID opponentDeckId) : this()
		{
			MatchType = matchType;
			MissionGuid = missionGuid;
			DeckId = deckId;
			OpponentDeckId = opponentDeckId;
		}
	}
}
