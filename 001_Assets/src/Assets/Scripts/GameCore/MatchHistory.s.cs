/*
 * Keeps a per-account history of recent matches. Each entry stores the game id, a snapshot of the
 * players, a time and a Result that is int.MinValue while the game is live, otherwise rank points
 * gained or plus or minus WinLoseMagic. MatchHistory holds up to 100 MatchEntry items in Matches
 * in insertion order. A non-serialized lookup by game id is rebuilt lazily by buildLookup, which
 * also cleans up the list. EnterGame records a live entry when a game starts or resumes, and
 * RecordResult fills in the outcome, creating the entry if none exists. Both add through addNew,
 * which drops live entries of the same match type and the oldest entry at capacity.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public abstract class BaseMatchEntry
    {
        public struct Player
        {
            public DBID Id;
            public GUID Pic;
            public string Name;
            public int RP;

            /// <summary>
            /// For Gauntlet matches RP is replaced by the negative level, so level 5 is stored as
            /// RP -5. For a mob with a valid mob GUID, Pic holds that mob GUID and Name is null,
            /// and Portrait resolves the picture later.
            /// </summary>
            public Player(MatchType matchType, DBID id, GUID mobGuid, GUID pic, string name, int rp, int level)
            {
                if (matchType == MatchType.Gauntlet)
                {
                    rp = -level; // negative to infer Gauntlet at runtime
                }

                Id = id;
                if (id.IsMob && mobGuid != GUID.Invalid)
                {
                    Pic = mobGuid;
                    Name = null;
                }
                else
                {
                    Pic = pic;
                    Name = name;
                }

                RP = rp;
            }

            public bool IsMob
            {
                get { return Id.IsMob;}
            }

            /// <summary>
            /// For mobs, Pic is looked up as a mob in WorldDatabase and that mob's portrait is
            /// returned. When no mob is found, or the player is not a mob, Pic itself is returned.
            /// </summary>
            public GUID Portrait
            {
                get 
                {
                    if (IsMob)
                    {
                        MobData mob = MTSingleton<WorldDatabase>.Instance.TryGetMob(Pic);
                        if (mob != null)
                        {
                            return mob.portrait;
                        }
                    }
                    return Pic;
                }
            }
        }

        public DBID GameId;
        public Player[] Players;
        public int Result;   // int.MinValue for in progress games. Else RP.
        public DateTime Time;

        /// <summary>
        /// Result for a win when no RP reward is given. A loss stores its negative, and any other
        /// outcome stores zero.
        /// </summary>
        public const int WinLoseMagic = 10000;

        // json
        protected BaseMatchEntry() {}

        protected BaseMatchEntry(DBID gameId)
        {
            GameId = gameId;
            Result = Int32.MinValue;
        }

        public bool IsLive
        {
            get { return Result == Int32.MinValue; }
        }

        //==============================================
    }

    public class RnkMatchEntry : BaseMatchEntry
    {
        // json
        RnkMatchEntry() {}

        public RnkMatchEntry(DBID gameId)
            : base(gameId)
        {
        }
    }

	public class MatchEntry : BaseMatchEntry
	{
        public MatchType MatchType;

        // json
        MatchEntry() {}

        public MatchEntry(DBID gameId, MatchType matchType)
            : base(gameId)
        {
            MatchType = matchType;
        }
	}

    public class MatchHistory : ISequencedPersistenceData, IJsonSerializeReceiver, IEnumerable<MatchEntry>
    {
        // ISequencedPersistenceData
        long ISequencedPersistenceData.PersistenceSequenceNumber
        {
            get { return PersistenceSequenceNumber; }
            set { PersistenceSequenceNumber = value; }
        }

        /// <summary>
        /// Backs the explicit ISequencedPersistenceData property, so reads and writes through that
        /// interface hit this field.
        /// </summary>
        public long PersistenceSequenceNumber;

        // XML
        public DBID AccountId;
        public List<MatchEntry> Matches;
        /// <summary>
        /// Once Matches holds this many entries, addNew removes the one at index 0 before
        /// appending.
        /// </summary>
        const int MaxSize = 100;

        // Do not serialize these to xml
        [NonSerialized] 
        Dictionary<DBID, MatchEntry> lookup;

        //==============================================

        public MatchEntry this[int ii]
        {
            // Returns null instead of throwing when Matches is null or IsValidIdx rejects the
            // index.
            get 
            { 
                if (Matches != null)
                {
                    return Matches.IsValidIdx(ii) ? Matches[ii] : null;
                }
                else return null;
            }
        }

        public int Count
        {
            get { return Matches != null ? Matches.Count : 0; }
        }

        #region IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// With no list yet, this enumerates an empty sequence.
        /// </summary>
        public IEnumerator<MatchEntry> GetEnumerator()
        {
            if (Matches != null)
                return Matches.GetEnumerator();
            else
                return IEnumerableExtensions.GetEmpty<MatchEntry>();
        }

        #endregion

        #region IJsonSerializeReceiver

        public void OnBeforeJsonSerialize(Json.OptionFlags flags) {}

        public void OnAfterJsonDeserialize(Json.OptionFlags flags) {}

        #endregion

        //==============================================

        // json
        MatchHistory() {}

        public MatchHistory(DBID accountId)
        {
            AccountId = accountId;
        }

        // Returns true if played a match type
        public bool EnterGame(GameSetup gameSetup, DBID accountId, bool resume = false)
        {
            // Puzzle games never enter the history. If the setup has no player for this account
            // id, Verify fails and the method returns false.
            if (gameSetup.MatchType == MatchType.Puzzle) return false;

            PlayerSetup player = gameSetup.GetPlayer(accountId);
            if (!XDebug.Verify(player != null))
                return false;

            buildLookup();

            DateTime savedTime = DateTime.MinValue;
            MatchEntry savedEntry = null;
            // On resume, the existing entry's time is carried over, so the game keeps its original
            // position in GetSortedByTime. A fresh live entry is then built from the current
            // setup.
            if (resume && lookup != null &&  lookup.TryGetValue(gameSetup.id, out savedEntry))
            {
                savedTime = savedEntry.Time;
            }
            // The old entry has to go first because addNew uses Dictionary.Add on lookup, which
            // throws if the game id is already present.
            remove(gameSetup.id);

            MatchEntry mm = new MatchEntry(gameSetup.id, player.MatchType);
            mm.Players = new BaseMatchEntry.Player[gameSetup.players.Count];
            for (int ii = 0; ii < gameSetup.players.Count; ++ii)
            {
                var gp = gameSetup.players[ii];
                mm.Players[ii] = new BaseMatchEntry.Player(gp.MatchType, gp.id, gp.mobGuid, gp.portrait, gp.name, gp.RP, gp.Level);
            }
            mm.Time = savedTime != DateTime.MinValue ? savedTime : DateTime.UtcNow;
            mm.Result = Int32.MinValue;
            addNew(mm);
            return true;
        }

        /// <summary>
        /// Puzzle results are ignored. When no entry exists for the game id, one is built from the
        /// result's players and added as live before the result is filled in.
        /// </summary>
        public bool RecordResult(GameResult gameResult, GameResultPlayer player)
        {
            var matchType = gameResult.MatchType;
            if (matchType == MatchType.Puzzle) 
                return false;

            buildLookup();
            
            if (lookup == null)
                lookup = new Dictionary<DBID, MatchEntry>();

            MatchEntry mm = null;
            if (!lookup.TryGetValue(gameResult.GameId, out mm))
            {
                mm = new MatchEntry(gameResult.GameId, gameResult.MatchType);
                mm.Players = new BaseMatchEntry.Player[gameResult.Players.Count];
                for (int ii = 0; ii < gameResult.Players.Count; ++ii)
                {
                    var gp = gameResult.Players[ii];
                    mm.Players[ii] = new BaseMatchEntry.Player(gp.MatchType, gp.AccountId, gp.MobGuid, gp.Portrait, gp.Name, gp.RP, gp.Level);
                }
                addNew(mm);
            }

            if (XDebug.Verify((gameResult.Players != null) && (player != null)))
            {
                // Check if the player was awarded a specific number of rank points
                if (player.Rewards != null && player.Rewards.rewards != null)
                {
                    // An RP reward takes priority: a reward of 25 sets Result to 25. Without one,
                    // a still-live entry gets WinLoseMagic for a win, its negative for a loss, and
                    // 0 otherwise. An entry that already had a result and gets no RP reward keeps
                    // that result.
                    var rpReward = player.Rewards.rewards.Find(ii => ii.type == Rewards.Type.RP);
                    if (rpReward != null)
                    {
                        mm.Result = rpReward.value.iValue;
                    }
                }

                if (mm.Result == Int32.MinValue)
                {
                    mm.Result = player.IsWinner ? BaseMatchEntry.WinLoseMagic : (player.IsLoser ? -BaseMatchEntry.WinLoseMagic : 0);
                }
            }
            // Set in every case, even when the Verify above fails, and it overwrites the start
            // time kept by EnterGame.
            mm.Time = DateTime.UtcNow;

            return true;
        }

        //==============================================

        void addNew(MatchEntry matchEntry)
        {
            // inflate
            if (Matches == null)
                Matches = new List<MatchEntry>();
            if (lookup == null)
                lookup = new Dictionary<DBID, MatchEntry>();

            // The mask holds only the bit for this entry's match type, so adding a game drops
            // every still-live entry of the same type.
            Prune(1u << ((int)matchEntry.MatchType));

            // resize
            if (Matches.Count >= MaxSize)
            {
                removeAt(0);
            }

            // insert
            Matches.Add(matchEntry);
            lookup.Add(matchEntry.GameId, matchEntry);
        }

        /// <summary>
        /// Returns a copy sorted newest first and leaves Matches in insertion order. A time of
        /// DateTime.MinValue is read as the current time, so such entries sort at or near the top.
        /// Returns null when Matches is null.
        /// </summary>
        public List<MatchEntry> GetSortedByTime()
        {
            if (Matches != null)
            {
                var sorted = new List<MatchEntry>(Matches);
                sorted.Sort((a, b) =>
                            {
                                DateTime a1 = a.Time != DateTime.MinValue ? a.Time : DateTime.UtcNow;
                                DateTime b1 = b.Time != DateTime.MinValue ? b.Time : DateTime.UtcNow;
                                return -a1.CompareTo(b1);
                            }
                );
                return sorted;
            }
            return null;
        }

        /// <summary>
        /// matchTypes has bit (1 &lt;&lt; MatchType) set for each type to prune, and only live
        /// entries of those types are removed. The loop runs from the end so removals don't shift
        /// indices still to be visited.
        /// </summary>
        public void Prune(uint matchTypes)
        {
            if (Matches == null)
                return;

            for (int ii = Matches.Count - 1; ii >= 0; --ii)
            {
                if (Matches[ii].IsLive && (matchTypes & (1 << ((int)Matches[ii].MatchType))) != 0)
                {
                    removeAt(ii);
                }
            }
        }

        /// <summary>
        /// Removes the game id from lookup and the entry from Matches together, keeping the two in
        /// step.
        /// </summary>
        void removeAt(int index)
        {
            if (XDebug.Verify(Matches.Count > index))
            {
                if (lookup != null)
                    lookup.Remove(Matches[index].GameId);
                Matches.RemoveAt(index);
            }
        }

        /// <summary>
        /// Acts only when lookup knows the game id, and then removes the last list entry with that
        /// id. With lookup null, nothing is removed from Matches.
        /// </summary>
        void remove(DBID gameId)
        {
            if (lookup != null && lookup.ContainsKey(gameId))
            {
                if (XDebug.Verify(Matches != null))
                {
                    int index = Matches.FindLastIndex(ii => ii.GameId == gameId);
                    if (XDebug.Verify(index >= 0))
                    {
                        Matches.RemoveAt(index);
                    }
                }
                lookup.Remove(gameId);
            }
        }

        /// <summary>
        /// Runs only while lookup is null and Matches is non-empty, such as after loading, since
        /// lookup is never serialized. Walking back from the newest entry, it keeps the newest live
        /// entry and the newest entry per game id, deleting older live entries and duplicates from
        /// Matches. Example: if indices 3 and 7 are both live, 7 is kept and 3 removed.
        /// </summary>
        void buildLookup()
        {
            bool firstLive = false;
            if (lookup == null && Matches != null && Matches.Count > 0)
            {
                lookup = new Dictionary<DBID, MatchEntry>();
                for (int ii = Matches.Count - 1; ii >= 0; --ii)
                {
                    MatchEntry mm = Matches[ii];
                    if (mm.IsLive && firstLive)
                    {
                        Matches.RemoveAt(ii); // more than one live game, remove any lower.
                    }
                    else if (lookup.ContainsKey(mm.GameId))
                    {
                        Matches.RemoveAt(ii); // Corrupt: gameId must be unique
                    }
                    else
                    {
                        lookup.Add(mm.GameId, mm);
                        if (mm.IsLive)
                        {
                            firstLive = true;
                        }
                    }
                }
            }
        }
    }
}
