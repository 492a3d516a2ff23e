using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Metrics record: a daily mission was rerolled (replaced).</summary>
	[Serializable]
	public class SMetricsDailyMissionReroll
	{
		public DBID AccountId;
		public GUID DailyMissionGuid;

		public SMetricsDailyMissionReroll(DBID accountId, GUID dailyMissionGuid)
		{
			AccountId = accountId;
			DailyMissionGuid = dailyMissionGuid;
		}
	}
}
