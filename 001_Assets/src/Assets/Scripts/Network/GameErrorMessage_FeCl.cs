using System;

namespace BrisaTec.Ccg
{
	/// <summary>An action the server refused, with the game record to resync from.</summary>
	[Serializable]
	public class GameErrorMessage_FeCl : NetMessage
	{
		public DBID GameId;
		public string Error;
		public int Index;
		public int Player;
		public GameAction Action;
		public uint PreChecksum;
		public uint PostChecksum;
		public GameRecord GameRecord;
		public int GameSyncCounter;

		public GameErrorMessage_FeCl()
		{
			EMessage = EMessage.GameError;
		}
	}
}
