/*
 * Casual versus mode. It gets its end-of-game rewards and reward previews by passing fixed
 * arguments to the standard helpers in BaseGameMode.
 */
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class Versus : BaseGameMode {
    	#region EOS Rewards
    	/// <summary>
    	/// Uses the label "Casual" and a multiplier of 1.0; the boolean flags are passed unchanged
    	/// to GetStandardRewards.
    	/// </summary>
    	public static Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult)
    	{
    		return GetStandardRewards(rng, gameSetup, serverSettings, playerData, gameResult, "Casual", 1.0f, true, true, true, true, false, true, true);
    	}

    	/// <summary>
    	/// Uses the same 1.0 multiplier as GetRewards, and passes on whether the opponent is human.
    	/// </summary>
    	public static void GetRewardsPreview(IServerSettings serverSettings, IPlayerData playerData, bool humanOpponent,
    				   out int Coin,
    				   out bool BonusCoin,
    				   out int Xp,
    				   out int EmblemChance,
    				   out int SingleCardReward)
    	{
    		GetStandardRewardsPreview(serverSettings, playerData, 1.0f, humanOpponent,
    			out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
    	}
    	#endregion
    }
}
