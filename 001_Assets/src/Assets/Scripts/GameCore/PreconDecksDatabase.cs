/*
 * Loads the preconstructed decks from a JSON resource with versioning turned on, then records a
 * checksum, logs the deck count and stores a backup. No index is built and nothing is checked, so
 * callers read Decks directly.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The preconstructed decks: read from Resources/GameData/PreconDecksDb.json.</summary>
	[Serializable]
	public class PreconDecksDatabase
	{
		public List<Deck> Decks = new List<Deck>();
		[NonSerialized][OmitFromChecksum]
		const string filename = "PreconDecksDb";
		[NonSerialized][OmitFromChecksum]
		public uint checksum;

		void PostSerialize()
		{
			checksum = CRC32.AddObject(this);
			XDebug.Log("PreconDecksDb decks: {0}   crc: {1:x}", Decks.Count, checksum);
			WorldDatabase.Backup(filename, this, checksum);
		}

		public static PreconDecksDatabase LoadFromResource(WorldDatabase wdb)
		{
			var db = Json.FromJsonResouceFile<PreconDecksDatabase>(filename, optionFlags: Json.OptionFlags.PerformVersioning);
			db.PostSerialize();
			return db;
		}
	}
}
