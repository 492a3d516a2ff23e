using System;

namespace BrisaTec.Ccg
{
	/// <summary>A ping, with the client's time in milliseconds.</summary>
	[Serializable]
	public class PingMessage_ClFe : NetMessage
	{
		public long Time;

		public PingMessage_ClFe()
		{
			EMessage = EMessage.Ping;
		}

		public PingMessage_ClFe(long time) : this()
		{
			Time = time;
		}
	}
}
