/*
 * Keeps the state of one arena run, which is stored and sent as JSON. Begin resets the run and
 * starts drafting with a fresh collection, relic set and colour set, all passed to a new SDraft.
 * SetDeck or OnDeck moves the run to OnDeck. HandleBoutResult records each stage and advances
 * Stage, or marks the run Complete after the last of nine slots. GetRewards holds back each bout's
 * gold in RewardsEscrow, and GetFinalRewards pays that escrow plus a loot table picked by Wins.
 * After the state is received, PostReceiveFixup rebuilds the draft from freshly loaded parameters.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using BrisaTec.Util;
using static BrisaTec.Util.Json;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Arena running state
    /// </summary>
    [Serializable]
    public class ArenaState : BaseGameMode, IJsonSerializeReceiver, ISequencedPersistenceData, IPersistenceData
    {
        /// <summary>
        /// Persistence sequence number
        /// </summary>
        public long PersistenceSequenceNumber;

        /// <summary>
        /// Time player started this run
        /// </summary>
        public long StartTime;

        /// <summary>
        /// Time played to current stage, or ended run
        /// </summary>
        public long LastPlayTime;

        /// <summary>
        /// Run state (expiraition, end, win)
        /// </summary>
        public EState State;

        /// <summary>
        /// Last stage played
        /// </summary>
        public int Stage;

        /// <summary>
        /// Bouts won
        /// </summary>
        public int Wins;

        /// <summary>
        /// Bouts lost
        /// </summary>
        public int Losses;

        /// <summary>
        /// Relics collected
        /// </summary>
        public HashSet<GUID> Relics;

        /// <summary>
        /// Collection
        /// </summary>
        public CardList Collection;

        /// <summary>
        /// Available draft colors
        /// </summary>
        public HashSet<ManaType> AvailableDraftColors;

        /// <summary>
        /// Arena deck
        /// </summary>
        public Deck Deck;

        /// <summary>
        /// Draft state
        /// </summary>
        public SDraft DraftState;

        /// <summary>
        /// Min deck size
        /// </summary>
        public int MinDeckSize;

        /// <summary>
        /// Game stages
        /// </summary>
        public ArenaStage[] Stages;

        /// <summary>
        /// Escrow for rewards
        /// </summary>
        public Rewards RewardsEscrow;

        /// <summary>
        /// Pre-serialize hook
        /// </summary>
        public void OnBeforeJsonSerialize(OptionFlags flags)
        {
        }

        /// <summary>
        /// PersistenceSequenceNumber property
        /// </summary>
        long ISequencedPersistenceData.PersistenceSequenceNumber
        {
            // Explicit interface property, so the persistence layer reads and writes the same
            // public field that JSON serializes.
            get => PersistenceSequenceNumber;
            set => PersistenceSequenceNumber = value;
        }

        /// <summary>
        /// Arena expiry
        /// </summary>
        public static long Expiry = 60L * 24 * 60 * 60 * 1000;    // milliseconds

        /// <summary>
        /// Color range
        /// </summary>
        public static ManaType ColorRange = ManaType.Green;

        /// <summary>
        /// Run state
        /// </summary>
        public enum EState
        {
            /// <summary>
            /// None
            /// </summary>
            None,

            /// <summary>
            /// Expired
            /// </summary>
            Expired,

            /// <summary>
            /// In draft
            /// </summary>
            Drafting,

            /// <summary>
            /// Doing bonus draft
            /// </summary>
            BonusDraft,

            /// <summary>
            /// On deck
            /// </summary>
            OnDeck,

            /// <summary>
            /// Completed
            /// </summary>
            Complete,
        }

        /// <summary>
        /// Clear run data
        /// </summary>
        private void clear()
        {
            // Clears only run data; State, MinDeckSize, RewardsEscrow and
            // PersistenceSequenceNumber are left as they are, so callers choose the resulting
            // state.
            Stage = 0;
            Wins = Losses = 0;
            Relics = null;
            Collection = null;
            AvailableDraftColors = null;
            Deck = null;
            DraftState = null;
            Stages = null;
            StartTime = LastPlayTime = 0;
        }

        /// <summary>
        /// Reset this state
        /// </summary>
        private void reset(string reason)
        {
            // A null reason skips the log line but still resets fully.
            if (reason != null)
            {
                XDebug.Log("Reset arena state: {0}", reason);
            }

            // None, not Expired, so InProgress and HasNextBout both become false.
            State = EState.None;
            StartTime = 0;
            LastPlayTime = 0;

            clear();
        }

        /// <summary>
        /// Expire in-progress arena state
        /// </summary>
        private void expire()
        {
            XDebug.Log("Expired arena state");

            // Expired is kept apart from None so the run can be seen to have timed out, while
            // InProgress still reports false.
            State = EState.Expired;

            clear();
        }

        /// <summary>
        /// Get a clone of draft params from resources
        /// </summary>
        private SDraftParameters getDraftParameters()
        {
            // Works on the value returned by Clone rather than on the loaded resource instance, so
            // per-run changes such as the TargetRounds increase in initParams are made on the
            // returned object.
            var param = SDraftParameters.GetOrLoadFromResource("DraftParameters");
            return param.Clone();
        }

        /// <summary>
        /// Post-deserialize hook
        /// </summary>
        public void OnAfterJsonDeserialize(OptionFlags flags)
        {
            // If the saved deck name is null then set it to the localized draft deck name
            if (Deck != null &&
                Deck.Name == null)
            {
                // A deck saved without a name gets the localized draft deck name each time it is
                // loaded.
                Deck.Name = Localization.Get("DraftDeck");
            }
        }

        /// <summary>
        /// Post-receive hook
        /// </summary>
        public bool PostReceiveFixup()
        {
            // Makes sure Relics is non-null before it is handed to the draft below.
            XHashSet.GetOrCreate(ref Relics);

            if (State == EState.Drafting)
            {
                // A drafting state without its collection, colours or draft object cannot be
                // rebuilt, so the fixup reports failure.
                if (!XDebug.Verify(Collection != null) ||
                    !XDebug.Verify(AvailableDraftColors != null) ||
                    !XDebug.Verify(DraftState != null))
                {
                    return false;
                }

                var param = getDraftParameters();
                if (XDebug.Verify(param != null))
                {
                    // The first argument to Init is null here, whereas Begin passes an Rng to the
                    // constructor.
                    DraftState.Init(null, param, Relics, Collection, AvailableDraftColors);
                }
            }

            // Bonus drafts take the same rebuild path, except the parameters are first adjusted by
            // initParams for the current loss count.
            if (State == EState.BonusDraft)
            {
                if (!XDebug.Verify(Collection != null) ||
                    !XDebug.Verify(AvailableDraftColors != null) ||
                    !XDebug.Verify(DraftState != null))
                {
                    return false;
                }

                var param = getDraftParameters();
                // If the parameters fail to load, Init is skipped but the method still returns
                // true.
                if (XDebug.Verify(param != null))
                {
                    initParams(param);
                    DraftState.Init(null, param, Relics, Collection, AvailableDraftColors);
                }
            }

            // Also reached in states other than Drafting and BonusDraft, where only the Relics set
            // is ensured.
            return true;
        }

        /// <summary>
        /// Calculate MMR from current wins and losses
        /// </summary>
        public static int CalculateArenaMmr(int wins, int losses)
        {
            // A win counts twice a loss; for example, 3 wins and 2 losses give (6 + 2) * 150 =
            // 1200.
            return (wins * 2 + losses) * 150;
        }

        /// <summary>
        /// Scales arena MMR linearly so 1200 maps to 49999, using integer math with the multiply
        /// first; for example, 300 gives 14999700 / 1200 = 12499, with the fraction dropped.
        /// </summary>
        public static int ArenaMmrToRpEquivalent(int arenaMmr)
        {
            int sumEquivalent = 49999;
            int sumMmr = 1200;
            return (arenaMmr * sumEquivalent) / sumMmr;
        }

        /// <summary>
        /// MMR as calculated by wins and losses
        /// </summary>
        public int ArenaMmr
        {
            get
            {
                // Derived each time from Wins and Losses; no MMR value is stored.
                return CalculateArenaMmr(Wins, Losses);
            }
        }

        /// <summary>
        /// Is deck valid
        /// </summary>
        public bool IsDeckValid
        {
            get
            {
                if (Deck == null)
                {
                    return false;
                }

                // A missing deck is invalid; otherwise the card count must reach MinDeckSize,
                // which Begin copies from the draft parameters.
                return ((long)Deck.Count >= MinDeckSize);
            }
        }

        /// <summary>
        /// Is an arena run in progress
        /// </summary>
        public bool InProgress
        {
            get
            {
                // Complete still counts as in progress; only None and Expired do not.
                return State != EState.None && State != EState.Expired;
            }
        }

        /// <summary>
        /// Can make HandleNextBout calls
        /// </summary>
        public bool HasNextBout
        {
            get
            {
                // Excludes Complete, so a finished run reports InProgress but has no further bout.
                return InProgress && State != EState.Complete;
            }
        }

        /// <summary>
        /// Deck is ready
        /// </summary>
        public bool IsReady
        {
            get
            {
                // Needs both the OnDeck state and a deck that meets the minimum size.
                return (State == EState.OnDeck && IsDeckValid);
            }
        }

        /// <summary>
        /// Can edit deck
        /// </summary>
        public bool CanEditDeck
        {
            get
            {
                // Editing is allowed during both draft kinds and while on deck; it is blocked in
                // None, Expired and Complete.
                return (State == EState.Drafting || State == EState.BonusDraft || State == EState.OnDeck);
            }
        }

        /// <summary>
        /// Set deck, validate deck
        /// </summary>
        public string SetDeck(CardList deck, List<GUID> playerModifiers, string name, GUID art, DeckCardback cardback, HashSet<GUID> unlockedCardbacks)
        {
            // Returns null on success or a short error string, and stops at the first check that
            // fails.
            if (!Deck.ValidateName(name))
            {
                return "Invalid deck name";
            }

            if (!Deck.ValidateDeckArt(art))
            {
                return "Invalid deck art";
            }

            // A cardback part equal to GUID.Invalid, or a null unlocked set, skips the ownership
            // check for that part.
            if (cardback.CardbackBackground != GUID.Invalid && unlockedCardbacks != null && !unlockedCardbacks.Contains(cardback.CardbackBackground))
            {
                return "Invalid card background";
            }

            if (cardback.CardbackTrim != GUID.Invalid && unlockedCardbacks != null && !unlockedCardbacks.Contains(cardback.CardbackTrim))
            {
                return "Invalid card trim";
            }

            // A supplied card list replaces the whole deck; with no list, only the name, art and
            // cardback of the existing deck are updated.
            if (deck != null)
            {
                // Prunes the caller's list against the run's Collection before the new deck is
                // built from it.
                deck.Prune(Collection, false);

                // The first path and the first power modifier found in playerModifiers are passed
                // to the constructor, and the colour flags are taken from the pruned list.
                Deck = new Deck(DBID.Invalid, name, art, cardback, 0, 0, deck.Count, DeckFlags.Arena, Deck.FindFirstPlayerModifierOfType(playerModifiers, CardType.Path), Deck.FindFirstPlayerModifierOfType(playerModifiers, CardType.Power), deck.CardColorFlags);
                Deck.SetAllCards(deck);
                // Relics is passed with the modifiers, so the deck's modifiers are set together
                // with the run's relics.
                Deck.SetPlayerModifiers(playerModifiers, Relics);
            }
            else if (Deck != null)
            {
                Deck.Name = name;
                Deck.Art = art;
                Deck.Cardback = cardback;
            }

            // Runs after either branch, so a null deck with no existing Deck also fails here.
            if (!IsDeckValid)
            {
                return "Invalid deck";
            }

            // While the draft still has rounds left, the deck is saved but the state stays in
            // drafting and DraftState is kept.
            if (DraftState != null && DraftState.Round < DraftState.TargetRounds)
            {
                return null;
            }

            // The draft is over, so the run moves on deck and the draft object is dropped.
            State = EState.OnDeck;
            DraftState = null;

            LastPlayTime = XTime.Milliseconds;

            return null;
        }

        /// <summary>
        /// Put on deck
        /// </summary>
        public void OnDeck()
        {
            // Any other state fails the check and leaves the state and draft unchanged.
            if (XDebug.Verify(State == EState.Drafting || State == EState.BonusDraft || State == EState.OnDeck))
            {
                State = EState.OnDeck;
                DraftState = null;
            }
        }

        /// <summary>
        /// Start an arena run
        /// </summary>
        public bool Begin(Rng rng)
        {
            // Parameters are loaded before reset, so if they are missing the current run is left
            // untouched.
            var param = getDraftParameters();
            if (!XDebug.Verify(param != null))
            {
                return false;
            }

            reset("begin arena");

            StartTime = XTime.Milliseconds;
            State = EState.Drafting;
            Stage = 0;
            Wins = Losses = 0;
            // New sets for relics, collection and colours are made here, and the same instances
            // are passed to SDraft below.
            Relics = new HashSet<GUID>();

            Collection = new CardList();

            AvailableDraftColors = new HashSet<ManaType>();
            // Adds every ManaType from Blue up to numeric value 5.
            for (var i = ManaType.Blue; (int)i < 6; ++i)
            {
                AvailableDraftColors.Add(i);
            }

            DraftState = new SDraft(rng, param, Relics, Collection, AvailableDraftColors);
            MinDeckSize = param.MinDeckSize;

            // Stage slots start empty; HandleNextBout and HandleBoutResult allocate the nine-slot
            // array when the first result arrives.
            Stages = null;
            return true;
        }

        /// <summary>
        /// Get current stage
        /// </summary>
        private ArenaStage currentStage
        {
            get
            {
                // Outside OnDeck there is no current stage, and this only raises a warning.
                if (!XDebug.VerifyWarn(State == EState.OnDeck))
                {
                    return null;
                }

                // Guards against an unallocated array and a Stage index outside it.
                if (!XDebug.Verify(Stages != null && Stage >= 0 && Stage < Stages.Length))
                {
                    return null;
                }

                return Stages[Stage];
            }
        }

        /// <summary>
        /// Current game opponent name
        /// </summary>
        public string CurrentOpponentName
        {
            get
            {
                var stage = currentStage;
                // Falls back to null when there is no current stage.
                if (!XDebug.VerifyWarn(stage != null))
                {
                    return null;
                }

                return stage.Name;
            }
        }

        /// <summary>
        /// Current game opponent art
        /// </summary>
        public GUID CurrentOpponentArt
        {
            get
            {
                var stage = currentStage;
                if (!XDebug.VerifyWarn(stage != null))
                {
                    // Falls back to GUID.Invalid when there is no current stage.
                    return GUID.Invalid;
                }

                return stage.Art;
            }
        }

        /// <summary>
        /// Handle next bout result
        /// </summary>
        public bool HandleNextBout(ArenaStage stage)
        {
            if (!XDebug.Verify(stage != null))
            {
                return false;
            }

            // Stage indexes must be 0 to 8, matching the nine-slot array.
            if (!XDebug.Verify(stage.StageIndex >= 0 && stage.StageIndex < 9))
            {
                return false;
            }

            // The array is created only when stage 0 arrives first; any other first index is
            // rejected.
            if (Stages == null)
            {
                if (!XDebug.Verify(stage.StageIndex == 0))
                {
                    return false;
                }

                Stages = new ArenaStage[9];
            }

            // Stores the stage and moves the run on deck, but does not advance the Stage counter.
            Stages[stage.StageIndex] = stage;
            State = EState.OnDeck;

            return true;
        }

        private int initParams(SDraftParameters draftParams)
        {
            int targetRounds = draftParams.TargetRounds;
            // One bonus draft stage is granted per two losses, using integer division; for
            // example, 3 losses give 1 and 1 loss gives 0, and Max keeps the value at zero or
            // above.
            int bonusDraftStages = XMath.Max(0, Losses / 2);
            // Requires a BonusRoundPicks entry at index bonusDraftStages; otherwise both
            // TargetRounds values are left unchanged.
            if (XDebug.Verify(draftParams != null && draftParams.BonusRoundPicks != null && bonusDraftStages < draftParams.BonusRoundPicks.Count))
            {
                if (bonusDraftStages > 0)
                {
                    // The returned value adds the pick count of the previous bonus stage. For
                    // example, with 3 losses it is TargetRounds + BonusRoundPicks[0].
                    targetRounds += draftParams.BonusRoundPicks[bonusDraftStages - 1];
                }

                // The parameter object itself is raised by the pick count at the current index,
                // for example by BonusRoundPicks[1] with 3 losses.
                draftParams.TargetRounds += draftParams.BonusRoundPicks[bonusDraftStages];
            }

            return targetRounds;
        }

        /// <summary>
        /// Callback from network receiver
        /// </summary>
        public bool HandleBoutResult(ArenaActionBoutResult_FeCl message)
        {
            // Rejects a missing message or stage and any index outside 0 to 8.
            if (!XDebug.Verify(message != null &&
                message.Stage != null &&
                message.Stage.StageIndex >= 0 && message.Stage.StageIndex < 9))
            {
                return false;
            }

            // Unlike HandleNextBout, this path creates the array for any first index.
            if (this.Stages == null)
            {
                this.Stages = new ArenaStage[9];
            }

            int stage = message.Stage.StageIndex;
            this.Stages[stage] = message.Stage;

            // Wins, Losses and State are taken from the message, but the state is overwritten just
            // below.
            Wins = message.Wins;
            Losses = message.Losses;
            State = message.State;

            // With nine slots, index 8 completes the run; for example, index 3 sets Stage to 4 and
            // returns to OnDeck.
            if (stage >= Stages.Length - 1)
            {
                State = EState.Complete;
            }
            else
            {
                Stage = stage + 1;
                State = EState.OnDeck;
            }

            // Records when the latest bout ended.
            LastPlayTime = XTime.Milliseconds;

            return true;
        }

        /// <summary>
        /// Game opponent 
        /// </summary>
        [Serializable]
        public class ArenaStage
        {
            /// <summary>
            /// XML serializer Ctor
            /// </summary>
            private ArenaStage()
            {
            }

            /// <summary>
            /// Ctor
            /// </summary>
            public ArenaStage(int stageIndex, DBID id)
            {
                // A new stage starts unplayed and has no game state attached.
                State = EState.None;
                StageIndex = stageIndex;
                Id = id;
                GameState = null;
            }

            /// <summary>
            /// Stage state
            /// </summary>
            public enum EState
            {
                /// <summary>
                /// Not happened
                /// </summary>
                None,

                /// <summary>
                /// Active
                /// </summary>
                InProgress,

                /// <summary>
                /// Won
                /// </summary>
                Won,

                /// <summary>
                /// Lost
                /// </summary>
                Lost,
            }

            /// <summary>
            /// Stage number
            /// </summary>
            public int StageIndex;

            /// <summary>
            /// Game ID
            /// </summary>
            public DBID Id;

            /// <summary>
            /// Name
            /// </summary>
            public string Name;

            /// <summary>
            /// Art
            /// </summary>
            public GUID Art;

            /// <summary>
            /// Params
            /// </summary>
            public uint Params;

            /// <summary>
            /// Stage state
            /// </summary>
            public EState State;

            /// <summary>
            /// Game state, if any
            /// </summary>
            public SGame GameState;

            /// <summary>
            /// Game history, if any
            /// </summary>
            public GameHistory GameHistory;
        }

        /// <summary>
        /// Generate arena game ID
        /// </summary>
        private static DBID generateGameId(int stage)
        {
            // Passes the stage number as the second argument when generating a game-class
            // identifier.
            return DBID.Generate(DBID.Class.Game, stage);
        }

        public enum EAction
        {
            Start,
            Deck,
            Yield,
            Next,
            Result,
            CollectReward
        }

        /// <summary>
        /// Reset this state
        /// </summary>
        public void Reset(string reason)
        {
            reset(reason);

            // In stand-alone mode, the client flag is also cleared and local data is saved right
            // away.
            if (ClientController.Instance.IsStandAlone)
            {
                // We need to set ArenaInProgress to false
                ClientController.Instance.ArenaInProgress = false;

                ClientController.Instance.SaveLocal(false, true);
            }
        }

        /// <summary>
        /// Determine arena bout rewards
        /// </summary>
        public Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult)
        {
            // Standard rewards are computed first, and their gold is then moved into escrow.
            var rewards = GetStandardRewards(rng, gameSetup, serverSettings, playerData, gameResult, "Arena", 1f, true, true, false, false, false, true, true);

            // Each gold reward is added to RewardsEscrow, which is created on first use, and its
            // own value is set to zero, so gold is paid only through GetFinalRewards.
            foreach (var reward in rewards)
            {
                if (reward.type == Rewards.Type.Gold)
                {
                    if (RewardsEscrow == null)
                    {
                        RewardsEscrow = new Rewards();
                    }

                    RewardsEscrow.AddGold(reward.value.iValue);
                    reward.value.iValue = 0;
                }
            }

            // Removes every gold entry that is now zero, including any that were zero to begin
            // with; for example, a 50-gold reward adds 50 to escrow and disappears from the
            // result.
            rewards.rewards.RemoveAll(reward => (reward.type == Rewards.Type.Gold && reward.value.iValue == 0));

            return rewards;
        }

        /// <summary>
        /// Determine final arena rewards
        /// </summary>
        public Rewards GetFinalRewards(IServerSettings serverSettings, IPlayerData playerData, IRng rng)
        {
            // Returns null when final rewards cannot be given, and a Rewards object otherwise.
            if (!XDebug.Verify(playerData != null))
            {
                return null;
            }

            // By enum order this accepts BonusDraft, OnDeck and Complete only.
            if (!XDebug.Verify(State >= EState.BonusDraft))
            {
                return null;
            }

            // With no stage recorded there is nothing to pay; the check here only logs if the
            // state is not the expected OnDeck at stage 0.
            if (Stages == null)
            {
                XDebug.Verify(State == EState.OnDeck && Stage == 0);
                return null;
            }

            if (!XDebug.Verify(Stage >= 0 && Stage < Stages.Length))
            {
                return null;
            }

            // The escrow is taken and cleared before the loot lookups, so the held gold is still
            // returned if a later step fails.
            var rewards = (RewardsEscrow != null) ? RewardsEscrow : new Rewards();
            RewardsEscrow = null;

            // The loot table is chosen by the number of wins.
            var lootTableId = MTSingleton<WorldDatabase>.Instance.GetArenaRewards(Wins);
            if (!XDebug.Verify(lootTableId != GUID.Invalid))
            {
                return rewards;
            }

            var lootTable = MTSingleton<LootTableDatabase>.Instance.Get(lootTableId);
            if (!XDebug.Verify(lootTable != null))
            {
                return rewards;
            }

            var items = new List<Item>();
            // Loot is added only when generation succeeds; on failure, just the escrowed rewards
            // are returned.
            if (XDebug.Verify(lootTable.GenerateItems(items, serverSettings, playerData, rng) == LootTableResult.Success))
            {
                rewards.AddLootTableResults(items, true);
            }

            return rewards;
        }
    }
}
