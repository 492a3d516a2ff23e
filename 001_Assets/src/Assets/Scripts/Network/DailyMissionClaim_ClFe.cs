using System;

namespace BrisaTec.Ccg
{
	/// <summary>Claims the reward of a completed daily mission.</summary>
	[Serializable]
	public class DailyMissionClaim_ClFe : NetMessage
	{
		public GUID Guid;

		public DailyMissionClaim_ClFe()
		{
			EMessage = EMessage.DailyMissionClaim;
		}

		public DailyMissionClaim_ClFe(ulong token, GUID guid) : this()
		{
			Token = token;
			Guid = guid;
		}
	}
}
