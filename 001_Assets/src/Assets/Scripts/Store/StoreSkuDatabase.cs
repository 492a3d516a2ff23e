using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The items of the store by GUID: read from Resources/GameData/StoreSkuDb.json.</summary>
	[Serializable]
	public class StoreSkuDatabase : MTSingleton<StoreSkuDatabase>, ISingleton
	{
		public List<StoreSkuData> data = new List<StoreSkuData>();
		[NonSerialized]
		private Dictionary<GUID, StoreSkuData> byGuid = new Dictionary<GUID, StoreSkuData>();

		public ISingleton Init()
		{
			var db = Json.FromJsonResouceFile<StoreSkuDatabase>("StoreSkuDb") ?? new StoreSkuDatabase();
			db.byGuid = new Dictionary<GUID, StoreSkuData>();
			foreach (var sku in db.data)
			{
				if (XDebug.Verify(!db.byGuid.ContainsKey(sku.Guid), "StoreSkuDb: item {0} twice", sku.Guid))
				{
					db.byGuid.Add(sku.Guid, sku);
				}
			}
			XDebug.Log("StoreSkuDb items: {0}", db.data.Count);
			return db;
		}

		/// <summary>The item of that GUID, or null (with a warning naming the context).</summary>
		public StoreSkuData Get(GUID guid, string context)
		{
			StoreSkuData sku;
			if (!byGuid.TryGetValue(guid, out sku))
			{
				XDebug.LogWarning("StoreSkuDb: no item {0} {1}", guid, context);
			}
			return sku;
		}
	}
}
