/*
 * Gives Brawl its rewards and reward preview by forwarding to the shared standard routines with
 * fixed arguments, all of whose effects are decided inside those routines.
 */
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Brawl games against the AI: the standard rewards, played against no human.</summary>
	public class Brawl : BaseGameMode
	{
		public static Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult)
		{
			return GetStandardRewards(rng, gameSetup, serverSettings, playerData, gameResult, "Brawl", 1f, true, true, true, true, false, true, true);
		}

		public static void GetRewardsPreview(IServerSettings serverSettings, IPlayerData playerData, out int Coin, out bool BonusCoin, out int Xp, out int EmblemChance, out int SingleCardReward)
		{
			// The preview passes the same 1f as the real reward, followed by a single false flag
			// in place of the reward call's longer flag list.
			GetStandardRewardsPreview(serverSettings, playerData, 1f, false, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
		}
	}
}
