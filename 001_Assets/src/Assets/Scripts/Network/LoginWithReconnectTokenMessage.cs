using System;

namespace BrisaTec.Ccg
{
	/// <summary>Logs in again after a dropped connection: the game the client is in and how far it got, and the last reliable message it received.</summary>
	[Serializable]
	public class LoginWithReconnectTokenMessage : NetMessage
	{
		public DBID AccountId;
		public ulong ReconnectToken;
		public DBID GameId;
		public int HistoryCount;
		public uint StateChecksum;
		public uint LastRecvSeq;

		public LoginWithReconnectTokenMessage()
		{
			EMessage = EMessage.LoginWithReconnectToken;
		}

		public LoginWithReconnectTokenMessage(DBID accountId, ulong reconnectToken, DBID gameId, int historyCount, uint stateChecksum, uint lastRecvSeq) : this()
		{
			AccountId = accountId;
			ReconnectToken = reconnectToken;
			GameId = gameId;
			HistoryCount = historyCount;
			StateChecksum = stateChecksum;
			LastRecvSeq = lastRecvSeq;
		}
	}
}
