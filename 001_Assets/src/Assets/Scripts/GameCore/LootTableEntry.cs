using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A line of a loot table: the item kind, how many of it (QuantityMin to QuantityMax), and its pick weight.</summary>
	[Serializable]
	public class LootTableEntry
	{
		public GUID Guid;
		public int QuantityMin = 1;
		public int QuantityMax = 1;
		public int Weight = 1;
	}
}
