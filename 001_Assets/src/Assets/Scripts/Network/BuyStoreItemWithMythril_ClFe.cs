/*
 * Same fields and EMessage.BuyStoreItem as the gold request; the class name written into each
 * frame's Type field is what separates the two.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Buys a store item with mythril.</summary>
	[Serializable]
	public class BuyStoreItemWithMythril_ClFe : NetMessage
	{
		public GUID StoreItemGuid;
		public int Count;

		public BuyStoreItemWithMythril_ClFe()
		{
			EMessage = EMessage.BuyStoreItem;
		}

		public BuyStoreItemWithMythril_ClFe(ulong token, GUID storeItemGuid, int count) : this()
		{
			Token = token;
			StoreItemGuid = storeItemGuid;
			Count = count;
		}
	}
}
