/*
 * Records an entity's state from before its abilities are added or removed, and gathers the ids of
 * source abilities affected by that change. Each entity kind has its own constructor. Each one
 * first chains to the private constructor for defaults, then fills in only the snapshot fields
 * that kind exposes. The Add methods create their set on first use and merge in an ability's
 * granted ids, so a set stays null until something is recorded. Readers must check for null before
 * using a set.
 */
using BrisaTec;
using BrisaTec.Util;
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg {
    public struct AddOrRemoveAbilityContext {
        public SActivationContext ActivationContext;
        public readonly int OldLaneLine;
        public readonly HashSet<string> OldTags;
        public HashSet<GUID> SuppressedSourceAbilities;
        public HashSet<GUID> ReinstatedSourceAbilities;
        public HashSet<GUID> RemovedSourceAbilities;
        public HashSet<GUID> AddedConditionEvalAbilities;
        public HashSet<GUID> RemovedConditionEvalAbilities;
        public bool Unsilenced;
        public readonly bool HadHaste;
        public readonly bool HadDoubleStrike;
        public readonly bool HadSwift;
        public readonly bool WasHandRevealed;
        public readonly bool HadStealth;
        public readonly bool HadBrokenStealth;

        /// <summary>
        /// Every public overload chains here first. Readonly fields can only be assigned in a
        /// constructor, so all defaults are set in this one place. OldLaneLine is -1 and every set
        /// is null until a later step fills it in.
        /// </summary>
        AddOrRemoveAbilityContext( ref SActivationContext activationContext ) {
            ActivationContext = activationContext;

            OldLaneLine = -1;
            OldTags = null;

            SuppressedSourceAbilities = null;
            ReinstatedSourceAbilities = null;
            RemovedSourceAbilities = null;

            AddedConditionEvalAbilities = null;
            RemovedConditionEvalAbilities = null;

            Unsilenced = false;

            HadHaste = false;
            HadDoubleStrike = false;
            HadSwift = false;
            WasHandRevealed = false;
            HadStealth = false;
            HadBrokenStealth = false;
        }

        public AddOrRemoveAbilityContext( ref SActivationContext activationContext, SCreature creature )
            : this( ref activationContext )
        {
            // A creature without a card keeps every default: lane line -1, null tags and all flags
            // false.
            if ( !creature.HasCard )
                return;

            OldLaneLine = creature.GetLaneLine();
            OldTags = creature.Tags;

            HadHaste = creature.Haste;
            HadDoubleStrike = creature.DoubleStrike;
            HadSwift = creature.Swift;
            HadStealth = creature.HasStealth;
            HadBrokenStealth = creature.HasBrokenStealth;
        }
        /// <summary>
        /// Lane enchantments, player modifiers and relics only snapshot their tags. Their lane line
        /// stays -1 and their flags stay false.
        /// </summary>
        public AddOrRemoveAbilityContext( ref SActivationContext activationContext, SLaneEnchantment slaneEnchantment )
            : this( ref activationContext )
        {
            OldTags = slaneEnchantment.Tags;
        }
        public AddOrRemoveAbilityContext( ref SActivationContext activationContext, SPlayerModifier sartifact )
            : this( ref activationContext )
        {
            OldTags = sartifact.Tags;
        }
        public AddOrRemoveAbilityContext( ref SActivationContext activationContext, SPlayer splayer )
            : this( ref activationContext )
        {
            OldTags = splayer.Tags;
            // Players are the only kind whose hand-revealed state is captured.
            WasHandRevealed = splayer.IsHandRevealed;
        }
        public AddOrRemoveAbilityContext( ref SActivationContext activationContext, SCard scard )
            : this( ref activationContext )
        {
            OldTags = scard.Tags;
            // For a card, only stealth is snapshotted, not broken stealth.
            HadStealth = scard.HasStealth;
        }
        public AddOrRemoveAbilityContext( ref SActivationContext activationContext, SRelic srelic )
            : this( ref activationContext )
        {
            OldTags = srelic.Tags;
        }

        public void AddSuppressedSourceAbility( CardAbilityData abilityData ) {
            // Missing ability data or a null granted list returns early, so no set is created.
            if ( !XDebug.Verify( abilityData != null && abilityData.grantedAbilities != null ) )
                return;

            XHashSet.GetOrCreate( ref SuppressedSourceAbilities );
            // UnionWith ignores ids that are already present, so recording the same ability twice
            // leaves the set unchanged.
            SuppressedSourceAbilities.UnionWith( abilityData.grantedAbilities );
        }
        public void AddReinstatedSourceAbility( CardAbilityData abilityData ) {
            if ( !XDebug.Verify( abilityData != null && abilityData.grantedAbilities != null ) )
                return;

            XHashSet.GetOrCreate( ref ReinstatedSourceAbilities );
            ReinstatedSourceAbilities.UnionWith( abilityData.grantedAbilities );
        }
        public void AddRemovedSourceAbility( CardAbilityData abilityData ) {
            if ( !XDebug.Verify( abilityData != null && abilityData.grantedAbilities != null ) )
                return;

            XHashSet.GetOrCreate( ref RemovedSourceAbilities );
            // Each id is added one at a time. The result is the same as the UnionWith above, and
            // duplicates collapse.
            foreach ( var buffPos in abilityData.grantedAbilities ) {
                RemovedSourceAbilities.Add( buffPos );
            }
        }
    }
} // namespace BrisaTec.Ccg
