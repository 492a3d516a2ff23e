using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The card set, by GUID: read from Resources/GameData/CardDb.json.</summary>
	public class CardDatabase : MTSingleton<CardDatabase>, ISingleton
	{
		[OmitFromChecksum]
		private const string filename = "CardDb";

		[NonSerialized]
		[OmitFromChecksum]
		public uint checksum;

		public Dictionary<GUID, CardData> byguid = new Dictionary<GUID, CardData>();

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

		private void postProcess()
		{
			foreach (var pair in byguid)
			{
				XDebug.Verify(pair.Value != null && pair.Value.guid == pair.Key, "CardDatabase: entry {0} does not carry its own GUID", pair.Key);
			}
			checksum = CRC32.AddObject(this, 0);
		}
	}
}
