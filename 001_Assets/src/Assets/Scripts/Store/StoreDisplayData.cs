using System;

namespace BrisaTec.Ccg
{
	/// <summary>What a store tile shows of an item of the store (handed to IStoreTile.Initialize).</summary>
	[Serializable]
	public class StoreDisplayData
	{
		/// <summary>The item of the store database that the tile sells (none for the weekly chest).</summary>
		public GUID StoreItemGuid;
		public bool IsWeeklyChest;
	}
}
