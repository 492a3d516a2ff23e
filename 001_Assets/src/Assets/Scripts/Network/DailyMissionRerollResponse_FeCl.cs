/*
 * Returns the replacing mission with the rerolled mission's Guid and the time of the reroll.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The mission that replaced a rerolled one.</summary>
	[Serializable]
	public class DailyMissionRerollResponse_FeCl : NetMessage
	{
		public GUID Guid;
		public SDailyMissionState Mission;
		public DateTime LastReroll;

		public DailyMissionRerollResponse_FeCl()
		{
			EMessage = EMessage.DailyMissionReroll;
		}

		/// <summary>
		/// Sets only Token; the other fields are filled afterwards.
		/// </summary>
		public DailyMissionRerollResponse_FeCl(ulong token) : this()
		{
			Token = token;
		}
	}
}
