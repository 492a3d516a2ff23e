using System;

namespace BrisaTec.Ccg
{
	/// <summary>What a store tile shows of an item of the store (handed to IStoreTile.Initialize).</summary>
	[Serializable]
	public class StoreDisplayData
	{
	}
}
