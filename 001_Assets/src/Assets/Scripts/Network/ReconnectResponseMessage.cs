using System;

namespace BrisaTec.Ccg
{
	/// <summary>The server's answer to a login with a reconnect token: "Reconnect Pending", "Reconnect OK" or an error status, the last reliable message it got, and the game to resync.</summary>
	[Serializable]
	public class ReconnectResponseMessage : NetMessage
	{
		public string Status;
		public ulong ReconnectToken;
		public uint AckSeq;
		public int Turn;
		public GameRecord GameRecord;
		public GameAuxInfo GameAuxInfo;
		public PlayerGameAuxInfo PlayerGameAuxInfo;

		public ReconnectResponseMessage()
		{
			EMessage = EMessage.LoginWithReconnectToken;
		}
	}
}
