using System;

namespace BrisaTec.Ccg
{
	/// <summary>The state of a matchmaking queue entry: taken out, or how many more players it has found.</summary>
	[Serializable]
	public class MatchmakingQueueUpdate_FeCl : NetMessage
	{
		public DBID MatchSessionId;
		public bool Removed;
		public int Status;

		public MatchmakingQueueUpdate_FeCl()
		{
			EMessage = EMessage.MatchmakingQueueUpdate;
		}
	}
}
