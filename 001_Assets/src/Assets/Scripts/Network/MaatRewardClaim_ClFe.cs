/*
 * Claims a Maat reward by Level; the reply, MaatRewardClaim_FeCl, shares EMessage.MaatRewardClaim
 * and carries the Rewards.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Claims a Maat reward.</summary>
	[Serializable]
	public class MaatRewardClaim_ClFe : NetMessage
	{
		public int Level;

		public MaatRewardClaim_ClFe()
		{
			EMessage = EMessage.MaatRewardClaim;
		}

		public MaatRewardClaim_ClFe(ulong token, int level) : this()
		{
			Token = token;
			Level = level;
		}
	}
}
