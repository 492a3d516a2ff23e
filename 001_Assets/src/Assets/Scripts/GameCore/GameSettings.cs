using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The server's game settings: starting health, the rewards of a game against a player or the AI (experience, gold,
	/// maat and the odds of the random rewards), the daily bonuses and when they refresh, and the time for a decision out
	/// of turn. The defaults are those of a stand-alone client.
	/// </summary>
	[Serializable]
	public class GameSettings
	{
		public int DefaultPlayerHealth = 20;
		public int DefaultPlayerHealth2v2 = 15;

		public int VsPlayerExperience = 100;
		public int VsAiExperience = 50;
		public int VsPlayerWinGold = 10;
		public int VsPlayerLossGold = 5;
		public int VsPlayerWinBonusGold = 20;
		public int VsPlayerLossBonusGold = 10;
		public int VsAiWinGold = 5;
		public int VsAiWinBonusGold = 10;
		public int VsPlayerCasualMaat = 1;
		public int VsPlayerRankedMaat = 2;
		public int VsPlayer2v2Maat = 1;
		public int VsPlayerArenaMaat = 2;

		public float VsPlayerEmblemProbability = 0.25f;
		public float VsAiEmblemProbability = 0.1f;
		public float VsPlayerDailyWinProbability = 1f;
		public float VsAiDailyWinProbability = 1f;
		public float VsPlayerRelicProbability = 0.05f;
		public float VsAiRelicProbability = 0.02f;
		public float VsPlayerPortraitProbability = 0.05f;
		public float VsAiPortraitProbability = 0.02f;
		public float VsPlayerCardbackProbability = 0.05f;
		public float VsAiCardbackProbability = 0.02f;

		public int DailyWinRewards = 3;
		public int PvpBonusPerDay = 3;
		public int PveBonusPerDay = 3;
		/// <summary>The hour of the day (UTC) at which the daily rewards refresh.</summary>
		public int RewardsRefreshHourUtc = 0;

		/// <summary>Seconds that a player has for a decision out of turn.</summary>
		public int OutOfTurnDecisionSeconds = 20;

		public TimeSpan OutOfTurnDecisionTimeLimit => TimeSpan.FromSeconds( OutOfTurnDecisionSeconds );

		/// <summary>Game events (emotes, pointing) a client may send in a minute; the budget refills at that rate.</summary>
		public float ClientEventThrottle = 60f;
		/// <summary>Emblems that opening the weekly chest costs.</summary>
		public int WeeklyChestEmblemCost = 5;
		/// <summary>Seconds that a disconnected player has to come back before conceding (where the game allows it).</summary>
		public int DisconnectedGracePeriodSeconds = 60;
		public TimeSpan DisconnectedGracePeriod => TimeSpan.FromSeconds( DisconnectedGracePeriodSeconds );
		public bool QModeEnabled = false;
		/// <summary>The match types that may not be played now, separated by spaces (MatchType names).</summary>
		public string DisabledGameModes = "";
		/// <summary>Where crash reports go, and the environment that they name (none in stand-alone play).</summary>
		public string CrashReportHost = "";
		public string Environment = "standalone";
		/// <summary>Whether the string tables are loaded from GameDataUrlBase (by their hashes) rather than from the build.</summary>
		public bool RemoteGameDataEnabled = false;
		public string GameDataUrlBase = "";
		public string English_US_StringTableHash = "";
		public string English_US_WorldStringsHash = "";
		public string English_US_ServerStringsHash = "";
		/// <summary>Multipliers of the essence that making and unmaking a card costs or gives, by CardRarity (and for wild cards).</summary>
		public float[] CraftingMakeMultipliers = { 1f, 1f, 1f, 1f };
		public float[] CraftingUnmakeMultipliers = { 1f, 1f, 1f, 1f };
		public float[] CraftingUnmakeWildMultipliers = { 1f, 1f, 1f, 1f };
		/// <summary>Words that player names and chat may not hold, separated by spaces (any case).</summary>
		public string BannedWords = "";
		/// <summary>The longest pause of the turn timer while a player is disconnected, in seconds.</summary>
		public int DisconnectedEndTurnPauseSecondsMax = 60;
		public TimeSpan DisconnectedEndTurnPauseTimeMax => TimeSpan.FromSeconds( DisconnectedEndTurnPauseSecondsMax );
		/// <summary>The time bank a player may build, as a multiple of the turn time.</summary>
		public float EndTurnTimeBankMultiplier = 1f;
		/// <summary>Entry fees of a Gauntlet and an Arena run.</summary>
		public int GauntletEntryFeeGold = 100;
		public int ArenaEntryFeeGold = 150;
		public int ArenaEntryFeeMythril = 100;
		/// <summary>Gold for a Gauntlet run without a loss: given outright, and taken from the day's bonus pool.</summary>
		public int PerfectGauntletExtraCoin = 50;
		public int PerfectGauntletExtraBonusCoin = 50;
		/// <summary>The loot table of the weekly chest (LootTableDb.json's WeeklyChest).</summary>
		public GUID WeeklyChestLootTable = new GUID(81003UL);
		/// <summary>Where the card gallery's art is downloaded ({0} the card's GUID, {1} its art name): this machine.</summary>
		public string GalleryUrlFormat = "http://localhost/gallery/{1}.jpg";
		/// <summary>The Twitch overlay's client id and its PubSub service (none set: the overlay does not connect).</summary>
		public string TwitchOverlayOAuthClientId = "";
		public string TwitchOverlayPubSubUrlBase = "";
		/// <summary>The last time at or before now at which the daily rewards refreshed.</summary>
		public DateTime GetLastRewardsRefreshTime( DateTime nowUtc )
		{
			var refresh = nowUtc.Date.AddHours( RewardsRefreshHourUtc );
			return refresh > nowUtc ? refresh.AddDays( -1 ) : refresh;
		}
	}
}
