using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The layouts of Crucible runs: which nodes (by index in CrucibleState.Nodes) are connected, and the gold that a node
	/// won gives. Read from Resources/GameData/CrucibleLayoutDb.json.
	/// </summary>
	[Serializable]
	public class CrucibleLayoutDatabase : ISingleton
	{
		[Serializable]
		public class Connection
		{
			public int Id1;
			public int Id2;
		}

		[Serializable]
		public class Layout
		{
			public GUID Guid;
			public List<Connection> Connections = new List<Connection>();
			/// <summary>The gold that each node won gives.</summary>
			public int RewardGold;
		}

		[NonSerialized][OmitFromChecksum]
		private const string filename = "CrucibleLayoutDb";

		public List<Layout> data = new List<Layout>();

		[NonSerialized][OmitFromChecksum]
		public uint checksum;
		[NonSerialized][OmitFromChecksum]
		private Dictionary<GUID, Layout> byGuid = new Dictionary<GUID, Layout>();

		public ISingleton Init()
		{
			var db = Json.FromJsonResouceFile<CrucibleLayoutDatabase>(filename);
			if (!XDebug.Verify(db != null, "CrucibleLayoutDatabase: {0} did not load", filename))
			{
				return new CrucibleLayoutDatabase();
			}
			foreach (Layout layout in db.data)
			{
				if (XDebug.Verify(!db.byGuid.ContainsKey(layout.Guid), "CrucibleLayoutDb: layout {0} twice", layout.Guid))
				{
					db.byGuid.Add(layout.Guid, layout);
				}
			}
			db.checksum = CRC32.AddObject(db);
			XDebug.Log("CrucibleLayoutDb layouts: {0}   crc: {1:x}", db.data.Count, db.checksum);
			return db;
		}

		/// <summary>The layout of that GUID, or null.</summary>
		public Layout Get(GUID layoutGuid)
		{
			Layout layout;
			return byGuid.TryGetValue(layoutGuid, out layout) ? layout : null;
		}
	}
}
