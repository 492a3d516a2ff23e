using System;

namespace BrisaTec.Ccg
{
	/// <summary>The answer to a ping: the time the client sent, and the count of players on line.</summary>
	[Serializable]
	public class PingMessage_FeCl : NetMessage
	{
		public long Time;
		public int Pl;

		public PingMessage_FeCl()
		{
			EMessage = EMessage.Ping;
		}
	}
}
