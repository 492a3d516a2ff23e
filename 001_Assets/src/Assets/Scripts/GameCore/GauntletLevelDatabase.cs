/*
 * Loads the Gauntlet level table from a JSON resource and prepares it in PostSerialize.
 * PostSerialize checks each row, computes a CRC32 checksum of the loaded object, logs the level
 * count and checksum, and hands the data to WorldDatabase.Backup. LoadFromResource is the entry
 * point, and the checksum is set only there.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The Gauntlet levels, from level 1 (data[0]) up: read from Resources/GameData/GauntletLevelDb.json.</summary>
	[Serializable]
	public class GauntletLevelDatabase
	{
		public List<GauntletLevelData> data = new List<GauntletLevelData>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "GauntletLevelDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;

		void PostSerialize()
		{
			for (int i = 0; i < data.Count; i++)
			{
				// Row i must hold level i + 1 with at least one life, so data[0] is level 1; a row
				// at index 2 with Level 4 fails the check.
				XDebug.Verify(data[i].Level == i + 1 && data[i].Lives > 0, "GauntletLevelDb: bad row {0}", i);
			}
			checksum = CRC32.AddObject(this);
			XDebug.Log("GauntletLevelDb levels: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static GauntletLevelDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<GauntletLevelDatabase>(filename);
			db.PostSerialize();
			return db;
		}
	}
}
