/*
 * Holds the logged in player's account state as plain public fields. Shared game logic reaches it
 * through an explicit IPlayerData implementation, whose members mostly read or write those same
 * fields. ReadFromPlayerSave and WriteToPlayerSave copy the fields from and to a PlayerSaveData,
 * and reading fills defaults for a few parts that may be missing. Two kinds of derived state hang
 * off the stored fields: the card completion counts, refreshed by UpdateCardCompletion, and a
 * daily mission collection built lazily on first use. Clear resets every instance field, public
 * and private, by copying it from a freshly constructed instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The logged in player's account data, as the server keeps it in its database and sends it (PlayerDataMessage);
	/// kept up to date by the server's messages, or by the client itself when it plays stand-alone (then written to the
	/// local save). The counters are fields: the message handlers update them by ref.
	/// </summary>
	[Serializable]
	public class PlayerData : IPlayerData
	{
		/// <summary>
		/// Stays Invalid until a caller sets it; neither the constructor nor ReadFromPlayerSave
		/// assigns it.
		/// </summary>
		public DBID AccountId = DBID.Invalid;
		public string Name;
		public string Email;
		public GUID Portrait;
		public GameDifficulty Difficulty;
		public PlayerDataStatusFlags Flags;
		/// <summary>The token a guest account registers with.</summary>
		public string GuestRegisterToken;
		public bool IsSignedUpForMobileNotifications;

		/// <summary>
		/// Starts at 1, and ReadFromPlayerSave raises any lower saved level to 1.
		/// </summary>
		public int Level = 1;
		public int Experience;
		public int Maat;
		public int Karma;
		public Ranking Ranking;

		public int Gold;
		public int Premium;
		public int Emblems;
		public int Essence;

		public ulong WeeklyChestSeed;
		public DateTime WeeklyChestLastOpen;
		public DateTime WeeklyChestEnergyTimestamp;

		public DateTime LastBonusRefreshTime;
		public int PveBonusEarnedToday;
		public int PvpBonusEarnedToday;
		public int PersistentBonusEarnedToday;
		public int PersistentBonus;
		public int DailyWins;

		public CardList Collection;
		/// <summary>
		/// Kept in step with Collection by UpdateCardCompletion, which stores the collection's
		/// Count here as an int.
		/// </summary>
		public int CardsInCollection;
		/// <summary>Per card set, how many of its cards of each rarity the player has.</summary>
		public Dictionary<CardSet, uint[]> CardCompletion;
		public DeckList DeckList;
		/// <summary>
		/// Separate from DeckList.Equipped. EquippedDeckId reads the deck list, while
		/// IPlayerData.CurrentDeck reads this field, and ReadFromPlayerSave sets only the deck
		/// list's equipped id.
		/// </summary>
		public DBID CurrentDeck = DBID.Invalid;
		/// <summary>The decks whose cards the client has received.</summary>
		public HashSet<DBID> RetrievedDecks = new HashSet<DBID>();
		/// <summary>
		/// ReadFromPlayerSave replaces this set with the save's unlocked modifiers, or with an
		/// empty set when the save has none.
		/// </summary>
		public HashSet<GUID> PlayerModifiers = new HashSet<GUID>();
		public GUID FavoriteCard;
		public DeckCardback FavoriteCardback;

		public Inventory Inventory;
		public MissionState Missions;
		public GauntletState GauntletState;
		public ArenaState ArenaState;
		public SDailyMissionStateCollection DailyMissionStateCollection;
		public List<AchievementState> AchievementStateCollection;
		public MatchHistory MatchHistory;
		public PlayStats PlayStats;
		public PlayerSurvey PlayerSurvey;
		public SHints Hints;
		public UserSettings UserSettings;

		public GUID InProgressGuid;
		public GUID InProgressPuzzleGuid;
		public Dictionary<int, ulong> PuzzleProgress;
		/// <summary>
		/// Passed through to and from the save unchanged, together with its history in
		/// SavedGameHistory and the puzzle state.
		/// </summary>
		public SGame SavedGameState;
		public GameHistory SavedGameHistory;
		public SGame SavedPuzzleState;

		public BitSet ClaimedLevelRewards;
		public BitSet ClaimedMaatRewards;
		public Dictionary<GUID, DateTime> StoreSkuToLimitedOfferData;
		public HashSet<GUID> UnlockedPlayerPortraits;
		public HashSet<GUID> UnlockedCardbacks;
		public HashSet<OAuthProvider> LinkedOAuthProviders;
		public Dictionary<GUID, PlayerLoginNotificationData> PlayerLoginNotificationData;

		/// <summary>
		/// Built on the first read of IPlayerData.DailyMissionCollection and then reused. Because
		/// Clear also copies non-public fields, Clear resets it to null.
		/// </summary>
		[NonSerialized] private SDailyMissionCollection dailyMissionCollection;

		public bool IsGuestAccount
		{
			get { return GetFlag(PlayerDataStatusFlags.IsGuestAccount); }
		}

		/// <summary>The equipped deck; DBID.Invalid when there is none.</summary>
		public DBID EquippedDeckId
		{
			get { return DeckList != null ? DeckList.Equipped : DBID.Invalid; }
		}

		public bool GetFlag(PlayerDataStatusFlags flag)
		{
			// True only when every bit of flag is set, so a combined flag needs all of its bits,
			// and a zero flag always gives true.
			return (Flags & flag) == flag;
		}

		public void SetFlag(PlayerDataStatusFlags flag, bool value = true)
		{
			// Sets or clears just the bits of flag and leaves the other bits as they are.
			if (value)
			{
				Flags |= flag;
			}
			else
			{
				Flags &= ~flag;
			}
		}

		/// <summary>Puts the deck in the deck list, in the place of the deck of the same id if there is one.</summary>
		public void SetDeck(Deck deck)
		{
			// When the deck or the deck list is null, Verify reports it and nothing changes.
			if (!XDebug.Verify(deck != null && DeckList != null))
			{
				return;
			}
			if (DeckList.Decks == null)
			{
				DeckList.Decks = new List<Deck>();
			}
			// Matches on Dbid, so a deck saved again replaces its old entry instead of being added
			// twice. A deck with an id not yet in the list is appended at the end.
			int index = DeckList.FindIndex(deck.Dbid);
			if (index >= 0)
			{
				DeckList.Decks[index] = deck;
			}
			else
			{
				DeckList.Decks.Add(deck);
			}
		}

		/// <summary>Forgets everything (on logout): a new, empty player.</summary>
		public void Clear()
		{
			PlayerData empty = new PlayerData();
			// Copies each instance field from a new PlayerData, so the field initializers apply
			// again. Level becomes 1, AccountId and CurrentDeck become Invalid, RetrievedDecks and
			// PlayerModifiers become empty sets, and every other reference becomes null.
			foreach (var field in typeof(PlayerData).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				field.SetValue(this, field.GetValue(empty));
			}
		}

		/// <summary>Tells the client that the player's ranking changed.</summary>
		public void OnUpdateRanking()
		{
			// Only the instance the client controller currently holds forwards the change. Any
			// other instance, or any instance before the controller exists, does nothing.
			if (GlobalSingleton<ClientController>.IsInstantiated && GlobalSingleton<ClientController>.Instance.PlayerData == this)
			{
				GlobalSingleton<ClientController>.Instance.OnUpdateRanking();
			}
		}

		/// <summary>Counts again, per card set and rarity, the cards of the collection.</summary>
		public void UpdateCardCompletion()
		{
			if (Collection != null)
			{
				// Recounted from scratch. With no collection, both counts keep their previous
				// values.
				CardCompletion = PlayerProfileData.GetCollectionCompletionCount(Collection);
				CardsInCollection = (int)Collection.Count;
			}
		}

		/// <summary>The player's profile as others see it (the client builds its own the same way).</summary>
		public PlayerProfileData GetProfileData()
		{
			PlayerProfileData profileData = new PlayerProfileData();
			profileData.Id = AccountId;
			profileData.Name = Name;
			profileData.Pic = Portrait;
			profileData.Level = Level;
			profileData.XP = Experience;
			profileData.Maat = Maat;
			// PlayStats is read without a null check, so it must be set before a profile is built.
			profileData.Wins = PlayStats.Wins;
			profileData.Ranking = Ranking;

			// A live collection is counted afresh, so the profile follows the collection as it is
			// now. Without a collection, the cached CardCompletion is used.
			if (Collection != null)
			{
				profileData.Cards = PlayerProfileData.GetCollectionCompletionCount(Collection);
			}
			else
			{
				profileData.Cards = CardCompletion;
			}
			profileData.MatchHistory = MatchHistory;
			profileData.FavoriteCard = FavoriteCard;
			return profileData;
		}

		/// <summary>
		/// Reads the player's data from a player save: the local player's (stand-alone play), or a new account's made from
		/// the default player (the server's). The account id is the reader's to set.
		/// </summary>
		public void ReadFromPlayerSave(PlayerSaveData save)
		{
			Name = save.name;
			Portrait = save.portrait;
			Flags = save.flags;
			Difficulty = save.Difficulty;
			// A saved level of 0 or less reads as 1.
			Level = Math.Max(1, save.Level);
			Experience = save.Experience;
			Maat = save.Maat;
			Karma = save.Karma;
			// Ranking, Collection, the decks, PlayerModifiers, Hints and UserSettings get new
			// defaults when missing from the save. The other parts are taken as stored and may be
			// null.
			Ranking = save.Ranking ?? new Ranking();
			Gold = save.Gold;
			Premium = save.Premium;
			Essence = save.Essence;
			Emblems = save.Emblems;
			WeeklyChestSeed = save.WeeklyChestSeed;
			WeeklyChestLastOpen = save.WeeklyChestLastOpen;
			WeeklyChestEnergyTimestamp = save.WeeklyChestEnergyTimestamp;
			LastBonusRefreshTime = save.LastBonusRefreshTime;
			PveBonusEarnedToday = save.PveBonusEarnedToday;
			PvpBonusEarnedToday = save.PvpBonusEarnedToday;
			PersistentBonusEarnedToday = save.PersistentBonusEarnedToday;
			PersistentBonus = save.PersistentBonus;
			DailyWins = save.DailyWins;
			FavoriteCard = save.FavoriteCard;
			FavoriteCardback = save.FavoriteCardback;
			Collection = save.collection ?? new CardList();
			// Always a new deck list, but it holds the save's own List object of decks rather than
			// a copy of it.
			DeckList = new DeckList();
			DeckList.Decks = save.decks ?? new List<Deck>();
			Deck current = save.CurrentDeckData;
			// The equipped id comes from the save's current deck, and is Invalid when the save has
			// none.
			DeckList.Equipped = current != null ? current.Dbid : DBID.Invalid;
			// Cleared first so that decks from an earlier read do not linger. Every loaded deck
			// then counts as retrieved, since its cards came with the save.
			RetrievedDecks.Clear();
			foreach (var deck in DeckList.Decks)
			{
				RetrievedDecks.Add(deck.Dbid);
			}
			PlayerModifiers = save.playerModifiersUnlocked ?? new HashSet<GUID>();
			Inventory = save.Inventory;
			StoreSkuToLimitedOfferData = save.StoreSkuToLimitedOfferData;
			UnlockedPlayerPortraits = save.UnlockedPlayerPortraits;
			UnlockedCardbacks = save.UnlockedCardbacks;
			Hints = save.Hints ?? new SHints();
			PlayerSurvey = save.PlayerSurvey;
			Missions = save.Missions;
			GauntletState = save.GauntletState;
			ArenaState = save.ArenaState;
			PuzzleProgress = save.PuzzleProgress;
			ClaimedLevelRewards = save.ClaimedLevelRewards;
			ClaimedMaatRewards = save.ClaimedMaatRewards;
			DailyMissionStateCollection = save.DailyMissionCollection;
			AchievementStateCollection = save.AchievementStateCollection;
			SavedGameState = save.SavedGameState;
			SavedGameHistory = save.SavedGameHistory;
			SavedPuzzleState = save.SavedPuzzleState;
			MatchHistory = save.MatchHistory;
			PlayerLoginNotificationData = save.PlayerLoginNotificationData;
			PlayStats = save.PlayStats;
			UserSettings = save.UserSettings ?? new UserSettings();
			// Run last so that the completion counts match the collection just read.
			UpdateCardCompletion();
		}

		/// <summary>Writes the player's data to the local save (stand-alone play).</summary>
		public void WriteToPlayerSave(PlayerSaveData save)
		{
			// A null save is reported and nothing is written.
			if (!XDebug.Verify(save != null))
			{
				return;
			}
			save.name = Name;
			save.portrait = Portrait;
			save.flags = Flags;
			save.Difficulty = Difficulty;
			save.Level = Level;
			save.Experience = Experience;
			save.Maat = Maat;
			save.Karma = Karma;
			save.Ranking = Ranking;
			save.Gold = Gold;
			save.Premium = Premium;
			save.Essence = Essence;
			save.Emblems = Emblems;
			save.WeeklyChestSeed = WeeklyChestSeed;
			save.WeeklyChestLastOpen = WeeklyChestLastOpen;
			save.WeeklyChestEnergyTimestamp = WeeklyChestEnergyTimestamp;
			save.LastBonusRefreshTime = LastBonusRefreshTime;
			save.PveBonusEarnedToday = PveBonusEarnedToday;
			save.PvpBonusEarnedToday = PvpBonusEarnedToday;
			save.PersistentBonusEarnedToday = PersistentBonusEarnedToday;
			save.PersistentBonus = PersistentBonus;
			save.DailyWins = DailyWins;
			save.FavoriteCard = FavoriteCard;
			save.FavoriteCardback = FavoriteCardback;
			// Unlike the plain values above, these parts are written only when set, so a null here
			// keeps whatever the save already held. The same holds for the decks, modifiers,
			// portraits and cardbacks.
			if (Collection != null)
			{
				save.collection = Collection;
			}
			if (DeckList != null && DeckList.Decks != null)
			{
				save.decks = DeckList.Decks;
				// The equipped deck goes to the save by id, through SetEquippedDeck, rather than
				// as a field assignment.
				save.SetEquippedDeck(DeckList.Equipped);
			}
			if (PlayerModifiers != null)
			{
				save.playerModifiersUnlocked = PlayerModifiers;
			}
			// Inventory and the limited-offer data are written even when null, overwriting the
			// save's values.
			save.Inventory = Inventory;
			save.StoreSkuToLimitedOfferData = StoreSkuToLimitedOfferData;
			if (UnlockedPlayerPortraits != null)
			{
				save.UnlockedPlayerPortraits = UnlockedPlayerPortraits;
			}
			if (UnlockedCardbacks != null)
			{
				save.UnlockedCardbacks = UnlockedCardbacks;
			}
			// From here on every part is written as it is, null included.
			save.Hints = Hints;
			save.PlayerSurvey = PlayerSurvey;
			save.Missions = Missions;
			save.GauntletState = GauntletState;
			save.ArenaState = ArenaState;
			save.PuzzleProgress = PuzzleProgress;
			save.ClaimedLevelRewards = ClaimedLevelRewards;
			save.ClaimedMaatRewards = ClaimedMaatRewards;
			save.DailyMissionCollection = DailyMissionStateCollection;
			save.AchievementStateCollection = AchievementStateCollection;
			save.SavedGameState = SavedGameState;
			save.SavedGameHistory = SavedGameHistory;
			save.SavedPuzzleState = SavedPuzzleState;
			save.MatchHistory = MatchHistory;
			save.PlayerLoginNotificationData = PlayerLoginNotificationData;
			save.PlayStats = PlayStats;
			save.UserSettings = UserSettings;
		}

		#region IPlayerData
		/// <summary>
		/// Shared game code sees the account through these members. Most settable ones write
		/// straight to the public fields, so a change made through the interface shows on this
		/// object at once.
		/// </summary>
		DBID IPlayerData.AccountId => AccountId;
		string IPlayerData.Name => Name;
		GameDifficulty IPlayerData.Difficulty => Difficulty;
		GUID IPlayerData.Portrait => Portrait;
		int IPlayerData.Level { get => Level; set => Level = value; }
		int IPlayerData.Experience { get => Experience; set => Experience = value; }
		int IPlayerData.Maat { get => Maat; set => Maat = value; }
		int IPlayerData.Karma { get => Karma; set => Karma = value; }
		Ranking IPlayerData.Ranking { get => Ranking; set => Ranking = value; }
		int IPlayerData.Gold { get => Gold; set => Gold = value; }
		int IPlayerData.Premium { get => Premium; set => Premium = value; }
		int IPlayerData.Emblems { get => Emblems; set => Emblems = value; }
		int IPlayerData.Essence { get => Essence; set => Essence = value; }
		DBID IPlayerData.CurrentDeck => CurrentDeck;
		PlayerDataStatusFlags IPlayerData.Flags { get => Flags; set => Flags = value; }
		HashSet<GUID> IPlayerData.PlayerModifiers => PlayerModifiers;
		ulong IPlayerData.WeeklyChestSeed { get => WeeklyChestSeed; set => WeeklyChestSeed = value; }
		DateTime IPlayerData.WeeklyChestLastOpen { get => WeeklyChestLastOpen; set => WeeklyChestLastOpen = value; }
		DateTime IPlayerData.WeeklyChestEnergyTimestamp { get => WeeklyChestEnergyTimestamp; set => WeeklyChestEnergyTimestamp = value; }
		SHints IPlayerData.Hints => Hints;
		DateTime IPlayerData.LastBonusRefreshTime { get => LastBonusRefreshTime; set => LastBonusRefreshTime = value; }
		int IPlayerData.PveBonusEarnedToday { get => PveBonusEarnedToday; set => PveBonusEarnedToday = value; }
		int IPlayerData.PvpBonusEarnedToday { get => PvpBonusEarnedToday; set => PvpBonusEarnedToday = value; }
		int IPlayerData.PersistentBonusEarnedToday { get => PersistentBonusEarnedToday; set => PersistentBonusEarnedToday = value; }
		int IPlayerData.PersistentBonus { get => PersistentBonus; set => PersistentBonus = value; }
		int IPlayerData.DailyWins { get => DailyWins; set => DailyWins = value; }
		Inventory IPlayerData.Inventory => Inventory;
		GauntletState IPlayerData.GauntletState => GauntletState;
		ArenaState IPlayerData.ArenaState => ArenaState;
		MissionState IPlayerData.MissionState => Missions;
		ICardCollection IPlayerData.Collection => Collection;
		/// <summary>
		/// Builds a new chest wrapper on each read. Its accessor reads and writes this object's
		/// fields, so the chest logic changes the player's data directly.
		/// </summary>
		SStoreWeeklyChest IPlayerData.StoreWeeklyChest => new SStoreWeeklyChest(new WeeklyChestAccessor(this));
		IDeckList IPlayerData.Decklist => DeckList;
		/// <summary>
		/// Builds a fresh dictionary keyed by deck Dbid on each read, converting each deck with
		/// this account's id. ToDictionary throws when two decks share a Dbid, and with no deck
		/// list the result is empty.
		/// </summary>
		IDictionary<DBID, DbDeck> IPlayerData.Decks =>
			DeckList != null && DeckList.Decks != null ? DeckList.Decks.ToDictionary(deck => deck.Dbid, deck => DbDeck.FromDeck(deck, AccountId)) : new Dictionary<DBID, DbDeck>();
		SDailyMissionCollection IPlayerData.DailyMissionCollection
		{
			get
			{
				// With no mission state there is nothing to wrap, so the result is null and
				// nothing is cached.
				if (DailyMissionStateCollection == null)
				{
					return null;
				}
				// Built once and cached, so later reads return the same collection, still
				// subscribed to its dispatcher.
				if (dailyMissionCollection == null)
				{
					// the missions hear the player's game events (a mission completed is one) through their dispatcher
					var dispatcher = new SGameEventDispatcher();
					dailyMissionCollection = new SDailyMissionCollection(XDebug.LogInstance, dispatcher, DailyMissionStateCollection);
					// Subscribed after construction, so the collection receives the events raised
					// through its own dispatcher.
					dispatcher.GameEvent += dailyMissionCollection.OnGameEvent;
				}
				return dailyMissionCollection;
			}
		}
		PlayStats IPlayerData.PlayStats => PlayStats;
		PlayerSurvey IPlayerData.PlayerSurvey => PlayerSurvey;
		HashSet<GUID> IPlayerData.UnlockedPlayerPortraits => UnlockedPlayerPortraits;
		HashSet<GUID> IPlayerData.UnlockedCardbacks => UnlockedCardbacks;
		MatchHistory IPlayerData.MatchHistory => MatchHistory;
		Dictionary<GUID, DateTime> IPlayerData.StoreSkuToLimitedOfferData { get => StoreSkuToLimitedOfferData; set => StoreSkuToLimitedOfferData = value; }
		Dictionary<int, ulong> IPlayerData.PuzzleProgress { get => PuzzleProgress; set => PuzzleProgress = value; }
		BitSet IPlayerData.ClaimedLevelRewards { get => ClaimedLevelRewards; set => ClaimedLevelRewards = value; }
		BitSet IPlayerData.ClaimedMaatRewards { get => ClaimedMaatRewards; set => ClaimedMaatRewards = value; }
		Dictionary<GUID, PlayerLoginNotificationData> IPlayerData.PlayerLoginNotificationData { get => PlayerLoginNotificationData; set => PlayerLoginNotificationData = value; }
		#endregion

		/// <summary>The weekly chest's view of the player's data.</summary>
		private class WeeklyChestAccessor : IStoreWeeklyChestDataAccessor
		{
			/// <summary>
			/// Holds the player data itself rather than a snapshot, so every property below reads
			/// and writes the live fields.
			/// </summary>
			private readonly PlayerData playerData;

			public WeeklyChestAccessor(PlayerData playerData)
			{
				this.playerData = playerData;
			}

			public int Emblems { get => playerData.Emblems; set => playerData.Emblems = value; }
			public DateTime LastOpen { get => playerData.WeeklyChestLastOpen; set => playerData.WeeklyChestLastOpen = value; }
			public DateTime EnergyTimestamp { get => playerData.WeeklyChestEnergyTimestamp; set => playerData.WeeklyChestEnergyTimestamp = value; }
			public ulong ChestSeed { get => playerData.WeeklyChestSeed; set => playerData.WeeklyChestSeed = value; }
			/// <summary>
			/// Read from the client controller's global instance, so the controller must exist
			/// whenever this is read.
			/// </summary>
			public GameSettings GameSettings => GlobalSingleton<ClientController>.Instance.GameSettings;
		}
	}
}
