/*
 * Holds a player's persistent state and a lighter profile view of it. PlayerSaveData loads from a
 * PlayerPrefs entry keyed by the player's name, or from a mob resource file when the name starts
 * with MobPrefix. Every successful load calls PostLoadInitialize, which fills gaps and grants
 * default unlocks, and OnAfterJsonDeserialize repairs inconsistent state right after parsing. The
 * deck methods keep decks and currentDeck in step and hand out deck DBIDs whose incrementors do
 * not collide. PlayerProfileData also measures collection completion per card set and rarity
 * against a cached per-set maximum.
 */
namespace BrisaTec.Ccg {
  using System;
  using System.Collections.Generic;
  using BrisaTec.Util;
  using UnityEngine;
  using Rarity = BrisaTec.Ccg.CardRarity;

  /// <summary>
  /// Profile summary of a player; the constructor marks it as having no mob and stamps Time with
  /// XTime.Milliseconds at construction.
  /// </summary>
  public class PlayerProfileData {
    public long Time { get; private set; }
    public DBID Id;
    public bool Online;
    public string Name;
    public GUID Pic;
    public GUID MobGuid;
    public int Level;
    public int XP;
    [OmitIfDefault]
    public int Maat;
    public int Wins;
    public Ranking Ranking;
    [OmitIfDefault]
    public GUID FavoriteCard;
    public Dictionary<CardSet, uint[]> Cards;
    public MatchHistory MatchHistory;

    public PlayerProfileData() {
      MobGuid = GUID.Invalid;
      Time =  XTime.Milliseconds;
    }

    /// <summary>
    /// Per-set totals of the most copies that can count for each rarity; null until compileAllCards
    /// first runs, then reused for every later call.
    /// </summary>
    private static Dictionary<CardSet, uint[]> allCards;

    /// <summary>
    /// Fills allCards only on the first call, so sets passed on later calls are ignored. Each
    /// visible card below PlayerModifierInfinite in a requested set adds its rarity's deck limit to
    /// its set's slot. For example, three common cards with a common limit of 2 give 6.
    /// </summary>
    private static void compileAllCards(HashSet<CardSet> sets) {
      if (allCards == null)
      {
        allCards = new Dictionary<CardSet, uint[]>();
        foreach (CardData cardData in CardDatabase.Instance.byguid.Values)
        {
          if (!cardData.Hide
              && cardData.type < CardType.PlayerModifierInfinite
              && sets.Contains(cardData.set))
          {
            uint[] maxRarityCounts;
            if (!allCards.TryGetValue(cardData.set, out maxRarityCounts))
            {
              allCards[cardData.set] = maxRarityCounts = new uint[(int)Rarity.Max];
            }

            // A rarity outside the array is skipped instead of indexing past its end.
            if (XDebug.Verify(cardData.rarity < Rarity.Max && cardData.rarity < (Rarity)maxRarityCounts.Length))
            {
              maxRarityCounts[(int)cardData.rarity] += (uint)GlobalSingleton<GameDatabase>.Instance.gameData.MaxCountInDeckByRarity[(int)cardData.rarity];
            }
          }
        }
      }
    }

    /// <summary>
    /// Sums, per set and rarity, the copies owned, capped at the rarity's deck limit, so owning 5
    /// copies of a card limited to 2 counts 2. Hidden cards, cards at or above
    /// PlayerModifierInfinite and GUIDs with no card data are left out, matching the filter used
    /// for the totals in allCards.
    /// </summary>
    public static Dictionary<CardSet, uint[]> GetCollectionCompletionCount(CardList collection) {
      Dictionary<CardSet, uint[]> collected = new Dictionary<CardSet, uint[]>();
      foreach (var card in collection)
      {
        CardData cardData = CardDatabase.Instance.GetCardData(card.Key, string.Empty);
        if (XDebug.Verify(cardData != null) && !cardData.Hide && cardData.type < CardType.PlayerModifierInfinite)
        {
          uint[] raritiesCollected;
          if (!collected.TryGetValue(cardData.set, out raritiesCollected))
          {
            collected[cardData.set] = raritiesCollected = new uint[(int)Rarity.Max];
          }

          if (XDebug.Verify(cardData.rarity < Rarity.Max && cardData.rarity < (Rarity)raritiesCollected.Length))
          {
            raritiesCollected[(int)cardData.rarity] += XMath.Min(card.Value.Count, GlobalSingleton<GameDatabase>.Instance.gameData.MaxCountInDeckByRarity[(int)cardData.rarity]);
          }
        }
      }

      return collected;
    }

    /// <summary>
    /// Divides counts from GetCollectionCompletionCount by the cached totals and clamps each to
    /// 0..1; for example, 6 of 12 rare copies gives 0.5. Totals are compiled for the Core set only.
    /// Null counts, or a set missing from either table, yield all zeros.
    /// </summary>
    public static float[] GetCollectionCompletionPercent(CardSet set, Dictionary<CardSet, uint[]> cardCounts) {
      compileAllCards(new HashSet<CardSet>() { CardSet.Core });
      float[] percents = new float[(int)Rarity.Max];
      if (cardCounts != null && XDebug.Verify(allCards != null))
      {
        if (XDebug.Verify(allCards.TryGetValue(set, out uint[] setRarityCounts) && setRarityCounts.Length >= (int)Rarity.Max)
            && cardCounts.TryGetValue(set, out uint[] raritiesCollected) && raritiesCollected.Length >= (int)Rarity.Max)
        {
          for (int i = 0; i < (int)Rarity.Max; i++)
          {
            percents[i] = XMath.Clamp((float)raritiesCollected[i] / (float)setRarityCounts[i], 0, 1.0f);
          }
        }
      }

      return percents;
    }

    public bool IsMob { get { return Id.IsMob; } }
  }

  [Serializable]
  public class PlayerSaveData : IJsonSerializeReceiver {
    [NonSerialized]
    public string name;
    [NonSerialized]
    public bool isDefaultPlayer;
    [NonSerialized]
    public bool isMob;

    public GUID portrait; // Path to profile portrait
    public PlayerDataStatusFlags flags;  // Status flags indicate use of optional features
    public GameDifficulty Difficulty;
    public int currentDeck;  // index of current deck under player control
    public int Level;
    public int Experience;
    public int Maat;
    public int Ka;
    public Ranking Ranking;
    public int Karma;

    // Nectar related currencies
    public int Gold;
    public int Premium;
    public int Essence;
    public int Emblems;

    // Deals data
    public ulong WeeklyChestSeed;
    public DateTime WeeklyChestLastOpen;
    public DateTime WeeklyChestEnergyTimestamp;
    public DateTime LastBonusRefreshTime;
    public int PveBonusEarnedToday;
    public int PvpBonusEarnedToday;
    public int PersistentBonusEarnedToday;
    public int PersistentBonus;
    public int DailyWins;
    public GUID FavoriteCard;
    public DeckCardback FavoriteCardback;

    public CardList collection = new CardList();
    public List<Deck> decks = new List<Deck>();
    public HashSet<GUID> playerModifiersUnlocked = new HashSet<GUID>();
    public int playerModifiersAllowedCount = 2;
    public Inventory Inventory;

    public Dictionary<GUID, DateTime> StoreSkuToLimitedOfferData;
    public HashSet<GUID> UnlockedPlayerPortraits = new HashSet<GUID>();
    public HashSet<GUID> UnlockedCardbacks = new HashSet<GUID>();

    /// <summary>
    /// The setter accepts 0 even when there are no decks, and otherwise only an index inside decks.
    /// A rejected value leaves currentDeck unchanged.
    /// </summary>
    public int CurrentDeck {
      get { return currentDeck; }
      set {
        if (XDebug.Verify(value >= 0)) {
          if (XDebug.Verify(value == 0 || value < decks.Count)) {
            currentDeck = value;
          }
        }
      }
    }

    /// <summary>
    /// Indexes decks directly, so it needs at least one deck and an in-range currentDeck, which
    /// PostLoadInitialize sets up on load.
    /// </summary>
    public Deck CurrentDeckData {
      get { return decks[currentDeck]; }
    }

    public SHints Hints;
    public PlayerSurvey PlayerSurvey;
    public GUID currentArea;

    // **** SAVE DATA FOR SUPPORT AND DEBUG ONLY **** //
    // Changes to saved data should not be made that are incompatible with older client behavior.
    public const char MobPrefix = '-';

    public MissionState Missions;
    public CrucibleState CrucibleState;
    public GauntletState GauntletState;
    public ArenaState ArenaState;
    public Trials Trials;
    public Dictionary<int, ulong> PuzzleProgress;
    public BitSet ClaimedLevelRewards;
    public BitSet ClaimedMaatRewards;
    public SDailyMissionStateCollection DailyMissionCollection;
    public List<AchievementState> AchievementStateCollection;
    public SGame SavedGameState;
    public GameHistory SavedGameHistory;
    public SGame SavedPuzzleState;
    public MatchHistory MatchHistory;
    public Dictionary<GUID, PlayerLoginNotificationData> PlayerLoginNotificationData;
    public PlayStats PlayStats;
    public UserSettings UserSettings;

    /// <summary>
    /// PlayerPrefs key of a local save: a player named abc is stored under abc.sav.
    /// </summary>
    public static string getSaveKey(string playerName) {
      return playerName + ".sav";
    }

    /// <summary>
    /// True when any bit of flag is set, so a combined mask tests for at least one of its flags.
    /// </summary>
    public bool GetFlag(PlayerDataStatusFlags flag) {
      return (flags & flag) != 0;
    }

    public void SetFlag(PlayerDataStatusFlags flag, bool value = true) {
      if (value) {
        flags |= flag;
      } else {
        // Clears the given bits by masking with their complement and leaves the other flags as
        // they were.
        flags = (PlayerDataStatusFlags)((int)flags & ~((int)flag));
      }
    }

    public static string DefaultName {
      get {
        return Environment.UserName;
      }
    }

    /// <summary>
    /// Name of the last saved player, written by Save. Falls back to the OS user name when the key
    /// is missing or empty.
    /// </summary>
    public static string PlayerPrefsName {
      get {
        string result = null;
        if (PlayerPrefs.HasKey("PlayerName")) {
          result = PlayerPrefs.GetString("PlayerName");
        }
        if (string.IsNullOrEmpty(result)) {
          result = DefaultName;
          XDebug.Log("Pulled name [{0}] from environment", result);
        }
        return result;
      }
    }

    /// <summary>
    /// A name starting with MobPrefix loads the mob named by the rest, so -abc looks up mob abc;
    /// this returns null when no such mob exists. Every other name loads a local save.
    /// </summary>
    public static PlayerSaveData Load(string name) {
      if (name.Length > 0 && name[0] == MobPrefix) {
        string mobName = name.Substring(1);
        MobData mob = WorldDatabase.Instance.GetMob(mobName);
        if (mob == null) {
          return null;
        }
        return LoadMob(mob);
      }

      return LoadLocal(name);
    }

    public static PlayerSaveData LoadLast() {
      return Load(PlayerPrefsName);
    }

    /// <summary>
    /// Shared post-load pass. name and isMob must already be set, because mobs are looked up by
    /// name here. For mobs it brings deck IDs, deck names, level and portrait in line with the mob
    /// data; non-mobs get the default relic unlocks. It then ensures at least one deck, an in-range
    /// currentDeck, an Inventory, Hints and a level of at least 1. Default portraits and cardbacks
    /// are added to sets, so repeats add nothing.
    /// </summary>
    private void PostLoadInitialize() {
      if (isMob) {
        for (int i = 0; i < decks.Count; ++i) {
          Deck d = decks[i];
          if (d.Dbid == DBID.Invalid) {
            // A deck without a DBID gets one built from its position in the list.
            d.Dbid = DBID.Generate(DBID.Class.Deck, decks.IndexOf(d));
          }
        }

        MobData mob = WorldDatabase.Instance.GetMob(name);

        if (XDebug.Verify(mob != null)) {
          portrait = mob.portrait;
          Level = mob.Level;
          // A deck name from the mob data overrides whatever name the resource file stored, for
          // each of the first three decks.
          if (decks.Count > 0 && !string.IsNullOrEmpty(mob.deck1)) {
            decks[0].Name = mob.deck1;
            decks[0].CheckDefaultEquippedPlayerModifiers();
          }
          if (decks.Count > 1 && !string.IsNullOrEmpty(mob.deck2)) {
            decks[1].Name = mob.deck2;
            decks[1].CheckDefaultEquippedPlayerModifiers();
          }
          if (decks.Count > 2 && !string.IsNullOrEmpty(mob.deck3)) {
            decks[2].Name = mob.deck3;
            decks[2].CheckDefaultEquippedPlayerModifiers();
          }
        }
      } else {
        foreach (var guid in CardDatabase.Instance.Relics.GetDefaultUnlocked()) {
          playerModifiersUnlocked.Add(guid);
        }
      }

      // This line supports old saves that may not have a valid deck.
      if (decks.Count == 0) {
        // CreateDeck gives the deck a fresh DBID, and SaveDeck appends it and makes it current.
        Deck d = CreateDeck("DefaultDeckName");
        if (XDebug.Verify(d != null)) {
          SaveDeck(d);
        }
      } else {
        foreach (Deck d in decks) {
          d.CheckDefaultEquippedPlayerModifiers();
        }
      }

      // Resets a saved index that points past the end of decks.
      if (currentDeck >= decks.Count) {
        currentDeck = 0;
      }

      if (Inventory == null) {
        Inventory = new Inventory();
      }

      if (Level == 0) {
        Level = 1;
      }

      if (Ranking == null) {
        Ranking = null;
      }

      // Verify some data.
      if (Hints == null) {
        Hints = new SHints();
      }

      if (!ArtDatabase.Instance.ContainsFraming(portrait)) {
        portrait = GUID.Invalid;
      }

      foreach (var portraitData in WorldDatabase.Instance.GetPlayerPortraits()) {
        if (portraitData.DefaultUnlocked) {
          UnlockedPlayerPortraits.Add(portraitData.Portrait);
        }
      }

      foreach (var cardbackData in WorldDatabase.Instance.GetCardbacks()) {
        if (cardbackData.DefaultUnlocked) {
          UnlockedCardbacks.Add(cardbackData.Guid);
        }
      }
    }

    /// <summary>
    /// Reads the JSON stored under the player's save key and parses it with versioning. A missing,
    /// empty or unparsable save is replaced by a copy of the default player, which is written back
    /// at once so the next load finds it. Every load then runs PostLoadInitialize and fixDeckDbids,
    /// and clears isDefaultPlayer.
    /// </summary>
    private static PlayerSaveData LoadLocal(string playerName, bool buildDefaultOnError = true) {
      PlayerSaveData data = null;
      string saveKey = getSaveKey(playerName);
      string text = null;
      if (PlayerPrefs.HasKey(saveKey)) {
        text = PlayerPrefs.GetString(saveKey);
      }

      if (!string.IsNullOrEmpty(text)) {
        XDebug.Log("Load player [{0}] save: {1}", playerName, text);
        if (Json.Parse(text, out data, out string err, Json.OptionFlags.PerformVersioning)) {
          data.name = playerName;
        } else {
          XDebug.LogError("Error parsing player save: " + err);
          data = null;
        }
      }

      if (data == null & buildDefaultOnError) {
        // Make a new player starting with the default player data.
        XDebug.Log("Missing savefile, loading default player. Savefile:{0};", saveKey);
        data = CloneFromDefaultPlayer(playerName);
        
        // Save the new save
        data.SaveLocal();
      }

      // On every load
      data.PostLoadInitialize();

      data.fixDeckDbids();
      data.isDefaultPlayer = false;

      return data;
    }

    public void OnBeforeJsonSerialize(Json.OptionFlags flags) {
    }

    /// <summary>
    /// Repairs parsed data before the loaders run PostLoadInitialize. Null collections are
    /// recreated and an unknown portrait falls back to the default. Each in-progress flag is
    /// cleared unless the matching saved game exists with that match type.
    /// </summary>
    public void OnAfterJsonDeserialize(Json.OptionFlags flags) {
      // Make sure nested decks look right.
      foreach (var deck in decks) {
        XList.GetAndCreateIfNull(ref deck.PlayerModifiers);
      }
      
      // Make sure certain lists didn't get lost due to modifiers.
      if (collection == null) {
        collection = new CardList();
      }
      if (playerModifiersUnlocked == null && !isMob) {
        playerModifiersUnlocked = new HashSet<GUID>();
      }
      if (!ArtDatabase.Instance.ContainsFraming(portrait)) {
        portrait = Globals.DefaultPlayerPortrait;
      }
      // Protect against migration failures
      if (Missions == null && !isMob) {
        Missions = new MissionState();
      }
      if (GauntletState == null && !isMob) {
        GauntletState = new GauntletState();
      }
      if (GetFlag(PlayerDataStatusFlags.StoryGameInProgress)) {
        if (SavedGameState == null || SavedGameState.GameSetup == null
            || SavedGameState.GameSetup.MatchType != MatchType.Story) {
          SetFlag(PlayerDataStatusFlags.StoryGameInProgress, false);
        } else if (SavedGameState != null && WorldDatabase.Instance.IsMissionHidden(SavedGameState.GameSetup.MissionGuid)) {
          SetFlag(PlayerDataStatusFlags.StoryGameInProgress, false);
        }
      }
      if (GetFlag(PlayerDataStatusFlags.BrawlGameInProgress)) {
        if (SavedGameState == null || SavedGameState.GameSetup == null
            || SavedGameState.GameSetup.MatchType != MatchType.Brawl) {
          SetFlag(PlayerDataStatusFlags.BrawlGameInProgress, false);
        }
      }
      if (GetFlag(PlayerDataStatusFlags.PracticeGameInProgress)) {
        if (SavedGameState == null || SavedGameState.GameSetup == null
            || SavedGameState.GameSetup.MatchType != MatchType.Practice) {
          SetFlag(PlayerDataStatusFlags.PracticeGameInProgress, false);
        }
      }
      if (GetFlag(PlayerDataStatusFlags.TrialsInProgress)) {
        if (SavedGameState == null || SavedGameState.GameSetup == null
            || SavedGameState.GameSetup.MatchType != MatchType.Trials) {
          SetFlag(PlayerDataStatusFlags.TrialsInProgress, false);
        }
      }
      if (GetFlag(PlayerDataStatusFlags.PuzzleGameInProgress)) {
        if (SavedPuzzleState == null || SavedPuzzleState.GameSetup == null
            || SavedPuzzleState.GameSetup.MatchType != MatchType.Puzzle) {
          SetFlag(PlayerDataStatusFlags.PuzzleGameInProgress, false);
        }
      }

      // GetFlag on the combined mask is true when either bit is set. So the saved game and its
      // history are kept only while a story or brawl game is in progress.
      if (SavedGameState != null && !GetFlag(PlayerDataStatusFlags.StoryGameInProgress | PlayerDataStatusFlags.BrawlGameInProgress)) {
        SavedGameState = null;
        SavedGameHistory = null;
      }
      // The puzzle state is kept only while its own flag is set.
      if (SavedPuzzleState != null && !GetFlag(PlayerDataStatusFlags.PuzzleGameInProgress)) {
        SavedPuzzleState = null;
      }
    }

    /// <summary>
    /// Gives every deck whose DBID is not of class Deck a new one above all existing deck
    /// incrementors. For example, with deck incrementors 1 and 3, nextIncrementor becomes 4. The
    /// pre-increment then hands the first such deck 5 and the next one 6.
    /// </summary>
    public void fixDeckDbids() {
      int nextIncrementor = 0;
      foreach (var d in decks) {
        if (d.Dbid.GetClass() == DBID.Class.Deck) {
          int incrementor = (int)d.Dbid.GetIncrementor();
          if (incrementor >= nextIncrementor) {
            nextIncrementor = incrementor + 1;
          }
        }
      }

      foreach (var d in decks) {
        if (d.Dbid.GetClass() != DBID.Class.Deck) {
          d.Dbid = DBID.Generate(DBID.Class.Deck, ++nextIncrementor);
        }
      }
    }

    /// <summary>
    /// Overwrites the PlayerPrefs entry for name with the full JSON, written with its version and
    /// with enums as strings.
    /// </summary>
    public void SaveLocal() {
      string saveKey = getSaveKey(name);
      string serialized = Json.Write(this, Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence);
      PlayerPrefs.SetString(saveKey, serialized);
    }

    /// <returns>A player data instance that mimics the default player setup.</returns>
    private static PlayerSaveData buildDefaultInCodePlayer() {
      PlayerSaveData defaultPlayer = new PlayerSaveData();
      // One copy of a single card goes into the collection and into the only deck, which is then
      // selected.
      defaultPlayer.collection.SetCardCount((GUID)423771288673588760ul, 1u, false);
      Deck deck = new Deck();
      deck.Name = Localization.Get("DefaultDeckName");
      deck.SetCardCount((GUID)423771288673588760ul, 1u);
      defaultPlayer.decks.Add(deck);
      defaultPlayer.CurrentDeck = 0;

      string serialized = Json.Write(defaultPlayer, Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence);
      // Also writes the built player to DefaultPlayer.json under the writable game-data path.
      FileSystem.WriteAllTextRobust(FileSystem.PathCombine(FileSystem.WriteableGameDataJsonPath, "DefaultPlayer.json"), serialized);

      return defaultPlayer;
    }

    /// <summary>
    /// Loads the bundled DefaultPlayer resource and builds the in-code default when it is missing
    /// or fails to parse. allowSave only sets isDefaultPlayer. Unlike LoadLocal, this does not run
    /// fixDeckDbids.
    /// </summary>
    public static PlayerSaveData LoadDefaultPlayer(bool allowSave = false) {
      PlayerSaveData defaultPlayer = null;
      TextAsset defaultPlayerText = Resources.Load(FileSystem.PathCombine(FileSystem.GameDataResourcePath, "DefaultPlayer")) as TextAsset;
      if (defaultPlayerText != null) {
        if (!Json.Parse(defaultPlayerText.text, out defaultPlayer, Json.OptionFlags.PerformVersioning)) {
          defaultPlayer = null;
        }
      }
      if (!XDebug.Verify(defaultPlayer != null, "Unable to load DefaultPlayer.json - building default from code.")) {
        defaultPlayer = buildDefaultInCodePlayer();
      }

      defaultPlayer.name = "DefaultPlayer";
      defaultPlayer.PersistentBonus = 10800;
      defaultPlayer.isDefaultPlayer = allowSave;

      defaultPlayer.PostLoadInitialize();

      return defaultPlayer;
    }

    /// <summary>
    /// Loads the default player again on each call, so every new player gets its own instance; then
    /// it renames it and clears isDefaultPlayer.
    /// </summary>
    private static PlayerSaveData CloneFromDefaultPlayer(string playerName) {
      PlayerSaveData dest = LoadDefaultPlayer();
      dest.isDefaultPlayer = false;
      dest.name = playerName;
      return dest;
    }

    /// <summary>
    /// Renames the deck at index to the mob's deck name. When the file has no deck at that index,
    /// only editor-only mobs get a new deck, with DBID index + 1; for other mobs the deck list
    /// stays short.
    /// </summary>
    private static void initMobDeck(MobData mobData, PlayerSaveData data, int index, string deckName) {
      if (!string.IsNullOrEmpty(deckName)) {
        if (data.decks.Count <= index) {
          if (mobData.editorOnly) {
            data.decks.Add(new Deck(new DBID((ulong)index + 1), deckName, GUID.Invalid));
          }
        } else {
          data.decks[index].Name = deckName;
        }
      }
    }

    /// <summary>
    /// Parses the mob's resource file MobDecks/&lt;name&gt; and returns null with a warning when
    /// that fails. The mob gets an empty collection. name and isMob are set before
    /// PostLoadInitialize, which looks the mob up again by name.
    /// </summary>
    public static PlayerSaveData LoadMob(MobData mobData) {
      PlayerSaveData data = Json.FromJsonResouceFile<PlayerSaveData>("MobDecks/" + mobData.name, false, Json.OptionFlags.PerformVersioning);
      if (data == null) {
        if (!mobData.IsEnabledInRelease) {
          XDebug.LogWarning("Failed to load mob " + mobData.name + ". It's set to development only.");
        } else {
          XDebug.LogWarning("Failed to load mob " + mobData.name + ".");
        }
        return null;
      }

      data.name = mobData.name;
      data.isMob = true;
      if (data.decks == null) {
        data.decks = new List<Deck>();
      }

      initMobDeck(mobData, data, 0, mobData.deck1);
      initMobDeck(mobData, data, 1, mobData.deck2);
      initMobDeck(mobData, data, 2, mobData.deck3);
      
      data.collection = new CardList();

      data.PostLoadInitialize();
      
      return data;
    }

    /// <summary>
    /// Saves locally only for non-mobs, but always records name as the last player so LoadLast
    /// reopens it.
    /// </summary>
    public void Save(bool saveMob) {
      string saveName = name;

      if (!isMob) {
        SaveLocal();
      }

      PlayerPrefs.SetString("PlayerName", saveName);
    }

    /// <summary>
    /// Returns true only when the deck exists and was not already current; the change is not saved
    /// here.
    /// </summary>
    public bool SetEquippedDeck(DBID deckId) {
      int index = decks.FindIndex(ii => ii.Dbid == deckId);
      if (index >= 0 && index < decks.Count && currentDeck != index) {
        currentDeck = index;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Picks the smallest positive incrementor no deck uses, so used values 1, 2 and 4 give 3; 0 is
    /// never chosen. Falls back to DBID.Generate without an incrementor only when every value below
    /// int.MaxValue is taken.
    /// </summary>
    private DBID getNewDeckId() {
      var usedIds = new HashSet<ulong>();
      foreach (var deck in decks) {
        if (deck != null) {
          usedIds.Add(deck.Dbid.GetIncrementor());
        }
      }
      for (int notTaken = 1; notTaken < int.MaxValue; notTaken++) {
        if (!usedIds.Contains((ulong)notTaken)) {
          return DBID.Generate(DBID.Class.Deck, notTaken);
        }
      }

      XDebug.LogError("Unable to get new deck id");
      return DBID.Generate(DBID.Class.Deck);
    }

    /// <summary>
    /// Builds a deck with a fresh ID but does not add it to decks; SaveDeck does that.
    /// </summary>
    public Deck CreateDeck(string name) {
      Deck deck = new Deck {
        Name = name,
        Dbid = this.getNewDeckId(),
      };

      deck.CheckDefaultEquippedPlayerModifiers();

      return deck;
    }

    // Returns index of saved deck, or -1 on error.
    public int SaveDeck(Deck deck) {
      if (!XDebug.Verify(deck != null)) {
        return -1;
      }

      // A deck with an unknown DBID counts as new: it gets a fresh ID, is appended and becomes
      // current. A known deck replaces the stored one in place. Returns CurrentDeck, which the
      // setter has just set to that index.
      int index = decks.FindIndex(ii => ii.Dbid == deck.Dbid);
      if (index < 0) {
        deck.Dbid = getNewDeckId();
        decks.Add(deck);
        CurrentDeck = decks.Count - 1;
      } else {
        decks[index] = deck;
        CurrentDeck = index;
      }

      return CurrentDeck;
    }

    /// <summary>
    /// Inserts a clone with a new ID right after the source and selects it, so later decks move up
    /// one. Copying index 1 of three decks puts the copy at 2 and moves the old third deck to 3.
    /// </summary>
    public int CopyDeck(int index, string name) {
      if (!XDebug.Verify(index >= 0 && index < decks.Count)) {
        return -1;
      }

      Deck dest = decks[index].Clone(getNewDeckId());
      index += 1;
      decks.Insert(index, dest);
      CurrentDeck = index;

      return CurrentDeck;
    }

    /// <summary>
    /// Keeps currentDeck on the same deck when an earlier deck is removed, and moves it back one
    /// when the current deck itself goes. With three decks and currentDeck 2, deleting index 0
    /// gives 1 (the same deck), and deleting index 2 also gives 1. Saves right away.
    /// </summary>
    public bool DeleteDeck(DBID deckId) {
      int index = decks.FindIndex(ii => ii.Dbid == deckId);

      if (!XDebug.Verify(index >= 0)) {
        return false;
      }

      decks.RemoveAt(index);

      if (index <= currentDeck) {
        if (decks.Count > 0) {
          currentDeck = XMath.Clamp(currentDeck - 1, 0, decks.Count - 1);
        } else {
          currentDeck = 0;
        }
      }
      SaveLocal();

      return true;
    }

    /// <summary>
    /// Returns the first deck whose name matches exactly, or null.
    /// </summary>
    public Deck GetDeck(string name) {
      foreach (Deck d in decks) {
        if (d.Name == name) {
          return d;
        }
      }
      return null;
    }

    public Deck GetDeck(DBID dbid) {
      return decks.Find(ii => ii.Dbid == dbid);
    }
  }
}
