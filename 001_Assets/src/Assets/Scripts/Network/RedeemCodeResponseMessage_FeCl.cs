using System;

namespace BrisaTec.Ccg
{
	/// <summary>The rewards of a code redeemed, or the error.</summary>
	[Serializable]
	public class RedeemCodeResponseMessage_FeCl : NetMessage
	{
		public string Error;
		public Rewards Rewards;

		public RedeemCodeResponseMessage_FeCl()
		{
			EMessage = EMessage.RedeemCode;
		}
	}
}
