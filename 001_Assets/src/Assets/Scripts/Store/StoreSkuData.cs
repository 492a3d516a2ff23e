using System;

namespace BrisaTec.Ccg
{
	/// <summary>An item of the store as the store database lists it: its description (a string table key), its prices and what it gives.</summary>
	[Serializable]
	public class StoreSkuData
	{
		public GUID Guid;
		public string Description;
		public decimal PriceUsd;
		/// <summary>The price in gold and in mythril (0: not sold for that currency).</summary>
		public int PriceGold;
		public int PriceMythril;
		/// <summary>What one of the item gives.</summary>
		public Rewards Rewards;
	}
}
