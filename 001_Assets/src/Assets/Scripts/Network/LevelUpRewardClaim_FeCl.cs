using System;

namespace BrisaTec.Ccg
{
	/// <summary>The reward of a player level, claimed.</summary>
	[Serializable]
	public class LevelUpRewardClaim_FeCl : NetMessage
	{
		public Rewards Rewards;

		public LevelUpRewardClaim_FeCl()
		{
			EMessage = EMessage.LevelUpRewardClaim;
		}
	}
}
