/*
 * Carries a game in progress to resume: its record, the game and player extra info, and a turn
 * time offset.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A game in progress to resume.</summary>
	[Serializable]
	public class ResumeGameMessage_FeCl : NetMessage
	{
		public GameRecord GameRecord;
		public GameAuxInfo GameAuxInfo;
		public PlayerGameAuxInfo PlayerGameAuxInfo;
		public long TurnTimeOffset;

		public ResumeGameMessage_FeCl()
		{
			EMessage = EMessage.ResumeGame;
		}
	}
}
