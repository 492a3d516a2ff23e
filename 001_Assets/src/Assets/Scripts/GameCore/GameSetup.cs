/*
 * Describes one match: its version, id, match type and mode, RNG seed, player setups, mission and
 * scenario data, and a cheat bitfield. A setup comes from the constructor, from JSON text, or from
 * a persistent file, with a resource file used when the persistent file is missing or fails to
 * parse. Both JSON load paths end in PostSerialize, which computes a CRC32 checksum and hands the
 * object to GameDatabase.Backup. WriteToPersistence writes JSON with the id's value zeroed for the
 * write. Static helpers turn a match type into a game mode or player count, and Clone builds a
 * copy that clones the players and the scenario.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    #region Game Descs
    [Serializable]
    public class GameSetup
    {
#pragma warning disable CC0018 // FieldsMustBePrivate
        /// <summary>
        /// Carries NonSerialized and OmitFromChecksum. LoadFromResource sets it, and Init uses it
        /// as the backup name.
        /// </summary>
        [NonSerialized]
        [OmitFromChecksum]
        public string filename;

        [NonSerialized]
        [OmitFromChecksum]
        public uint checksum;

        public Int32 Version;
        public DBID id;
        public MatchType MatchType;
        public GameMode gameMode;

        /// <summary>
        /// Starts at 1 only with the parameterless constructor. The other constructor overwrites it
        /// with its seed argument, which is 0 when called from CreateDummy.
        /// </summary>
        public UInt64 rngSeed = 1;

        public List<PlayerSetup> players = new List<PlayerSetup>();

        public GUID MissionGuid;

        public bool CanGiveRewards;
        public ScenarioScript Scenario;
        public string ScenarioScript;
        public UInt64 CheatSettings;
        /// <summary>
        /// Skipped by serialization and the checksum, and Clone leaves it unset on the copy.
        /// </summary>
        [NonSerialized, OmitFromChecksum]
        public Func<SGame, GameHistory, bool> SaveFunc;
#pragma warning restore CC0018 // FieldsMustBePrivate

        public GameSetup()
        {
        }

        public static GameSetup CreateDummy()
        {
            // Uses an invalid id, seed 0, no match type and free-for-all mode.
            return new GameSetup(DBID.Invalid, 0, MatchType.None, GameMode.FreeForAll);
        }

        public GameSetup(DBID dbid, UInt64 seed, MatchType matchType, GameMode gameMode)
        {
            // Clone verifies that the source setup still carries this current version.
            this.Version = (Int32)XVersion.Current;
            this.id = dbid;
            this.rngSeed = seed;
            this.MatchType = matchType;
            this.gameMode = gameMode;
        }

        public void Checksum()
        {
            // Starts the CRC32 from 0 over this object. The fields carrying OmitFromChecksum
            // include checksum itself.
            this.checksum = CRC32.AddObject(this, 0);
        }

        public void Init()
        {
            this.Checksum();
            XDebug.Log("GameSetup players: {0}   crc: {1:x}", this.players.Count, this.checksum);

            // ReadFromJson never sets filename, so its setups are backed up under the name
            // "GameSetup".
            GameDatabase.Backup(this, this.filename ?? "GameSetup", this.checksum);
        }

        private void PostSerialize()
        {
            this.Init();
        }

        public static GameSetup ReadFromJson(string json, bool generateBackup = false)
        {
            // Parses with versioning, then runs PostSerialize so that the checksum and backup
            // happen just as on the file load path.
            XDebug.Verify(Json.Parse<GameSetup>(json, out GameSetup retVal, Json.OptionFlags.PerformVersioning));
            retVal.PostSerialize();
            return retVal;
        }

        private static string persistentGameSetupFilePath(string filename)
        {
            return FileSystem.PersistentDataPath + "/Setup/" + filename + ".json";
        }

        /// <summary>
        /// Write to the persistence.
        /// </summary>
        public void WriteToPersistence(string filename)
        {
            XDebug.Log("Writing game setup.");
            // The id's value is set to 0 only around the Json.Write call, and the saved id is
            // assigned back afterwards. LoadFromResource generates a new id on load in any case.
            var backup = this.id;
            this.id.value = 0;
            string json = Json.Write(this, Json.OptionFlags.WriteEnumsAsStrings | Json.OptionFlags.DoNotMask | Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence);
            this.id = backup;
            // For filename "Test" the target is PersistentDataPath + "/Setup/Test.json".
            FileSystem.WriteAllTextRobust(persistentGameSetupFilePath(filename), json);
        }

        public static GameSetup LoadFromResource(string filename)
        {
            GameSetup gameSetup = null;
            string path = persistentGameSetupFilePath(filename);
            // Makes sure the Setup directory exists before checking whether the file is there.
            FileSystem.VerifyDirectoryExists(FileSystem.GetDirectoryFromFilePath(path));
            if (FileSystem.FileExists(path))
            {
                // If parsing fails, Verify reports the error and path, and the resource file of
                // the same name is loaded in its place.
                if (!Json.Parse(FileSystem.ReadAllText(path), out gameSetup, out string error, Json.OptionFlags.PerformVersioning))
                {
                    XDebug.Verify(false, "Error parsing game setup: {0} from {1}", error, path);
                    gameSetup = Json.FromJsonResouceFile<GameSetup>(filename, generateBackup: true, Json.OptionFlags.PerformVersioning);
                }
            }
            else
            {
                gameSetup = Json.FromJsonResouceFile<GameSetup>(filename, generateBackup: true, Json.OptionFlags.PerformVersioning);
            }

            // Resets the DBID generator with 0 and replaces whatever id was read with a newly
            // generated id of class Other.
            DBID.Init(0);
            gameSetup.id = DBID.Generate(DBID.Class.Other);
            // Set before PostSerialize so that Init backs the setup up under this filename.
            gameSetup.filename = filename;
            gameSetup.PostSerialize();

            return gameSetup;
        }

        public bool IsFourPlayer
        {
            get
            {
                // Only TwoHeadedGiant counts as four-player.
                switch (this.gameMode)
                {
                    case GameMode.TwoHeadedGiant:
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True iff game is multiplayer.
        /// </summary>
        public bool IsMultiplayer
        {
            get
            {
                bool result = false;

                // The result is true when any player after index 0 has a controller different from
                // player 0's. Controllers [A, A] give false and [A, B] give true. An empty list
                // fails the Verify and gives false.
                if (XDebug.Verify(this.players.Count > 0))
                {
                    DBID humanControllerId = this.players[0].controller;

                    for (int playerIndex = 1; playerIndex < this.players.Count; ++playerIndex)
                    {
                        if (this.players[playerIndex].controller != humanControllerId)
                        {
                            result = true;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        public bool UseTrueClientServer
        {
            // Equals IsMultiplayer, so DisconnectedAutoConcedeEnabled also comes down to
            // IsMultiplayer.
            get { return this.IsMultiplayer; }
        }

        public bool DisconnectedAutoConcedeEnabled
        {
            get { return this.IsMultiplayer && this.UseTrueClientServer; }
        }

        public static GameMode GetGameModeFromMatchType(MatchType matchType)
        {
            switch (matchType)
            {
                case MatchType.Demo:
                case MatchType.Practice:
                case MatchType.Story:
                case MatchType.Brawl:
                case MatchType.Gauntlet:
                case MatchType.Versus:
                case MatchType.Arena:
                case MatchType.Puzzle:
                case MatchType.Trials:
                    return GameMode.FreeForAll;

                // Ranked is reported through Verify but still maps to FreeForAll, as the default
                // case does.
                case MatchType.Ranked:
                    XDebug.Verify(false, "Ranked games should have a match type of versus");
                    return GameMode.FreeForAll;

                case MatchType.TwoHG:
                    return GameMode.TwoHeadedGiant;

                default:
                    XDebug.Verify(false, "Unexpected match type");
                    return GameMode.FreeForAll;
            }
        }

        /// <summary>
        /// The value returned is chosen by this.MatchType alone: 0 for the solo and story kinds, 75
        /// for Versus, Ranked and Arena, and 90 for TwoHG.
        /// </summary>
        public int GetPlayerTurnTimer(PlayerSetup playerSetup, bool isRanked, bool hasMobs)
        {
            switch (this.MatchType)
            {
                case MatchType.Demo:
                case MatchType.Practice:
                case MatchType.Story:
                case MatchType.Brawl:
                case MatchType.Gauntlet:
                case MatchType.Puzzle:
                case MatchType.Trials:
                    return 0;

                case MatchType.Versus:
                case MatchType.Ranked:
                case MatchType.Arena:
                    return 75;

                case MatchType.TwoHG:
                    return 90;

                default:
                    XDebug.Verify(false, "Unexpected match type");
                    return 0;
            }
        }

        public static int GetPlayerCountFromMatchType(MatchType matchType)
        {
            switch (matchType)
            {
                case MatchType.Demo:
                case MatchType.Practice:
                case MatchType.Story:
                case MatchType.Brawl:
                case MatchType.Gauntlet:
                case MatchType.Puzzle:
                case MatchType.Trials:
                    return 1;

                case MatchType.Versus:
                case MatchType.Arena:
                    return 2;
                // Ranked is reported through Verify and still counts as two players, the same as
                // Versus.
                case MatchType.Ranked:
                    XDebug.Verify(false, "Ranked games should have a match type of versus");
                    return 2;
                case MatchType.TwoHG:
                    return 4;

                default:
                    XDebug.Verify(false, "Unexpected match type: {0}", matchType);
                    // An unknown match type gives 0 players, so IsSinglePlayerFromMatchType treats
                    // it as single-player.
                    return 0;
            }
        }

        public static bool IsSinglePlayerFromMatchType(MatchType matchType)
        {
            // Story gives 1, so true. Versus gives 2, so false. An unknown type gives 0, so true.
            return GetPlayerCountFromMatchType(matchType) <= 1;
        }

        public GameSetup Clone()
        {
            XDebug.Verify(this.Version == (int)XVersion.Current);
            // The constructor stamps the current version on the clone. Players and Scenario are
            // cloned; the remaining copied fields are assigned directly. filename, checksum and
            // SaveFunc are not carried over.
            var clone = new GameSetup(this.id, this.rngSeed, this.MatchType, this.gameMode);
            clone.players = new List<PlayerSetup>(this.players.Count);
            clone.MissionGuid = this.MissionGuid;

            foreach (var player in this.players)
            {
                clone.players.Add(player.Clone());
            }

            if (Scenario != null)
                clone.Scenario = this.Scenario.Clone();

            clone.ScenarioScript = this.ScenarioScript;
            clone.CanGiveRewards = this.CanGiveRewards;
            clone.CheatSettings = this.CheatSettings;

            return clone;
        }

        public int FindPlayerIndex(DBID accountId)
        {
            // Matches the account id only on non-AI players and returns -1 when there is no match.
            return this.players.FindIndex(player => player.id == accountId && !player.isAi);
        }

        public PlayerSetup GetPlayer(DBID accountId)
        {
            // Unlike FindPlayerIndex, this also matches AI players. It returns the type's default
            // value when none matches.
            return this.players.Find(player => player.id == accountId);
        }

    }
    #endregion
}
