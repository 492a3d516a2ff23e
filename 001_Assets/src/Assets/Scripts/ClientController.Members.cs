using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The members of the client that its other parts and callers use and that no part defines: the connection to the
	/// server (sending, response handlers, events), the state that the server keeps up to date (held in playerData, or
	/// read from the local save in stand-alone play), matchmaking, the current game and the player's client options.
	/// </summary>
	public partial class ClientController : GlobalSingleton<ClientController>
	{
		public const string LoginInfoKey = "LoginInfo";
		public const string LoginOnDiskKey = "LoginOnDisk";
		public const string LoginOnDiskFile = "LoginInfo.json";

		/// <summary>How long (ms) after the last ping response a lost connection is still reconnected rather than dropped.</summary>
		const long ReconnectExpiry = 60000L;
		const int StandardMinDeckSize = 40;
		/// <summary>The id of the local player in stand-alone play (a player id that is not a mob's).</summary>
		static readonly DBID LocalAccountId = new DBID(((ulong)DBID.Class.Player << 56) | (1UL << 32));

		public static bool HasApplicationQuit { get; private set; }

		bool initialized;
		bool isStandAlone;
		ConnectionState connectionState = ConnectionState.None;
		bool isHelloResponseReceived;
		LoginParameters loginParams;
		GameState gameState = GameState.Idle;
		SceneStack.Entry currentScene;
		PlayerSaveData localPlayerSave;
		CrucibleState crucibleState;
		SeasonInfo seasonInfo;
		SRewardsController standAloneRewardsController;
		Queue<GameActionMessage_FeCl> pregameActionQueue;
		float lastGameEventThrottle;
		float currentGameEventThrottle;
		string disabledMatchTypeStr;
		Coroutine TryCancelStoryNotificationCoroutine;
		Coroutine matchMakingNotificationCoroutine;
		GameSettingsHandleSimple GameSettingsHandleInternal;
		SStoreWeeklyChest SStoreWeeklyChest;
		PaymentHandler PaymentHandler;

		public bool AllowStandAlone = true;
		public bool AllowAutoConnect { get; private set; }
		public bool RememberMe { get; set; }
		public string ServerAddress { get; private set; }
		public ulong ReconnectToken { get; private set; }
		public TimeSpan ServerTimeDelta { get; private set; }
		public DateTime ServerTimeUtc => DateTime.UtcNow + ServerTimeDelta;
		public long ApplicationResumeTime { get; private set; }
		public int LastReportedPlayerCount { get; private set; }
		public bool IsSceneChanging { get; private set; }
		public string LoginAlert { get; private set; }
		public string ServerAnnouncement { get; private set; }
		public GUID LoginNotificationGuid { get; private set; }
		public uint MatchQueueActivityFlags { get; private set; }
		public float LookingForMatchTime { get; private set; }
		public int GameSyncCounter { get; private set; }
		public int CurrentSeason { get; private set; }
		public uint SeasonInfoSequenceId { get; private set; }
		public HashSet<MatchType> DisabledMatchTypes { get; private set; }
		public Social Social { get; private set; }
		public ChatFilter ChatFilter { get; private set; }
		public CDailyMissionCollection DailyMissionCollection { get; private set; }
		public CAchievementCollection AchievementCollection { get; private set; }
		public bool HasStartedStory001ImmediatelyOnLogin { get; set; }
		public DBID PracticeDeckId { get; private set; }

		public event Action OnDisconnect;
		public event Action<string> OnReconnectFailed;
		public event Action<ReconnectResponseMessage> OnReconnectSuccess;
		public event Action<MatchMakingEvent, MatchType> OnMatchMakingDataChanged;
		public event Action OnMatchQueueActvityFlagsChanged;
		public event EventHandler<SceneLoadArgs> BeforeSceneLoad;
		public event EventHandler AfterSceneStarted;
		public event EventHandler RankingUpdated;
		public event EventHandler LoginAlertChanged;
		public event EventHandler ServerAnnouncementChanged;
		public event EventHandler GuestAccountRegistrationStatusChanged;

		/// <summary>
		/// Makes sure the client exists and is initialized: the first scene's client as the player chose (online unless
		/// stand-alone play was chosen); a scene started on its own, with no client, plays stand-alone.
		/// </summary>
		public static void ApplicationInitialize()
		{
			bool inFirstScene = IsInstantiated;
			GetOrCreateInstance().Init(!inFirstScene);
		}

		void OnApplicationQuit()
		{
			HasApplicationQuit = true;
		}

		#region Connection
		/// <summary>Everything runs locally, with no server.</summary>
		public bool IsStandAlone
		{
			get { return isStandAlone; }
			private set { isStandAlone = value; }
		}

		/// <summary>Entering stand-alone play loads the local player's save into the player data.</summary>
		public ConnectionState ConnectionState
		{
			get { return connectionState; }
			private set
			{
				bool enteringStandAlone = value == ConnectionState.StandAlone && connectionState != ConnectionState.StandAlone;
				connectionState = value;
				if (enteringStandAlone)
				{
					loadStandAlonePlayer();
				}
			}
		}

		public bool IsConnected => clientConnection.IsConnected;
		public bool IsLoggedIn => ConnectionState == ConnectionState.LoggedIn;
		public bool IsReconnecting => ConnectionState == ConnectionState.Reconnecting || ConnectionState == ConnectionState.LoggingInReconnect;

		/// <summary>
		/// Sends the message reliably to the server (it is sent again after a reconnect until acknowledged). In stand-alone
		/// play there is no server: a request that awaits a response gets the error "StandAlone" on the next frame.
		/// </summary>
		public void Send(NetMessage message)
		{
			if (!XDebug.Verify(message != null))
			{
				return;
			}
			if (IsStandAlone)
			{
				XDebug.Log("Stand-alone: no server for {0}", message.EMessage);
				ulong token = message.Token;
				if (token != 0)
				{
					this.DoNextFrame(() =>
					{
						bool isRequested;
						responseTable.Activate(new ErrorMessage(token, "StandAlone"), out isRequested);
					});
				}
				return;
			}
			netMessageReliableBuffer.Send(clientConnection, message);
		}

		public void SendUnreliable(NetMessage message)
		{
			if (!XDebug.Verify(message != null) || IsStandAlone)
			{
				return;
			}
			clientConnection.SendUnreliable(message);
		}

		public ulong GetResponseToken()
		{
			return responseTable.NewToken();
		}

		/// <summary>Calls back with the response to the message sent with the returned token (unless the owner is gone).</summary>
		public ulong RegisterMessageHandler(MonoBehaviour owner, Action<NetMessage, ResponseTable.CallbackContext> callback)
		{
			return responseTable.Register(owner, callback);
		}

		public void RegisterMessageHandler(MonoBehaviour owner, ulong token, Action<NetMessage, ResponseTable.CallbackContext> callback)
		{
			responseTable.Register(owner, token, callback);
		}

		public bool UnregisterMessageHandler(ulong token)
		{
			return responseTable.Unregister(token);
		}

		public void RegisterPropertyChangeHandler(Property property, Action<Property, int> handler)
		{
			PropertyChangeHandler.Register(property, handler);
		}

		public void UnregisterPropertyChangeHandler(Property property, Action<Property, int> handler)
		{
			PropertyChangeHandler.Unregister(property, handler);
		}
		#endregion

		#region Game settings
		public GameSettingsHandleSimple GameSettingsHandle => GameSettingsHandleInternal;

		public GameSettings GameSettings
		{
			get { return GameSettingsHandleInternal != null && GameSettingsHandleInternal.GameSettings != null ? GameSettingsHandleInternal.GameSettings : new GameSettings(); }
		}

		/// <summary>Starts a new day of bonuses when the refresh time has passed since the last one.</summary>
		void refreshDailyRewards()
		{
			if (!HasPlayerData || !playerData.RefreshDailyRewards(ServerTimeUtc, GameSettings))
			{
				return;
			}
			PropertyChangeHandler.Activate(Property.PveBonusEarnedToday, playerData.PveBonusEarnedToday);
			PropertyChangeHandler.Activate(Property.PvpBonusEarnedToday, playerData.PvpBonusEarnedToday);
			PropertyChangeHandler.Activate(Property.PersistentBonusEarnedToday, playerData.PersistentBonusEarnedToday);
			PropertyChangeHandler.Activate(Property.DailyWins, playerData.DailyWins);
		}
		#endregion

		#region Player data
		public PlayerData PlayerData => playerData;
		public bool HasPlayerData => playerData != null && playerData.AccountId.IsValid;
		public DBID AccountId => playerData.AccountId;
		public string PlayerName => playerData.Name;
		public GUID Portrait => playerData.Portrait;
		public int PlayerLevel => playerData.Level;
		public int Experience => playerData.Experience;
		public int Maat => playerData.Maat;
		public int MaatIndex => MTSingleton<WorldDatabase>.Instance.GetPlayerMaatIndex(playerData.Maat);
		public int Gold => playerData.Gold;
		public int Mythril => playerData.Premium;
		public int Essence => playerData.Essence;
		public GameDifficulty Difficulty => playerData.Difficulty;
		public Ranking Ranking => playerData.Ranking;
		public SHints SHints => playerData.Hints;
		public MatchHistory MatchHistory => playerData.MatchHistory;
		public Dictionary<int, ulong> PuzzleProgress => playerData.PuzzleProgress;
		public GUID InProgressGuid => playerData.InProgressGuid;
		public int MinDeckSize => StandardMinDeckSize;

		public BitSet ClaimedLevelRewards
		{
			get { return playerData.ClaimedLevelRewards; }
			set { playerData.ClaimedLevelRewards = value; }
		}

		public BitSet ClaimedMaatRewards
		{
			get { return playerData.ClaimedMaatRewards; }
			set { playerData.ClaimedMaatRewards = value; }
		}

		public CardList Collection => playerData.Collection;
		public bool HasCollection => playerData.Collection != null;
		public DeckList DeckList => playerData.DeckList;
		public bool HasDecklist => playerData.DeckList != null;
		public Inventory Inventory => playerData.Inventory;
		public bool HasInventory => playerData.Inventory != null;
		public MissionState MissionState => playerData.Missions;
		public bool HasMissionState => playerData.Missions != null;
		public bool HasDailyMissionCollection => DailyMissionCollection != null;
		/// <summary>The relics (player modifiers) that the player has unlocked.</summary>
		public HashSet<GUID> UnlockedRelics => playerData.PlayerModifiers;
		public bool HasRelics => playerData.PlayerModifiers != null;
		public SeasonInfo SeasonInfo => seasonInfo;
		/// <summary>The trials run of the local save (trials are played stand-alone).</summary>
		public Trials Trials => LocalPlayerSave != null ? LocalPlayerSave.Trials : null;

		public GauntletState GauntletState
		{
			get { return playerData.GauntletState; }
			set { playerData.GauntletState = value; }
		}

		public bool HasGauntletState => playerData.GauntletState != null;

		public ArenaState ArenaState
		{
			get { return playerData.ArenaState; }
			set { playerData.ArenaState = value; }
		}

		public bool HasArenaState => playerData.ArenaState != null;

		public SGame SavedGameState
		{
			get { return playerData.SavedGameState; }
			set { playerData.SavedGameState = value; }
		}

		public GameHistory SavedGameHistory
		{
			get { return playerData.SavedGameHistory; }
			set { playerData.SavedGameHistory = value; }
		}

		public SGame SavedPuzzleState
		{
			get { return playerData.SavedPuzzleState; }
			set { playerData.SavedPuzzleState = value; }
		}

		public bool StoryGameInProgress
		{
			get { return playerData.GetFlag(PlayerDataStatusFlags.StoryGameInProgress); }
			set { SetPlayerDataFlag(PlayerDataStatusFlags.StoryGameInProgress, value); }
		}

		public bool BrawlGameInProgress
		{
			get { return playerData.GetFlag(PlayerDataStatusFlags.BrawlGameInProgress); }
			set { SetPlayerDataFlag(PlayerDataStatusFlags.BrawlGameInProgress, value); }
		}

		public bool PuzzleGameInProgress
		{
			get { return playerData.GetFlag(PlayerDataStatusFlags.PuzzleGameInProgress); }
			set { SetPlayerDataFlag(PlayerDataStatusFlags.PuzzleGameInProgress, value); }
		}

		public bool GauntletInProgress
		{
			get { return playerData.GetFlag(PlayerDataStatusFlags.GauntletInProgress); }
			set { SetPlayerDataFlag(PlayerDataStatusFlags.GauntletInProgress, value); }
		}

		public bool ArenaInProgress
		{
			get { return playerData.GetFlag(PlayerDataStatusFlags.ArenaInProgress); }
			set { SetPlayerDataFlag(PlayerDataStatusFlags.ArenaInProgress, value); }
		}

		public void SetPlayerDataFlag(PlayerDataStatusFlags flag, bool value)
		{
			playerData.SetFlag(flag, value);
		}

		/// <summary>The rewards of stand-alone play; made again after the player data is reset.</summary>
		public SRewardsController StandAloneRewardsController
		{
			get { return standAloneRewardsController ?? (standAloneRewardsController = new SRewardsController()); }
			private set { standAloneRewardsController = value; }
		}

		public List<DeckDigest> DeckDigests
		{
			get
			{
				var digests = new List<DeckDigest>();
				if (playerData.DeckList != null && playerData.DeckList.Decks != null)
				{
					foreach (var deck in playerData.DeckList.Decks)
					{
						digests.Add(deck.GetDigest());
					}
				}
				return digests;
			}
		}

		public DeckDigest EquippedDigest
		{
			get
			{
				Deck equipped = playerData.DeckList != null ? playerData.DeckList.EquippedDeck : null;
				return equipped != null ? equipped.GetDigest() : null;
			}
		}

		public Deck GetDeck(DBID deckId)
		{
			return playerData.DeckList != null ? playerData.DeckList.Get(deckId) : null;
		}

		/// <summary>Reads the last local player's save (made from the default player the first time) into the player data.</summary>
		void loadStandAlonePlayer()
		{
			localPlayerSave = PlayerSaveData.LoadLast();
			if (!XDebug.Verify(localPlayerSave != null, "Stand-alone: no local player save"))
			{
				return;
			}
			PlayerSaveData save = localPlayerSave;
			playerData.ReadFromPlayerSave(save);
			playerData.AccountId = LocalAccountId;
			// a local-only account has a history of its own, empty until its first game (the profile shows it)
			playerData.MatchHistory = save.MatchHistory ?? new MatchHistory(LocalAccountId) { Matches = new List<MatchEntry>() };
			if (save.DailyMissionCollection != null)
			{
				// the client's form of them, as the server sends it (a daily slot left empty is kept for the next one)
				setDailyMissionCollection(SDailyMissionCollection.SerializeForClient(save.DailyMissionCollection));
			}
			if (save.AchievementStateCollection != null)
			{
				setAchievementCollection(save.AchievementStateCollection);
			}
			XDebug.Log("Stand-alone: loaded local player [{0}]", playerData.Name);
			onPlayerDataReset();
		}
		#endregion

		#region Current game
		public DBID GameId => gameData.GameId;
		public ReplayType ReplayType => gameData.ReplayType;
		public SceneStack.Entry CurrentScene => currentScene;

		/// <summary>In a game on a game server.</summary>
		public bool IsInGame => !IsStandAlone && gameState == GameState.InGame;

		/// <summary>The game's actions are performed by the server and sent back (a live server game that uses it).</summary>
		public bool TrueClientServer => !IsStandAlone && SceneSingleton<GameController>.IsInstantiated && SceneSingleton<GameController>.Instance.UseTrueClientServer;

		public void SetGameId(DBID gameId, ReplayType replayType)
		{
			gameData.GameId = gameId;
			gameData.ReplayType = replayType;
		}

		public void ClearGameId()
		{
			gameData.GameId = DBID.Invalid;
			gameData.ReplayType = ReplayType.Live;
			gameState = GameState.Idle;
			pregameActionQueue = null;
		}

		/// <summary>A new random number generator, seeded from the client's.</summary>
		public Rng CreateRng()
		{
			return new Rng(Rng.GenerateUint(uint.MaxValue));
		}
		#endregion

		#region Matchmaking
		public bool InMatchQueue => matchMakingData.matchType != MatchType.None;
		public bool IsMatchOnDeck => matchMakingData.onDeckGameId.IsValid;
		public MatchType MatchQueueMatchType => matchMakingData.matchType;
		public DBID MatchOnDeckGameId => matchMakingData.onDeckGameId;
		public DBID MatchSelectedDeckId => matchMakingData.matchDeckId;
		public bool MatchAllowAutoReady => matchMakingData.allowAutoReady;
		public bool MatchLocalPlayerReady => matchMakingData.localPlayerReady;
		public int MatchPlayerCount => matchMakingData.playerCount;
		public int MatchReadyCount => matchMakingData.readyCount;
		/// <summary>Milliseconds left to accept the match on deck.</summary>
		public long MatchOnDeckExpiry => IsMatchOnDeck ? Math.Max(0L, matchMakingData.onDeckExpiry - XTime.Milliseconds) : 0L;
		/// <summary>Milliseconds since the player entered the queue.</summary>
		public long TimeInMatchQueue => InMatchQueue ? Math.Max(0L, XTime.Milliseconds - matchMakingData.matchQueueEnterTime) : 0L;

		public bool GetPlayerPrefs_AllowAiMatch(MatchType matchType)
		{
			return PlayerPrefs.GetInt("AllowAiMatch_" + matchType, 1) != 0;
		}

		public void SetPlayerPrefs_AllowAiMatch(MatchType matchType, bool allow)
		{
			PlayerPrefs.SetInt("AllowAiMatch_" + matchType, allow ? 1 : 0);
		}

		public bool GetPlayerPrefs_AllowMatchExpandedWindow(MatchType matchType)
		{
			return PlayerPrefs.GetInt("AllowMatchExpandedWindow_" + matchType, 1) != 0;
		}

		public void SetPlayerPrefs_AllowMatchExpandedWindow(MatchType matchType, bool allow)
		{
			PlayerPrefs.SetInt("AllowMatchExpandedWindow_" + matchType, allow ? 1 : 0);
		}

		/// <summary>Whom the player accepts to be matched with in the queue of this match type.</summary>
		MatchFlags GetPlayerPrefs_GetMatchFlags(MatchType matchType)
		{
			MatchFlags flags = MatchFlags.AllowPlayer;
			if (GetPlayerPrefs_AllowAiMatch(matchType))
			{
				flags |= MatchFlags.AllowAi;
			}
			if (GetPlayerPrefs_AllowMatchExpandedWindow(matchType))
			{
				flags |= MatchFlags.AllowExpandedWindow;
			}
			if (QModeAvailable)
			{
				flags |= MatchFlags.AllowQmode;
			}
			if (QModeEnabled)
			{
				flags |= MatchFlags.QMode;
			}
			return flags;
		}
		#endregion

		#region Client options (kept in the player prefs)
		public bool AutoArrangeHand { get => getPrefBool("AutoArrangeHand", false); set => setPrefBool("AutoArrangeHand", value); }
		public bool SmoothScroll { get => getPrefBool("SmoothScroll", true); set => setPrefBool("SmoothScroll", value); }
		public bool ScreenShake { get => getPrefBool("ScreenShake", true); set => setPrefBool("ScreenShake", value); }
		public bool VerticalDeckEditor { get => getPrefBool("VerticalDeckEditor", false); set => setPrefBool("VerticalDeckEditor", value); }
		public bool ExtendedCombatPreview { get => getPrefBool("ExtendedCombatPreview", true); set => setPrefBool("ExtendedCombatPreview", value); }
		public bool DisplayFeaturedDecks { get => getPrefBool("DisplayFeaturedDecks", true); set => setPrefBool("DisplayFeaturedDecks", value); }
		public bool IsHintsEnabled { get => getPrefBool("HintsEnabled", true); set => setPrefBool("HintsEnabled", value); }
		public bool HasRegisteredLoggedIn { get => getPrefBool("HasRegisteredLoggedIn", false); set => setPrefBool("HasRegisteredLoggedIn", value); }

		public DeckManager.DeckSortMode DeckManagerSort
		{
			get
			{
				int mode = PlayerPrefs.GetInt("DeckManagerSort", (int)DeckManager.DeckSortMode.LastPlayed);
				return mode >= 0 && mode < (int)DeckManager.DeckSortMode.Last ? (DeckManager.DeckSortMode)mode : DeckManager.DeckSortMode.LastPlayed;
			}
			set { PlayerPrefs.SetInt("DeckManagerSort", (int)value); }
		}

		public DBID LastEditedDeck
		{
			get
			{
				DBID deckId;
				return DBID.TryParse(PlayerPrefs.GetString("LastEditedDeck", ""), out deckId) ? deckId : DBID.Invalid;
			}
			set { PlayerPrefs.SetString("LastEditedDeck", value.ToString()); }
		}

		/// <summary>The checksum of the daily missions when the player last looked at them.</summary>
		public uint LastViewedDailyMissions
		{
			get { return (uint)PlayerPrefs.GetInt("LastViewedDailyMissions", 0); }
			set { PlayerPrefs.SetInt("LastViewedDailyMissions", unchecked((int)value)); }
		}

		static bool getPrefBool(string key, bool defaultValue)
		{
			return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
		}

		static void setPrefBool(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
		}
		#endregion
	}
}
