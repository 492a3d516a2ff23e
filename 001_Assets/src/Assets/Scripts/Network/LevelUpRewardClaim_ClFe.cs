/*
 * Claims the reward of one player Level; the reply, LevelUpRewardClaim_FeCl, shares
 * EMessage.LevelUpRewardClaim and carries the Rewards.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Claims the reward of a player level.</summary>
	[Serializable]
	public class LevelUpRewardClaim_ClFe : NetMessage
	{
		public int Level;

		public LevelUpRewardClaim_ClFe()
		{
			EMessage = EMessage.LevelUpRewardClaim;
		}

		public LevelUpRewardClaim_ClFe(ulong token, int level) : this()
		{
			Token = token;
			Level = level;
		}
	}
}
