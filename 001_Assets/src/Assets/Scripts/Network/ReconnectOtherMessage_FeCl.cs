using System;

namespace BrisaTec.Ccg
{
	/// <summary>Another player of the game came back.</summary>
	[Serializable]
	public class ReconnectOtherMessage_FeCl : NetMessage
	{
		public NameIdPair Player;
		public GameAuxInfo GameAuxInfo;

		public ReconnectOtherMessage_FeCl()
		{
			EMessage = EMessage.ReconnectOther;
		}
	}
}
