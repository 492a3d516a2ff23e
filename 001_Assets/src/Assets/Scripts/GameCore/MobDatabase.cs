/*
 * Loads the mob table from a JSON resource, then indexes it by GUID and by name, computes its
 * checksum and backs it up. The lookups work only on a database that went through
 * LoadFromResource, since the indices are built there.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The computer opponents, by GUID and by name: read from Resources/GameData/MobDb.json.</summary>
	[Serializable]
	public class MobDatabase
	{
		public List<MobData> data = new List<MobData>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "MobDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;
		[NonSerialized][OmitFromChecksum]
		public Dictionary<GUID, MobData> byguid;
		[NonSerialized][OmitFromChecksum]
		public Dictionary<string, MobData> byname;

		void PostSerialize()
		{
			byguid = new Dictionary<GUID, MobData>();
			byname = new Dictionary<string, MobData>();
			foreach (var mob in data)
			{
				// Skips, with a Verify report, a null row or one whose GUID or name is already
				// indexed, so the first of two duplicates wins.
				if (XDebug.Verify(mob != null && !byguid.ContainsKey(mob.guid) && !byname.ContainsKey(mob.name), "MobDb: duplicate or empty row"))
				{
					byguid.Add(mob.guid, mob);
					byname.Add(mob.name, mob);
				}
			}
			// Computed after indexing, over the fields not marked OmitFromChecksum, and handed to
			// the backup with the table.
			checksum = CRC32.AddObject(this);
			XDebug.Log("MobDb mobs: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static MobDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<MobDatabase>(filename);
			db.PostSerialize();
			return db;
		}

		public MobData Get(string name)
		{
			MobData mob;
			// A missing name is reported and null is returned.
			XDebug.Verify(byname.TryGetValue(name, out mob), "MobDb: no mob named {0}", name);
			return mob;
		}

		public MobData Get(GUID guid)
		{
			// Same lookup as TryGet, but a miss is reported.
			MobData mob = TryGet(guid);
			XDebug.Verify(mob != null, "MobDb: no mob {0}", guid);
			return mob;
		}

		/// <summary>The mob of that GUID, or null without a warning (for GUIDs that may name a player's portrait instead).</summary>
		public MobData TryGet(GUID guid)
		{
			MobData mob;
			byguid.TryGetValue(guid, out mob);
			return mob;
		}
	}
}
