/*
 * The reply to MaatRewardClaim_ClFe, under the same EMessage, with the Rewards given.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A Maat reward, claimed.</summary>
	[Serializable]
	public class MaatRewardClaim_FeCl : NetMessage
	{
		public Rewards Rewards;

		public MaatRewardClaim_FeCl()
		{
			EMessage = EMessage.MaatRewardClaim;
		}
	}
}
