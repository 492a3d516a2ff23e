using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Metrics record: a daily mission had its reward claimed.</summary>
	[Serializable]
	public class SMetricsDailyMissionClaim
	{
		public DBID AccountId;
		public GUID DailyMissionGuid;

		public SMetricsDailyMissionClaim(DBID accountId, GUID dailyMissionGuid)
		{
			AccountId = accountId;
			DailyMissionGuid = dailyMissionGuid;
		}
	}
}
