using System;

namespace BrisaTec.Ccg
{
	/// <summary>The ranked league the player joined (DBID.Invalid while it is not yet joined).</summary>
	[Serializable]
	public class JoinLeague_FeCl : NetMessage
	{
		public int Season;
		public DBID League;
		public string Name;
		public int RP;
		/// <summary>Where the player is in joining (shown while matched into the league).</summary>
		public string Status;

		public JoinLeague_FeCl()
		{
			EMessage = EMessage.JoinRanked;
		}
	}
}
