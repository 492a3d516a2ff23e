using System;

namespace BrisaTec.Ccg
{
	/// <summary>An item of the store as the store database lists it: its description (a string table key) and price in US dollars.</summary>
	[Serializable]
	public class StoreSkuData
	{
		public string Description;
		public decimal PriceUsd;
	}
}
