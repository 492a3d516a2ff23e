/*
 * Describes the persisted player account record and two bit-flag sets: status flags kept on the
 * player, and flags naming persistence tables and kinds. IPlayerData gathers currencies,
 * progression, rewards, decks, the collection and per-mode states behind properties, and many of
 * them are settable so other code can change them in place.
 */
namespace BrisaTec.Ccg {
	using System;
	using System.Collections.Generic;

	public interface IPlayerData {
		DBID AccountId { get; }

		string Name { get; }

		GameDifficulty Difficulty { get; }

		GUID Portrait { get; }

		int Level { get; set; }

		int Experience { get; set; }

		int Maat { get; set; }

		int Karma { get; set; }

		Ranking Ranking { get; set; }

		void OnUpdateRanking();

		int Gold { get; set; }

		int Premium { get; set; }

		int Emblems { get; set; }

		int Essence { get; set; }

		DBID CurrentDeck { get; }

		PlayerDataStatusFlags Flags { get; set; }

		HashSet<GUID> PlayerModifiers { get; }

		ulong WeeklyChestSeed { get; set; }

		DateTime WeeklyChestLastOpen { get; set; }

		DateTime WeeklyChestEnergyTimestamp { get; set; }

		SHints Hints { get; }

		DateTime LastBonusRefreshTime { get; set; }

		int PveBonusEarnedToday { get; set; }

		int PvpBonusEarnedToday { get; set; }

		int PersistentBonusEarnedToday { get; set; }

		int PersistentBonus { get; set; }

		int DailyWins { get; set; }

		Inventory Inventory { get; }

		GauntletState GauntletState { get; }

		ArenaState ArenaState { get; }

		MissionState MissionState { get; }

		ICardCollection Collection { get; }

		SStoreWeeklyChest StoreWeeklyChest { get; }

		IDeckList Decklist { get; }

		IDictionary<DBID, DbDeck> Decks { get; }

		SDailyMissionCollection DailyMissionCollection { get; }

		PlayStats PlayStats { get; }

		PlayerSurvey PlayerSurvey { get; }

		HashSet<GUID> UnlockedPlayerPortraits { get; }

		HashSet<GUID> UnlockedCardbacks { get; }

		MatchHistory MatchHistory { get; }

		/// <summary>
		///	Stores the time that the corresponding store data's uri limit was reached.
		/// </summary>
		Dictionary<GUID, DateTime> StoreSkuToLimitedOfferData { get; set; }

 		/// <summary>
 		/// Keys are puzzle ids and values are the current completion mask, as the inline comments
 		/// mark, so each puzzle can track up to 64 bits.
 		/// </summary>
 		Dictionary<int/*puzzleId*/, ulong/*curCompletionMask*/> PuzzleProgress { get; set; }

		BrisaTec.Util.BitSet ClaimedLevelRewards { get; set; }

		BrisaTec.Util.BitSet ClaimedMaatRewards { get; set; }

		void UpdateCardCompletion();

		Dictionary<GUID, PlayerLoginNotificationData> PlayerLoginNotificationData { get; set; }
	}

	/// <summary>
	/// Each member is its own bit, so several statuses can be held at once and tested with &amp;;
	/// for example, GauntletInProgress | HasNewCards is 3.
	/// </summary>
	[Flags]
	public enum PlayerDataStatusFlags {
		GauntletInProgress = 1 << 0,
		HasNewCards = 1 << 1,
		IsGuestAccount = 1 << 2,
		IsAccountPendingVerification = 1 << 3,
		StoryGameInProgress = 1 << 4,
		BrawlGameInProgress = 1 << 5,
		DailyMissionsUnlocked = 1 << 6,
		ArenaInProgress = 1 << 7,
		PracticeGameInProgress = 1 << 8,
		PuzzleGameInProgress = 1 << 9,
		TrialsInProgress = 1 << 10,
		HasPlayed2v2 = 1 << 11,
		Developer = 1 << 12,
		ExternalTester = 1 << 13,
		QMode = 1 << 14,
		/// <summary>
		/// AccountBadges and QModeAvailable are both Developer | ExternalTester, which is 4096 +
		/// 8192 = 12288, so the two are equal and either bit alone makes (flags &amp;
		/// AccountBadges) nonzero.
		/// </summary>
		AccountBadges = Developer | ExternalTester,
		QModeAvailable = Developer | ExternalTester,
	}

	/// <summary>
	/// Each bit names one storage target, marked table or kind by its trailing comment; None is 0
	/// and selects nothing, while a set such as Account | Deck is 4 + 64 = 68 and selects two.
	/// </summary>
	[Flags]
	public enum PersistenceTableAsFlags {
		None = 0,
		AccountLookupByEmail = 1 << 0, // table
		AccountLookupByPlayerName = 1 << 1, // table
		Account = 1 << 2, // kind
		AccountAux = 1 << 3, // kind
		Collection = 1 << 4, // kind
		DeckList = 1 << 5, // kind
		Deck = 1 << 6, // kind
		Player = 1 << 7, // table
		Inventory = 1 << 8, // kind
		Gauntlet = 1 << 9, // kind
		GameRecordings = 1 << 10, // kind
		RankedSeason = 1 << 11, // table
		RankedLeague = 1 << 12, // table
		Arena = 1 << 13, // kind
		ExternalTxn = 1 << 14, // kind
		OAuthGoogleIdToAccountId = 1 << 15, // table
		OAuthFacebookIdToAccountId = 1 << 16, // table
		MatchHistory = 1 << 17, // kind
		CodeRedeems = 1 << 18, // kind
	}
}
