using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The printed card: what CardDatabase reads from the card set. Cost is in gems of each mana colour (cost[(int)ManaType]);
	/// burn is the colour of mana that burning the card gives.
	/// </summary>
	[Serializable]
	public partial class CardData
	{
		/// <summary>Stands for a card whose data is unknown (a library card not revealed, or a GUID not in the database).</summary>
		public static readonly CardData Invalid = new CardData { guid = GUID.Invalid, name = "Invalid", Hide = true };

		public GUID guid;
		public string name = "";
		public CardType type;
		[OmitIfDefault]
		public CardRarity rarity;
		[OmitIfDefault]
		public CardSet set;
		public ManaType burn;
		[OmitIfDefault]
		public int[] cost;
		[OmitIfDefault]
		public int attack;
		[OmitIfDefault]
		public int health;
		/// <summary>The token that stands for the card on the board.</summary>
		[OmitIfDefault]
		public GUID token;
		[OmitIfDefault]
		public bool Hide;
		[OmitIfDefault]
		public int rating;
		/// <summary>The energy of the card (the charges of a path or power, of an artifact).</summary>
		[OmitIfDefault]
		public int Energy;
		/// <summary>How the AI plays the card, and how much it values it.</summary>
		[OmitIfDefault]
		public AiStyle AiStyle;
		[OmitIfDefault]
		public float AiQuant;
		/// <summary>The board draws a line from the card to its target when it acts.</summary>
		[OmitIfDefault]
		public bool TargetingLine;

		/// <summary>The art of the card, of a deck that it heads, its small and square pictures, and its slug (the strip in a deck list).</summary>
		[OmitIfDefault]
		public GUID art;
		[OmitIfDefault]
		public GUID deckArt;
		[OmitIfDefault]
		public GUID mini;
		[OmitIfDefault]
		public GUID square;
		[OmitIfDefault]
		public GUID slug;
		/// <summary>The token shown to the other players (the owner's token when none).</summary>
		[OmitIfDefault]
		public GUID backtoken;
		/// <summary>The card this one counts as (a reprint or an upgraded copy).</summary>
		[OmitIfDefault]
		public GUID equiv;
		[OmitIfDefault]
		public bool IsFullArt;
		[OmitIfDefault]
		public string lore;
		/// <summary>The order of paths and powers in their lists (0: not listed).</summary>
		[OmitIfDefault]
		public int sortOrdering;
		/// <summary>The effects played when the card's creature or modifier enters play, attacks, defends and dies.</summary>
		[OmitIfDefault]
		public string AwakenFx;
		[OmitIfDefault]
		public string AttackFx;
		[OmitIfDefault]
		public string DefendFx;
		[OmitIfDefault]
		public string DeathFx;
		/// <summary>How good a pick the card is in a draft, how often a draft offers it, and how often a booster holds it.</summary>
		[OmitIfDefault]
		public float DraftRating;
		[OmitIfDefault]
		public int DraftWeight;
		[OmitIfDefault]
		public int BoosterWeight;
		/// <summary>The cost is X (chosen when cast).</summary>
		[OmitIfDefault]
		public bool VariableCost;
		/// <summary>The printed abilities, as the GUID of their ability data and their values.</summary>
		[OmitIfDefault]
		public List<AbilitySpec> abilities;
		public bool HasEnergy => Energy > 0;

		/// <summary>An artifact with health loses durability as it takes damage.</summary>
		public bool HasDurability => type == CardType.Artifact && health > 0;

		/// <summary>The coloured gems that the card needs (not its clear cost).</summary>
		public int TotalGemCost => ConvertedManaCost - ClearCost;

		public int ClearCost => GetCost((int)ManaType.Clear);

		public int GetCost(int manaIndex)
		{
			return cost != null && manaIndex >= 0 && manaIndex < cost.Length ? cost[manaIndex] : 0;
		}

		public int GetCost(ManaType manaType) => GetCost((int)manaType);

		/// <summary>All the gems the card costs, of every colour.</summary>
		public int ConvertedManaCost
		{
			get
			{
				int total = 0;
				for (int ii = 0; cost != null && ii < cost.Length; ii++)
				{
					total += cost[ii];
				}
				return total;
			}
		}

		/// <summary>True if some gem of the cost is of a colour (not Clear).</summary>
		public bool CostsColored
		{
			get
			{
				for (int ii = 0; cost != null && ii < cost.Length; ii++)
				{
					if (ii != (int)ManaType.Clear && cost[ii] > 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>Path cards are shown and picked on their own (one at a time in a draft).</summary>
		public bool UsePathCard => type == CardType.Path;

		/// <summary>The order of a deck list: by converted cost, then name, then GUID.</summary>
		public static int Sort(CardData a, CardData b)
		{
			int result = a.ConvertedManaCost.CompareTo(b.ConvertedManaCost);
			if (result == 0)
			{
				result = string.CompareOrdinal(a.name, b.name);
			}
			return result != 0 ? result : a.guid.value.CompareTo(b.guid.value);
		}

		/// <summary>The deck list order of two cards by GUID (unknown cards last).</summary>
		public static int Sort(GUID a, GUID b)
		{
			var dataA = CardDatabase.Instance.GetCardData(a, "CardData.Sort");
			var dataB = CardDatabase.Instance.GetCardData(b, "CardData.Sort");
			if (dataA == null || dataB == null)
			{
				return (dataA == null).CompareTo(dataB == null);
			}
			return Sort(dataA, dataB);
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}]", name, guid);
		}
	}
}
