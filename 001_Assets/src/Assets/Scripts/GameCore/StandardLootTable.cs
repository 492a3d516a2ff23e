/*
 * Fills the caller's list in two passes: each PickAll entry that is in force adds an item, then
 * one PickOne entry is drawn by weight among those in force that CanPick allows. Subclasses narrow
 * the draw through CanPick and record it through OnPicked, and both get the caller's exclude set.
 * With no list or rng the result is InternalError. NotUnique comes when no PickOne weight is left,
 * and the PickAll items already added stay in the list.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A loot table that gives every PickAll entry and one PickOne entry picked by weight (of the entries in force now).</summary>
	[Serializable]
	public class StandardLootTable : LootTable
	{
		public override LootTableResult GenerateItems(List<Item> items, IServerSettings serverSettings, IPlayerData playerData, IRng rng, HashSet<GUID> exclude)
		{
			if (!XDebug.Verify(items != null && rng != null, "LootTable {0}: no list or rng", Name))
			{
				return LootTableResult.InternalError;
			}
			// One timestamp for every check, so both passes over PickOneEntries agree on which
			// entries are in force.
			DateTime now = DateTime.UtcNow;
			if (PickAllEntries != null)
			{
				foreach (LootTableEntry entry in PickAllEntries)
				{
					if (inForce(entry, now))
					{
						items.Add(generate(entry, rng));
					}
				}
			}
			if (PickOneEntries == null || PickOneEntries.Count == 0)
			{
				return LootTableResult.Success;
			}
			int totalWeight = 0;
			foreach (LootTableEntry entry in PickOneEntries)
			{
				// The weight counts only for entries that pass the same test as the draw loop
				// below, so the roll always falls on one of them.
				totalWeight += inForce(entry, now) && CanPick(entry, exclude) ? entry.Weight : 0;
			}
			if (totalWeight <= 0)
			{
				return LootTableResult.NotUnique;
			}
			int roll = rng.GenerateInt(totalWeight);
			foreach (LootTableEntry entry in PickOneEntries)
			{
				if (!inForce(entry, now) || !CanPick(entry, exclude))
				{
					continue;
				}
				// Example: weights 3 and 5 give a total of 8; a roll of 4 passes the first entry
				// (4 - 3 = 1) and lands on the second (1 - 5 = -4).
				roll -= entry.Weight;
				if (roll < 0)
				{
					items.Add(generate(entry, rng));
					OnPicked(entry, exclude);
					break;
				}
			}
			return LootTableResult.Success;
		}

		/// <summary>Whether the PickOne entry may be picked.</summary>
		protected virtual bool CanPick(LootTableEntry entry, HashSet<GUID> exclude)
		{
			return entry.Weight > 0;
		}

		protected virtual void OnPicked(LootTableEntry entry, HashSet<GUID> exclude)
		{
		}

		private static bool inForce(LootTableEntry entry, DateTime now)
		{
			// Both bounds are exclusive, so an entry is not in force at exactly its DateBegin or
			// DateEnd.
			return now > entry.DateBegin && now < entry.DateEnd;
		}

		private static Item generate(LootTableEntry entry, IRng rng)
		{
			// Equal or inverted bounds give QuantityMin without using the rng.
			int quantity = entry.QuantityMax > entry.QuantityMin ? rng.GenerateInt(entry.QuantityMin, entry.QuantityMax) : entry.QuantityMin;
			return new Item(entry.Guid, quantity);
		}
	}
}
