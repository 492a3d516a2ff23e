using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The card set, by GUID: read from Resources/GameData/CardDb.json.</summary>
	public partial class CardDatabase : MTSingleton<CardDatabase>, ISingleton
	{
		[OmitFromChecksum]
		private const string filename = "CardDb";

		[NonSerialized]
		[OmitFromChecksum]
		public uint checksum;

		public Dictionary<GUID, CardData> byguid = new Dictionary<GUID, CardData>();

		/// <summary>The purple cards belong to the core set (players may build and draft with them freely).</summary>
		[OmitIfDefault]
		public bool PurpleIsCore;

		/// <summary>The hidden cards of the game itself: a player as a card, the card an empty library deals, a creature whose identity is hidden.</summary>
		[OmitIfDefault]
		public GUID PlayerCard;
		[OmitIfDefault]
		public GUID DepletionCard;
		[OmitIfDefault]
		public GUID StealthCreatureCard;

		public CardData PlayerCardData => find(PlayerCard);
		public CardData DepletionCardData => find(DepletionCard);
		public CardData StealthCreatureCardData => find(StealthCreatureCard);

		CardData find(GUID guid)
		{
			return guid.IsValid && byguid.TryGetValue(guid, out CardData cardData) ? cardData : null;
		}

		/// <summary>The wild card of that set, rarity and colour (GUID.Invalid if the set has none).</summary>
		public GUID GetWildCard(CardSet set, CardRarity rarity, ManaType burn)
		{
			foreach (var cardData in byguid.Values)
			{
				if (cardData.type == CardType.Wild && cardData.set == set && cardData.rarity == rarity && cardData.burn == burn)
				{
					return cardData.guid;
				}
			}
			return GUID.Invalid;
		}

		/// <summary>The wild card that crafting the card takes.</summary>
		public GUID GetWildCardToCraft(CardData cardData)
		{
			return cardData != null ? GetWildCard(cardData.set, cardData.rarity, cardData.burn) : GUID.Invalid;
		}

		/// <summary>The card's English name (as a deck export writes it), or null.</summary>
		public string GetEnglishCardNameFromGuid(GUID guid)
		{
			var cardData = find(guid);
			return cardData != null ? cardData.name : null;
		}

		/// <summary>The card of an imported deck line's name (any case, a shown card before a hidden one), or GUID.Invalid.</summary>
		public GUID GetCardGuidFromImport(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return GUID.Invalid;
			}
			name = name.Trim();
			var matches = byguid.Values.Where(cardData => string.Equals(cardData.name, name, StringComparison.OrdinalIgnoreCase));
			var match = matches.FirstOrDefault(cardData => !cardData.Hide) ?? matches.FirstOrDefault();
			return match != null ? match.guid : GUID.Invalid;
		}

		public ISingleton Init()
		{
			return LoadFromResource();
		}

		public static CardDatabase LoadFromResource()
		{
			var instance = Json.FromJsonResouceFile<CardDatabase>(filename, optionFlags: Json.OptionFlags.PerformVersioning);
			if (!XDebug.Verify(instance != null, "CardDatabase: {0} did not load", filename))
			{
				return new CardDatabase();
			}
			setPendingInstance(instance);
			instance.postProcess();
			return instance;
		}

		/// <summary>The card of that GUID, or null (with a warning naming who asked) if the set has none.</summary>
		public CardData GetCardData(GUID guid, string debugSource = null)
		{
			if (!byguid.TryGetValue(guid, out CardData cardData))
			{
				XDebug.LogWarning("CardDatabase: GUID[{0}] not found. Source:{1}", guid, debugSource);
				return null;
			}
			return cardData;
		}

		/// <summary>Each card of the set, once read (the set's relics are gathered from them).</summary>
		partial void postProcessCard(CardData cardData);

		private void postProcess()
		{
			foreach (var pair in byguid)
			{
				XDebug.Verify(pair.Value != null && pair.Value.guid == pair.Key, "CardDatabase: entry {0} does not carry its own GUID", pair.Key);
				if (pair.Value != null)
				{
					postProcessCard(pair.Value);
				}
			}
			checksum = CRC32.AddObject(this, 0);
		}
	}
}
