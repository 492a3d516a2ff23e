/*
 * Loads the player-level table from a JSON resource, then PostSerialize numbers the levels, checks
 * that experience never drops, takes a checksum and stores a backup; Get maps a level counted from
 * 1 to its entry.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The player levels, from level 1 (data[0]) up: read from Resources/GameData/PlayerLevelDb.json.</summary>
	[Serializable]
	public class PlayerLevelDatabase
	{
		public List<PlayerLevelData> data = new List<PlayerLevelData>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "PlayerLevelDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;

		void PostSerialize()
		{
			for (int i = 0; i < data.Count; i++)
			{
				// The level comes from the position, not from the data: data[0] becomes level 1
				// and data[4] becomes level 5.
				data[i].Level = i + 1;
				XDebug.Verify(i == 0 || data[i].Experience >= data[i - 1].Experience, "PlayerLevelDb: experience goes down at level {0}", i + 1);
			}
			checksum = CRC32.AddObject(this);
			XDebug.Log("PlayerLevelDb levels: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static PlayerLevelDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<PlayerLevelDatabase>(filename);
			db.PostSerialize();
			return db;
		}

		public PlayerLevelData Get(int level)
		{
			// Any level outside 1..data.Count, such as 0 or Count + 1, returns null instead of
			// indexing the list.
			if (!XDebug.Verify(level >= 1 && level <= data.Count, "Invalid player level: {0}", level))
			{
				return null;
			}
			return data[level - 1];
		}
	}
}
