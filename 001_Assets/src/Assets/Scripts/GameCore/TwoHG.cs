/*
 * Passes reward requests for two-headed giant games to BaseGameMode's standard helpers with fixed
 * arguments: the label "2HG", 1f and a row of flags for the rewards, and 1f with the caller's
 * humanOpponent for the preview.
 */
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Two-headed giant (two teams of two): the standard rewards.</summary>
	public class TwoHG : BaseGameMode
	{
		public static Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult)
		{
			return GetStandardRewards(rng, gameSetup, serverSettings, playerData, gameResult, "2HG", 1f, true, true, true, true, false, true, true);
		}

		public static void GetRewardsPreview(IServerSettings serverSettings, IPlayerData playerData, bool humanOpponent, out int Coin, out bool BonusCoin, out int Xp, out int EmblemChance, out int SingleCardReward)
		{
			GetStandardRewardsPreview(serverSettings, playerData, 1f, humanOpponent, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
		}
	}
}
