/*
 * Computes what a ranked match pays out. Standard rewards and their preview are passed to
 * BaseGameMode with a multiplier of 1, while rank point (RP) and MMR changes are worked out here
 * from both players' setup data and the server settings. GetRpReward picks a base value from the
 * opponent kind and the result, shifts it by how far the rating gap lies outside an even band,
 * then clamps it so the player keeps their tier and their current 1000-point step. GetMmrReward
 * scales a 100-point baseline by the MMR gap, capped at 5000. Both return null when the change
 * would be zero.
 */
using System;
using UnityEngine;

using BrisaTec.Util;
using static BrisaTec.Util.Json;

namespace BrisaTec.Ccg
{
    public class Ranked : BaseGameMode
    {
		public static Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult)
		{
			return GetStandardRewards(rng, gameSetup, serverSettings, playerData, gameResult, "Ranked", 1f, true, true, true, true, false, true, true);
		}

		public static void GetRewardsPreview(IServerSettings serverSettings, IPlayerData playerData, bool humanOpponent, out int Coin, out bool BonusCoin, out int Xp, out int EmblemChance, out int SingleCardReward)
		{
			BaseGameMode.GetStandardRewardsPreview(serverSettings, playerData, 1f, humanOpponent, out Coin, out BonusCoin, out Xp, out EmblemChance, out SingleCardReward);
		}

		public static Rewards GetRpReward(IServerSettings serverSettings, SGame sgame, SPlayer splayer)
		{
			// Returns null for non-ranked matches, for players with a negative RP, and when the
			// game does not have exactly two players.
			if (splayer.SetupData.MatchType != MatchType.Ranked)
				return null;

			if (splayer.SetupData.RP < 0)
				return null;

			if(!XDebug.Verify(sgame.players.Count == 2, ParamGuard.Null))
				return null;
			SPlayer oppositePlayer = sgame.GetOppositePlayer(splayer.Index);

			bool winner = splayer.IsWinner;
			bool loser = splayer.IsLoser;

			int myRp = splayer.SetupData.RP;
			RankTier myRank = Ranking.GetRankTierFromRP(myRp);
			// Server reward tables are indexed by tier, so the index is clamped to 0..4.
			int rankIdx = XMath.Clamp((int)myRank, 0, 4);
			bool isVsMob = oppositePlayer.SetupData.mobGuid != GUID.Invalid;

			int rewara = 0;
			
			// An opponent with a valid mob GUID is AI, and fixed per-tier AI values apply. A draw
			// pays half of a win; all table values are scaled by 10 here.
			if (isVsMob)
			{
				if(winner)
				{
					rewara = serverSettings.RankedRewardWinVsAi[rankIdx] * 10;
				}
				else if(loser)
				{
					rewara = serverSettings.RankedRewardLossVsAi[rankIdx] * 10;
				}
				else
				{
					//draw
					rewara = serverSettings.RankedRewardWinVsAi[rankIdx] * 10 / 2;
				}
			}
			else
			{
				int isYourRpLower;
				int pctTween = 0;
				int yourRp = oppositePlayer.SetupData.RP;
				// A negative opponent RP means it can't be compared, so the gap is measured in MMR
				// instead, with the MMR even band and limits.
				if (yourRp < 0)
				{
					int myMmr = splayer.SetupData.MMR;
					int yourMmr = oppositePlayer.SetupData.MMR;

					int mmrDelta = myMmr - yourMmr;

					int serverMmrEven = serverSettings.MmrEven;
					int rankedPctMax = XMath.Max(serverSettings.RankedLimitMMR[rankIdx] - serverMmrEven, 1); // avoid divide-by-zero in pctEven & pctTween calcs

					// isYourRpLower is 1 when the opponent is lower by more than the even band, -1
					// when higher, and 0 inside the band. pctTween is the part of the gap beyond
					// the band, as a percentage of (limit - even band).
					if (mmrDelta > serverMmrEven) {
						isYourRpLower = 1;
						pctTween = XMath.Clamp(mmrDelta - serverMmrEven, 0, rankedPctMax) * 100 / rankedPctMax;
					}
					else if (mmrDelta < -serverMmrEven) {
						isYourRpLower = -1;
						pctTween = XMath.Clamp(-mmrDelta - serverMmrEven, 0, rankedPctMax) * 100 / rankedPctMax;
					}
					else {
						isYourRpLower = 0;
					}
				}
				else
				{
					int rpDelta = myRp - yourRp;

					int serverRpEven = serverSettings.RankedEven * 10;
					int rankedPctMax = XMath.Max(serverSettings.RankedLimitRP[rankIdx] * 10 - serverRpEven, 1); // avoid divide-by-zero in pctEven & pctTween calcs

					// Example: RankedEven 5 gives a band of 50; RankedLimitRP 25 gives a span of
					// 250 - 50 = 200. An rpDelta of 150 gives clamp(100, 0, 200) * 100 / 200 =
					// 50%.
					if (rpDelta > serverRpEven) {
						isYourRpLower = 1;
						pctTween = XMath.Clamp(rpDelta - serverRpEven, 0, rankedPctMax) * 100 / rankedPctMax; // max value is 100
					}
					else if (rpDelta < -serverRpEven) {
						isYourRpLower = -1;
						pctTween = XMath.Clamp(-rpDelta - serverRpEven, 0, rankedPctMax) * 100 / rankedPctMax; // max value is 100
					}
					else {
						isYourRpLower = 0;
					}
				}

				// Against a lower opponent a win moves from the even value toward the lower value
				// by pctTween. A draw (neither winner nor loser) gets half of that.
				if (isYourRpLower > 0) {
					if (!loser) {
						int rechap = (serverSettings.RankedRewardWinVsEven[rankIdx] - serverSettings.RankedRewardWinVsLower[rankIdx]) * 10;
						XDebug.Verify(rechap >= 0, ParamGuard.Null);
						rewara = serverSettings.RankedRewardWinVsEven[rankIdx] * 10 - rechap * pctTween / 100;
						if (!winner)
							rewara /= 2;
					}
					else {
						// Losses move the other way. With LossVsEven -10 and LossVsLower -15,
						// lechap is 50, and a 50% gap gives -100 - 25 = -125.
						int lechap = (serverSettings.RankedRewardLossVsEven[rankIdx] - serverSettings.RankedRewardLossVsLower[rankIdx]) * 10;
						XDebug.Verify(lechap >= 0, ParamGuard.Null);
						rewara = serverSettings.RankedRewardLossVsEven[rankIdx] * 10 - lechap * pctTween / 100;
					}
				}
				else if (isYourRpLower < 0) {
					// Against a higher opponent the result moves from the even value toward the
					// higher value, so upsets pay more and losses cost less.
					if (!loser) {
						int rechap = (serverSettings.RankedRewardWinVsHigher[rankIdx] - serverSettings.RankedRewardWinVsEven[rankIdx]) * 10;
						XDebug.Verify(rechap >= 0, ParamGuard.Null);
						rewara = serverSettings.RankedRewardWinVsEven[rankIdx] * 10 + rechap * pctTween / 100;
						if (!winner)
							rewara /= 2;
					}
					else {
						int lechap = (serverSettings.RankedRewardLossVsHigher[rankIdx] - serverSettings.RankedRewardLossVsEven[rankIdx]) * 10;
						XDebug.Verify(lechap >= 0, ParamGuard.Null);
						rewara = serverSettings.RankedRewardLossVsEven[rankIdx] * 10 + lechap * pctTween / 100;
					}
				}
				else if(!loser)
				{
					rewara = serverSettings.RankedRewardWinVsEven[rankIdx] * 10;
					if (!winner)
						rewara /= 2;
				}
				else
				{
					rewara = serverSettings.RankedRewardLossVsEven[rankIdx] * 10;
				}
			}

			// prevent player from falling below their current tier
			int rankBottomRp = ((int)myRank - 1) * 10 * 100 * 10;
			// The tier floor is (tier - 1) * 10000 RP. A loss is clamped so that the new total
			// lands exactly on it.
			if (myRp + rewara < rankBottomRp)
			{
				rewara = rankBottomRp - myRp;
			}

			// prevent player from falling below the current 1000 RP step
			int pointSpan = 1000;
			int stepBottomRp = (myRp / pointSpan) * pointSpan;
			// This applies only when RP sits strictly above its step bottom. Example: 3250 with
			// -400 becomes -250, ending at 3000. At exactly 3000 the player can drop below.
			if (stepBottomRp < myRp && myRp + rewara < stepBottomRp)
			{
				rewara = stepBottomRp - myRp;
			}

			if (rewara == 0)
				return null;
			
			// bump +1 if the new total falls on an even 1000 RP
			int newPlayerTotal = myRp + rewara;
			int rpTenths = (newPlayerTotal / 1000) * 1000;
			// Example: 2950 + 50 lands on 3000, so the gain becomes 51 and the total 3001. Only
			// gains are bumped, so a loss clamped to a step bottom stays there.
			if (rewara > 0 && newPlayerTotal == rpTenths)
			{
				rewara += 1;
			}

			Rewards retval = new Rewards();
			// The Rewards object carries both the delta and the resulting total.
			retval.AddRp(rewara, myRp + rewara);

			// When a gain crosses into a new tier, the season reward at index (new tier - 1) is
			// merged in. Index and array bounds are checked first, so a missing entry simply adds
			// nothing.
			if (rewara > 0)
			{
				RankTier newRank = Ranking.GetRankTierFromRP(myRp + rewara);
				if (newRank != myRank)
				{
					int index = (int)newRank - 1;
					SeasonData seasonData = MTSingleton<WorldDatabase>.Instance.GetSeasonData();
					if (seasonData != null && seasonData.Rewards != null && index >= 0 && seasonData.Rewards.Length > index && seasonData.Rewards[index] != null)
					{
						retval.Merge(seasonData.Rewards[index]);
					}
				}
			}
			return retval;
		}

		public static Rewards GetMmrReward(IServerSettings serverSettings, SGame sgame, SPlayer splayer)
        {
            // Only Ranked and Versus matches change MMR. AI opponents and draws return null.
            if (sgame.MatchType != MatchType.Ranked && sgame.MatchType != MatchType.Versus)
                return null;

			XDebug.Verify(sgame.players.Count == 2, ParamGuard.Null);

			SPlayer oppositePlayer = sgame.GetOppositePlayer(splayer.Index);
			if(oppositePlayer.SetupData.mobGuid != GUID.Invalid)
				return null;

			bool winner = splayer.IsWinner;
			bool loser = splayer.IsLoser;
						
			if(!winner && !loser)
				return null;
			
			int mmr = 0;
			int mmrDeltaMax = 5000;			// max swing in standings
			int win_even = 100;				// baseline gain
			
			// Negative MMR is treated as 0 for both players.
			int yourMmr = Math.Max(0, splayer.SetupData.MMR);
			int mmrOfOpponent = Math.Max(0, oppositePlayer.SetupData.MMR);
			
			if(winner){
				// A favoured winner gains less as the gap grows. At 1000 above the opponent the
				// gain is 100 - 20 = 80. More than 5000 above gives 0, so null is returned.
				if(yourMmr >= mmrOfOpponent){
					if( yourMmr <= mmrOfOpponent + mmrDeltaMax){
						int mmrDelta = yourMmr - mmrOfOpponent;
						mmr = win_even - (win_even*mmrDelta/mmrDeltaMax);
					}
				}else{
					// An underdog win gains 100 plus up to 400 more, reaching 500 at a gap of 5000
					// or more.
					int currentSteps = Math.Min(mmrOfOpponent - yourMmr, mmrDeltaMax);
					mmr = win_even + (win_even*4)*currentSteps/mmrDeltaMax; // 5x reward for upset
				}
			}else{
				
				if(yourMmr >= mmrOfOpponent){
					// A favoured loser loses 100 to 500, growing with the gap. An underdog loser
					// loses 100 minus the gap share, down to 0 at a 5000 gap.
					int currentSteps = Math.Min(yourMmr - mmrOfOpponent, mmrDeltaMax);
					mmr = -(win_even + (win_even*4)*currentSteps/mmrDeltaMax); // 5x penalty for loss upset
				}else{
					int currentSteps = Math.Min(mmrOfOpponent - yourMmr, mmrDeltaMax);
					mmr = -(win_even - (win_even*currentSteps)/mmrDeltaMax);
				}
				
			}

			if (mmr == 0)
				return null;

			Rewards retval = new Rewards();
			retval.AddMmr(mmr, yourMmr + mmr);
			return retval;
		}
	}
}
