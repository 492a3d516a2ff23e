/*
 * Reads the card back list from its JSON resource. PostSerialize then indexes the list by GUID,
 * computes a CRC32 checksum of the database and hands it to WorldDatabase.Backup. Get depends on
 * that index, so it works only after LoadFromResource has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The card back parts, in display order, by GUID: read from Resources/GameData/CardbackDb.json.</summary>
	[Serializable]
	public class CardbackDatabase : IEnumerable<CardbackData>
	{
		public List<CardbackData> data = new List<CardbackData>();
		/// <summary>The card back given to developer accounts.</summary>
		public GUID RhinoDevCardback;
		[NonSerialized][OmitFromChecksum]
		const string filename = "CardbackDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;
		[NonSerialized][OmitFromChecksum]
		public Dictionary<GUID, CardbackData> ByGuid;

		/// <summary>
		/// Until this runs, ByGuid is null and Get cannot be used.
		/// </summary>
		void PostSerialize()
		{
			ByGuid = new Dictionary<GUID, CardbackData>();
			foreach (var cardback in data)
			{
				// When a GUID appears twice, the first entry is kept and Verify reports the
				// second.
				if (XDebug.Verify(!ByGuid.ContainsKey(cardback.Guid), "CardbackDb: cardback {0} twice", cardback.Guid))
				{
					ByGuid.Add(cardback.Guid, cardback);
				}
			}
			// The checksum is taken after the index is built and goes to the log and the backup.
			checksum = CRC32.AddObject(this);
			XDebug.Log("CardbackDb cardbacks: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static CardbackDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<CardbackDatabase>(filename);
			db.PostSerialize();
			return db;
		}

		/// <summary>The card back part of that GUID, or null.</summary>
		public CardbackData Get(GUID guid)
		{
			CardbackData result;
			// For an unknown GUID, TryGetValue leaves result null.
			ByGuid.TryGetValue(guid, out result);
			return result;
		}

		public IEnumerator<CardbackData> GetEnumerator()
		{
			return data.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
