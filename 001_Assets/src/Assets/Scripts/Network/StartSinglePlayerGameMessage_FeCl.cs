using System;

namespace BrisaTec.Ccg
{
	/// <summary>A single player game to start: its setup, or the game itself.</summary>
	[Serializable]
	public class StartSinglePlayerGameMessage_FeCl : NetMessage
	{
		public DBID AccountId;
		public SGame Game;
		public GameSetup GameSetup;

		public StartSinglePlayerGameMessage_FeCl()
		{
			EMessage = EMessage.StartSinglePlayerGame;
		}
	}
}
