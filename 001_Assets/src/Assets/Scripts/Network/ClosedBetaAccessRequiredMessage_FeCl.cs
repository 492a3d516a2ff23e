using System;

namespace BrisaTec.Ccg
{
	/// <summary>The account may not play in the closed beta.</summary>
	[Serializable]
	public class ClosedBetaAccessRequiredMessage_FeCl : NetMessage
	{
		public ClosedBetaAccessRequiredMessage_FeCl()
		{
			EMessage = EMessage.ClosedBetaAccessRequired;
		}
	}
}
