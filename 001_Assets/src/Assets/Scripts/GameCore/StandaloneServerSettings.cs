/*
 * Provides server settings for standalone play from fixed values. Some are literal constants and
 * the rest are arrays read from Globals on each access.
 */
namespace BrisaTec.Ccg
{
	/// <summary>
	/// Several array properties return the Globals arrays themselves rather than copies, so a
	/// change made through one caller is seen through every path to Globals. The explicit
	/// GameSettings property returns a GameSettings instance created with each settings object.
	/// </summary>
	public class StandaloneServerSettings : IServerSettings
	{
		public int SpecialBoosterChance => 200;
		public int[] WildCardBoosterChance => Globals.WildCardBoosterChance;
		public int QueueTimetoMatchDisallowPlayerSec => 3;
		public int[] QueueTimeToMatchAllowMobsSec => Globals.QueueTimeToMatchAllowMobsSec;
		public int[] MatchMakerWindowAllowMobMidRP => Globals.MatchMakerWindowAllowMobMidRP;
		public int[] MatchMakerWindowAllowMobMidMMR => Globals.MatchMakerWindowAllowMobMidMMR;
		public int[] MatchMakerWindowAllowMobFullRP => Globals.MatchMakerWindowAllowMobFullRP;
		public int[] MatchMakerWindowAllowMobFullMMR => Globals.MatchMakerWindowAllowMobFullMMR;
		public int[] QueueTimeToMatchDisallowMobsSec => Globals.QueueTimeToMatchDisallowMobsSec;
		public int[] MatchMakerWindowDisallowMobMidRP => Globals.MatchMakerWindowDisallowMobMidRP;
		public int[] MatchMakerWindowDisallowMobMidMMR => Globals.MatchMakerWindowDisallowMobMidMMR;
		public int[] MatchMakerWindowDisallowMobFullRP => Globals.MatchMakerWindowDisallowMobFullRP;
		public int[] MatchMakerWindowDisallowMobFullMMR => Globals.MatchMakerWindowDisallowMobFullMMR;
		public int RankedEven => 100;
		public int MmrEven => 300;
		public int[] RankedLimitRP => Globals.RankedLimitRP;
		public int[] RankedLimitMMR => Globals.RankedLimitMMR;
		public int[] RankedRewardWinVsAi =>Globals.RankedRewardWinVsAi;
		public int[] RankedRewardLossVsAi =>Globals.RankedRewardLossVsAi;
		public int[] RankedRewardWinVsEven =>Globals.RankedRewardWinVsEven;
		public int[] RankedRewardLossVsEven =>Globals.RankedRewardLossVsEven;
		public int[] RankedRewardWinVsLower =>Globals.RankedRewardWinVsLower;
		public int[] RankedRewardLossVsLower =>Globals.RankedRewardLossVsLower;
		public int[] RankedRewardWinVsHigher =>Globals.RankedRewardWinVsHigher;
		public int[] RankedRewardLossVsHigher =>Globals.RankedRewardLossVsHigher;
		public int NewAccountBonusPool => 10800;
		GameSettings IServerSettings.GameSettings => gameSettings;
		GameSettings gameSettings = new GameSettings();
	}
}
