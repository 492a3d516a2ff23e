/*
 * Delivers added missions in full, with the time of the last refresh, under
 * EMessage.DailyMissionsAdded.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>New daily missions, and when the missions were last refreshed.</summary>
	[Serializable]
	public class DailyMissionsAdded_FeCl : NetMessage
	{
		public List<SDailyMissionState> Missions;
		public DateTime LastDailyMissionRefresh;

		public DailyMissionsAdded_FeCl()
		{
			EMessage = EMessage.DailyMissionsAdded;
		}

		/// <summary>
		/// Stores the list as passed, without copying it, and sets no Token.
		/// </summary>
		public DailyMissionsAdded_FeCl(List<SDailyMissionState> missions, DateTime lastDailyMissionRefresh) : this()
		{
			Missions = missions;
			LastDailyMissionRefresh = lastDailyMissionRefresh;
		}
	}
}
