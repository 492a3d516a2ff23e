using System;

namespace BrisaTec.Ccg
{
	/// <summary>The ranked league the player joined.</summary>
	[Serializable]
	public class JoinLeague_FeCl : NetMessage
	{
		public int Season;
		public DBID League;
		public string Name;
		public int RP;

		public JoinLeague_FeCl()
		{
			EMessage = EMessage.JoinRanked;
		}
	}
}
