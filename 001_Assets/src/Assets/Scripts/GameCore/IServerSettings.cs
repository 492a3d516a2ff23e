/*
 * Read-only server tuning: booster chances, queue times and matchmaking windows in RP and MMR
 * split by whether mobs are allowed, ranked limits, reward tables against AI and against even,
 * lower or higher opponents, and a new-account bonus pool; IServerSettingsHandle exposes one
 * settings object.
 */
namespace BrisaTec.Ccg {

	public interface IServerSettings {

		GameSettings GameSettings { get; }

		int SpecialBoosterChance { get; }

		int[] WildCardBoosterChance { get; }

		/// <summary>
		/// This is the only queue time given as a single int; the other queue times and the windows
		/// are arrays.
		/// </summary>
		int QueueTimetoMatchDisallowPlayerSec { get; }

		int[] QueueTimeToMatchAllowMobsSec { get; }

		int[] MatchMakerWindowAllowMobMidRP { get; }

		int[] MatchMakerWindowAllowMobMidMMR { get; }

		int[] MatchMakerWindowAllowMobFullRP { get; }

		int[] MatchMakerWindowAllowMobFullMMR { get; }

		int[] QueueTimeToMatchDisallowMobsSec { get; }

		int[] MatchMakerWindowDisallowMobMidRP { get; }

		int[] MatchMakerWindowDisallowMobMidMMR { get; }

		int[] MatchMakerWindowDisallowMobFullRP { get; }

		int[] MatchMakerWindowDisallowMobFullMMR { get; }

		int RankedEven { get; }

		int MmrEven { get; }

		int[] RankedLimitRP { get; }

		int[] RankedLimitMMR { get; }

		int[] RankedRewardWinVsAi { get; }

		int[] RankedRewardLossVsAi { get; }

		int[] RankedRewardWinVsEven { get; }

		int[] RankedRewardLossVsEven { get; }

		int[] RankedRewardWinVsLower { get; }

		int[] RankedRewardLossVsLower { get; }

		int[] RankedRewardWinVsHigher { get; }

		int[] RankedRewardLossVsHigher { get; }

		int NewAccountBonusPool { get; }
	}

	public interface IServerSettingsHandle {
		IServerSettings ServerSettings { get; }
	}
}
