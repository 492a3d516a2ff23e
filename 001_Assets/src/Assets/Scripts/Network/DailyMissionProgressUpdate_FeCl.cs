/*
 * Reports one mission's progress; Progress is a long, and IsComplete is sent alongside it rather
 * than worked out from it.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The progress of one daily mission.</summary>
	[Serializable]
	public class DailyMissionProgressUpdate_FeCl : NetMessage
	{
		public GUID DailyMissionGuid;
		public long Progress;
		public bool IsComplete;

		public DailyMissionProgressUpdate_FeCl()
		{
			EMessage = EMessage.DailyMissionProgressUpdate;
		}

		/// <summary>
		/// Takes no token, unlike the claim and reroll messages.
		/// </summary>
		public DailyMissionProgressUpdate_FeCl(GUID dailyMissionGuid, long progress, bool isComplete) : this()
		{
			DailyMissionGuid = dailyMissionGuid;
			Progress = progress;
			IsComplete = isComplete;
		}
	}
}
