/*
 * Collects Path and Power cards into sorted lists, picks a default of each, and maps each such
 * card's GUID to its RelicData. The call order matters: PostProcess(CardData) is fed each card
 * first, then PostProcess(RelicDatabase) sorts both lists and fills ByCardGuid by matching card
 * names against the database entries. The lookups and default-set builders read that state
 * afterward.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	[Serializable]
	public partial class RelicsData
	{
		public CardData DefaultPath;
		public CardData DefaultPower;
		public Dictionary<GUID, RelicData> ByCardGuid = new Dictionary<GUID, RelicData>();
		public List<CardData> Paths = new List<CardData>();
		public List<CardData> Powers = new List<CardData>();

		public bool IsDefaultRelic(GUID cardGuid)
		{
			if (this.DefaultPath != null && this.DefaultPath.guid == cardGuid)
				return true;
			if (this.DefaultPower != null && this.DefaultPower.guid == cardGuid)
				return true;
			return false;
		}
		public void PostProcess(CardData cardData)
		{
			if (cardData.type != CardType.Path && cardData.type != CardType.Power)
				return;

			if (cardData.type == CardType.Path)
			{
				this.Paths.Add(cardData);
				// Among Path cards with sortOrdering 0 that are not hidden, the last one passed in
				// becomes the default, since each match overwrites DefaultPath.
				if (cardData.sortOrdering == 0 && !cardData.Hide)
				{
					this.DefaultPath = cardData;
				}
			}
			else if (cardData.type == CardType.Power)
			{
				this.Powers.Add(cardData);
				if (cardData.sortOrdering == 0 && !cardData.Hide)
				{
					this.DefaultPower = cardData;
				}
			}
		}
		public void PostProcess(RelicDatabase relicdb)
		{
			// The comparison a - b orders by sortOrdering ascending, so a card with sortOrdering 0
			// comes before one with 3.
			Algorithm.InsertionSort(this.Paths, (a, b) => a.sortOrdering - b.sortOrdering);
			Algorithm.InsertionSort(this.Powers, (a, b) => a.sortOrdering - b.sortOrdering);

			foreach (CardData path in this.Paths)
			{
				RelicData pathData = relicdb.data.Find(entry => entry.cardname == path.name);
				if (XDebug.VerifyWarn(pathData != null, "Failed to find entry for path card {0} in RelicDb.", path.name))
				{
					// Dictionary.Add throws if the GUID is already a key, so running this method a
					// second time on the same instance, or two cards sharing a GUID, raises an
					// exception.
					this.ByCardGuid.Add(path.guid, pathData);
				}
			}

			foreach (CardData power in this.Powers)
			{
				RelicData powerData = relicdb.data.Find(entry => entry.cardname == power.name);
				if (XDebug.VerifyWarn(powerData != null, "Failed to find entry for path card {0} in RelicDb.", power.name))
				{
					this.ByCardGuid.Add(power.guid, powerData);
				}
			}
		}
		public HashSet<GUID> GetDefaultUnlocked()
		{
			HashSet<GUID> result = new HashSet<GUID>();
			if (this.DefaultPath != null)
				result.Add(this.DefaultPath.guid);
			if (this.DefaultPower != null)
				result.Add(this.DefaultPower.guid);
			return result;
		}
		public List<GUID> GetDefaultEquipped()
		{
			List<GUID> result = new List<GUID>();
			if (this.DefaultPath != null)
				result.Add(this.DefaultPath.guid);
			if (this.DefaultPower != null)
				result.Add(this.DefaultPower.guid);
			return result;
		}

		public RelicData GetRelicData(GUID cardGuid)
		{
			RelicData entry;
			if (this.ByCardGuid.TryGetValue(cardGuid, out entry))
				return entry;

			return null;
		}
	}
}
