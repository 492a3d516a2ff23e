using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>A chest node of a Crucible run opened: the items it gave.</summary>
	[Serializable]
	public class CrucibleEventRewardChest_FeCl : NetMessage
	{
		public DBID CrucibleId;
		public int NodeId;
		public List<Item> Items;

		public CrucibleEventRewardChest_FeCl() : base(EMessage.CrucibleEventRewardChest)
		{
		}
	}
}
