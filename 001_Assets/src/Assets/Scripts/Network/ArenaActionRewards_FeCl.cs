using System;

namespace BrisaTec.Ccg
{
	/// <summary>The rewards of an arena run, collected.</summary>
	[Serializable]
	public class ArenaActionRewards_FeCl : ArenaAction_FeCl
	{
		public Rewards Rewards;

		public ArenaActionRewards_FeCl()
		{
		}
	}
}
