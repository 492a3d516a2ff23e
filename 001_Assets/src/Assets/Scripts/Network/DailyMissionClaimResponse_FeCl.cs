/*
 * Echoes the claimed mission's GUID back under EMessage.DailyMissionClaim, the same kind as the
 * claim request, with the token given to the constructor.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A daily mission whose reward was claimed.</summary>
	[Serializable]
	public class DailyMissionClaimResponse_FeCl : NetMessage
	{
		public GUID Guid;

		public DailyMissionClaimResponse_FeCl()
		{
			EMessage = EMessage.DailyMissionClaim;
		}

		public DailyMissionClaimResponse_FeCl(ulong token, GUID guid) : this()
		{
			Token = token;
			Guid = guid;
		}
	}
}
