using System;

namespace BrisaTec.Ccg
{
	/// <summary>Starts the game of a node of the Crucible map.</summary>
	[Serializable]
	public class CrucibleStartMatch_ClFe : NetMessage
	{
		public DBID CrucibleId;
		public int NodeId;

		public CrucibleStartMatch_ClFe()
		{
			EMessage = EMessage.CrucibleStartMatch;
		}

		public CrucibleStartMatch_ClFe(ulong token, DBID crucibleId, int nodeId) : this()
		{
			Token = token;
			CrucibleId = crucibleId;
			NodeId = nodeId;
		}
	}
}
