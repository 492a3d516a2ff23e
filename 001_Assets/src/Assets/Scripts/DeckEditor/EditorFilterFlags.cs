using System;

namespace BrisaTec.Ccg
{
	/// <summary>Which cards the deck editor and collection show: a card is shown when the flags of its burn colour,
	/// kind, rarity and cost are all set.</summary>
	[Flags]
	public enum EditorFilterFlags
	{
		None = 0,
		ShowMana0 = 1 << 0,
		ShowMana1 = 1 << 1,
		ShowMana2 = 1 << 2,
		ShowMana3 = 1 << 3,
		ShowMana4 = 1 << 4,
		ShowMana5 = 1 << 5,
		ShowCreatures = 1 << 6,
		ShowSpells = 1 << 7,
		ShowLaneEnchantments = 1 << 8,
		ShowArtifacts = 1 << 9,
		ShowCommons = 1 << 10,
		ShowUncommons = 1 << 11,
		ShowRares = 1 << 12,
		ShowMythics = 1 << 13,
		ShowCost1 = 1 << 14,
		ShowCost2 = 1 << 15,
		ShowCost3 = 1 << 16,
		ShowCost4 = 1 << 17,
		ShowCost5 = 1 << 18,
		ShowCost6Plus = 1 << 19,
		ShowPathsAndPowers = 1 << 20,
		/// <summary>Also show the cards that the collection does not hold.</summary>
		ShowUnowned = 1 << 21,
	}
}
