/*
 * Turns a living creature into another card named by a GUID from the ability's values, while the
 * creature stays on its lane. Activate checks the target, the card data, that the types match and
 * the lane, then snapshots the old health and abilities and builds a memento ability. It fires
 * TransformBefore, swaps the SCard, and then either schedules a presentation sequence that
 * rebuilds the scene creature or, when populating on reload, only records card tracking. It then
 * re-adds or removes the old abilities according to the two flags, attaches the memento, removes
 * the old card entity, optionally restores health and fires TransformAfter.
 */
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class TransformEffect : CardEffect
    {
        /// <summary>
        /// When true, the creature's pre-transform health is reapplied after the swap, and an old
        /// SapModifier ability is also carried over.
        /// </summary>
        private readonly bool KeepHealth;
        /// <summary>
        /// When true, every non-base ability of the old creature except the memento is re-added to
        /// the transformed creature.
        /// </summary>
        private readonly bool KeepAbilities;

        public TransformEffect(bool keepHealth, bool keepAbilities)
        {
            KeepHealth = keepHealth;
            KeepAbilities = keepAbilities;
        }

        public override TargetFlagSet ValidTargetFlags => new TargetFlagSet(TargetFlag.Creature);

        /// <summary>
        /// Checks only that the target is a creature; ability, effectIndex and the scheduling flag
        /// do not affect the answer.
        /// </summary>
        public override bool CanTarget(SActivationContext context, SCardAbility ability, int effectIndex,
            bool evaluateForTriggerScheduling)
        {
            return context.STarget.ActionTargetType == ActionTarget.Type.Creature;
        }

        public override ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex)
        {
            var target = context.STarget as SCreature;
            if (target == null)
                return new ActivationResult(ActivationResultType.Error, "simulate TransformEffect: invalid target creature");
            // A dead target yields a Destroyed result instead of an error, and nothing is changed.
            if (!target.IsAlive)
                return new ActivationResult(ActivationResultType.Destroyed, null);

            // The ability value at effectIndex holds the GUID of the card the creature becomes.
            var transformedCardGuid = ability.Values[effectIndex].EvaluateGuid(ref context);
            var transformedData = BrisaTec.Util.MTSingleton<CardDatabase>.Instance.GetCardData(transformedCardGuid, "TransformEffect::Activate");

            if (transformedData == null)
                return new ActivationResult(ActivationResultType.Error, $"simulate TransformEffect: invalid transformed creature guid 0x{transformedCardGuid.value:X}");
            // The new card must share the old card's type; otherwise the effect stops with an
            // error before any state is touched.
            if (transformedData.type != target.SCard.CardData.type)
                return new ActivationResult(ActivationResultType.Error, "simulate TransformEffect: card transformation type mismatch.");
            if (target.lane < 0)
                return new ActivationResult(ActivationResultType.Error, "simulate TransformEffect: invalid lane index.");

            // Every failed check above returns before this point, so no partial transform happens;
            // this result is what Activate finally returns.
            var result = InitializeAndTryRevealStealthAndPresent(context.sgame, context.sactor, ability, context.STarget, null, true);

            // Health and abilities are read before SetSCard replaces the card, because the loop
            // below and the health restore need the old creature's values.
            var oldCreatureHealth = target.CurHealth;
            var oldCreatureHasOverride = target.Abilities.HasOverride;
            var oldCreatureAbilities = target.Abilities.GetAbilities(target.CardData);
            // The memento is built while the old card is still set, so a fresh memento records the
            // old card's GUID.
            SCardAbility transformationMemento = getOrCreateMemento(context, target, oldCreatureAbilities, ability, effectIndex);

            // TransformBefore fires while the target still holds its old card.
            SAbilities.TriggerAbilities(new SActivationContext(context.sgame, context.sactor, Trigger.TransformBefore, target, null));

            // create and set transformed card
            var transformedCard = new SCard(context.sgame, transformedCardGuid, target.OwnerIndex, CardFlags.Generated, false, true);
            // The old card is kept for the presentation, tracking, ability removal and entity
            // removal further down.
            var oldCard = target.SCard;
            transformedCard.RevealCardFaceToAllAndStealthToTeam(context.sgame);
            // The new card takes over the old card's burn state.
            transformedCard.BurnState = oldCard.BurnState;
            target.SetSCard(context.sgame, transformedCard);

            if (context.sgame.IsPresentation)
            {
                // The sequence lambda below reads these locals captured now rather than the
                // simulation objects, so the scene shows the state as it stands at this step.
                using (var presentation = new Presentation("TransformEffect"))
                {
                    // Marks the old card's scene object as due for destruction.
                    SceneSingleton<GameController>.Instance.PendingDestruction.Add(oldCard.Iid);

                    var ownerIndex = oldCard.owner;
                    var oldCardIid = oldCard.iid;
                    var oldCardGuid = oldCard.CardGuid;
                    var oldCardBurnState = oldCard.BurnState;
                    var oldCardFlags = oldCard.Flags;

                    var transformedCardIid = transformedCard.Iid;
                    var transformedCardData = transformedCard.CardData;

                    var creatureIid = target.Iid;
                    var creatureAttack = target.Attack;
                    var creatureCurHealth = target.CurHealth;
                    var creatureMaxHealth = target.MaxHealth;
                    // Burn state and card flags for the scene creature come from the transformed
                    // card, not the old one.
                    var creatureBurnState = transformedCard.BurnState;
                    var creatureFlags = transformedCard.Flags;
                    var creatureRevealedFlags = transformedCard.revealed;
                    var creatureRevealedStealthFlags = transformedCard.revealedStealth;
                    var creatureStateFlags = target.flags & SCreature.CreatureFlags.PresentMask;
                    var creaturePresentedFlags = target.GetPresentationFlags(context.sgame);
                    var creatureStandardActions = target.StandardActions;
                    var creatureMoveActions = target.MoveActions;

                    var creatureAbilities = target.Abilities.Clone();

                    presentation.Block(target.scard.Iid, PresentationChannel.Property, 0.0f, 0.0f);

                    presentation.Sequence(creatureIid, 0.0f, () =>
                    {
                        var controller = GameController.GetPlayer(ownerIndex);
                        var creature = SceneSingleton<GameController>.Instance.GetObject<Creature>(creatureIid);
                        var allValid = creature != null && controller != null;
                        // If the scene creature or its controller cannot be found, the whole
                        // visual swap is skipped.
                        if (XDebug.Verify(allValid))
                        {
                            var transformedCreatureCard = Card.Instantiate(transformedCardData);
                            if (XDebug.Verify(transformedCreatureCard != null))
                            {
                                transformedCreatureCard.Init(transformedCardIid, transformedCardData, creatureBurnState,
                                    ownerIndex, creatureFlags, creatureRevealedFlags, creatureRevealedStealthFlags, true, true);
                                transformedCreatureCard.SetState(CardState.InPlay);
                                // The new card view starts inactive and in the InPlay state.
                                transformedCreatureCard.SetActive(false);

                                BaseCard oldChildCard = creature.Card;
                                if (XDebug.Verify(oldChildCard != null))
                                {
                                    // Track oldCard as banished - effects need to find the card that was destroyed/transformed
                                    GameController.TrackCard(ownerIndex, ownerIndex, oldCardIid, oldCardGuid, oldCardBurnState, oldCardFlags,
                                        SceneSingleton<GameController>.Instance.SGame.AllPlayersRevealedFlags, CardTracker.TrackedZone.Banished);

                                    // The old card's game object is destroyed only after it has
                                    // been tracked as banished.
                                    UnityEngine.Object.Destroy(oldChildCard.gameObject);
                                }
                                // The new card is tracked under the creature's controller index,
                                // which can differ from the card owner.
                                GameController.TrackCard(ownerIndex, creature.Controller.Index, transformedCardIid,
                                    transformedCardData.guid, creatureBurnState, creatureFlags,
                                    SceneSingleton<GameController>.Instance.SGame.AllPlayersRevealedFlags, CardTracker.TrackedZone.InPlay);

                                // The captured stats, flags, actions and abilities are applied
                                // after SetCard so they replace whatever the new card view set up.
                                creature.PresentationFlags = creaturePresentedFlags;
                                creature.SetCard(transformedCreatureCard);
                                creature.Attack = creatureAttack;
                                creature.SetHealth(creatureCurHealth, creatureMaxHealth);
                                creature.Flags = creatureStateFlags;
                                creature.StandardActions = creatureStandardActions;
                                creature.MoveActions = creatureMoveActions;
                                creature.OverwriteAbilities(creatureAbilities);
                                creature.SetupAttackHealthText();
                                creature.UpdateLaneLine();
                                creature.Team.UpdateCreatureActionIndicators();
                            }
                        }
                    });
                }
            }
            else if (context.sgame.IsPopulateOnReload)
            {
                // No scene objects exist during reload population, so only the same two tracking
                // records as the presentation branch are written.
                if (oldCard != null)
                {
                    GameController.TrackCard(oldCard.owner, oldCard.owner, oldCard.Iid, oldCard.cardguid, oldCard.BurnState, oldCard.Flags,
                    context.sgame.AllPlayersRevealedFlags, CardTracker.TrackedZone.Banished);
                }
                GameController.TrackCard(transformedCard.owner, target.GetPlayerIdx(context.sgame), transformedCard.Iid, transformedCard.cardguid, transformedCard.BurnState, transformedCard.Flags, context.sgame.AllPlayersRevealedFlags, CardTracker.TrackedZone.InPlay);
            }

            // add/remove base and permanent abilities
            var traitorAbility = BrisaTec.Util.MTSingleton<CardAbilityDatabase>.Instance.SapModifier;
            var memento = BrisaTec.Util.MTSingleton<CardAbilityDatabase>.Instance.TransformationMemento;

            var abilityContext = new AddOrRemoveAbilityContext(ref context, target);
            // Goes through the abilities of the old creature, deciding for each one whether it is
            // re-added or, if it is an ability source, removed through the old card.
            for (int i = 0; i < oldCreatureAbilities.Length; ++i)
            {
                bool keep = false;
                if (oldCreatureAbilities[i].IsNonBase && oldCreatureAbilities[i].Data != memento) // Hack to transfer memento
                {
                    // non-base abilities are kept when KeepAbilities is true, or for an ability that expires when source leaves and that source is no longer this creature.
                    if (KeepAbilities || (oldCreatureAbilities[i].ExpiresWhenSourceLeaves && oldCreatureAbilities[i].Source != target.Iid))
                    {
                        target.AddAbility(ref context, oldCreatureAbilities[i]);
                        keep = true;
                    }
                    else if (KeepHealth && oldCreatureAbilities[i].Data == traitorAbility)
                    { // Hack! to keep Traitor base ability on transform That has ShieldEffect but not BonusGivingAttacks flag.
                        target.AddAbility(ref context, oldCreatureAbilities[i]);
                        keep = true;
                    }
                }

                // remove all ability source base and non-based abilities
                if (!keep && (oldCreatureAbilities[i].AbilityFlags & SCardAbility.Flags.AbilitySource) != 0)
                    oldCard.Abilities.RemoveAbility(oldCard.CardData, ref oldCreatureAbilities[i], ref abilityContext);
            }

            // Null only when getOrCreateMemento's checks failed; the old memento was skipped in
            // the loop, so this is the only memento the creature gets.
            if (transformationMemento != null)
                target.AddAbility(ref context, transformationMemento);

            // Called once after all adds and removals have been made.
            SAbilities.TryScheduleOnAbilitiesChanged(ref abilityContext, target);

            // The old card entity is removed only after its abilities were removed through
            // oldCard.Abilities above.
            context.sgame.RemoveEntity(oldCard.Iid);

            // restore creature health
            if (KeepHealth)
            {
                // Base and temporary health are zeroed and then raised by the old health. For
                // example, a creature at 3 health that becomes a card with 5 health is brought
                // back to 3.
                target.BaseHealth = 0;
                target.TemporaryHealth = 0;
                target.HealthIncrementBaseTemporary(context.sgame, oldCreatureHealth);
                target.SequenceHealthUpdate(context.sgame, false);
            }

            // Unlike TransformBefore, this trigger passes the context's ValueStore along.
            SAbilities.TriggerAbilities(new SActivationContext(context.sgame, context.sactor, Trigger.TransformAfter, target, context.ValueStore));
            return result;
        }

        /// <summary>
        /// Reuses the values of a memento already on the creature. If A becomes B and then C, the
        /// memento still stores A's GUID rather than B's. Without one, it starts fresh values from
        /// the current card.
        /// </summary>
        private SCardAbility getOrCreateMemento(SActivationContext context, SCreature target, SCardAbility[] oldAbilities, SCardAbility ability, int effectIndex)
        {
            // Returns null when the memento ability data is missing or the target has no card.
            if (!XDebug.Verify(BrisaTec.Util.MTSingleton<CardAbilityDatabase>.Instance.TransformationMemento != null && target != null && target.HasCard))
                return null;

            AbilityValue[] currentValues = null;
            CardAbilityData memento = BrisaTec.Util.MTSingleton<CardAbilityDatabase>.Instance.TransformationMemento;
            if (oldAbilities != null)
            {
                foreach (var oldAbility in oldAbilities)
                {
                    if (oldAbility.Data == memento)
                    {
                        currentValues = oldAbility.Values;
                        break;
                    }
                }
            }
            return setupTransformMementoAbility(context, target, ability, effectIndex, currentValues);
        }

        private SCardAbility setupTransformMementoAbility(SActivationContext context, SCreature target, SCardAbility ability, int effectIndex, AbilityValue[] values)
        {
            if (!XDebug.Verify(BrisaTec.Util.MTSingleton<CardAbilityDatabase>.Instance.TransformationMemento != null && target != null && target.HasCard))
                return null;

            CardAbilityData memento = BrisaTec.Util.MTSingleton<CardAbilityDatabase>.Instance.TransformationMemento;
            // The memento persists out of play, cannot be silenced and counts as a non-base
            // ability.
            var flags = SCardAbility.Flags.PersistOutOfPlay | SCardAbility.Flags.Unsilenceable | SCardAbility.Flags.NonBaseAbility;
            if (values == null)
            {
                // A fresh memento has four value slots; only slot 0 is filled, with the GUID of
                // the card being replaced.
                values = new AbilityValue[4];
                values[0] = new AbilityValue((long)target.SCard.CardGuid.value);
            }

            SCardAbilityCost noCost = null;
            // The memento takes the triggering ability's card GUID and has no cost. Its source is
            // the actor, and its iid is generated from the flags and the triggering ability's iid.
            return new SCardAbility(memento, ability.CardGuid, noCost,
                flags, values, context.sactor.Iid,
                context.sgame.GenerateAbilityIid(flags, ability.Iid),
                context.sgame.AllPlayersRevealedFlags);
        }
    }
}
