using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A line of a loot table: the item kind, how many of it (QuantityMin to QuantityMax), its pick weight, and the
	/// time (UTC) between which it is in the table.
	/// </summary>
	[Serializable]
	public class LootTableEntry
	{
		public GUID Guid;
		public int QuantityMin = 1;
		public int QuantityMax = 1;
		public int Weight = 1;
		public DateTime DateBegin = DateTime.MinValue;
		public DateTime DateEnd = DateTime.MaxValue;
	}
}
