using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The player's Crucible run, and the decks (id and name) to start one with.</summary>
	[Serializable]
	public class CrucibleGetStateResponse_FeCl : NetMessage
	{
		public CrucibleState CrucibleState;
		public List<STuple<DBID, string>> Decks;

		public CrucibleGetStateResponse_FeCl()
		{
			EMessage = EMessage.CrucibleGetState;
		}
	}
}
