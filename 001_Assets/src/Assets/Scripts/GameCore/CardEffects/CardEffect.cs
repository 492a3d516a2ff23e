/*
 * Builds one registry that maps every CardEffect.Type to a single CardEffect instance, and keeps
 * in it each instance's flag set and effect-cache slot and operation. The static constructor fills
 * the registry once. It also sets the cache defaults before any Register call. Keyword types get
 * NullEffect instances that carry only flags or a cache slot, while targeted types get concrete
 * subclasses set up by constructor arguments. Callers resolve a type with GetTypeFromName or
 * GetFromType and run it through Activate0, which wraps the subclass's Activate. The remaining
 * static helpers chain a secondary effect on the same ability and keep the HasStealth and
 * IsAbilityRevealedToLocalPlayer bits of an ActivationResult consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.Ccg {
    /// <summary>
    /// Base class for every card effect; instances are stateless singletons stored in effectMap, so
    /// the same object serves every card that uses a given Type and its per-use data arrives
    /// through Activate's context, ability and effectIndex.
    /// </summary>
    public abstract class CardEffect {
        /// <summary>
        /// Indices into the per-card effect cache; ModifyAttack is 0 and Count is 12, which sizes
        /// the defaults array, and None (-1) marks effects without a cache slot.
        /// </summary>
        public enum EffectCache {
            None = -1,
            ModifyAttack,
            ModifyHealth,
            ModifyTemporaryHealth,
            Regenerate,
            Blight,
            DamageReduction,
            Frailty,
            Focused,
            ManaCastingCostClear,
            CombatDamageClamp,
            Blast,
            Slayer,
            Count,
            /// <summary>
            /// Both aliases resolve to 0, the ModifyAttack slot; the registrations for
            /// DefenderDamageReductionLane and ModifyMana point at that same index.
            /// </summary>
            DefenderDamageReductionLane = ModifyAttack,
            BonusMana = ModifyAttack,
        }
        /// <summary>
        /// How several active effects of the same type fold into one cached value; Register stores
        /// the operation per effect, and the registrations below use Sum for the Modify types and
        /// ManaCastingCostClear, Min only for CombatDamageClamp, and Max for the rest.
        /// </summary>
        public enum EffectCacheOperation {
            None,
            Sum,
            Max,
            Min,
        }
        /// <summary>
        /// Numeric values come from position, so inserting, removing or reordering a member shifts
        /// every later value; this is why the unused Heal and HealAll members below are kept in
        /// place.
        /// </summary>
        public enum Type {
            Invalid,
            None,
            // keyword effects
            Defender,
            Immobile,
            FirstStrike,
            DoubleStrike,
            Overrun,
            Haste,
            Backline,
            Agile,
            DeathTouch,
            Piercing,
            LifeSteal,
            LifeLink,
            Invulnerable,
            Warded,
            DamageReduction,
            DefenderDamageReductionLane,
            Frailty,
            Regenerate,
            Blight,
            Teleport,
            ModifyAttack,
            ModifyHealth,
            ModifyTemporaryHealth,
            Silenced,
            Unsilenceable,
            SuppressEffect,
            Stun,
            ZeroPower,
            Focused,
            ModifyCastingCostClear,
            Scarred,
            DefenderDoesntStrike,
            CombatDamageClamp,
            TridentAttack,
            CannotAttack,
            HandRevealed,
            Pawn,
            Swift,
            Slayer,
            DoubleDamageVsMinions,
            Blast,
            Flare,
            AllowEnchantmentClobber,
            ModifyMana,
            CastingCostNoGems,
            CastingCostNoMana,
            StackingArtifact,
            Stealth,
            // targeted effects
            Harm,
            PayLife,
            // Heal no longer used, kept so enum values stay the same
            Heal,
            // HealAll no longer used, kept so enum values stay the same
            HealAll,
            RepairArtifact,
            DamageArtifact,
            Destroy,
            SacrificeCreature, // destroy and suppress effects
            SacrificePlayerModifier, // sacrifice your own player modifier
            Banish, // remove from game
            BanishOnKilled,
            DestroyPlayerModifier, // remove a player modifier
            DestroyEnchantment, // remove an enchantment from the lane
            BanishEnchantment, // remove an enchantment from the lane and remove from the game
            DrawCard, // draw a card from the target player's deck
            AddCardToHand, // add a copy of the source card (or specific card) to the target's hand
            DrawCardAndReveal,
            DrawCardAndShuffle,
            DrawCardAndShuffleLibrary, // like DrawCardAndShuffle but ignores any active CastingCostNoMana effects
            DrawCardWithTags,
            GrantAction, // grant another Target action to the target player
            GrantActionStandard,
            GrantActionMove, // specialized GrantAcion that requires lane selection and always has a color requirement of 3
            ApplyAll, // apply the effect all creatures belonging to the target player
            GrantAbility, // grant an ability to the target creature
            GrantAbilityFreezeValues,
            GrantPlayerModifier, // apply a player modifier to the target player
            RemoveAbility, // remove all abilities from the target creature
            SplicingLab, // apply the given ability to the given creature and remove the mana gem, if possible
            GodsporeMushroom, // apply the given card as a game effect to all creatures
            Bounce, // bounce from battlefield to target player's hand
            BounceToLibraryTop,
            BounceToLibraryTop1,
            BounceToLibraryTop2,
            BounceToLibraryBottom,
            BounceToLibraryShuffled,
            Mill,
            TransformKeepHealthKeepAbilities, // transform an enchantment or a creature
            TransformKeepHealthResetAbilities,
            TransformResetHealthKeepAbilities,
            TransformResetHealthResetAbilities,
            TransformationMemento, // don't actually transform.  store ability data for use with other effects
            GlobalEffect, // apply a card as a persistent effect to the game
            LocalEffect, // apply a card as a persistent effect to a lane
            Summon, // summon a creature to the battlefield
            GrantManaGem, // provide a creature with a mana gem
            GrantTempMana, // provide a player with temporary mana
            RefreshMana, // take a mana gem from one card and giving it to another
            RefreshManaColored, // take a mana gem of specified color from one card and replace it with an identical mana gem
            DecrementManaMax,
            DecrementManaMax2,
            Discardee, // target selects a card to discard
            Discarder, // discarding player selects a card from the target player to discard
            DiscardRandom, // target random card is discarded
            Discard, // discards the source card
            Reanimate, // put into play any active card in the target's graveyard
            ReanimateGraveyardBottomCreature,
            ModifyEnergy, // increases the target's energy by specified amount
            SetEnergy, // sets the target's energy to given amount
            Divination, // look at the top 5(ish) cards of the target's deck and put them back in any order you like
            DivinationAndDraw, // divination followed by a draw of the number of cards modified.
            DivinationExtended, // divination from 5 up to 10 cards
            DivinationBottom, // divination for next turn
            Peek, // look at the top 5(ish cards) of the target's deck and put them back in any order you like
            BrainWashing, // gives your opponent a Rat with Triple Strike
            Pillage, // destroys the target's camp card
            MarchingOrders, // grants Haste+Piercing to your creatures and returns all enchantments from the target lane to their owners' hands
            MarchingOrdersCreaturesOnly,
            MarchingOrdersEnchantmentsOnly,
            Fetch, // play a Lifer
            DamageImmunityFromTags, // until end of turn, the target player cannot receive damage from creatures with the specified tag
            AllowClobberTags, // until end of turn, creatures with Blue tags may enchant creatures that already have enchantments
            ShuffleLibrary, // shuffle the target players library
            TriggeredTargetedAbility, // target a CardAbility that triggered in the current frame
            InsertCardIntoLibraryTop, // put a new card into the target's library
            InsertCardIntoLibraryBottom,
            InsertCardIntoLibraryShuffled,
            PathBonusLife, // increment life by amount
            PlayCardOutOfTurn,
            ActivateAbility,
            PushyOni,
            WaystoneGarden,
        }

        /// <summary>
        /// Tag names in their own enum, separate from Type, with implicit values starting at 0.
        /// </summary>
        public enum InternalTags {
            DefendersCanAttack,
            MinionsWithBlightCantHeal,
            CantTakePlayerDamageBelowOne,
            DefyDeath,
            DefyDeathActivated,
        };

        /// <summary>
        /// Pairs a keyword Type with the ability data it was registered with; RegisterKeyword
        /// appends one per call to KeywordList.
        /// </summary>
        public class KeywordData {
            public Type type;
            public CardAbilityData data;

            public KeywordData(Type type, CardAbilityData data) {
                this.type = type;
                this.data = data;
            }
        }

        /// <summary>
        /// Built by InitializeEffectCacheDefaults before any effect is registered; every slot
        /// starts at 0 except CombatDamageClamp.
        /// </summary>
        public static ECache EffectCacheDefaults;
        private static void InitializeEffectCacheDefaults() {
            // Sized by EffectCache.Count (12) so every cache index from ModifyAttack to Slayer has
            // an entry; int arrays start zeroed.
            int[] defaults = new int[(int)EffectCache.Count];
            // CombatDamageClamp is the only slot combined with Min in the registrations, and it
            // starts at int.MaxValue instead of 0.
            defaults[(int)EffectCache.CombatDamageClamp] = int.MaxValue;
            EffectCacheDefaults = new ECache(defaults);
        }

        /// <summary>
        /// Set only by Register, which writes it onto the instance; this is why each registration
        /// below constructs its own instance rather than sharing one.
        /// </summary>
        public CardEffectFlagSet Flags { get; private set; }
        public abstract TargetFlagSet ValidTargetFlags { get; }
        /// <summary>
        /// Subclass hook that does the effect's work; callers go through Activate0 so the result is
        /// recorded and the invocation id advances.
        /// </summary>
        public abstract ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex);
        public EffectCache CacheIndex { get; private set; }
        public bool HasEffectCache { get { return CacheIndex != EffectCache.None; } }
        public EffectCacheOperation CacheOperation { get; private set; }

        /// <summary>
        /// One entry per Type; a second Register for the same key replaces the earlier instance
        /// through the indexer instead of throwing.
        /// </summary>
        private static readonly Dictionary<CardEffect.Type, CardEffect> effectMap = new Dictionary<CardEffect.Type, CardEffect>();

        /// <summary>
        /// Filled by RegisterKeyword in call order; nothing here removes entries or rejects a type
        /// that was already added.
        /// </summary>
        public static readonly List<KeywordData> KeywordList = new List<KeywordData>();
        
        /// <summary>
        /// Runs once before first use of CardEffect, so effectMap and EffectCacheDefaults are
        /// complete before any lookup. Every Type except Invalid gets registered here, so
        /// GetFromType returns null only for Invalid or an undefined numeric value.
        /// </summary>
        static CardEffect() {
            // Must come first so the defaults exist before any code that reads the cache can run.
            InitializeEffectCacheDefaults();
            // Keep in sync with CardEffect.Type
            Register(Type.None, new NullEffect());
            // Flag-only keywords: a fresh NullEffect carries the CardEffectFlag, and the cache
            // index stays None.
            Register(Type.Invulnerable, new NullEffect(), CardEffectFlag.Invulnerable);
            Register(Type.Defender, new NullEffect(), CardEffectFlag.Defender);
            Register(Type.Backline, new NullEffect(), CardEffectFlag.Backline);
            Register(Type.Agile, new NullEffect(), CardEffectFlag.Agile);
            Register(Type.Warded, new NullEffect(), CardEffectFlag.Warded);
            // Numeric keywords: no flag, but a cache slot and fold operation, so for example two
            // DamageReduction effects of 1 and 3 cache 3 under Max.
            Register(Type.DamageReduction, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.DamageReduction, EffectCacheOperation.Max);
            // Reads and writes slot 0, the same index as ModifyAttack, through the
            // DefenderDamageReductionLane alias.
            Register(Type.DefenderDamageReductionLane, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.ModifyAttack, EffectCacheOperation.Sum);
            Register(Type.Frailty, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.Frailty, EffectCacheOperation.Max);
            Register(Type.Haste, new NullEffect(), CardEffectFlag.Haste);
            Register(Type.FirstStrike, new NullEffect(), CardEffectFlag.FirstStrike);
            Register(Type.DoubleStrike, new NullEffect(), CardEffectFlag.DoubleStrike);
            Register(Type.Overrun, new NullEffect(), CardEffectFlag.Overrun);
            Register(Type.DeathTouch, new NullEffect(), CardEffectFlag.DeathTouch);
            Register(Type.Piercing, new NullEffect(), CardEffectFlag.Piercing);
            Register(Type.Regenerate, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.Regenerate, EffectCacheOperation.Max);
            Register(Type.LifeSteal, new NullEffect(), CardEffectFlag.LifeSteal);
            Register(Type.LifeLink, new NullEffect(), CardEffectFlag.LifeLink);
            Register(Type.Teleport, new NullEffect(), CardEffectFlag.Teleport);
            Register(Type.Immobile, new NullEffect(), CardEffectFlag.Immobile);
            Register(Type.Stun, new NullEffect(), CardEffectFlag.Stun);
            Register(Type.Silenced, new NullEffect(), CardEffectFlag.Silenced);
            Register(Type.Unsilenceable, new NullEffect(), CardEffectFlag.Unsilenceable);
            Register(Type.SuppressEffect, new NullEffect());
            Register(Type.Blight, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.Blight, EffectCacheOperation.Max);
            Register(Type.Pawn, new NullEffect(), CardEffectFlag.Pawn);
            Register(Type.ZeroPower, new NullEffect(), CardEffectFlag.ZeroPower);
            Register(Type.Focused, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.Focused, EffectCacheOperation.Max);
            Register(Type.ModifyCastingCostClear, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.ManaCastingCostClear, EffectCacheOperation.Sum);
            Register(Type.Scarred, new NullEffect(), CardEffectFlag.Scarred);
            Register(Type.DefenderDoesntStrike, new NullEffect(), CardEffectFlag.DefenderDoesntStrike);
            // Min fold over an int.MaxValue default: clamps of 5 and 2 cache 2.
            Register(Type.CombatDamageClamp, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.CombatDamageClamp, EffectCacheOperation.Min);
            Register(Type.TridentAttack, new NullEffect(), CardEffectFlag.TridentAttack);
            Register(Type.BanishOnKilled, new NullEffect(), CardEffectFlag.BanishOnKilled);
            Register(Type.CannotAttack, new NullEffect(), CardEffectFlag.CannotAttack);
            Register(Type.HandRevealed, new NullEffect(), CardEffectFlag.HandRevealed);
            Register(Type.Swift, new NullEffect(), CardEffectFlag.Swift);
            Register(Type.Slayer, new NullEffect(), CardEffectFlagSet.None, EffectCache.Slayer, EffectCacheOperation.Max);
            Register(Type.DoubleDamageVsMinions, new NullEffect(), CardEffectFlag.DoubleDamageVsMinions);
            Register(Type.Blast, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.Blast, EffectCacheOperation.Max);
            Register(Type.Flare, new NullEffect(), CardEffectFlag.Flare);
            Register(Type.AllowEnchantmentClobber, new NullEffect(), CardEffectFlag.AllowEnchantmentClobber);
            Register(Type.CastingCostNoGems, new NullEffect(), CardEffectFlag.CastingCostNoGems);
            Register(Type.CastingCostNoMana, new NullEffect(), CardEffectFlag.CastingCostNoMana);
            Register(Type.StackingArtifact, new NullEffect(), CardEffectFlag.StackingArtifact);
            Register(Type.Stealth, new NullEffect(), CardEffectFlag.Stealth);

            // Sum fold: ModifyAttack effects of +2 and -1 cache +1.
            Register(Type.ModifyAttack, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.ModifyAttack, EffectCacheOperation.Sum);
            Register(Type.ModifyHealth, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.ModifyHealth, EffectCacheOperation.Sum);
            Register(Type.ModifyTemporaryHealth, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.ModifyTemporaryHealth, EffectCacheOperation.Sum);
            // Uses slot 0 as well, named BonusMana in the EffectCache enum.
            Register(Type.ModifyMana, new NullEffect(),
                CardEffectFlagSet.None, EffectCache.ModifyAttack, EffectCacheOperation.Sum);

            // First constructor argument differs per registration: -1 for Harm and PayLife, 1 for
            // Heal, 0 for HealAll, 2 for PathBonusLife further down; only Harm passes true as the
            // second.
            Register(Type.Harm, new HarmOrHealEffect(-1, true));
            Register(Type.PayLife, new HarmOrHealEffect(-1, false));
            Register(Type.Heal, new HarmOrHealEffect(1, false));
            Register(Type.HealAll, new HarmOrHealEffect(0, false));
            Register(Type.RepairArtifact, new DamageArtifactEffect(true));
            Register(Type.DamageArtifact, new DamageArtifactEffect(false));
            Register(Type.Destroy, new DestroyCreatureEffect(true, true));
            Register(Type.SacrificeCreature, new DestroyCreatureEffect(false, false));
            // SacrificePlayerModifier and DestroyPlayerModifier use the same class but separate
            // instances, so their registry entries stay independent.
            Register(Type.SacrificePlayerModifier, new DestroyPlayerModifierEffect());
            Register(Type.Banish, new BanishEffect(removeReferencesToCard: false));
            Register(Type.DestroyPlayerModifier, new DestroyPlayerModifierEffect());
            Register(Type.DestroyEnchantment, new DestroyLaneEnchantmentEffect(retire: false));
            Register(Type.BanishEnchantment, new DestroyLaneEnchantmentEffect(retire: true));
            Register(Type.DrawCard, new DrawCardEffect());
            Register(Type.AddCardToHand, new AddCardToHandEffect());
            Register(Type.DrawCardAndReveal, new DrawCardAndRevealEffect());
            Register(Type.DrawCardWithTags, new DrawCardWithTagsEffect());
            Register(Type.GrantAction, new GrantActionEffect(GrantActionEffect.GrantActionType.Legacy));
            Register(Type.GrantActionStandard, new GrantActionEffect(GrantActionEffect.GrantActionType.Standard));
            Register(Type.GrantActionMove, new GrantActionEffect(GrantActionEffect.GrantActionType.Move));
            Register(Type.ApplyAll, new ApplyAllEffect());
            Register(Type.GrantAbility, new GrantAbilityEffect(false));
            Register(Type.GrantAbilityFreezeValues, new GrantAbilityEffect(true));
            Register(Type.RemoveAbility, new RemoveAbilityEffect());
            Register(Type.GrantPlayerModifier, new GrantPlayerModifier());
            Register(Type.SplicingLab, new SplicingLabEffect());
            Register(Type.GodsporeMushroom, new GodsporeMushroomEffect());
            // The integer passed with TopOfOwnersLibrary (0, 1 or 2) is the only thing that
            // separates the three top-of-library variants.
            Register(Type.Bounce, new BounceEffect(BounceEffect.Destination.ToOwnersHand, 0));
            Register(Type.BounceToLibraryTop, new BounceEffect(BounceEffect.Destination.TopOfOwnersLibrary, 0));
            Register(Type.BounceToLibraryTop1, new BounceEffect(BounceEffect.Destination.TopOfOwnersLibrary, 1));
            Register(Type.BounceToLibraryTop2, new BounceEffect(BounceEffect.Destination.TopOfOwnersLibrary, 2));
            Register(Type.BounceToLibraryBottom, new BounceEffect(BounceEffect.Destination.BottomOfOwnersLibrary, 0));
            Register(Type.BounceToLibraryShuffled, new BounceEffect(BounceEffect.Destination.ShuffledIntoOwnersLibrary, 0));
            Register(Type.Mill, new MillEffect());
            Register(Type.TransformKeepHealthKeepAbilities, new TransformEffect(true, true));
            Register(Type.TransformKeepHealthResetAbilities, new TransformEffect(true, false));
            Register(Type.TransformResetHealthKeepAbilities, new TransformEffect(false, true));
            Register(Type.TransformResetHealthResetAbilities, new TransformEffect(false, false));
            // Registered with no behaviour of its own.
            Register(Type.TransformationMemento, new NullEffect());
            // The same GlobalEffect class serves both types; the boolean chooses between game-wide
            // (true) and lane (false).
            Register(Type.GlobalEffect, new GlobalEffect(true));
            Register(Type.LocalEffect, new GlobalEffect(false));
            Register(Type.Summon, new SummonEffect());
            Register(Type.GrantManaGem, new GrantManaGem(false));
            Register(Type.GrantTempMana, new GrantManaGem(true));
            Register(Type.RefreshMana, new RefreshManaEffect());
            Register(Type.RefreshManaColored, new RefreshManaColoredEffect());
            Register(Type.DecrementManaMax, new DecrementManaMax(1));
            Register(Type.DecrementManaMax2, new DecrementManaMax(2));
            Register(Type.Discard, new DiscardEffect(DiscardEffectMethod.Discard));
            Register(Type.DiscardRandom, new DiscardEffect(DiscardEffectMethod.Random));
            Register(Type.Discardee, new DiscardEffect(DiscardEffectMethod.DiscardeeChooses));
            Register(Type.Discarder, new DiscardEffect(DiscardEffectMethod.DiscarderChooses));
            Register(Type.Reanimate, new ReanimateEffect());
            Register(Type.ReanimateGraveyardBottomCreature, new ReanimateGraveyardCreatureEffect());
            Register(Type.ModifyEnergy, new EnergyModifyEffect(EnergyModifyEffect.ModifyType.Add));
            Register(Type.SetEnergy, new EnergyModifyEffect(EnergyModifyEffect.ModifyType.Set));
            // DivinationEffect settings: Shuffle style for Divination, DivinationAndDraw and
            // DivinationExtended, with the second and third arguments telling them apart;
            // DivinationBottom uses Bottom and Peek uses Peek.
            Register(Type.Divination, new DivinationEffect(DivinationEffect.Style.Shuffle));
            Register(Type.DivinationAndDraw, new DivinationEffect(DivinationEffect.Style.Shuffle, true));
            Register(Type.DivinationBottom, new DivinationEffect(DivinationEffect.Style.Bottom, false, false));            
            Register(Type.DivinationExtended, new DivinationEffect(DivinationEffect.Style.Shuffle, false, true));
            Register(Type.Peek, new DivinationEffect(DivinationEffect.Style.Peek, false, false));
            Register(Type.BrainWashing, new BrainWashingEffect());
            Register(Type.Pillage, new PillageEffect());
            Register(Type.MarchingOrders, new MarchingOrdersEffect(byController: true, enchantmentsToo: true));
            Register(Type.MarchingOrdersCreaturesOnly, new MarchingOrdersEffect(byController: true, enchantmentsToo: false));
            Register(Type.MarchingOrdersEnchantmentsOnly, new MarchingOrdersEffect(byController: false, enchantmentsToo: true));
            Register(Type.DrawCardAndShuffle, new DrawCardAndShuffleEffect(break0CostMana: false));
            Register(Type.DrawCardAndShuffleLibrary, new DrawCardAndShuffleEffect(break0CostMana: true));
            Register(Type.Fetch, new FetchEffect());
            Register(Type.DamageImmunityFromTags, new DamageImmunityFromTags());
            Register(Type.AllowClobberTags, new AllowClobberTags());
            Register(Type.ShuffleLibrary, new ShuffleLibraryEffect());
            Register(Type.TriggeredTargetedAbility, new TriggeredTargetedAbilityEffect());
            Register(Type.InsertCardIntoLibraryTop, new InsertCardIntoLibrary(InsertCardIntoLibrary.LibraryTargetT.Top));
            Register(Type.InsertCardIntoLibraryBottom, new InsertCardIntoLibrary(InsertCardIntoLibrary.LibraryTargetT.Bottom));
            Register(Type.InsertCardIntoLibraryShuffled, new InsertCardIntoLibrary(InsertCardIntoLibrary.LibraryTargetT.Shuffled));
            Register(Type.PathBonusLife, new HarmOrHealEffect(2, false));
            Register(Type.PlayCardOutOfTurn, new PlayCardOutOfTurnEffect());
            Register(Type.ActivateAbility, new ActivateAbilityEffect(true));
            Register(Type.PushyOni, new PushyOniEffect());
            Register(Type.WaystoneGarden, new WaystoneGardenEffect());
        }

        /// <summary>
        /// Shorthand for a registration with no flags and no cache slot.
        /// </summary>
        protected static void Register(Type type, CardEffect effect) {
            Register(type, effect, CardEffectFlagSet.None, EffectCache.None, EffectCacheOperation.None);
        }

        /// <summary>
        /// Writes flags and cache settings onto the instance, then stores it; the cache parameters
        /// default to None, so a flag-only call leaves HasEffectCache false.
        /// </summary>
        protected static void Register(Type type, CardEffect effect, CardEffectFlagSet flag, EffectCache cacheIndex = EffectCache.None, EffectCacheOperation cacheOperation = EffectCacheOperation.None) {
            effect.Flags = flag;
            effect.CacheIndex = cacheIndex;
            effect.CacheOperation = cacheOperation;
            effectMap[type] = effect;
        }

        /// <summary>
        /// Links a keyword to its ability data in KeywordList.
        /// </summary>
        public static void RegisterKeyword(Type type, CardAbilityData abilityData) {
            // The indexer throws KeyNotFoundException for a type missing from effectMap (only
            // Invalid), so such a call stops before anything is appended.
            var effect = effectMap[type];
            KeywordList.Add(new KeywordData(type, abilityData));
        }

        /// <summary>
        /// Turns a display name into a Type: "First Strike" becomes "FirstStrike" and parses to
        /// Type.FirstStrike. The match is case-sensitive. Any failure returns Invalid instead of
        /// throwing.
        /// </summary>
        public static Type GetTypeFromName(string name) {
            try {
                // A null name throws NullReferenceException here, and an empty or all-space name
                // makes Enum.Parse throw ArgumentException; the catch below turns both into
                // Invalid.
                var strippedName = name.Replace(" ", "");
                // Enum.Parse also accepts numeric strings, so "500" yields (Type)500, which the
                // IsDefined check then rejects.
                var type = (Type)Enum.Parse(typeof(Type), strippedName);

                if (Enum.IsDefined(typeof(Type), type))
                    return type;
                else
                    return Type.Invalid;
            } catch (Exception) {
                return Type.Invalid;
            }
        }

        /// <summary>
        /// Returns the shared registered instance, or null when the type was never registered.
        /// </summary>
        public static CardEffect GetFromType(CardEffect.Type type) {
            CardEffect retVal;
            effectMap.TryGetValue(type, out retVal);
            return retVal;
        }

        /// <summary>
        /// Only the four real transform types count; TransformationMemento does not.
        /// </summary>
        public static bool IsTransformEffect(CardEffect.Type effect) {
            switch (effect) {
                case CardEffect.Type.TransformKeepHealthKeepAbilities:
                case CardEffect.Type.TransformKeepHealthResetAbilities:
                case CardEffect.Type.TransformResetHealthKeepAbilities:
                case CardEffect.Type.TransformResetHealthResetAbilities:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Wrapper around Activate that callers should use; the subclass runs first, so during
        /// Activate the game's EffectInvocationId still holds the value from before this call.
        /// </summary>
        public ActivationResult Activate0(ref SActivationContext context, SCardAbility ability, int effectIndex) {
            ActivationResult activationResult = Activate(ref context, ability, effectIndex);
            // The result is only logged while an action is being validated and the GamePerformer
            // singleton exists, so normal play leaves EffectInvocationResults untouched.
            if (context.sgame.IsValidateAction && GamePerformer.IsInstantiated)
            {
                GamePerformer.Instance.EffectInvocationResults.Add(activationResult);
            }
            // Incremented after every activation whether or not the result was logged; if Activate
            // throws, the increment is skipped.
            context.sgame.EffectInvocationId++;
            return activationResult;
        }

        /// <summary>
        /// Optional hook that gets the card, ability and effect indices; the base does nothing.
        /// </summary>
        public virtual void PostProcess(CardData cardData, int abilityIndex, CardAbilityData abilityData, int effectIndex) {
        }

        /// <summary>
        /// The base allows every target; subclasses override to narrow it, and
        /// evaluateForTriggerScheduling is passed through unused here.
        /// </summary>
        public virtual bool CanTarget(SActivationContext context, SCardAbility ability,
            int effectIndex, bool evaluateForTriggerScheduling) {
            return true;
        }

        /// <summary>
        /// Formats the folded cache value of one slot as a string; for the aliased slot 0 this is
        /// the same number whether asked as ModifyAttack, DefenderDamageReductionLane or BonusMana.
        /// </summary>
        public static string GetValueInt(SAbilities abilities, CardData carddata, EffectCache cacheIndex) {
            return abilities.GetCachedValue(carddata, cacheIndex).ToString();
        }


        /// <summary>
        /// True only for a Global or Local effect whose secondary effect is GrantAbility.
        /// </summary>
        public static bool IsPersistentSourceEffect(CardAbilityData.EffectData effectData) {
            return (effectData.effectType == CardEffect.Type.GlobalEffect || effectData.effectType == CardEffect.Type.LocalEffect) && effectData.secondaryEffectType == CardEffect.Type.GrantAbility;
        }

        /// <summary>
        /// Runs the secondary effect attached to one effect entry of the ability. The result starts
        /// as NoTargets with the stealth bits set from the actor and ability, and it comes back
        /// that way when no distinct, non-null secondary effect exists or when its condition
        /// evaluates to 0.
        /// </summary>
        public static ActivationResult ApplySecondaryEffect(CardEffect triggeringEffect, ref SActivationContext context, SCardAbility ability, int effectIndex) {
            var effectData = ability.Data.effects[effectIndex];
            var secondaryEffect = effectData.SecondaryEffect;
            ActivationResult result = new ActivationResult(ActivationResultType.NoTargets);
            InitializeActivationResultStealth(ref result, context.sactor, ability);

            // Skipping the case where the secondary equals the triggering effect keeps an effect
            // from re-entering itself; a NullEffect secondary has nothing to run.
            if (secondaryEffect != null && triggeringEffect != secondaryEffect &&
                !(secondaryEffect is NullEffect)) {
                ISEntity ientityTarget;
                // Uses the secondary target flags, tags and range, not the primary ones, and
                // yields the entity the secondary context will aim at.
                if (!ability.EffectCanTarget(context, effectIndex, true,
                    effectData.secondaryTargetFlags, effectData.secondaryEffectTargetTags, effectData.SecondaryTargetMaxRange, out ientityTarget)) {
                    // CantTarget is set on the NoTargets result so callers can tell a failed
                    // target check apart from a skipped effect.
                    result.CantTarget = true;
                    return result;
                }
                IEval<long> secondaryConditionEval = ability.Data.effects[effectIndex].SecondaryConditionEval;
                // A missing condition counts as true; otherwise any non-zero value lets the effect
                // run.
                if (secondaryConditionEval == null || secondaryConditionEval.Evaluate(ref context) != 0) {
                    // A new context keeps game, actor, triggers and value store but swaps in the
                    // secondary target.
                    SActivationContext secondaryContext = new SActivationContext(context.sgame, context.sactor,
                        context.triggers, ientityTarget, context.ValueStore);
                    // fromSecondaryEffect tells ActivateWithFx this is the chained call for the
                    // same effect index.
                    result = SCardAbility.ActivateWithFx(ref secondaryContext, ability, effectIndex,
                        fromSecondaryEffect: true);
                    // On error the value store is not copied back, so writes made by the failing
                    // secondary effect are dropped from the caller's context.
                    if (result.Error != null)
                        return result;
                    // Secondary effect might update target's value store.
                    context.ValueStore = secondaryContext.ValueStore;
                }
            }
            return result;
        }

        /// <summary>
        /// Breaks the actor's stealth when a stealthy creature acts on some other entity. With
        /// perform false only the result bits change, which lets callers preview the outcome
        /// without touching game state.
        /// </summary>
        public static ActivationResult TryRevealStealthAndPresent(ref ActivationResult result, SGame sgame, ISEntity sactor, ISEntity starget, Presentation presentation = null, bool perform = true) {
            if (sactor.ActionTargetType == ActionTarget.Type.Creature &&
                sactor.HasEffectFlag(CardEffectFlag.Stealth)) {
                SCreature sCreature = sactor as SCreature;
                // Acting on itself (same Iid) or already having broken stealth leaves both the
                // creature and the result unchanged.
                if (sCreature != null && !sCreature.HasBrokenStealth && sactor.Iid != starget.Iid) {
                    if (perform)
                        sCreature.TryRevealStealthAndPresent(sgame, presentation);
                    // Once revealed, the result loses HasStealth and gains
                    // IsAbilityRevealedToLocalPlayer.
                    result.Type &= ~ActivationResultType.HasStealth;
                    result.Type |= ActivationResultType.IsAbilityRevealedToLocalPlayer;
                }
            }
            // Returns a copy of the updated result as well as changing it through ref.
            return result;
        }

        /// <summary>
        /// Resets both stealth bits, then sets them again from current state. HasStealth is set for
        /// a creature actor that has the Stealth flag and whose stealth is intact. The reveal bit
        /// is set when Player.IsRevealedToLocalPlayer accepts the ability's revealedStealth value.
        /// </summary>
        protected static ActivationResult InitializeActivationResultStealth(ref ActivationResult result, ISEntity sactor, uint abilityStealthRevealed) {
            result.Type &= ~(ActivationResultType.HasStealth |
                ActivationResultType.IsAbilityRevealedToLocalPlayer);
            if (sactor.ActionTargetType == ActionTarget.Type.Creature &&
                sactor.HasEffectFlag(CardEffectFlag.Stealth)) {
                SCreature sCreature = sactor as SCreature;
                if (sCreature != null && !sCreature.HasBrokenStealth)
                    result.Type |= ActivationResultType.HasStealth;
            }
            if (Player.IsRevealedToLocalPlayer(abilityStealthRevealed))
                result.Type |= ActivationResultType.IsAbilityRevealedToLocalPlayer;
            return result;
        }

        /// <summary>
        /// With a null ability the result is returned without touching its stealth bits.
        /// </summary>
        public static ActivationResult InitializeActivationResultStealth(ref ActivationResult result, ISEntity sactor, SCardAbility ability) {
            if (ability == null)
                return result;
            return InitializeActivationResultStealth(ref result, sactor, ability.revealedStealth);
        }

        /// <summary>
        /// Builds a Success result, stamps its stealth bits, then applies any reveal against
        /// starget, in that order; reversing them would let the stamp overwrite a reveal that just
        /// happened.
        /// </summary>
        public static ActivationResult InitializeAndTryRevealStealthAndPresent(SGame sgame, ISEntity sactor, SCardAbility ability, ISEntity starget, Presentation presentation, bool perform) {
            ActivationResult result = new ActivationResult(ActivationResultType.Success);
            InitializeActivationResultStealth(ref result, sactor, ability);
            TryRevealStealthAndPresent(ref result, sgame, sactor, starget, presentation, perform);
            return result;
        }

        /// <summary>
        /// Merges a sub-result's stealth bits into a combined result. HasStealth stays only if both
        /// have it, which is a bitwise AND limited to that bit. The reveal bit is ORed, so it stays
        /// once either side sets it. Other bits of result are untouched.
        /// </summary>
        protected static void MergeStealthActivationResult(ref ActivationResultType result, ActivationResultType stealthActivationResult) {
            // Example: if result has HasStealth and the sub-result lacks it, the mask removes
            // HasStealth; if both have it, it stays.
            result &= (stealthActivationResult & ActivationResultType.HasStealth) | ~ActivationResultType.HasStealth;
            result |= stealthActivationResult & ActivationResultType.IsAbilityRevealedToLocalPlayer;
        }
        /// <summary>
        /// Same merge applied to the Type field of a whole ActivationResult.
        /// </summary>
        protected static void MergeStealthActivationResult(ref ActivationResult result, ActivationResultType stealthActivationResult) {
            MergeStealthActivationResult(ref result.Type, stealthActivationResult);
        }
    }
}
