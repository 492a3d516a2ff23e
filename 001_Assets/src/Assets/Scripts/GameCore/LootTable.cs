using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A table of loot (packs, chests, rewards): the entries that are all given, and those one of which is picked by
	/// weight. The kinds of table (StandardLootTable, UniqueCardLootTable) generate the items.
	/// </summary>
	[Serializable]
	public abstract class LootTable
	{
		public GUID Guid;
		public string Name;
		public List<LootTableEntry> PickAllEntries;
		public List<LootTableEntry> PickOneEntries;

		/// <summary>Makes the table ready once its entries are in: an entry with no weight can never be picked.</summary>
		public virtual void PostProcess()
		{
			if (PickOneEntries != null)
			{
				PickOneEntries.RemoveAll(entry => entry == null || entry.Weight <= 0);
			}
		}

		/// <summary>Adds the generated items to items; exclude holds the item kinds not to generate again.</summary>
		public abstract LootTableResult GenerateItems(List<Item> items, IServerSettings serverSettings, IPlayerData playerData, IRng rng, HashSet<GUID> exclude = null);
	}
}
