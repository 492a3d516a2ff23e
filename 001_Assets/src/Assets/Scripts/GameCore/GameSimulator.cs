/*
 * Drains the game's trigger queue and applies each dequeued node to the node's actor, then flushes
 * creatures waiting on add/remove-ability processing, and optionally activates a pending phase
 * state. Nodes are dispatched by their type tag. Most handlers pick a method from the actor's
 * ActionTargetType and pass the node's context by ref, so changes the callee makes stay in the
 * node. Shared state is the SGame's TriggerQueue, PendingOnAddRemoveAbilities and
 * CurrentPhaseState. The outer loop runs until none of these has work left. A node that returns an
 * error string, or a guard on the number of dequeues, ends the call early with that string; null
 * means everything settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.Ccg
{
    public partial class GameSimulator
    {
        /// <summary>
        /// Returns null once the queue, the pending set and any phase-state activation have all
        /// settled. It returns a non-null message when an ability activation reports one or the
        /// dequeue guard trips. When activatePendingPhaseStates is false, a pending phase state is
        /// left for the caller, and the method stops as soon as the queue and pending set are
        /// empty.
        /// </summary>
        public static string ProcessTriggerQueue(SGame sgame, bool activatePendingPhaseStates)
        {
            // Counts dequeues across every pass of the outer loop, not per pass. Because the test
            // uses post-increment, old values 0 through 1000 pass, so at most 1001 nodes are
            // handled per call. The guard fires when a 1002nd node would be dequeued.
            int num1 = 0;
            // Each pass first empties the queue, then either handles one batch of pending
            // add/remove-ability creatures and repeats, or considers the phase state and usually
            // exits.
            while (true)
            {
                // Nodes enqueued while earlier nodes are handled are picked up here in the same
                // call, because the count is re-read on every iteration.
                while (sgame.TriggerQueue.Count > 0)
                {
                    // This only trips if work keeps arriving, for example nodes that keep
                    // re-queueing one another. An empty queue never reaches the guard, however
                    // many outer passes run.
                    if (num1++ > 1000)
                    {
                        // Builds a string of every node still queued, each followed by ", ". It is
                        // handed to XDebug.Verify with a false condition before the queue is
                        // dropped.
                        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                        foreach (TriggerQueueNode triggerQueueNode in sgame.TriggerQueue)
                            stringBuilder.AppendFormat("{0}, ", (object) triggerQueueNode);
                        XDebug.Verify(false, "Trigger queue recursion guard reached! Queue: {0}", stringBuilder.ToString());
                        // The remaining nodes are discarded rather than left for a later call, so
                        // the next call starts from an empty queue.
                        sgame.TriggerQueue.Clear();
                        return "Trigger queue recursion guard reached";
                    }
                    TriggerQueueNode triggerQueueNode1 = sgame.TriggerQueue.Dequeue();
                    // Every case ends with continue, so after a node is handled control goes back
                    // to the queue-count check. Any type not listed falls to default and is
                    // dropped without effect.
                    switch (triggerQueueNode1.type)
                    {
                        // This is the only case whose handler can stop the method. A non-null
                        // string from Activate is returned at once, and any nodes still queued
                        // stay in TriggerQueue for a later call. Pending add/remove-ability
                        // creatures and the phase state are also left untouched.
                        case TriggerQueueNode.Type.ActivateAbility:
                            TriggerQueueNodeActivateAbility queueNodeActivateAbility = triggerQueueNode1 as TriggerQueueNodeActivateAbility;
                            // If the node's runtime type does not match its ActivateAbility tag,
                            // Verify fails and the node is skipped.
                            if (XDebug.Verify(queueNodeActivateAbility != null))
                            {
                                string str = queueNodeActivateAbility.Activate();
                                if (str != null)
                                    return str;
                                continue;
                            }
                            continue;
                        // The three ability-update cases that follow share one node class,
                        // TriggerQueueNodeUpdateAbilities. They differ only in which SAbilities
                        // routine receives the node's Source and AbilityGuids. The context is
                        // passed by ref, so whatever the routine writes into it ends up in the
                        // node's own field.
                        case TriggerQueueNode.Type.SuppressedSourceAbilities:
                            TriggerQueueNodeUpdateAbilities queueNodeUpdateAbilities1 = triggerQueueNode1 as TriggerQueueNodeUpdateAbilities;
                            if (XDebug.Verify(queueNodeUpdateAbilities1 != null))
                                SAbilities.SuppressSourcedAbilities(ref queueNodeUpdateAbilities1.context, queueNodeUpdateAbilities1.Source, queueNodeUpdateAbilities1.AbilityGuids);
                            continue;
                        case TriggerQueueNode.Type.UnsuppressSourcedAbilities:
                            TriggerQueueNodeUpdateAbilities queueNodeUpdateAbilities2 = triggerQueueNode1 as TriggerQueueNodeUpdateAbilities;
                            if (XDebug.Verify(queueNodeUpdateAbilities2 != null))
                                SAbilities.UnsuppressSourcedAbilities(ref queueNodeUpdateAbilities2.context, queueNodeUpdateAbilities2.Source, queueNodeUpdateAbilities2.AbilityGuids);
                            continue;
                        case TriggerQueueNode.Type.RemoveSourcedAbilities:
                            TriggerQueueNodeUpdateAbilities queueNodeUpdateAbilities3 = triggerQueueNode1 as TriggerQueueNodeUpdateAbilities;
                            if (XDebug.Verify(queueNodeUpdateAbilities3 != null))
                                SAbilities.RemoveSourcedAbilities(ref queueNodeUpdateAbilities3.context, queueNodeUpdateAbilities3.Source, queueNodeUpdateAbilities3.AbilityGuids);
                            continue;
                        // From here on, most cases choose the actor's method by comparing
                        // ActionTargetType in a fixed order. The tag is checked first, then the
                        // matching cast is verified. If the tag names a type the object is not,
                        // Verify fails and the node is skipped without the "Unhandled actor type"
                        // warning. That warning is written only when no tag in the case matches.
                        case TriggerQueueNode.Type.UpdateConditionalEvalAbilities:
                            // Conditional-eval updates are handled for creatures, player modifiers
                            // and players only. A lane enchantment or card here reaches the
                            // warning.
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.UpdateConditionalAbilities(ref triggerQueueNode1.context);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.PlayerModifier)
                            {
                                SPlayerModifier sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayerModifier) != null))
                                {
                                    sactor.UpdateConditionalAbilities(ref triggerQueueNode1.context);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Player)
                            {
                                SPlayer sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayer) != null))
                                {
                                    sactor.UpdateConditionalAbilities(ref triggerQueueNode1.context);
                                    continue;
                                }
                                continue;
                            }
                            // The node has already been dequeued, so an unhandled actor type loses
                            // the node for good rather than retrying it.
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.UpdateConditionalEvalAbilities");
                            continue;
                        // Moving-into-range additions exist only for creatures and lane
                        // enchantments, so any other actor type is warned about and dropped.
                        case TriggerQueueNode.Type.AddMovingIntoRangeAbilities:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.AddMovingIntoRangeAbilities(ref triggerQueueNode1.context);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                SLaneEnchantment sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SLaneEnchantment) != null))
                                {
                                    sactor.AddMovingIntoRangeAbilities(ref triggerQueueNode1.context);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.AddMovingIntoRangeAbilities");
                            continue;
                        // The five Expires cases, ExpireTagRestrictedAbilities and
                        // CheckPersistWhileEvalAbilities all call RemoveExpiredAbilities. Each
                        // passes one SCardAbility flag and the context's STarget. The flag is the
                        // only thing that changes between them, apart from which actor types each
                        // case accepts.
                        case TriggerQueueNode.Type.ExpiresWhenSourceLeavesAbilities:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceLeaves, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                SLaneEnchantment sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SLaneEnchantment) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceLeaves, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.PlayerModifier)
                            {
                                SPlayerModifier sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayerModifier) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceLeaves, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            // Cards get a different context than the other actor types. An
                            // AddOrRemoveAbilityContext is built from the node's context and the
                            // card, and that new object is passed by ref instead of the node's own
                            // context.
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Card)
                            {
                                SCard sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCard) != null))
                                {
                                    // The STarget argument on the next line is still read from the
                                    // node's context, not from the wrapped one.
                                    AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref triggerQueueNode1.context, sactor);
                                    sactor.RemoveExpiredAbilities(ref context, SCardAbility.Flags.ExpiresWhenSourceLeaves, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Player)
                            {
                                SPlayer sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayer) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceLeaves, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.ExpiresWhenSourceLeavesAbilities");
                            continue;
                        // This case accepts the same five actor types as the leaves case above:
                        // creature, lane enchantment, player modifier, card and player. It uses
                        // ExpiresWhenSourceUnoccupied as the flag.
                        case TriggerQueueNode.Type.ExpiresWhenSourceUnoccupiedAbilities:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceUnoccupied, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                SLaneEnchantment sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SLaneEnchantment) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceUnoccupied, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.PlayerModifier)
                            {
                                SPlayerModifier sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayerModifier) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceUnoccupied, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Card)
                            {
                                SCard sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCard) != null))
                                {
                                    AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref triggerQueueNode1.context, sactor);
                                    sactor.RemoveExpiredAbilities(ref context, SCardAbility.Flags.ExpiresWhenSourceUnoccupied, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Player)
                            {
                                SPlayer sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayer) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceUnoccupied, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.ExpiresWhenSourceUnoccupiedAbilities");
                            continue;
                        // Out-of-range expiry is handled for only two actor types, creatures and
                        // lane enchantments. Player modifiers, cards and players reach the warning
                        // in this case even though other expiry cases accept them.
                        case TriggerQueueNode.Type.ExpiresWhenSourceOutOfRangeAbilities:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceOutOfRange, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                SLaneEnchantment sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SLaneEnchantment) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceOutOfRange, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.ExpiresWhenSourceOutOfRangeAbilities");
                            continue;
                        // This case accepts all five actor types, like the leaves and unoccupied
                        // cases, and uses ExpiresWhenSourceRelationChanged.
                        case TriggerQueueNode.Type.ExpiresWhenSourceRelationChangedAbilities:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceRelationChanged, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                SLaneEnchantment sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SLaneEnchantment) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceRelationChanged, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.PlayerModifier)
                            {
                                SPlayerModifier sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayerModifier) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceRelationChanged, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Card)
                            {
                                SCard sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCard) != null))
                                {
                                    AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref triggerQueueNode1.context, sactor);
                                    sactor.RemoveExpiredAbilities(ref context, SCardAbility.Flags.ExpiresWhenSourceRelationChanged, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Player)
                            {
                                SPlayer sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayer) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceRelationChanged, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.ExpiresWhenSourceRelationChangedAbilities");
                            continue;
                        // Tag-restricted abilities are removed through the same
                        // RemoveExpiredAbilities path. The flag passed here is
                        // IsTagRestrictedAbility rather than an Expires flag, and all five actor
                        // types are accepted.
                        case TriggerQueueNode.Type.ExpireTagRestrictedAbilities:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.IsTagRestrictedAbility, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                SLaneEnchantment sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SLaneEnchantment) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.IsTagRestrictedAbility, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.PlayerModifier)
                            {
                                SPlayerModifier sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayerModifier) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.IsTagRestrictedAbility, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Card)
                            {
                                SCard sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCard) != null))
                                {
                                    AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref triggerQueueNode1.context, sactor);
                                    sactor.RemoveExpiredAbilities(ref context, SCardAbility.Flags.IsTagRestrictedAbility, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Player)
                            {
                                SPlayer sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayer) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.IsTagRestrictedAbility, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.ExpireTagRestrictedAbilities");
                            continue;
                        // This case covers three actor types: creature, lane enchantment and
                        // player modifier. Cards and players are warned about and dropped here.
                        case TriggerQueueNode.Type.CheckPersistWhileEvalAbilities:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.PersistWhileEval, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                SLaneEnchantment sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SLaneEnchantment) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.PersistWhileEval, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.PlayerModifier)
                            {
                                SPlayerModifier sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayerModifier) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.PersistWhileEval, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.CheckPersistWhileEvalAbilities");
                            continue;
                        // Finishing entry into play is handled for creatures only. Every other
                        // actor type is logged and dropped.
                        case TriggerQueueNode.Type.FinalizeEnterPlay:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.FinalizeEnterPlay(ref triggerQueueNode1.context);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.FinalizeEnterPlay");
                            continue;
                        // This case and FinalizeDeath below both call SCreature.FinalizeDeath on
                        // the same context. Only the boolean argument differs: true here and false
                        // there.
                        case TriggerQueueNode.Type.FinalizeDeathRemoveFromPlay:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.FinalizeDeath(ref triggerQueueNode1.context, true);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.FinalizeDeathRemoveFromPlay");
                            continue;
                        // This is the same creature-only path as the case above, with false as the
                        // second argument to FinalizeDeath.
                        case TriggerQueueNode.Type.FinalizeDeath:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Creature)
                            {
                                SCreature sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SCreature) != null))
                                {
                                    sactor.FinalizeDeath(ref triggerQueueNode1.context, false);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.FinalizeDeath");
                            continue;
                        // For a player actor this does exactly what the player branch of
                        // ExpiresWhenSourceLeavesAbilities does: it removes abilities flagged
                        // ExpiresWhenSourceLeaves against the context's STarget. No other actor
                        // type is handled under this tag.
                        case TriggerQueueNode.Type.LeavePlay:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.Player)
                            {
                                SPlayer sactor;
                                if (XDebug.Verify((sactor = triggerQueueNode1.context.sactor as SPlayer) != null))
                                {
                                    sactor.RemoveExpiredAbilities(ref triggerQueueNode1.context, SCardAbility.Flags.ExpiresWhenSourceLeaves, triggerQueueNode1.context.STarget);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.LeavePlay");
                            continue;
                        // Only a lane enchantment actor is accepted. Unlike the ability-removal
                        // cases, nothing is cast and called on the actor itself; the context goes
                        // to SAbilities.TriggerAbilities.
                        case TriggerQueueNode.Type.Occupied:
                            if (triggerQueueNode1.context.sactor.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                            {
                                if (XDebug.Verify(triggerQueueNode1.context.sactor is SLaneEnchantment))
                                {
                                    // The context is passed by value here, not by ref, unlike the
                                    // other handlers in this switch.
                                    SAbilities.TriggerAbilities(triggerQueueNode1.context);
                                    continue;
                                }
                                continue;
                            }
                            XDebug.LogWarning("Unhandled actor type for TriggerQueueNode.Type.Occupied");
                            continue;
                        // This is the one case that acts on the context's STarget rather than its
                        // sactor. Both casts run before the check, and a failed cast gives null
                        // rather than an exception. If either the node type or the target player
                        // does not match, the node is skipped.
                        case TriggerQueueNode.Type.DamageArtifacts:
                            TriggerQueueNodeDamageArtifacts queueNodeDamageArtifacts = triggerQueueNode1 as TriggerQueueNodeDamageArtifacts;
                            SPlayer targetPlayer = triggerQueueNode1.context.STarget as SPlayer;
                            if (XDebug.Verify(queueNodeDamageArtifacts != null && targetPlayer != null))
                                targetPlayer.DealDamageToArtifacts(triggerQueueNode1.context.sgame, queueNodeDamageArtifacts.Damage);
                            continue;
                        // Node types with no handler are consumed silently, with no warning.
                        default:
                            continue;
                    }
                }
                // This is reached only when the queue is empty. Creatures awaiting
                // add/remove-ability processing are handled in one batch, and then the outer loop
                // repeats. That way any nodes the batch enqueues run before the next batch or the
                // phase state.
                if (sgame.PendingOnAddRemoveAbilities.Count > 0)
                {
                    // The set is copied so it can be cleared before the creatures are processed.
                    // Entries added during processing are therefore kept for the next outer pass
                    // instead of being wiped or changing the collection mid-iteration.
                    IID[] array = sgame.PendingOnAddRemoveAbilities.ToArray<IID>();
                    // Sorting by IID makes the processing order depend only on the IDs, not on the
                    // collection's iteration order. For example, pending IDs 9, 2 and 5 are always
                    // handled as 2, 5, 9.
                    Array.Sort<IID>(array);
                    sgame.PendingOnAddRemoveAbilities.Clear();
                    foreach (IID iid in array)
                    {
                        // An ID whose entity cannot be found as an SCreature, has left play, or is
                        // no longer alive is dropped. It is not re-queued, because the set was
                        // already cleared.
                        SCreature entity = sgame.GetEntity<SCreature>(iid);
                        if (entity != null && entity.IsInPlay(sgame) && entity.IsAlive)
                            entity.ProcessPendingOnAddOrRemoveAbilities(sgame);
                    }
                }
                else
                {
                    // This branch is reached only when both the queue and the pending set are
                    // empty, so the phase state is considered only after all other work has
                    // settled.
                    PhaseState currentPhaseState = sgame.CurrentPhaseState;
                    // Activation needs all three conditions: the caller asked for it, a phase
                    // state exists, and it is marked Pending. If any one fails, the method breaks
                    // out and returns null.
                    if (activatePendingPhaseStates && currentPhaseState != null && currentPhaseState.Pending)
                    {
                        currentPhaseState.Activate(sgame);
                        // Only new queue nodes cause another pass after activation. If Activate
                        // adds nothing to the queue, the loop ends here, even if it left other
                        // work.
                        if (sgame.TriggerQueue.Count > 0)
                            continue;
                    }
                    // This is the normal exit: the queue is empty, no creatures are pending, and
                    // no further activation produced nodes.
                    break;
                }
            }
            // Null signals that processing completed without an ability activation error and
            // without hitting the dequeue guard.
            return (string) null;
        }
    }
}
