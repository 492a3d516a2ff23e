using System;

namespace BrisaTec.Ccg
{
	/// <summary>Tells the server the client's game went out of sync at an action.</summary>
	[Serializable]
	public class GameErrorMessage_ClFe : NetMessage
	{
		public DBID GameId;
		public int Index;
		public uint PreChecksum;
		public uint PostChecksum;
		public int GameSyncCounter;

		public GameErrorMessage_ClFe()
		{
			EMessage = EMessage.GameError;
		}

		public GameErrorMessage_ClFe(ulong token, DBID gameId, int index, uint preChecksum, uint postChecksum, int gameSyncCounter) : this()
		{
			Token = token;
			GameId = gameId;
			Index = index;
			PreChecksum = preChecksum;
			PostChecksum = postChecksum;
			GameSyncCounter = gameSyncCounter;
		}
	}
}
