using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Fixed settings of the game: the art a new deck and a new player get, the first instance ids of a game, reward
	/// scaling, payment timeouts, and the ranked and matchmaking tables that stand-alone play uses as server settings
	/// (StandaloneServerSettings). Tables by rank are indexed by rank tier (5 tiers), tables by rarity by CardRarity.
	/// </summary>
	public static class Globals
	{
		/// <summary>A build for shows: no sign-in, no store.</summary>
		public static readonly bool DemoMode = false;

		public static readonly GUID NewDeckArt = new GUID(52001UL);
		public static readonly GUID DefaultPlayerPortrait = new GUID(51001UL);
		/// <summary>The characters a deck name may hold.</summary>
		public const string AllowedNameCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 -_'!?.,&()";

		/// <summary>The id that stands for the game itself; after SGame's static range (the players end at 58).</summary>
		public static readonly IID GameIid = new IID(59u);
		/// <summary>SGame generates ids after this one.</summary>
		public static readonly IID InitialIid = new IID(100u);

		public static readonly TimeSpan PaymentTimeout = TimeSpan.FromSeconds(60);
		public static readonly TimeSpan PaymentLongTimeout = TimeSpan.FromMinutes(5);

		// Rewards of a game against a human scale up from the minimum to 1 between the min and max number of turns.
		public const float RewardsScalerChallengeGame = 0.5f;
		public const int RewardsScalerMinTurnsWin = 3;
		public const int RewardsScalerMaxTurnsWin = 10;
		public const int RewardsScalerMinTurnsLoss = 5;
		public const int RewardsScalerMaxTurnsLoss = 15;
		public const float RewardsScalerMinWin = 0.5f;
		public const float RewardsScalerMinLoss = 0.0f;

		/// <summary>By rarity: one booster card in this many is a wild card.</summary>
		public static readonly int[] WildCardBoosterChance = { 100, 80, 60, 40 };

		// Matchmaking: after each queue time (seconds), the RP/MMR window widens to the next value.
		public static readonly int[] QueueTimeToMatchAllowMobsSec = { 10, 20, 30 };
		public static readonly int[] MatchMakerWindowAllowMobMidRP = { 100, 200, 400 };
		public static readonly int[] MatchMakerWindowAllowMobMidMMR = { 100, 200, 400 };
		public static readonly int[] MatchMakerWindowAllowMobFullRP = { 200, 400, 800 };
		public static readonly int[] MatchMakerWindowAllowMobFullMMR = { 200, 400, 800 };
		public static readonly int[] QueueTimeToMatchDisallowMobsSec = { 20, 40, 60 };
		public static readonly int[] MatchMakerWindowDisallowMobMidRP = { 100, 300, 600 };
		public static readonly int[] MatchMakerWindowDisallowMobMidMMR = { 100, 300, 600 };
		public static readonly int[] MatchMakerWindowDisallowMobFullRP = { 200, 600, 1200 };
		public static readonly int[] MatchMakerWindowDisallowMobFullMMR = { 200, 600, 1200 };

		// Ranked, by rank tier: the RP/MMR limits and the RP won or lost (in tenths) against each kind of opponent.
		public static readonly int[] RankedLimitRP = { 50, 50, 50, 50, 50 };
		public static readonly int[] RankedLimitMMR = { 100, 100, 100, 100, 100 };
		public static readonly int[] RankedRewardWinVsAi = { 10, 8, 6, 4, 2 };
		public static readonly int[] RankedRewardLossVsAi = { 0, -2, -3, -4, -5 };
		public static readonly int[] RankedRewardWinVsEven = { 20, 18, 16, 14, 12 };
		public static readonly int[] RankedRewardLossVsEven = { 0, -10, -12, -14, -16 };
		public static readonly int[] RankedRewardWinVsLower = { 15, 13, 11, 9, 7 };
		public static readonly int[] RankedRewardLossVsLower = { 0, -14, -16, -18, -20 };
		public static readonly int[] RankedRewardWinVsHigher = { 25, 23, 21, 19, 17 };
		public static readonly int[] RankedRewardLossVsHigher = { 0, -6, -8, -10, -12 };
	}
}
