using System;

namespace BrisaTec.Ccg
{
	/// <summary>A challenge accepted: queue for its game.</summary>
	[Serializable]
	public class QueueChallengeGame_FeCl : NetMessage
	{
		public string Error;
		public DBID MatchGroupId;
		public DBID DeckId;
		public DBID ChallengerId;

		public QueueChallengeGame_FeCl()
		{
			EMessage = EMessage.QueueChallengeGame;
		}
	}
}
