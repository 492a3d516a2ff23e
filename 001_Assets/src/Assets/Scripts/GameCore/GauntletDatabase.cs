/*
 * Load with LoadFromResource first, then call PostProcess once the level database is loaded. Until
 * then there are no levels, so GetNumLevels is 0 and every lookup fails its check. The lookups
 * take levels from 1 and stages from 0.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The Gauntlet's stages, each row a stage of a level: read from Resources/GameData/GauntletDb.json. PostProcess joins
	/// them to the levels of the GauntletLevelDatabase (levels from 1, stages from 0).
	/// </summary>
	[Serializable]
	public class GauntletDatabase
	{
		public List<GauntletData> data = new List<GauntletData>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "GauntletDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;
		[NonSerialized][OmitFromChecksum]
		List<GauntletLevelData> levels = new List<GauntletLevelData>();
		[NonSerialized][OmitFromChecksum]
		List<List<GauntletData>> stages = new List<List<GauntletData>>();

		void PostSerialize()
		{
			// The checksum covers the rows as loaded, since it is taken before PostProcess fills
			// the lookup lists.
			checksum = CRC32.AddObject(this);
			XDebug.Log("GauntletDb stages: {0}   crc: {1:x}", data.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static GauntletDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<GauntletDatabase>(filename);
			db.PostSerialize();
			return db;
		}

		public void PostProcess(WorldDatabase wdb)
		{
			levels = new List<GauntletLevelData>();
			stages = new List<List<GauntletData>>();
			if (XDebug.Verify(wdb.gauntletleveldb != null))
			{
				levels.AddRange(wdb.gauntletleveldb.data);
			}
			foreach (var level in levels)
			{
				stages.Add(new List<GauntletData>());
			}
			foreach (var stage in data)
			{
				// Rows must list each level's stages as 0, 1, 2 in order. If stage 0 of level 2 is
				// missing, its stage 1 is checked against a count of 0 and dropped, and so is
				// every later row of that level.
				if (XDebug.Verify(stage.Level >= 1 && stage.Level <= levels.Count, "GauntletDb: stage of unknown level {0}", stage.Level)
					&& XDebug.Verify(stage.Stage == stages[stage.Level - 1].Count, "GauntletDb: level {0} stage {1} out of order", stage.Level, stage.Stage))
				{
					stages[stage.Level - 1].Add(stage);
				}
			}
		}

		public int GetNumLevels()
		{
			return levels.Count;
		}

		public int GetNumStagesInLevel(int level)
		{
			// An unknown level counts as having no stages.
			return level >= 1 && level <= stages.Count ? stages[level - 1].Count : 0;
		}

		public GauntletLevelData GetLevel(int level)
		{
			if (!XDebug.Verify(level >= 1 && level <= levels.Count, "Invalid gauntlet level: {0}", level))
			{
				return null;
			}
			return levels[level - 1];
		}

		public GauntletData GetStage(int level, int stage)
		{
			// This one check also rejects a bad level, since an unknown level has 0 stages and so
			// no stage index is below that count.
			if (!XDebug.Verify(stage >= 0 && stage < GetNumStagesInLevel(level), "Invalid gauntlet level {0} stage {1}", level, stage))
			{
				return null;
			}
			return stages[level - 1][stage];
		}
	}
}
