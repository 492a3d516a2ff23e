/*
 * A claim for an achievement's reward. The parameterless constructor sets EMessage, and the other
 * constructor chains to it before filling Token and AchievementGuid.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Claims the reward of a completed achievement.</summary>
	[Serializable]
	public class AchievementRewardClaim_ClFl : NetMessage
	{
		public GUID AchievementGuid;

		public AchievementRewardClaim_ClFl()
		{
			EMessage = EMessage.AchievementRewardClaim;
		}

		public AchievementRewardClaim_ClFl(ulong token, GUID achievementGuid) : this()
		{
			Token = token;
			AchievementGuid = achievementGuid;
		}
	}
}
