using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A loot table whose pick is never a card already generated into the same loot (the exclude set): a booster
	/// holds an epic card once at most. It answers NotUnique when every card is taken.
	/// </summary>
	[Serializable]
	public class UniqueCardLootTable : StandardLootTable
	{
		protected override bool CanPick(LootTableEntry entry, HashSet<GUID> exclude)
		{
			return base.CanPick(entry, exclude) && (exclude == null || !exclude.Contains(entry.Guid));
		}

		protected override void OnPicked(LootTableEntry entry, HashSet<GUID> exclude)
		{
			if (exclude != null)
			{
				exclude.Add(entry.Guid);
			}
		}
	}
}
