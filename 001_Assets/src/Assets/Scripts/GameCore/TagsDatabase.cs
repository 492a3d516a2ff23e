/*
 * Loads the tag table from the JSON resource, then checksums it, logs the tag count with the
 * checksum, and hands the table and checksum to WorldDatabase.Backup.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The card tags, each with its place in display order: read from Resources/GameData/TagsDb.json.</summary>
	[Serializable]
	public class TagsDatabase
	{
		public Dictionary<string, int> Tags = new Dictionary<string, int>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "TagsDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;

		void PostSerialize()
		{
			// The checksum is taken over the whole object after loading, so it changes whenever
			// any tag or its order value changes.
			checksum = CRC32.AddObject(this);
			XDebug.Log("TagsDb tags: {0}   crc: {1:x}", Tags.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static TagsDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<TagsDatabase>(filename);
			db.PostSerialize();
			return db;
		}
	}
}
