using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The server side of the rewards (a stand-alone client runs its own): store purchases and daily mission claims are
	/// validated and performed with it. It holds no state of its own yet: the rewards go into the player's data.
	/// </summary>
	public class SRewardsController
	{
		/// <summary>
		/// Gives the rewards to the stand-alone player's data and returns the tables that changed; the client's data then
		/// holds them, so no message goes back for them.
		/// </summary>
		public PersistenceTableAsFlags Apply(Rewards rewards, ref List<NetMessage> updateMessages, MatchType matchType, string reason)
		{
			XDebug.Log("Rewards for {0}: {1} reward(s)", reason, rewards != null ? rewards.Count : 0);
			var client = GlobalSingleton<ClientController>.Instance;
			if (!XDebug.Verify(client.IsStandAlone, "SRewardsController.Apply: only stand-alone play applies its own rewards"))
			{
				return PersistenceTableAsFlags.None;
			}
			return client.ApplyRewards(rewards, matchType, false) ? PersistenceTableAsFlags.Player : PersistenceTableAsFlags.None;
		}
	}
}
