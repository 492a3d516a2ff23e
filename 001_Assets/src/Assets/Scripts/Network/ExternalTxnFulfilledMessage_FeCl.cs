using System;

namespace BrisaTec.Ccg
{
	/// <summary>A purchase paid with a payment provider was fulfilled (or refunded), with the rewards it gave.</summary>
	[Serializable]
	public class ExternalTxnFulfilledMessage_FeCl : NetMessage
	{
		public GUID Sku;
		public bool IsRefund;
		public Rewards Rewards;

		public ExternalTxnFulfilledMessage_FeCl()
		{
			EMessage = EMessage.FulfillExternalTxn;
		}
	}
}
