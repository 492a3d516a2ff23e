using System;

namespace BrisaTec.Ccg
{
	/// <summary>Buys a store item through the test payment provider, which pays (or fails, or refunds) after the delays given.</summary>
	[Serializable]
	public class BuyStoreItemWithTestPayment_ClFe : NetMessage
	{
		public GUID StoreItemGuid;
		public float PayDelay;
		public bool FailPurchase;
		public bool DoRefund;
		public float RefundDelay;

		public BuyStoreItemWithTestPayment_ClFe()
		{
			EMessage = EMessage.BuyStoreItemWithTestPayment;
		}

		/// <summary>
		/// Chains to this() so EMessage is set first. Token and the test payment options are then
		/// copied as given, including both delays and flags.
		/// </summary>
		public BuyStoreItemWithTestPayment_ClFe(ulong token, GUID storeItemGuid, float payDelay, bool failPurchase, bool doRefund, float refundDelay) : this()
		{
			Token = token;
			StoreItemGuid = storeItemGuid;
			PayDelay = payDelay;
			FailPurchase = failPurchase;
			DoRefund = doRefund;
			RefundDelay = refundDelay;
		}
	}
}
