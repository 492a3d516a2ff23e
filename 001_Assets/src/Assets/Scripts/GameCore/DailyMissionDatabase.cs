/*
 * Loads the mission definitions from a JSON resource, post-processes each entry, computes a CRC
 * over the whole database and hands it to GameDatabase.Backup with that CRC. LoadFromResource sets
 * the instance as the pending singleton before post-processing runs.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class DailyMissionDatabase : MTSingleton<DailyMissionDatabase>, ISingleton
	{
		[OmitFromChecksum]
		private const string filename = "DailyMissionDb";
		[OmitFromChecksum]
		public uint checksum;

		public Dictionary<GUID, DailyMissionData> ByGuid = new Dictionary<GUID, DailyMissionData>();

		public ISingleton Init() { return LoadFromResource(); }

		public static DailyMissionDatabase LoadFromResource()
		{
			var instance = Json.FromJsonResouceFile<DailyMissionDatabase>(filename,
				optionFlags: Json.OptionFlags.PerformVersioning);
			MTSingleton<DailyMissionDatabase>.setPendingInstance(instance);
			instance.PostProcess();
			return instance;
		}

		/// <summary>
		/// A missing GUID logs a warning with the GUID in hex and returns null; debugSource only
		/// appears in that log line.
		/// </summary>
		public DailyMissionData Get(GUID guid, string debugSource = "")
		{
			DailyMissionData missionData;
			if (!ByGuid.TryGetValue(guid, out missionData))
			{
				XDebug.LogWarning("DailyMissionDatabase: GUID[{0}, 0x{1}] not found. Source:{2}", guid, guid.value.ToString("X"), debugSource);
			}
			return missionData;
		}

		private void PostProcess()
		{
			foreach (var missionData in ByGuid.Values)
			{
				missionData.PostProcess();
			}
			// The CRC is taken after every entry has been post-processed.
			checksum = CRC32.AddObject(this, 0);

			XDebug.Log("DailyMissionDatabase count: {0}   crc: {1:x}", ByGuid.Count, checksum);

			GameDatabase.Backup(this, filename, checksum);
		}
	}
}
