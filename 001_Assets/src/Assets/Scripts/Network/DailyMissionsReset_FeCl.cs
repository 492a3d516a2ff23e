using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's daily missions, all anew.</summary>
	[Serializable]
	public class DailyMissionsReset_FeCl : NetMessage
	{
		public SDailyMissionStateCollection DailyMissionStateCollection;

		public DailyMissionsReset_FeCl()
		{
			EMessage = EMessage.DailyMissionReset;
		}
	}
}
