/*
 * Defines card ability data and the singleton database that loads it and looks it up.
 * CardAbilityDatabase reads its entries from a JSON resource keyed by GUID and builds a name
 * index. It checks each entry's first effect, then calls CardAbilityData.PostProcess, which links
 * effects, secondary abilities and shared cost objects and derives source, range and trigger
 * flags. Costs are deduplicated through MapAbilityCost, which relies on the equality and hashing
 * of SCardAbilityCost. After the per-entry pass, shortcut abilities are resolved by name, rejected
 * entries are dropped, keywords are registered in ascending order, and a checksum of the database
 * is computed and backed up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
   /// <summary>
   /// Cost of using an ability. Instances are used as dictionary keys by
   /// CardAbilityDatabase.MapAbilityCost, so a cost must not be changed once it has been mapped, or
   /// lookups for it will miss.
   /// </summary>
   [Serializable]
   public class SCardAbilityCost : IEquatable<SCardAbilityCost>
   {
      [OmitIfDefault]
      public bool costAction;
      [OmitIfDefault]
      public bool costEnergyAction;
      [OmitIfDefault]
      public bool costSacrificeSelf;
      [OmitIfDefault]
      public bool costManaRemaining;
      /// <summary>
      /// A non-null array counts as a cost in HasCost even when every entry is zero.
      /// </summary>
      public int[] costMana; // size = costbyschool size = manamax
      [OmitIfDefault]
      public int costDiscardCards;
      [OmitIfDefault]
      public int costSacrificeGem;
      [OmitIfDefault]
      public int costSacrificeCreature;
      [OmitIfDefault]
      public int costCreatureLife;
      [OmitIfDefault]
      public int costPlayerLife;
      [OmitIfDefault]
      public int costEnergy;
      [OmitIfDefault]
      public byte costGemsRemaining; // bit = ManaType.Order of 0 = none, 1 = any

      #region Checksum

      /// <summary>
      /// Returns the incoming crc unchanged, so a cost adds nothing to a running checksum.
      /// </summary>
      public uint Checksum(uint crc, ChecksumFlags checksumFlags)
      {
         return crc;
      }

      /// <summary>
      /// Writes nothing to strb and returns crc unchanged.
      /// </summary>
      public uint Print(StringBuilder strb, uint crc, ChecksumFlags checksumFlags)
      {
         return crc;
      }

      #endregion

      #region public

      /// <summary>
      /// True when any flag is set, any count is above zero, or costMana is present at all.
      /// Negative counts do not count as a cost. For example, a cost with only costEnergy = -1
      /// reports false, while one with costMana = {0,0} reports true.
      /// </summary>
      public bool HasCost
      {
         get
         {
            return costAction || costEnergyAction || costSacrificeSelf || costManaRemaining || costMana != null || costDiscardCards > 0
                   || costSacrificeGem > 0 || costSacrificeCreature > 0 || costPlayerLife > 0 || costCreatureLife > 0 || costEnergy > 0 || costGemsRemaining > 0;
         }
      }

      /// <summary>
      /// Tests one bit of costGemsRemaining, selected by the ManaType's numeric value. For example,
      /// a mana type with value 2 tests mask 4, so costGemsRemaining = 5 reports true for values 0
      /// and 2 and false for value 1.
      /// </summary>
      public bool CostGemsRemaining(ManaType manaType)
      {
         return (costGemsRemaining & (1 << (int)manaType)) != 0;
      }

      /// <summary>
      /// Every field hashed here is also compared in Equals, so equal costs always get equal
      /// hashes. costManaRemaining and costGemsRemaining are compared but not hashed; costs that
      /// differ only in those fields share a hash and are told apart by Equals.
      /// </summary>
      public override int GetHashCode()
      {
         unchecked
         {
            int hash = 0;
            hash = Algorithm.HashCombine(hash, costAction ? 0 : 1);
            hash = Algorithm.HashCombine(hash, costEnergyAction ? 0 : 1);
            hash = Algorithm.HashCombine(hash, costSacrificeSelf ? 0 : 1);
            // A null array and an empty array both skip this loop and hash alike, which matches
            // Equals treating them as equal.
            if (costMana != null)
            {
               for (int n = 0; n < costMana.Length; ++n)
                  hash = Algorithm.HashCombine(hash, costMana[n]);
            }
            hash = Algorithm.HashCombine(hash, costDiscardCards);
            hash = Algorithm.HashCombine(hash, costSacrificeGem);
            hash = Algorithm.HashCombine(hash, costSacrificeCreature);
            hash = Algorithm.HashCombine(hash, costCreatureLife);
            hash = Algorithm.HashCombine(hash, costPlayerLife);
            hash = Algorithm.HashCombine(hash, costEnergy);
            return hash;
         }
      }

      /// <summary>
      /// Value equality over all fields, with a null costMana treated as a zero-length array. For
      /// example, null and {} are equal, while {1,0} and {1} differ by length.
      /// </summary>
      public bool Equals(SCardAbilityCost other)
      {
         if (other == null)
            return false;
         // There is no operator overload here, so this is a reference check that short-circuits
         // comparing an instance with itself.
         if (this == other)
            return true;
         if (costMana != null || other.costMana != null)
         {
            int len0 = costMana != null ? costMana.Length : 0;
            int len1 = other.costMana != null ? other.costMana.Length : 0;
            if (len0 != len1)
               return false;
            for (int n = 0; n < len0; ++n)
            {
               if (costMana[n] != other.costMana[n])
                  return false;
            }
         }
         if (costAction != other.costAction ||
             costEnergyAction != other.costEnergyAction ||
             costSacrificeSelf != other.costSacrificeSelf ||
             costManaRemaining != other.costManaRemaining ||
             costDiscardCards != other.costDiscardCards ||
             costSacrificeGem != other.costSacrificeGem ||
             costSacrificeCreature != other.costSacrificeCreature ||
             costCreatureLife != other.costCreatureLife ||
             costPlayerLife != other.costPlayerLife ||
             costEnergy != other.costEnergy ||
             costGemsRemaining != other.costGemsRemaining)
            return false;
         return true;
      }

      public override bool Equals(object obj)
      {
         if (obj == null)
            return false;
         // Any object that is not an SCardAbilityCost becomes null through the as cast and
         // compares unequal.
         return Equals(obj as SCardAbilityCost);
      }

      #endregion
   }

   /// <summary>
   /// Static definition of one ability. Fields are filled by deserialization, and PostProcess must
   /// run before the derived fields are used: the resolved effects, SecondaryAbility links,
   /// effectFlags, suppressedEffectFlags, grantedAbilities, the defaulted TargetsMin and
   /// TargetsMax, and the source and range flags.
   /// </summary>
   [Serializable]
   [DebuggerDisplay("{name}")]
   public class CardAbilityData
   {
      public GUID guid;
      public string name;

      [OmitIfDefault]
      public string description = "";

      [OmitIfDefault] 
      public string EditorDescriptionOverride = "";

      [OmitIfDefault]
      public string tooltip = "";

      [OmitIfDefault]
      public string ModifierDesc = "";

      [OmitIfDefault]
      public string actionIcon = "";

      [OmitIfDefault]
      public string iconName = "";

      [OmitIfDefault]
      public string PersistentFx = "";

      [OmitIfDefault]
      public string HoverFx = "";

      [OmitIfDefault]
      public string ConditionEvalFxAdd = "";

      [OmitIfDefault]
      public string ConditionEvalFxRemove = "";

      public IEval<long> alternativeDescriptionEval;
      public IEval[] descriptionValueEvals = null;

      [OmitIfDefault]
      public int keywordOrder = 0;

      public TooltipAdditionGuid[] tooltipAdditionGuids;

      public struct TooltipAdditionGuid
      {
         public GUID Guid;
         public string[] Values;
      }

      [OmitIfDefault]
      public HistoryFormat HistoryFormat;

      [OmitIfDefault]
      public GUID ModifierCombineWith;

      [OmitIfDefault]
      public bool TargetingLine = false;

      [OmitIfDefault]
      public bool tooltipOnlyIcon = false;

      public IEval<GUID> AlternateTokenFraming;

      public HashSet<string> abilityTags;

      #region nested types

      // Properties.flags
      [Flags]
      public enum Flags
      {
         None = 0,
         StacksWithSelf = (1 << 0),             // OBSOLETE
         Nonstacking = (1 << 1),
         NonstackingIfSameSource = (1 << 2),
         StackExtendExpiry = (1 << 3),          // doesn't create new instance of ability but extends expiry if stacked
         AbilitySource = (1 << 4),
         AbilitySourceRanged = (1 << 5),
         AbilitySourceUnoccupied = (1 << 6),
         AbilityValuesIsCardGuid = (1 << 7),
         AbilityValuesAreStringKey = (1 << 8),
         Unsilenceable = (1 << 9),
         DisallowSacrificeOnSap = (1 << 10),
         RemoveOnActivate = (1 << 11),
         DisableOnActivate = (1 << 12),
         TargetsMinValue0 = (1 << 13),
         TargetsMaxValue0 = (1 << 14),
         BanishAfterUse = (1 << 15),
         TriggersFromGraveyard = (1 << 16),
         TriggersFromHand = (1 << 17),
         PlayerModifierSummon = (1 << 18),
         OncePerTurn = (1 << 19),
         HideIfFailedConditionEval = (1 << 20),
         AbilitySourceRangedOwner = (1 << 21),  // range limited to owner(s)
         AbilitySourceRangedExcludeSelf = (1 << 22),  // exclude self from range
         TriggeredActivation = (1 << 23),
         CanDeclineActivation = (1 << 24),
         HideFromPreview = (1 << 25),
         ExecuteImmediately = (1 << 26),  // executes when granted even in preview mode. for other temporary ability instances always initially added when granted in preview.
         IsAwaken = (1 << 27), // ability works as Awaken, dataattributes: Values[i] = <num>:<what> AbilityHistory: what=AbilityValue
         DoesntBreakStealth = (1 << 28),
         /// <summary>
         /// The top bit needs an unchecked cast because 0x80000000 does not fit in a signed int. It
         /// makes this member negative, so test it with a bit mask, not with a comparison against
         /// zero.
         /// </summary>
         IsConditionEvalAffectedByChangeController = unchecked((int)0x80000000),
      }

      #endregion

      #region fields

      /// <summary>
      /// PostProcess may OR in AbilitySource, AbilitySourceUnoccupied, AbilitySourceRanged,
      /// AbilitySourceRangedOwner and AbilitySourceRangedExcludeSelf on top of the deserialized
      /// value.
      /// </summary>
      [OmitIfDefault]
      public Flags abilityFlags = 0;

      public bool OncePerTurn
      {
         get { return (abilityFlags & Flags.OncePerTurn) != 0; }
      }

      public bool HideIfFailedConditionEval
      {
         get { return (abilityFlags & Flags.HideIfFailedConditionEval) != 0; }
      }

      public bool DisableOnActivate
      {
          get { return (abilityFlags & Flags.DisableOnActivate) != 0; }
      }

      public bool DoesntBreakStealth
      {
          get { return (abilityFlags & Flags.DoesntBreakStealth) != 0; }
      }

      public bool IsConditionEvalAffectedByChangeController
      {
         get { return (abilityFlags & Flags.IsConditionEvalAffectedByChangeController) != 0; }
      }

      public bool HasTriggeredActivation
      {
         get { return (abilityFlags & Flags.TriggeredActivation) != 0; }
      }

      public bool CanDeclineActivation
      {
         get { return (abilityFlags & Flags.CanDeclineActivation) != 0; }
      }

      public bool IsValuesCardGuid
      {
         get { return (abilityFlags & Flags.AbilityValuesIsCardGuid) != 0; }
      }

      public bool IsValuesStringKey
      {
         get { return (abilityFlags & Flags.AbilityValuesAreStringKey) != 0; }
      }

      public bool IsSourceAbility
      {
         get { return (abilityFlags & Flags.AbilitySource) != 0; }
      }

      /// <summary>
      /// Fixed size of the effects array. Slots may stay null, and every loop over effects has to
      /// allow for that.
      /// </summary>
      public const int EffectCount = 5;

      /// <summary>
      /// A negative maximum range means unlimited. PostProcess treats any negative secondary
      /// maximum as no range restriction.
      /// </summary>
      public const int RangeUnlimited = -1;

      /// <summary>
      /// One effect slot of an ability. It has a primary effect and an optional secondary effect,
      /// which may grant another ability. The Effect, SecondaryEffect and SecondaryAbility
      /// properties are filled in by CardAbilityData.PostProcess from effectType,
      /// secondaryEffectType and secondaryAbility.
      /// </summary>
      public class EffectData
      {
         public CardEffect.Type effectType;
         public CardEffect Effect { get; set; }
         public CardEffect SecondaryEffect { get; set; }

         [OmitIfDefault]
         public int effectValue;

         [OmitIfDefault]
         public TargetFlagSet effectTargetFlags;

         [OmitIfDefault]
         public int EffectTargetMinRange = 0;

         [OmitIfDefault]
         public int EffectTargetMaxRange = RangeUnlimited;

         [OmitIfDefault]
         public string effectVfx = "";

         public HashSet<string> effectTargetTags;

         [OmitIfDefault]
         public TargetFlagSet secondaryTargetFlags = TargetFlagPreset.None;

         [OmitIfDefault]
         public CardEffect.Type secondaryEffectType;

         [OmitIfDefault]
         public int SecondaryTargetMinRange = 0;

         //comparable to EffectData.EffectTargetMaxRange
         [OmitIfDefault]
         public int SecondaryTargetMaxRange = 0;

         [OmitIfDefault]
         public string secondaryEffectVfx = "";

         //-- particle vfx added to target's path or character bone
         [OmitIfDefault]
         public string secondaryEffectVfx2 = "";

         public HashSet<string> secondaryEffectTargetTags;

         [OmitIfDefault]
         public GUID secondaryAbility;
         /// <summary>
         /// Resolved from the secondaryAbility GUID. It stays null when that GUID is Invalid or
         /// missing from the database.
         /// </summary>
         public CardAbilityData SecondaryAbility { get; set; }  // post process linked instance

         [OmitIfDefault]
         public SCardAbility.Flags secondaryAbilityFlags;

         /// <summary>
         /// PostProcess replaces this with the shared instance from MapAbilityCost, so equal costs
         /// become the same object.
         /// </summary>
         [OmitIfDefault]
         public SCardAbilityCost secondaryCost;

         public IEval<long> SecondaryConditionEval;
         public IEval EvalSideEffect;
         public IEval<long> ConditionEval;
         public IEval<long> OnActivateSuccessEval;
         public IEval<long> SecondaryPersistWhileEval;

         [OmitIfDefault]
         public AbilityValue[] Values;

         public IEval<long> ExtraValueEval;

         public IEval<long> RepeatEval;

         /// <summary>
         /// A missing condition passes. Otherwise any nonzero result counts as true.
         /// </summary>
         public bool EvaluateConditionEval(ref SActivationContext context)
         {
            return ConditionEval == null || ConditionEval.Evaluate(ref context) != 0;
         }

         /// <summary>
         /// The side effect's value is discarded. The return value only tells whether a side effect
         /// existed and was run.
         /// </summary>
         public bool TryEvaluateSideEffect(ref SActivationContext context)
         {
            if (EvalSideEffect != null)
            {
               EvalSideEffect.EvaluateUntyped(ref context);
               return true;
            }
            return false;
         }
      }

      /// <summary>
      /// The constructor assigns a fresh array again, so the array is always EffectCount long
      /// before deserialization fills it.
      /// </summary>
      public EffectData[] effects = new EffectData[EffectCount];

      public HashSet<string> targetTriggerTags;

      [OmitIfDefault]
      public TriggerSet triggerFlags;

      public IEval<long> conditionEval;
      public IEval<long> activationConditionEval;
      public IEval<long> triggerConditionEval;

      [OmitIfDefault]
      public TriggerSet globalTriggerFlags;

      public IEval<long> globalTriggerConditionEval;

      [OmitIfDefault]
      public TargetFlagSet targetFlags;

      [OmitIfDefault]
      public TargetFlagSet globalTargetFlags = TargetFlagPreset.None;

      public IEval<long> TargetsMin;
      public IEval<long> TargetsMax;

      [OmitIfDefault]
      public int TargetMinRange = 0;
      
      [OmitIfDefault]
      public int TargetMaxRange = RangeUnlimited;
      [OmitIfDefault]
      public int GlobalMinRange = 0;
      [OmitIfDefault]
      public int GlobalMaxRange = RangeUnlimited;

      public IEval<long> PersistWhileEval;

      // abilities granted by this ability [lazy ctor], populated in post process by some link with either AbilitySourceAttached or AbilitySource/AbilitySourceRange flag
      // only applicable when e.g. AbilitySourceAttached was set in post processing
      
      public HashSet<GUID> grantedAbilities;

      public CardAbilityData()
      {
         effects = new EffectData[EffectCount];
      }
      
      public bool IsTriggered(Trigger trigger)
      {
         // The Verify guard caps the trigger value. A trigger of 44 or above is reported and then
         // treated as not triggered.
         if (XDebug.Verify((int)trigger < 44))
         {
            return triggerFlags.HasTrigger(trigger);
         }
         return false;
      }

      [OmitIfDefault]
      public GUID CardTooltipGuid;

      [OmitIfDefault]
      public AiStyle AiStyle;

      [OmitIfDefault]
      public float AiQuant;

      [OmitIfDefault]
      public string WheelTitle = "";

      public bool IsAwaken
      {
         get { return (abilityFlags & Flags.IsAwaken) != 0; }
      }

      [OmitIfDefault]
      public bool GlossaryEntry;

      [OmitIfDefault]
      public float TriggeredTargetingDelay;

      public List<CastingChoice> ActivationChoices;

      /// <summary>
      /// Global trigger sets are matched only against globalTriggerFlags, and local sets only
      /// against triggerFlags, so a global trigger never fires through triggerFlags.
      /// </summary>
      public bool IsTriggered(TriggerSet triggers)
      {
         if (triggers.IsGlobal)
         {
            if (globalTriggerFlags.NoMatch(triggers))
               return false;
            return true;
         }
         return triggers.HasAny(triggerFlags);
      }

      /// <summary>
      /// Maps a relation to its global trigger. Any relation not listed yields Trigger.Last.
      /// </summary>
      public static Trigger GetGlobalRelationTrigger(Relation relation)
      {
         switch (relation)
         {
         case Relation.Owner:
            return Trigger.OwnerGlobal;

         case Relation.Ally:
            return Trigger.AllyGlobal;

         case Relation.Opponent:
            return Trigger.OpponentGlobal;

         case Relation.OpponentAlly:
            return Trigger.OpponentAllyGlobal;

         default:
            return Trigger.Last;
         }
      }

      /// <summary>
      /// Static form of the effect-level check: a null condition passes, and any nonzero result is
      /// true.
      /// </summary>
      public static bool EvaluateConditionEval(IEval<long> conditionEval, ref SActivationContext context)
      {
         return conditionEval == null || conditionEval.Evaluate(ref context) != 0;
      }

      /// <summary>
      /// True only for a persistent-source effect whose granted ability also carries
      /// ExpiresWhenSourceLeaves. PostProcess uses this to decide whether a range restriction
      /// applies.
      /// </summary>
      public static bool IsPersistentSourcedGrantedAbility(EffectData effect)
      {
         return CardEffect.IsPersistentSourceEffect(effect) && (effect.secondaryAbilityFlags & SCardAbility.Flags.ExpiresWhenSourceLeaves) != 0;
      }

      #endregion

      void addGrantedAbility(GUID guid)
      {
         // Invalid GUIDs are ignored. The set is created on the first valid GUID, and because it
         // is a set, repeated grants of the same ability are stored once.
         if (guid != GUID.Invalid)
            XHashSet.GetOrCreate(ref grantedAbilities).Add(guid);
      }

      // mutates flags, ref list type guids and handles range-restricted abilities. 
      public void PostProcess(CardAbilityDatabase cardAbilityDb)
      {
         // Abilities that declare no target counts get a shared constant of 1 for both the minimum
         // and the maximum.
         if (TargetsMin == null)
            TargetsMin = evalOne;
         if (TargetsMax == null)
            TargetsMax = evalOne;

         // Both derived flag sets are reset first, so that running PostProcess again rebuilds them
         // instead of adding to stale values.
         effectFlags = CardEffectFlagSet.None;
         suppressedEffectFlags = CardEffectFlagSet.None;
         for (int i = 0; i < effects.Length; ++i)
         {
            if (effects[i] != null)
            {
               // TryGetCardEffect returns null for a zero type. Each non-null slot must therefore
               // have a nonzero effectType, because Effect.Flags is read on the next line without
               // a null check.
               effects[i].Effect = TryGetCardEffect(effects[i].effectType);
               effects[i].SecondaryEffect = TryGetCardEffect(effects[i].secondaryEffectType);

               effectFlags |= effects[i].Effect.Flags;

               if (effects[i].secondaryCost != null)
               {
                  // addIfNotFound is true, so the first cost seen becomes the shared instance for
                  // all later equal costs.
                  effects[i].secondaryCost = cardAbilityDb.MapAbilityCost(effects[i].secondaryCost, true);
               }


               effects[i].effectTargetFlags.PostProcess();

               if (effects[i].effectType == CardEffect.Type.SuppressEffect)
               {
                  // Suppression only contributes when the secondary effect exists and has flags.
                  // Otherwise the Verify reports the data and nothing is added.
                  if (XDebug.Verify(effects[i].SecondaryEffect != null && effects[i].SecondaryEffect.Flags != CardEffectFlagSet.None))
                     suppressedEffectFlags |= effects[i].SecondaryEffect.Flags;
               }

               if (effects[i].secondaryAbility != GUID.Invalid)
               {
                  CardAbilityData data = cardAbilityDb.GetCardAbilityData(effects[i].secondaryAbility);
                  // A secondary GUID that is missing from the database leaves SecondaryAbility
                  // null and its target flags unprocessed, after the lookup has logged an error.
                  if (XDebug.Verify(data != null, "Invalid secondary ability in CardAbilityDb for ability [{0}]", name))
                  {
                     effects[i].SecondaryAbility = data;
                     effects[i].secondaryTargetFlags.PostProcess();
                  }
               }

               // Each of the three source-expiry flags marks this ability as a source and records
               // the granted ability. An effect with several of these flags set still records the
               // GUID only once.
               if ((effects[i].secondaryAbilityFlags & SCardAbility.Flags.AbilitySource) != 0)
               {
                  abilityFlags |= Flags.AbilitySource;
                  addGrantedAbility(effects[i].secondaryAbility);

               }

               if ((effects[i].secondaryAbilityFlags & SCardAbility.Flags.ExpiresWhenSourceLeaves) != 0)
               {
                  abilityFlags |= Flags.AbilitySource;
                  addGrantedAbility(effects[i].secondaryAbility);
               }

               if ((effects[i].secondaryAbilityFlags & SCardAbility.Flags.ExpiresWhenSourceUnoccupied) != 0)
               {
                  abilityFlags |= Flags.AbilitySource | Flags.AbilitySourceUnoccupied;
                  addGrantedAbility(effects[i].secondaryAbility);
               }

               // Range handling applies only to granted abilities that expire when their source
               // leaves. Every such effect gets ExpiresWhenSourceOutOfRange and adds the
               // AddRangedAbilities global trigger.
               if (IsPersistentSourcedGrantedAbility(effects[i]))
               {
                  // Owner-only targeting with any nonzero maximum, including the unlimited value
                  // -1, takes this branch and gets AbilitySourceRangedOwner instead of a global
                  // range.
                  if (effects[i].SecondaryTargetMaxRange != 0 && effects[i].secondaryTargetFlags.CanTargetRelation(Relation.Owner) && !effects[i].secondaryTargetFlags.CanTargetRelation(Relation.Ally))
                  {
                     // Can only target owner, no range needed, still needs expiry
                     // added Expiry so later processing doesn't treat it as a triggered ability
                     effects[i].secondaryAbilityFlags |= SCardAbility.Flags.ExpiresWhenSourceOutOfRange;
                     abilityFlags |= Flags.AbilitySourceRanged | Flags.AbilitySourceRangedOwner;
                     addGrantedAbility(effects[i].secondaryAbility);

                     // AbilitySourceRangedExcludeSelf is set when the secondary targets cannot
                     // include the source itself.
                     if (!effects[i].secondaryTargetFlags.CanTargetSelf)
                        abilityFlags |= Flags.AbilitySourceRangedExcludeSelf;
                     globalTriggerFlags |= Trigger.AddRangedAbilities;
                  }
                  else if (effects[i].SecondaryTargetMaxRange >= 0)
                  {
                     // Reached with a maximum of zero or more that is not owner-only. With the
                     // default maximum of 0, an owner-only effect also falls through to here. A
                     // nonzero minimum is reported but still copied into GlobalMinRange below.
                     XDebug.Verify(effects[i].SecondaryTargetMinRange == 0, "Unhandled min range for ability:{0} effect:{1}", name, i);
                     effects[i].secondaryAbilityFlags |= SCardAbility.Flags.ExpiresWhenSourceOutOfRange;
                     abilityFlags |= Flags.AbilitySourceRanged;
                     addGrantedAbility(effects[i].secondaryAbility);

                     // The first ranged effect sets the global range, and later effects do not
                     // override it. For example, with GlobalMaxRange left at -1, effects with
                     // maxima 3 and then 5 give 3. A preset GlobalMaxRange of 4 is kept.
                     if (GlobalMaxRange <= 0)
                        GlobalMaxRange = effects[i].SecondaryTargetMaxRange;
                     if (GlobalMinRange == 0)
                        GlobalMinRange = effects[i].SecondaryTargetMinRange;

                     globalTriggerFlags |= Trigger.AddRangedAbilities;
                  }
               }
            }
         }
      }

      CardEffect TryGetCardEffect(CardEffect.Type type)
      {
         // Type 0 means no effect is declared, so there is no lookup.
         if (type == 0)
            return null;
         return CardEffect.GetFromType(type);
      }

      public bool HasActivationChoices
      {
         // A single choice does not count. The list needs at least two entries.
         get { return ActivationChoices != null && ActivationChoices.Count > 1; }
      }

      #region Json properties
      /// <summary>
      /// Derived in PostProcess as the union of the primary effect flags of all filled slots.
      /// </summary>
      [OmitIfDefault]
      public CardEffectFlagSet effectFlags;
      [OmitIfDefault]
      public CardEffectFlagSet suppressedEffectFlags;

      #endregion

      public override string ToString()
      {
         return String.Format("CardAbilityData({0}[{1}])", name, guid);
      }

      /// <summary>
      /// Returns the first slot whose primary effect is of type TCardEffect, together with that
      /// slot's index. Every slot checked before a match must be non-null, because
      /// effects[i].Effect is read without a check.
      /// </summary>
      public TCardEffect FindEffectAndIndex<TCardEffect>(out int effectIndex) where TCardEffect : CardEffect
      {
         TCardEffect foundEffect = default(TCardEffect);
         // When nothing matches, the result is null and effectIndex stays 0, the same index as a
         // match in slot 0. Callers must check the returned effect, not the index.
         effectIndex = 0;
         for (int i = 0; i < effects.Length; ++i)
         {
            foundEffect = effects[i].Effect as TCardEffect;
            if (foundEffect != null)
            {
               effectIndex = i;
               break;
            }
         }
         XDebug.Verify(effectIndex >= 0 && foundEffect != null);
         return foundEffect;
      }

      [OmitIfDefault]
      public AbilityCascadeType effectCascadeType;

      /// <summary>
      /// One shared instance serves as the default target count for every ability.
      /// </summary>
      private static IEval<long> evalOne = new EvalConstant<long>(1);
   }

   /// <summary>
   /// Singleton that owns every CardAbilityData. It is built once by LoadFromResource and then used
   /// for lookup by GUID or name and for sharing cost objects.
   /// </summary>
   public class CardAbilityDatabase : MTSingleton<CardAbilityDatabase>, ISingleton
   {
      [OmitFromChecksum]
      const string filename = "CardAbilityDb";

      [NonSerialized]
      [OmitFromChecksum]
      public uint checksum;

      /// <summary>
      /// The only serialized index. byname and costmap are rebuilt at load and are not read from
      /// the file.
      /// </summary>
      public Dictionary<GUID, CardAbilityData> byguid = new Dictionary<GUID, CardAbilityData>();

      [NonSerialized]
      public Dictionary<string, CardAbilityData> byname;

      [NonSerialized]
      public Dictionary<SCardAbilityCost, SCardAbilityCost> costmap = new Dictionary<SCardAbilityCost, SCardAbilityCost>();

      [OmitFromChecksum]
      const string AwakenAbilityName = "Awaken";

      // All 'shortcut' references to CardAbilityData must be small in number and added here.
      public CardAbilityData AttackHealthModifier { get; private set; }
      public CardAbilityData BlightModifier { get; private set; }
      public CardAbilityData SapModifier { get; private set; }
      public CardAbilityData Energy { get; private set; }
      public CardAbilityData Awaken { get; private set; }

      // Conceptual CardAbilityData
      public CardAbilityData Demise { get; private set; }

      public CardAbilityData DefyDeathActivate { get; private set; }

      public CardAbilityData TransformationMemento { get; private set; }

      public CardAbilityData Depletion { get; private set; }

      /// <summary>
      /// Initializes the singleton by loading and post-processing the resource file.
      /// </summary>
      public ISingleton Init()
      {
         return LoadFromResource();
      }

      public static CardAbilityDatabase LoadFromResource()
      {
         // Deserializes the whole database with versioning enabled, before any derived state
         // exists.
         CardAbilityDatabase instance = Json.FromJsonResouceFile<CardAbilityDatabase>(filename, true, Json.OptionFlags.PerformVersioning);
         // The instance is registered with the singleton base before post-processing.
         // UserSettings.Init then receives the completed instance.
         setPendingInstance(instance);
         instance.PostProcess();
         UserSettings.Init(instance);
         return instance;
      }

      #region public

      public CardAbilityData GetCardAbilityData(GUID guid)
      {
         CardAbilityData data;
         if (byguid.TryGetValue(guid, out data))
            return data;
         // A missing GUID logs an error and returns null, so callers must handle null.
         XDebug.LogError("CardAbilityDatabase: GUID[{0:X}] not found.", guid.value);
         return null;
      }

      #endregion

      #region private

      void PostProcess()
      {
         // Invalid GUIDs are collected and removed after the loop, because removing from byguid
         // while enumerating it would invalidate the enumerator.
         List<GUID> removals = new List<GUID>();
         List<CardAbilityData> keywordDataList = new List<CardAbilityData>();
         byname = new Dictionary<string, CardAbilityData>();
         foreach (var kvp in byguid)
         {
            CardAbilityData data = kvp.Value;

            // The name is indexed before validation. A duplicate or null name throws here. Entries
            // removed later from byguid can still be found through byname.
            byname.Add(kvp.Value.name, kvp.Value);
            data.targetFlags.PostProcess();
            data.globalTargetFlags.PostProcess();

            XDebug.Verify(!data.globalTargetFlags.HasRedirectFlag, $"Illegal redirect flag found in global target flags for ability={data.name} [{data.guid}]");

            // Entries with no effects array, or with an empty first slot, are logged and queued
            // for removal.
            if (data.effects == null)
            {
               XDebug.LogWarning("CardAbility {0} (guid: {1}) missing effects.", data.name, data.guid);
               removals.Add(kvp.Key);
               continue;
            }
            if (data.effects[0] == null)
            {
               XDebug.LogWarning("CardAbility {0} (guid: {1}) effects[0] missing type.", data.name, data.guid);
               removals.Add(kvp.Key);
               continue;
            }

            // deserialization will leave this missing unless the .card declared explicit type which is invalid and incorrect alias for the corresponding ability.
            // fully derived types won't need the effectType to be declared explicitly in .cards, only for custom metaeffects
            if (data.effects[0].effectType == 0)
            {
               // A missing type is derived from the ability's name. For example, an ability named
               // "Energy" with no declared type looks up the effect type registered under that
               // name.
               data.effects[0].effectType = CardEffect.GetTypeFromName(data.name);
               if (data.effects[0].effectType == 0)
               {
                  XDebug.LogError("Invalid CardEffect.Type for ability {0}.", data.name);
                  // An entry whose type still cannot be found is logged and skipped, but it stays
                  // in byguid without post-processing or keyword registration.
                  continue;
               }
            }

            // Post-processing runs only after effects[0] has a type, because
            // CardAbilityData.PostProcess reads Effect.Flags for each filled slot.
            data.PostProcess(this);

            // Only positive keywordOrder values are registered as keywords.
            if (kvp.Value.keywordOrder > 0)
               keywordDataList.Add(kvp.Value);
         }

         // The shortcut properties are resolved after every entry is post-processed. A missing
         // name logs a warning, leaves the property null and fails the Verify.
         XDebug.Verify((AttackHealthModifier = GetByName("AttackHealthModifier")) != null);
         XDebug.Verify((BlightModifier = GetByName("BlightModifier")) != null);
         XDebug.Verify((SapModifier = GetByName("HealthModifierSap")) != null);
         XDebug.Verify((Energy = GetByName("Energy")) != null);
         XDebug.Verify((Awaken = GetByName(AwakenAbilityName)) != null);
         XDebug.Verify((Demise = GetByName("Demise")) != null);
         XDebug.Verify((DefyDeathActivate = GetByName("DefyDeathPlayerActivate")) != null);
         XDebug.Verify((TransformationMemento = GetByName("TransformationMemento")) != null);
         XDebug.Verify((Depletion = GetByName("Depletion")) != null);

         // Removal happens after shortcut lookup, so a removed entry can still be assigned to a
         // shortcut through byname.
         foreach (GUID guid in removals)
         {
            byguid.Remove(guid);
         }

         // Keyword list
         CardEffect.KeywordList.Clear();
         // Keywords are registered in ascending keywordOrder, after the static keyword list has
         // been cleared. List.Sort is not stable, so entries with equal order may register in
         // either order.
         keywordDataList.Sort((CardAbilityData a, CardAbilityData b) => a.keywordOrder.CompareTo(b.keywordOrder));
         foreach (CardAbilityData data in keywordDataList)
         {
            //Assume effect[0].
            CardEffect.RegisterKeyword(data.effects[0].effectType, data);
         }

         // Create checksum
         checksum = CRC32.AddObject(this, 0, null, null);
         // The checksum is taken after removals and keyword registration, so it reflects the final
         // contents. It is logged and handed to the backup together with the file name.
         XDebug.Log("CardAbilityDatabase count: {0}   crc: {1:x}", byguid.Count, checksum);
         GameDatabase.Backup(this, filename, checksum);
      }

      public CardAbilityData GetByName(string name)
      {
         // A null or empty name returns null without logging.
         if (name == null || name.Length == 0)
            return null;
         CardAbilityData ability;
         // A missing name logs a warning and returns null, because TryGetValue leaves ability at
         // its default.
         if (!byname.TryGetValue(name, out ability))
         {
            XDebug.LogWarning("CardAbilityDb name [{0}] not found.", name);
         }
         return ability;
      }

      // maps equal costs to one shared instance, otherwise we'd find ourselves with a ton of redundant SCardAbilityCost instances
      public SCardAbilityCost MapAbilityCost(SCardAbilityCost key, bool addIfNotFound = false)
      {
         // Returns a shared instance for equal costs, found through SCardAbilityCost Equals and
         // GetHashCode, so equal costs become one object.
         if (key == null)
            return null;
         SCardAbilityCost value;
         if (costmap.TryGetValue(key, out value))
            return value;
         // The first cost seen becomes the shared instance. Without addIfNotFound, an unmapped key
         // is returned as it is and stays unregistered.
         if (addIfNotFound)
            costmap.Add(key, key);
         return key;
      }

      #endregion

   }
}
