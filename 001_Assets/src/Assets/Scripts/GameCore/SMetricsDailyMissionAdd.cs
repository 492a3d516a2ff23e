using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Metrics record: a daily mission was given to a player.</summary>
	[Serializable]
	public class SMetricsDailyMissionAdd
	{
		public DBID AccountId;
		public GUID DailyMissionGuid;

		public SMetricsDailyMissionAdd(DBID accountId, GUID dailyMissionGuid)
		{
			AccountId = accountId;
			DailyMissionGuid = dailyMissionGuid;
		}
	}
}
