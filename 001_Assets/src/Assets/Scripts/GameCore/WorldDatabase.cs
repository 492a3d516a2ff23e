/*
 * Loads the game's data tables from resources into one shared WorldDatabase singleton and answers
 * lookups against them. loadFromResource builds each sub-database in a fixed order, passing each
 * loader the partly filled WorldDatabase. It then runs PostSerialize so the mission, gauntlet and
 * story tables can post-process, with the gauntlet step given the whole database. Puzzle data is
 * read from a JSON resource, checksummed and indexed by GUID. Many accessors check for a missing
 * sub-database with XDebug.Verify and return null, 0 or false; others call straight through. The
 * level and maat helpers clamp progress against the last table entry.
 */
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	[System.Serializable]
	public class PuzzleData
	{
		public GUID guid;
		public int index;
		public int group;
		public int subindex;
		public int cue;
		public GUID art;
		public string name;
		public string guide;
		public Rewards Rewards;
		[System.NonSerialized] public SGame sgame;

		public PuzzleData() {
		}
	}

	[System.Serializable]
	public class PuzzleDatabase
	{
		/// <summary>
		/// List position is the index that GetPuzzleData(int) uses, so reordering entries changes
		/// which puzzle an index returns.
		/// </summary>
		public List<PuzzleData> Data;
		public Dictionary<int, int> Rules;


		[System.NonSerialized][OmitFromChecksum] const string filename = "PuzzleDb";
		/// <summary>
		/// Holds the CRC32 that PostSerialize computes over the loaded puzzle data; it stays 0
		/// until then.
		/// </summary>
		[System.NonSerialized][OmitFromChecksum] public uint checksum;
		/// <summary>
		/// Filled only by PostSerialize; it stays null until that has run, and GetPuzzleData(GUID)
		/// checks for this.
		/// </summary>
		[System.NonSerialized][OmitFromChecksum] public Dictionary<GUID, PuzzleData> byguid;
		

		/// <summary>
		/// The checksum is reset to 0 before hashing because it is itself a field of this object
		/// and also serves as the CRC seed. The GUID index is rebuilt from scratch, and
		/// Dictionary.Add throws if two entries share a guid.
		/// </summary>
		void PostSerialize() {
			checksum = 0;
			checksum = CRC32.AddObject(this, checksum);
			XDebug.Log("PuzzleDb entries: {0}   crc: {1:x}", Data.Count, checksum);

			byguid = new Dictionary<GUID, PuzzleData>();
			foreach (var puz in Data) {
				byguid.Add(puz.guid, puz);
			}

			WorldDatabase.Backup(filename, this, checksum);
		}


		/// <summary>
		/// PostSerialize must run straight after parsing, or byguid and checksum stay unset for
		/// every caller.
		/// </summary>
		public static PuzzleDatabase LoadFromResource(WorldDatabase wdb) {
			var db = Json.FromJsonResouceFile<PuzzleDatabase>(filename, true, Json.OptionFlags.PerformVersioning);
			db.PostSerialize();
			return db;
		}
	}


	public class WorldDatabase : MTSingleton<WorldDatabase>, ISingleton
	{
		public PlayerLevelDatabase playerleveldb;
		public PlayerMaatDatabase playermaatdb;
		public MobDatabase mobdb;
		public GauntletMobDatabase gauntletmobdb;
		public GauntletDatabase gauntletdb;
		public ArenaDatabase arenadb;
		public GauntletLevelDatabase gauntletleveldb;
		public MissionDatabase missiondb;
		public AreaDatabase areadb;
		public NodeDatabase nodedb;
		public PlayerPortraitDatabase playerportraitdb;
		public CardbackDatabase cardbackdb;
		public RarityDatabase raritydb;
		public StoryDatabase storydb;
		public SeasonDatabase seasondb;
		public PreconDecksDatabase precondb;
		public TagsDatabase tagsdb;
		public BrisaTec.Ccg.PuzzleDatabase puzzledb;

	 
		public ISingleton Init()
		{
			return loadFromResource(); 
		}

		// guard against load while loading re-entrancy.
		static bool isLoadingFromResource = false;

		/// <summary>
		/// The flag makes a nested call made during loading fail Verify and return null instead of
		/// starting a second build. The order matters because each loader receives the same db, so
		/// a table can only see tables loaded before it. PostSerialize runs last, after missiondb,
		/// gauntletdb and storydb are all assigned.
		/// </summary>
		public static WorldDatabase loadFromResource ()
		{
			WorldDatabase db = null;
			if(XDebug.Verify(!isLoadingFromResource))
			{
				isLoadingFromResource = true;

				db = new WorldDatabase();
				db.playerportraitdb = PlayerPortraitDatabase.LoadFromResource(db);
				db.playerleveldb = PlayerLevelDatabase.LoadFromResource(db);
				db.playermaatdb = PlayerMaatDatabase.LoadFromResource(db);
				db.areadb = AreaDatabase.LoadFromResource(db);
				db.nodedb = NodeDatabase.LoadFromResource(db);
				db.mobdb = MobDatabase.LoadFromResource(db);
				db.gauntletmobdb = GauntletMobDatabase.LoadFromResource(db);
				db.gauntletdb = GauntletDatabase.LoadFromResource(db);
				db.gauntletleveldb = GauntletLevelDatabase.LoadFromResource(db);
				db.arenadb = ArenaDatabase.LoadFromResource(db);
				db.cardbackdb = CardbackDatabase.LoadFromResource(db);
				db.missiondb = MissionDatabase.LoadFromResource(db);
				db.raritydb = RarityDatabase.LoadFromResource(db);
				db.storydb = StoryDatabase.LoadFromResource(db);
				db.seasondb = SeasonDatabase.LoadFromResource(db);
				db.tagsdb = TagsDatabase.LoadFromResource(db);
				db.precondb = PreconDecksDatabase.LoadFromResource(db);
				db.puzzledb = BrisaTec.Ccg.PuzzleDatabase.LoadFromResource(db);
				db.PostSerialize();
				isLoadingFromResource = false;
			}
			return db;
		}


		public static void Backup(string filename, object obj, uint checksum) {
		}


		/// <summary>
		/// Each post-process step is skipped if its table failed to load. gauntletdb receives this,
		/// so it can reach any table already assigned.
		/// </summary>
		public void PostSerialize()
		{
			if(XDebug.Verify(missiondb != null))
			{
				missiondb.PostProcess();
			}
			if(XDebug.Verify(gauntletdb != null))
			{
				gauntletdb.PostProcess(this);
			}
			if(XDebug.Verify(storydb != null))
			{
				storydb.PostProcess();
			}
		}

		/// <summary>
		/// Unlike the accessors that use Verify, this one and several below call the sub-database
		/// directly with no null check.
		/// </summary>
		public RarityData GetRarityData(CardRarity rarity)
		{
			return raritydb.Get(rarity);
		}

		public AreaData GetArea(GUID guid)
		{
			return areadb.Get(guid);
		}

		public AreaData GetArea(string name)
		{
			return areadb.Get(name);
		}

		/// <summary>
		/// Returns null, not an empty list, when missiondb is missing, so callers must check.
		/// </summary>
		public List<MissionData> Missions
		{
			get
			{
				if(!XDebug.Verify(missiondb != null)) return null;
				return missiondb.inorder;
			}
		}

		public List<ChapterData> Chapters
		{
			get
			{
				if(!XDebug.Verify(missiondb != null)) return null;
				return missiondb.chapters;
			}
		}

		public MobData GetMob(string name)
		{
			return mobdb.Get(name);
		}

		public MobData GetMob(GUID guid)
		{
			return mobdb.Get(guid);
		}

		public MobData TryGetMob(GUID guid)
		{
			return mobdb.TryGet(guid);
		}

		public GauntletMobDatabase GetGauntletMobs()
		{
			return gauntletmobdb;
		}

		public GauntletData GetGauntletData(int level, int stage)
		{
			return gauntletdb.GetStage(level, stage);
		}

		public GauntletLevelData GetGauntletLevelData(int level)
		{
			return gauntletdb.GetLevel(level);
		}

		public GUID GetArenaRewards(int wins)
		{
			return arenadb.GetRewards(wins);
		}

		public PlayerLevelData GetPlayerLevelData(int level)
		{
			if(!XDebug.Verify(playerleveldb != null)) return null;
			return playerleveldb.Get(level);
		}

		/// <summary>
		/// Both outputs start at 0 and stay 0 if any level lookup fails. Below max, with level 3 at
		/// 100 XP, level 4 at 250 XP and currentXp 180, maxLevelXp is 150 and currentLevelXp is 80.
		/// At max level both outputs equal the last level's span, so the progress reads as full.
		/// </summary>
		public void GetPlayerLevelProgress(int level, int currentXp, out int currentLevelXp, out int maxLevelXp)
		{
			currentLevelXp = maxLevelXp = 0;
			PlayerLevelData leveldata = MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(level);
			if(XDebug.Verify(leveldata != null))
			{
				if(level < MTSingleton<WorldDatabase>.Instance.MaxPlayerLevel)
				{
					PlayerLevelData nextLevelData = MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(level + 1);
					if(XDebug.Verify(nextLevelData != null))
					{
						maxLevelXp = nextLevelData.Experience - leveldata.Experience;
						currentLevelXp = currentXp - leveldata.Experience;
					}
				}
				else // max level
				{
					PlayerLevelData prevLevelData = MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(level - 1);
					if(XDebug.Verify(prevLevelData != null))
					{
						maxLevelXp = leveldata.Experience - prevLevelData.Experience;
						currentLevelXp = leveldata.Experience - prevLevelData.Experience;
					}
				}
			}
		}

		public PlayerMaatData GetPlayerMaatData(int index)
		{
			if(!XDebug.Verify(playermaatdb != null)) return null;
			return playermaatdb.Get(index);
		}

		public int GetPlayerMaatIndex(int maat)
		{
			if(!XDebug.Verify(playermaatdb != null)) return 0;
			return playermaatdb.GetIndex(maat);
		}

		public PlayerPortraitDatabase GetPlayerPortraits()
		{
			return playerportraitdb;
		}

		public PlayerPortraitData GetPlayerPortrait(GUID guid)
		{
			if(!XDebug.Verify(playerportraitdb != null)) return null;
			return playerportraitdb.Get(guid);
		}

		public CardbackDatabase GetCardbacks()
		{
			return cardbackdb;
		}

		/// <summary>
		/// When cardbackdb is missing, the out value is null and the result is false.
		/// </summary>
		public bool TryGetCardback(GUID guid, out CardbackData cardbackData)
		{
			if(!XDebug.Verify(cardbackdb != null))
			{
				cardbackData = null;
				return false;
			} 
			return cardbackdb.ByGuid.TryGetValue(guid, out cardbackData);
		}

		/// <summary>
		/// An unknown guid gives null, because TryGetValue leaves the out value at its default.
		/// </summary>
		public CardbackData GetCardback(GUID guid)
		{
			CardbackData cardbackData;
			TryGetCardback(guid, out cardbackData);
			return cardbackData;
		}

		public MissionData GetMission(GUID guid)
		{
			if(!XDebug.Verify(missiondb != null)) return null;
			return missiondb.Get(guid);
		}

		/// <summary>
		/// A guid with no mission counts as hidden.
		/// </summary>
		public bool IsMissionHidden(GUID guid)
		{
			MissionData data = GetMission(guid);
			return (data == null || data.Hide);
		}

		/// <summary>
		/// Equals the number of level entries, so the highest level number is the entry count.
		/// </summary>
		public int MaxPlayerLevel
		{
			get
			{
				if(!XDebug.Verify(playerleveldb != null)) return 0;
				return playerleveldb.data.Count;
			}
		}

		public int MaxPlayerExperience
		{
			get
			{
				if(!XDebug.Verify(playerleveldb != null && playerleveldb.data != null && playerleveldb.data.Count > 0)) return 0;
				return playerleveldb.data[playerleveldb.data.Count-1].Experience;
			}
		}

		/// <summary>
		/// xpgain is clamped to the range 0 to MaxPlayerExperience minus experience and written
		/// back, so the caller sees the gain actually applied. The loop can cross several levels in
		/// one call. For example, starting at level 2 with 90 XP, a gain of 200 and thresholds of
		/// 100 for level 3, 250 for level 4 and 400 for level 5, experience becomes 290 and level
		/// becomes 4.
		/// </summary>
		public bool AddXpAndCheckPlayerLevel(ref int level, ref int experience, ref int xpgain, Rewards rewards = null, int ip = 0)
		{
			int xpRange = XMath.Max((MTSingleton<WorldDatabase>.Instance.MaxPlayerExperience - experience), 0);
			xpgain = XMath.Clamp(xpgain, 0, xpRange);
			experience += xpgain;
			bool leveledUp = false;
			while (level < MaxPlayerLevel)
			{
				PlayerLevelData nextLevelData = playerleveldb.Get(level + 1);
				if(!XDebug.Verify(nextLevelData != null) || experience < nextLevelData.Experience) break;
				leveledUp = true;
				level++;
			}
			// clamp to max exp for max player. (Don't display bogus xp counter in profile.)
			if(level == MaxPlayerLevel)
			{				
				PlayerLevelData maxlevel = playerleveldb.Get(level);
				if(XDebug.Verify(maxlevel != null)) experience = maxlevel.Experience;	
			}
			return leveledUp;
		}

		/// <summary>
		/// Gives -1 when the maat table is empty.
		/// </summary>
		public int MaxMaatIndex
		{
			get
			{
				if(!XDebug.Verify(playermaatdb != null)) return 0;
				return playermaatdb.data.Count-1;
			}
		}

		public int MaxMaat
		{
			get
			{
				if(!XDebug.Verify(playermaatdb != null && playermaatdb.data != null && playermaatdb.data.Count > 0)) return 0;
				return playermaatdb.data[playermaatdb.data.Count-1].Maat;
			}
		}

		/// <summary>
		/// delta is clamped and written back so maat stays between 0 and MaxMaat. For example, with
		/// maat 40, MaxMaat 100 and delta -60, delta becomes -40 and maat becomes 0.
		/// </summary>
		public bool AddAndCheckMaat(ref int maat, ref int delta)
		{
			int deltaRange = XMath.Max((MTSingleton<WorldDatabase>.Instance.MaxMaat - maat), 0);
			int deltaRangeNeg = -maat;
			if (delta > deltaRange) delta = deltaRange;
			else if (delta < deltaRangeNeg) delta = deltaRangeNeg;
			maat += delta;
			return false;
		}

		public SeasonData GetSeasonData(int index)
		{
			return seasondb.Get(index);
		}

		public SeasonData GetSeasonData(DBID dbid)
		{
			return seasondb.GetByDbid(dbid);
		}

		public SeasonData GetSeasonData()
		{
			return seasondb.GetCurrent();
		}

		/// <summary>
		/// Reads through the singleton Instance, so it reflects whichever WorldDatabase is current.
		/// </summary>
		public static BrisaTec.Ccg.PuzzleDatabase PuzzleDatabase { get { return MTSingleton<WorldDatabase>.Instance.puzzledb; } }

		/// <summary>
		/// An index outside 0 to Data.Count minus 1 fails Verify and returns null.
		/// </summary>
		public static BrisaTec.Ccg.PuzzleData GetPuzzleData(int index) {
			var pdb = PuzzleDatabase;
			if(XDebug.Verify(pdb != null && pdb.Data != null && index >= 0 && index < pdb.Data.Count)){
				return pdb.Data[index];
			}
			return null;
		}

		public static BrisaTec.Ccg.PuzzleData GetPuzzleData(GUID guid) {
			var pdb = PuzzleDatabase;
			if (XDebug.Verify(pdb != null && pdb.byguid != null)) {
				PuzzleData data;
				pdb.byguid.TryGetValue(guid, out data);
				return data;
			}
			return null;
		}

		/// <summary>
		/// Sorts the list in place by each tag's rank in tagsdb.Tags. Tags not found there rank
		/// int.MaxValue and go to the end. The list is left unchanged if any guarded table is
		/// missing.
		/// </summary>
		public static void ReorderDisplayTags(List<string> taglist) {
			if (XDebug.Verify(taglist != null && IsInstantiated && Instance.tagsdb != null && Instance.tagsdb.Tags != null)) {
				var taghash = Instance.tagsdb.Tags;
				taglist.Sort( (a,b) => {
					var aidx = int.MaxValue;
					var bidx = int.MaxValue;
					// The reset is needed because TryGetValue sets the out value to 0 on a miss,
					// which would sort unknown tags first.
					if (!taghash.TryGetValue(a, out aidx)) aidx = int.MaxValue;
					if (!taghash.TryGetValue(b, out bidx)) bidx = int.MaxValue;
					return aidx.CompareTo(bidx);
				} );
			}
		}
	}
}
