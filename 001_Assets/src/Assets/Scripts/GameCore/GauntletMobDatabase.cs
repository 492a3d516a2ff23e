/*
 * Loads the Gauntlet opponents (MobData rows) from a JSON resource. PostSerialize then computes a
 * CRC32 checksum of the loaded object, logs the count and checksum, and passes both to
 * WorldDatabase.Backup. Unlike the level table, the rows are not checked.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The computer opponents of the Gauntlet: read from Resources/GameData/GauntletMobDb.json.</summary>
	[Serializable]
	public class GauntletMobDatabase
	{
		public List<MobData> data = new List<MobData>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "GauntletMobDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;

		void PostSerialize()
		{
			checksum = CRC32.AddObject(this);
			XDebug.Log("GauntletMobDb mobs: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static GauntletMobDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<GauntletMobDatabase>(filename);
			db.PostSerialize();
			return db;
		}
	}
}
