using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The maat reward steps, by index from 0, each with the maat it needs: read from Resources/GameData/PlayerMaatDb.json.</summary>
	[Serializable]
	public class PlayerMaatDatabase
	{
		public List<PlayerMaatData> data = new List<PlayerMaatData>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "PlayerMaatDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;

		void PostSerialize()
		{
			for (int i = 1; i < data.Count; i++)
			{
				XDebug.Verify(data[i].Maat >= data[i - 1].Maat, "PlayerMaatDb: maat goes down at index {0}", i);
			}
			checksum = CRC32.AddObject(this);
			XDebug.Log("PlayerMaatDb steps: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static PlayerMaatDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<PlayerMaatDatabase>(filename);
			db.PostSerialize();
			return db;
		}

		public PlayerMaatData Get(int index)
		{
			if (!XDebug.Verify(index >= 0 && index < data.Count, "Invalid maat index: {0}", index))
			{
				return null;
			}
			return data[index];
		}

		/// <summary>The index of the highest step that this much maat has reached (0 if none).</summary>
		public int GetIndex(int maat)
		{
			int index = 0;
			for (int i = 0; i < data.Count && data[i].Maat <= maat; i++)
			{
				index = i;
			}
			return index;
		}
	}
}
