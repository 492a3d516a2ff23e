using System;

namespace BrisaTec.Ccg
{
	/// <summary>How many players accepted a found match; none when it was cancelled.</summary>
	[Serializable]
	public class MatchOnDeckUpdate_FeCl : NetMessage
	{
		public DBID GameId;
		public int PlayerTotal;
		public int ReadyCount;
		public bool ReturnToQueue;

		public MatchOnDeckUpdate_FeCl()
		{
			EMessage = EMessage.MatchOnDeckUpdate;
		}
	}
}
