using System;

namespace BrisaTec.Ccg
{
	/// <summary>Another player of the game dropped out, and how long they have to come back.</summary>
	[Serializable]
	public class DisconnectMessage_FeCl : NetMessage
	{
		public NameIdPair Player;
		public GameAuxInfo GameAuxInfo;
		public TimeSpan DisconnectedGracePeriodRemaining;

		public DisconnectMessage_FeCl()
		{
			EMessage = EMessage.Disconnect;
		}
	}
}
