using System;

namespace BrisaTec.Ccg
{
	/// <summary>The broadcast of a game ended.</summary>
	[Serializable]
	public class EndBroadCast_FeCl : NetMessage
	{
		public DBID GameId;

		public EndBroadCast_FeCl()
		{
			EMessage = EMessage.EndBroadcast;
		}
	}
}
