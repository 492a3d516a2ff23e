/*
 * Lists removed missions as full SDailyMissionState values rather than GUIDs; no constructor sets
 * the list, deserialization does.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Daily missions the server took away.</summary>
	[Serializable]
	public class DailyMissionsRemoved_FeCl : NetMessage
	{
		public List<SDailyMissionState> Missions;

		public DailyMissionsRemoved_FeCl()
		{
			EMessage = EMessage.DailyMissionsRemoved;
		}
	}
}
