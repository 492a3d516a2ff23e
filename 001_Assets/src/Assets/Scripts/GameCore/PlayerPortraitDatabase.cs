/*
 * Loads the portrait list from a JSON resource, builds a GUID index over it, takes a checksum and
 * stores a backup. Get looks portraits up through that index, while enumeration walks the list in
 * its stored order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The player portraits, in display order, by portrait GUID: read from Resources/GameData/PlayerPortraitDb.json.</summary>
	[Serializable]
	public class PlayerPortraitDatabase : IEnumerable<PlayerPortraitData>
	{
		public List<PlayerPortraitData> data = new List<PlayerPortraitData>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "PlayerPortraitDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;
		[NonSerialized][OmitFromChecksum]
		public Dictionary<GUID, PlayerPortraitData> byguid;

		void PostSerialize()
		{
			// Rebuilt on every PostSerialize. If a GUID is listed twice, the first entry stays in
			// the index and the later one exists only in data.
			byguid = new Dictionary<GUID, PlayerPortraitData>();
			foreach (var portrait in data)
			{
				if (XDebug.Verify(!byguid.ContainsKey(portrait.Portrait), "PlayerPortraitDb: portrait {0} twice", portrait.Portrait))
				{
					byguid.Add(portrait.Portrait, portrait);
				}
			}
			checksum = CRC32.AddObject(this);
			XDebug.Log("PlayerPortraitDb portraits: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static PlayerPortraitDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<PlayerPortraitDatabase>(filename);
			db.PostSerialize();
			return db;
		}

		/// <summary>The portrait of that GUID, or null.</summary>
		public PlayerPortraitData Get(GUID portrait)
		{
			PlayerPortraitData result;
			// TryGetValue leaves result null for an unknown GUID, so a missing portrait gives null
			// instead of an exception.
			byguid.TryGetValue(portrait, out result);
			return result;
		}

		public IEnumerator<PlayerPortraitData> GetEnumerator()
		{
			return data.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
