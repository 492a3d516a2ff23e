using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A stack of one kind of item in a player's inventory or a loot table's results: a currency (gold, experience, ...),
	/// a booster pack, or a card, portrait, card back or relic named by its GUID.
	/// </summary>
	[Serializable]
	public class Item
	{
		public static readonly GUID Gold = new GUID(90001UL);
		public static readonly GUID Experience = new GUID(90002UL);
		public static readonly GUID Maat = new GUID(90003UL);
		public static readonly GUID Karma2 = new GUID(90004UL);
		public static readonly GUID Essence = new GUID(90005UL);
		public static readonly GUID Premium = new GUID(90006UL);
		public static readonly GUID CoreBoosterPack = new GUID(90100UL);
		/// <summary>The booster of a card set and rarity is CardSetRarityBase + (set &lt;&lt; 4 | rarity); up to 1000 of them.</summary>
		public static readonly GUID CardSetRarityBase = new GUID(91000UL);

		public GUID ItemTypeGuid;
		public int Quantity;

		public Item()
		{
		}

		public Item(GUID itemTypeGuid, int quantity)
		{
			ItemTypeGuid = itemTypeGuid;
			Quantity = quantity;
		}

		/// <summary>True for the core booster pack and the boosters of a card set and rarity.</summary>
		public static bool IsBooster(GUID itemTypeGuid)
		{
			return itemTypeGuid == CoreBoosterPack
				|| (itemTypeGuid.value >= CardSetRarityBase.value && itemTypeGuid.value < CardSetRarityBase.value + 1000UL);
		}
	}
}
