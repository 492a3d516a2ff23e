using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The looks of the path and power cards (RelicDb), matched to the cards by name when the card set is post-processed.
	/// </summary>
	[Serializable]
	public class RelicDatabase
	{
		public List<RelicData> data = new List<RelicData>();
	}
}
