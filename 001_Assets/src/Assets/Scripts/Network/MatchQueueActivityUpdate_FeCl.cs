using System;

namespace BrisaTec.Ccg
{
	/// <summary>Which match queues have players waiting.</summary>
	[Serializable]
	public class MatchQueueActivityUpdate_FeCl : NetMessage
	{
		public uint MatchQueueActivityFlags;

		public MatchQueueActivityUpdate_FeCl()
		{
			EMessage = EMessage.MatchQueueActivityUpdate;
		}
	}
}
