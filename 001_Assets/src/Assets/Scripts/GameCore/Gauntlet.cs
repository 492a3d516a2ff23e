using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.Util;
using BrisaTec.Ccg;
using static BrisaTec.Util.Json;

namespace BrisaTec.Ccg
{
    [Serializable]
    public class GauntletState : BaseGameMode, IJsonSerializeReceiver, ISequencedPersistenceData
    {
        //NOTE: It is persisted explicitly by the client, not by implementing SPersistenceData.
        public long PersistenceSequenceNumber;

        public static long Expiry = 1000 * 60 * 60 * 24 * 7; // one week

        public long StartTime;
        public long LastPlayTime;
        public EState State;
        public int Level = 1; // Gauntlet level.  Persists between gauntlet runs.
        public int Lives;
        public int Stage; // Gauntlet sub-level.  Starts at 0 at reach gauntlet level.
        public int Rounds;
        public HashSet<GUID> Relics;
        public CardList Collection;
        public HashSet<ManaType> AvailableDraftColors;
        public Deck Deck;
        public SDraft DraftState;
        public int MinDeckSize;
        public GauntletStage[] Stages;

        public Rewards RewardsEscrow;

        // This field eventually becomes obsolete - once all users have been given their starting purple
        // rewards.  However, we leave it in so we cannot accidentally give purple rewards to normal users that
        // have been playing the game for a while.
        public bool Purple;

        /// <summary>
        /// Called from writer for any additional data that should be included in the
        /// serialized output. Debug purposes, not for production decisions.
        /// </summary>
        public void OnBeforeJsonSerialize(OptionFlags flags) { }

        long ISequencedPersistenceData.PersistenceSequenceNumber
        {
            get { return PersistenceSequenceNumber; }
            set { PersistenceSequenceNumber = value; }
        }

        [Serializable]
        public class GauntletStage
        {
            public enum EState
            {
                None,
                InProgress,
                Won,
                Lost
            }

            public int StageLevel;
            public int StageIndex;
            public DBID Id;
            public string Name;
            public GUID Art;
            public uint Params;

            public EState State;

            public SGame GameState;
            public GameHistory GameHistory;

            private GauntletStage()
            {
            }

            /// <summary>
            /// Create a new gauntlet stage 
            /// </summary>
            public GauntletStage(int stageLevel, int stageIndex, DBID id)
            {
                State = EState.None;
                StageLevel = stageLevel;
                StageIndex = stageIndex;
                Id = id;
                GameState = null;
            }

        } // class GauntletStage

        public enum EAction
        {
            Start,      // Start a Gauntlet.
            Deck,       // Accept the drafted deck.
            Yield,      // Surrender in mid-combat.
            Next,       // Proceed to next opponent.
            Continue,   // OBSOLETE.
            CollectReward, // Proceed to the next gauntlet level.
        }

        public enum EState
        {
            None,        // No Gauntlet in progress.
            Expired,     // Gauntlet has expired.
            Drafting,    // Deck creation phase.
            OnDeck,      // Before each round.  Deck has been created and player hasn't started next round.
            InCombat,    // In mid-combat.  Rounds in progress.
            Complete,    // Game won.  Collect your prize!
        }

        private void clear()
        {
            Lives = 0;
            Stage = 0;
            Relics = null;
            Collection = null;
            AvailableDraftColors = null;
            Deck = null;
            DraftState = null;
            Stages = null;
            StartTime = LastPlayTime = 0;
        }

        private void reset(string reason)
        {
            if (reason != null)
            {
                XDebug.Log("Reset gauntlet state: {0}", reason, XDebug.Expect());
            }

            State = EState.None;
            StartTime = 0L;
            LastPlayTime = 0L;

            clear();
        }

        private void expire()
        {
            XDebug.Log("Expired gauntlet state", XDebug.Expect());
            State = EState.Expired;
            clear();
        }

        private static SDraftParameters getDraftParameters(bool allowPurple)
        {
            return SDraftParameters.GetOrLoadFromResource(allowPurple ? "DraftParametersPurple" : "DraftParameters");
        }

        // HACK: These are the same as normal draft parameters, unless purple is part of the human draft, in which
        // case the AI will also have to draft purple.
        private static SDraftParameters getAiDraftParameters(bool allowPurple)
        {
            return SDraftParameters.GetOrLoadFromResource(allowPurple ? "DraftParametersPurple" : "DraftParameters");
        }

        /// <summary>
        /// Called from reader to finish/validate it's deserialization process.
        /// </summary>
        public void OnAfterJsonDeserialize(OptionFlags flags)
        {
        }

        //NOTE: Preparation for jsonization is done by simply creating the object using Json.

        /// <summary>
        /// Return true if this GauntletState is still valid.
        /// </summary>
        public bool PostReceiveFixup()
        {
            if (State == EState.Drafting)
            {
                if (!XDebug.Verify(Collection != null) ||
                    !XDebug.Verify(AvailableDraftColors != null) ||
                    !XDebug.Verify(DraftState != null))
                {
                    return false;
                }

                XHashSet.GetOrCreate(ref Relics);

                SDraftParameters draftParameters = getDraftParameters(Purple);
                if (XDebug.Verify(draftParameters != null))
                {
                    DraftState.Init(null, draftParameters, Relics, Collection, AvailableDraftColors);
                }
            }

            XHashSet.GetOrCreate(ref Relics);

            return true;
        }

        public bool IsDeckValid
        {
            get { return (Deck != null) && (Deck.Count >= MinDeckSize); }
        }

        public bool InProgress
        {
            get
            {
                return (State != EState.None) && (State != EState.Expired);
            }
        }

        public bool HasNextBout
        {
            get { return InProgress && (State != EState.Complete); }
        }

        public int StageCount
        {
            get { return Stages == null ? 0 : Stages.Length; }
        }

        public bool InCombat
        {
            get
            {
                return IsDeckValid && (State == EState.InCombat) && (Stages != null) &&
                    (Stage >= 0) && (Stage < Stages.Length) && (Stages[Stage] != null) && (Stages[Stage].State == GauntletStage.EState.InProgress);
            }
        }

        public void SetDeck()
        {
            if (State == EState.Drafting)
            {
                State = EState.OnDeck;
                Stage = 0;
            }

            DraftState = null;
        }

        public string SetDeck(CardList deck, List<GUID> playerModifiers, string name, GUID art,
            DeckCardback cardback, HashSet<GUID> unlockedCardbacks)
        {
            if (!Deck.ValidateName(name))
            {
                return "Invalid deck name";
            }

            if (!Deck.ValidateDeckArt(art))
            {
                return "Invalid deck art";
            }

            if (cardback.CardbackBackground != GUID.Invalid)
            {
                if (unlockedCardbacks != null)
                {
                    if (!unlockedCardbacks.Contains(cardback.CardbackBackground))
                    {
                        return "Invalid card background";
                    }
                }
            }

            if (cardback.CardbackTrim != GUID.Invalid)
            {
                if (unlockedCardbacks != null)
                {
                    if (!unlockedCardbacks.Contains(cardback.CardbackTrim))
                    {
                        return "Invalid card trim";
                    }
                }
            }

            if (deck != null)
            {
                deck.Prune(Collection);

                Deck = new Deck(DBID.Invalid, name, art, cardback, 0, 0, deck.Count, DeckFlags.Gauntlet,
                    Deck.FindFirstPlayerModifierOfType(playerModifiers, CardType.Path),
                    Deck.FindFirstPlayerModifierOfType(playerModifiers, CardType.Power),
                    deck.CardColorFlags, null);
                Deck.SetAllCards(deck);
                Deck.SetPlayerModifiers(playerModifiers, Relics);
            }

            if (!IsDeckValid)
            {
                return "Invalid deck";
            }

            if (State == EState.Drafting)
            {
                State = EState.OnDeck;
                Stage = 0;
            }

            DraftState = null;

            LastPlayTime = XTime.Milliseconds;

            return null; // Success
        }

        public bool Begin(Rng rng, bool allowPurple)
        {
            SDraftParameters draftParams = getDraftParameters(allowPurple);
            if (!XDebug.Verify(draftParams != null))
            {
                return false;
            }

            // Get gauntlet level data (for starting lives)
            GauntletLevelData gauntletLevelData = MTSingleton<WorldDatabase>.Instance.GetGauntletLevelData(Level);
            if (!XDebug.Verify(gauntletLevelData != null))
            {
                return false;
            }

            reset("begin");

            StartTime = LastPlayTime = XTime.Milliseconds;
            State = EState.Drafting;
            Lives = gauntletLevelData.Lives;
            Stage = 0;
            Purple = allowPurple;
            Relics = new HashSet<GUID>();
            Collection = new CardList();
            AvailableDraftColors = new HashSet<ManaType>();

            // Draft colors.
            {
                ManaType endRange = allowPurple || MTSingleton<CardDatabase>.Instance.PurpleIsCore ?
                    ManaType.Black : ManaType.Purple;
                for (ManaType i = ManaType.Blue; i < endRange; ++i)
                {
                    AvailableDraftColors.Add(i);
                }
            }

            DraftState = new SDraft(rng, draftParams, Relics, Collection, AvailableDraftColors, 0);
            MinDeckSize = draftParams.MinDeckSize;
            Stages = null;

            return true;
        }

        private GauntletStage currentStage
        {
            get
            {
                if (!XDebug.VerifyWarn(State == EState.OnDeck || State == EState.InCombat))
                {
                    return null;
                }

                if (!XDebug.Verify((Stages != null) && (Stage >= 0) && (Stage < Stages.Length)))
                {
                    return null;
                }

                return Stages[Stage];
            }
        }

        public string CurrentOpponentName
        {
            get
            {
                GauntletStage gauntletStage = currentStage;
                if (!XDebug.VerifyWarn(gauntletStage != null))
                {
                    return null;
                }

                return gauntletStage.Name;
            }
        }

        public GUID CurrentOpponentArt
        {
            get
            {
                GauntletStage gauntletStage = currentStage;
                if (!XDebug.VerifyWarn(gauntletStage != null))
                {
                    return GUID.Invalid;
                }

                return gauntletStage.Art;
            }
        }

        // Always go to in-combat state after creating a bout.
        public bool HandleNextBout(GauntletStage stage)
        {
            if (!XDebug.Verify(stage != null))
            {
                return false;
            }

            if (!XDebug.Verify(stage.StageLevel == Level))
            {
                return false;
            }

            // See if we need to initialize the bout array
            int stagesInLevel = MTSingleton<WorldDatabase>.Instance.gauntletdb.GetNumStagesInLevel(Level);
            if (!XDebug.Verify(stagesInLevel > 0))
            {
                return false;
            }

            if (!XDebug.Verify(stage.StageIndex >= 0 && stage.StageIndex < stagesInLevel))
            {
                return false;
            }

            // Create the stages array
            if (Stages == null)
            {
                if (!XDebug.Verify(stage.StageIndex == 0))
                {
                    return false;
                }

                Stages = new GauntletStage[stagesInLevel];
            }

            Stages[stage.StageIndex] = stage;
            State = EState.InCombat;

            return true;
        }

        private static DBID generateGameId(int stage)
        {
            return DBID.Generate(DBID.Class.Game, stage);
        }

        public void Complete(int stage, DBID dbid, bool won, bool lose)
        {
            if (!XDebug.Verify(Stages != null && stage >= 0 && Stages.Length > stage && Stages[stage] != null))
            {
                return;
            }

            if (!XDebug.Verify(State == EState.InCombat))
            {
                return;
            }

            if (!XDebug.Verify(Stage == stage && Stages[Stage].Id == dbid && Stages[Stage].State == GauntletStage.EState.InProgress))
            {
                return;
            }

            if (won)
            {
                Stages[Stage].State = GauntletStage.EState.Won;

                if (Stage >= Stages.Length - 1)
                {
                    // We beat the final stage, and are awaiting reward collection
                    State = EState.Complete;
                }
                else
                {
                    // Advance the stage
                    Stage++;
                    State = EState.OnDeck;
                }
            }
            else if (lose)
            {
                Stages[Stage].State = GauntletStage.EState.Lost;

                if (Lives > 1)
                {
                    Lives--;
                    State = EState.OnDeck;
                }
                else
                {
                    // out of lives
                    Lives = 0;
                    State = Stage == 0 ? EState.None : EState.Complete;
                }

                // Gauntlet is DONE!  Don't let the player enter!
                if (State == EState.None && GlobalSingleton<ClientController>.Instance.IsStandAlone)
                {
                    GlobalSingleton<ClientController>.Instance.GauntletInProgress = false;
                    GlobalSingleton<ClientController>.Instance.SaveLocal(false, true);
                }
            }
            else
            {
                Stages[Stage].State = GauntletStage.EState.Lost;
                State = EState.OnDeck;
            }

            LastPlayTime = XTime.Milliseconds;
        }

        public void CompleteLevel(int level, DBID dbid)
        {
            if (!XDebug.Verify(Level == level))
            {
                return;
            }

            if (!XDebug.Verify(Stages != null && Stages.Length > 0 && Stages[Stages.Length - 1] != null))
            {
                return;
            }

            if (!XDebug.Verify(State == EState.Complete))
            {
                return;
            }

            if (!XDebug.Verify(Stage == Stages.Length - 1 && Stages[Stage].Id == dbid && Stages[Stage].State == GauntletStage.EState.Won))
            {
                return;
            }

            // Move on to the next level
            if (XDebug.Verify(Level < MTSingleton<WorldDatabase>.Instance.gauntletdb.GetNumLevels()))
            {
                Level++;
            }
        }

        public void Reset(string reason)
        {
            reset(reason);

            if (GlobalSingleton<ClientController>.Instance.IsStandAlone)
            {
                GlobalSingleton<ClientController>.Instance.GauntletInProgress = false;
                GlobalSingleton<ClientController>.Instance.SaveLocal(false, true);
            }
        }

        public Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings,
            GameResult gameResult, IPlayerData playerData)
        {
            if (!XDebug.Verify(Stages != null) || !XDebug.Verify(Stage < Stages.Length) || !XDebug.Verify(Stages[Stage] != null))
            {
                return null;
            }

            if (!XDebug.Verify(gameResult != null) || !XDebug.Verify(playerData != null))
            {
                return null;
            }

            GameResultPlayer gameResultPlayer = gameResult.GetPlayerResult(playerData.AccountId);
            if (!XDebug.Verify(gameResultPlayer != null))
            {
                return null;
            }

            Rewards rewards = GetStandardRewards(rng, gameSetup, serverSettings, playerData, gameResult, "Gauntlet", 1.0f, true, true, true, false, false, true, true);

            // If we won and this was the final game, reward a PerfectGauntletExtraCoin and PerfectGauntletExtraBonusCoin
            if (Stage == Stages.Length - 1 && gameResultPlayer.IsWinner)
            {
                rewards.AddGold(serverSettings.GameSettings.PerfectGauntletExtraCoin);
                int extraTrickledGold = ExtractTrickleGoldFromBonusPools(serverSettings.GameSettings, playerData, false, 0, serverSettings.GameSettings.PerfectGauntletExtraBonusCoin, true);
                rewards.AddGold(extraTrickledGold);
            }

            // Separate out the gold - held in escrow until the end of the gauntlet
            foreach (var reward in rewards)
            {
                Rewards.Type type = reward.type;

                switch (type)
                {
                    case Rewards.Type.Gold:
                        {
                            // Escrow the gold for the final reward window
                            if (RewardsEscrow == null)
                            {
                                RewardsEscrow = new Rewards();
                            }

                            RewardsEscrow.AddGold(reward.value.iValue);
                            reward.value.iValue = 0;
                        }
                        break;

                    default:
                        // Don't escrow
                        break;
                }
            }

            // Strip out all the gold from the rewards - we'll dole it out at the end as a rolled-up total
            // Finding granular gauntlet bits just confuses players (e.g. "Why did I receive 6 tokens"?), and makes
            // UI extremely confusing when coins are awarded on multiple simultaneous screens.
            rewards.rewards.RemoveAll((Rewards.Reward reward) =>
            {
                return (reward.type == Rewards.Type.Gold && reward.value.iValue == 0);
            });

            rewards.AddGauntletStage(Stage, Stages[Stage].Id, gameResultPlayer.IsWinner, gameResultPlayer.IsLoser);

            return rewards;
        }

        public Rewards GetFinalRewards(IServerSettings serverSettings, IPlayerData playerData, IRng rng)
        {
            if (!XDebug.Verify(playerData != null))
            {
                return null;
            }

            if (!XDebug.Verify(State == EState.Complete || State == EState.OnDeck))
            {
                return null;
            }

            // The last stage isn't the one in progress, it's the one before it.
            GauntletStage stage = Stages?.ElementAtOrDefault(Stage);
            if (stage == null && Stage > 0)
            {
                stage = Stages?.ElementAtOrDefault(Stage - 1);
            }

            if (stage == null)
            {
                return null;
            }

            Rewards rewards = new Rewards();

            // Add in our escrowed gold
            rewards = Rewards.Merge(rewards, RewardsEscrow);
            RewardsEscrow = null;

            int earnedLootTable;
            if (stage.State == GauntletStage.EState.Won)
            {
                // Winner, winner!  Add in the loot table at the current stage!
                earnedLootTable = stage.StageIndex;
            }
            else
            {
                // Drat, lost last game, so we only get the loot table from the previous stage
                earnedLootTable = stage.StageIndex - 1;
            }

            if (earnedLootTable >= 0)
            {
                GauntletStage gauntletStageData = Stages[earnedLootTable];

                if (XDebug.Verify(gauntletStageData != null && gauntletStageData.State == GauntletStage.EState.Won))
                {
                    GauntletData gauntletData = MTSingleton<WorldDatabase>.Instance.GetGauntletData(Stages[earnedLootTable].StageLevel, earnedLootTable);
                    if (XDebug.Verify(gauntletData != null) && rng.GenerateInt(100) <= gauntletData.EmblemChance)
                    {
                        rewards.AddEmblems(1);
                    }
                }
            }

            if (stage.StageIndex == Stages.Length - 1 && stage.State == GauntletStage.EState.Won)
            {
                // Add in the final loot table if it's of a valid size
                AddRewardsFromLootTable(serverSettings, playerData, rng, rewards, MTSingleton<LootTableDatabase>.Instance.RandomUnownedRelicTable);

                if (Level < MTSingleton<WorldDatabase>.Instance.gauntletdb.GetNumLevels())
                {
                    // We're a winner - add in the stage reward and move on to the next level
                    rewards.AddGauntletLevel(Level, stage.Id);
                }
            }

            return rewards;
        }

    } // class GauntletState
}
