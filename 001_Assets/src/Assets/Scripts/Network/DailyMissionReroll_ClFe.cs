/*
 * Names by Guid the daily mission to replace; DailyMissionRerollResponse_FeCl answers under the
 * same EMessage.DailyMissionReroll.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Replaces a daily mission with another.</summary>
	[Serializable]
	public class DailyMissionReroll_ClFe : NetMessage
	{
		public GUID Guid;

		public DailyMissionReroll_ClFe()
		{
			EMessage = EMessage.DailyMissionReroll;
		}

		public DailyMissionReroll_ClFe(ulong token, GUID guid) : this()
		{
			Token = token;
			Guid = guid;
		}
	}
}
