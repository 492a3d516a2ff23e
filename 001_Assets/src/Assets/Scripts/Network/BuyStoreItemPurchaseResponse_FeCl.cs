using System;

namespace BrisaTec.Ccg
{
	/// <summary>How buying a store item ended.</summary>
	[Serializable]
	public class BuyStoreItemPurchaseResponse_FeCl : NetMessage
	{
		public PurchaseResult Result;

		public BuyStoreItemPurchaseResponse_FeCl()
		{
			EMessage = EMessage.BuyStoreItem;
		}
	}
}
