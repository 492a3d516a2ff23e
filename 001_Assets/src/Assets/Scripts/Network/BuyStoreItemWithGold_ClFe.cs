/*
 * Buys Count of a store item with gold; it shares EMessage.BuyStoreItem with the mythril request,
 * so only the class name in the frame's Type tells them apart.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Buys a store item with gold.</summary>
	[Serializable]
	public class BuyStoreItemWithGold_ClFe : NetMessage
	{
		public GUID StoreItemGuid;
		public int Count;

		public BuyStoreItemWithGold_ClFe()
		{
			EMessage = EMessage.BuyStoreItem;
		}

		public BuyStoreItemWithGold_ClFe(ulong token, GUID storeItemGuid, int count) : this()
		{
			Token = token;
			StoreItemGuid = storeItemGuid;
			Count = count;
		}
	}
}
