using System;

namespace BrisaTec.Ccg
{
	/// <summary>The rewards of a gauntlet run, collected.</summary>
	[Serializable]
	public class GauntletActionRewards_FeCl : GauntletAction_FeCl
	{
		public Rewards Rewards;

		public GauntletActionRewards_FeCl()
		{
		}
	}
}
