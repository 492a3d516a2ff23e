using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The loot table an Arena run earns for each number of wins (Rewards[wins]): read from Resources/GameData/ArenaDb.json.</summary>
	[Serializable]
	public class ArenaDatabase
	{
		public List<GUID> Rewards = new List<GUID>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "ArenaDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;

		void PostSerialize()
		{
			checksum = CRC32.AddObject(this);
			XDebug.Log("ArenaDb rewards: {0}   crc: {1:x}", Rewards.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static ArenaDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<ArenaDatabase>(filename);
			db.PostSerialize();
			return db;
		}

		/// <summary>The loot table of that many wins; more wins than rows get the last row's.</summary>
		public GUID GetRewards(int wins)
		{
			if (!XDebug.Verify(Rewards.Count > 0 && wins >= 0, "Invalid arena wins: {0}", wins))
			{
				return GUID.Invalid;
			}
			return Rewards[Math.Min(wins, Rewards.Count - 1)];
		}
	}
}
