/*
 * Turns ActionTarget descriptors into live simulation objects. These include cards in hand or
 * graveyard, library cards, creatures, lane enchantments, players, artifacts, brands, lanes and
 * per-player zones. Most resolvers check the target's type tag, then its player or index range,
 * then match the stored iid, so a target whose slot now holds another object yields null.
 * GetEntityFromActionTarget dispatches on the type tag and usually finds the owning player through
 * GetTargetController first; GetEntitiesFromActionTargets applies it to a whole sequence. No state
 * is kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BrisaTec.Util;
using BrisaTec.Ccg;
using Object = UnityEngine.Object;



namespace BrisaTec.Ccg
{
    public partial class GameSimulator
    {
        /// <summary>
        /// Returns null when the type is not Card (or Creature with allowCreature set) or when the
        /// target's player is not owner. required only decides whether a miss is logged, since the
        /// result is null either way.
        /// </summary>
        public static SCard GetTargetCard(SPlayer owner, ActionTarget target, bool required = true, bool allowCreature = false)
        {
            // For example, a Creature target with matching PlayerIdx is still rejected unless
            // allowCreature is true.
            if ((target.type != ActionTarget.Type.Card && !(allowCreature && target.type == ActionTarget.Type.Creature)) || owner.Index != target.PlayerIdx)
            {
                if (required)
                    XDebug.Log("target type was not card or owner mismatch");
                return null;
            }

            // Try by index first since that is quicker to query
            if (target.index >= 0 && target.index < owner.HandCount)
            {
                // The index is only a hint: if the hand has shifted and that slot holds a
                // different card, the iid check fails and the full scans below run instead.
                if (owner.hand[target.index].iid == target.iid)
                    return owner.hand[target.index];
            }

            foreach (SCard handCard in owner.hand)
            {
                if (handCard.Iid == target.iid)
                {
                    return handCard;
                }
            }

            // The graveyard is searched after the hand, so a target created while the card was in
            // hand still resolves after the card has moved to the graveyard.
            foreach (SCard graveCard in owner.Graveyard.Cards)
            {
                if (graveCard.Iid == target.iid)
                {
                    return graveCard;
                }
            }

            if (required)
                XDebug.Log("Failed to find scard with iid: {0} in player {1}'s hand", target.iid, target.PlayerIdx);
            return null;
        }

        /// <summary>
        /// Looks up by iid only; target.index appears solely in the log message. A new
        /// SLibCardEntity wrapper is built on each successful call from the owner's index and the
        /// library entry's iid and data.
        /// </summary>
        public static SLibCardEntity GetTargetLibraryCard(SPlayer owner, ActionTarget target, bool required=true)
        {
            if (target.type != ActionTarget.Type.LibraryCard || owner.Index != target.PlayerIdx)
            {
                if (required)
                    XDebug.Log("target type was not card or owner mismatch");
                return null;
            }

            // An Invalid iid skips the search entirely and falls through to the null result.
            if (target.iid != IID.Invalid)
            {
                int foundIdx = owner.library.FindIndex((ii) => { return ii.iid == target.iid; });
                if (foundIdx >= 0)
                {
                    SLibCard d = owner.library[foundIdx];
                    return new SLibCardEntity(owner.index, d.iid, d.Data);
                }
            }

            if (required)
                XDebug.Log("Failed to find library card at index: {0} in player {1} with partial guid: {2}", target.index, target.PlayerIdx, target.iid.value);
            return null;
        }

        /// <summary>
        /// Resolves through the owner's team lanes, using target.index as the lane. The creature
        /// must be valid, carry the target's iid and be controllable by owner. The target's
        /// PlayerIdx is not compared here; the control check stands in for ownership.
        /// </summary>
        public static SCreature GetTargetCreature(SPlayer owner, ActionTarget target)
        {
            if (target.type != ActionTarget.Type.Creature)
                return null;
            if (owner.Team == null)
                return null;

            var creature = owner.Team.GetCreatureFromLane(target.index);
            if (!SCreature.IsValid(creature) || creature.Iid != target.iid)
                return null;

            if (!creature.CanBeControlledBy(owner.SGame, owner.Index))
                return null;
            return creature;
        }

        /// <summary>
        /// Global lookup by iid through the game, ignoring lane index and player and doing no
        /// control check. The dispatcher below uses this overload.
        /// </summary>
        public static SCreature GetTargetCreature(SGame sgame, ActionTarget target)
        {
            if (target.type != ActionTarget.Type.Creature)
                return null;

            var creature = sgame.GetEntity<SCreature>(target.iid);
            if (creature == null || !SCreature.IsValid(creature))
                return null;
            return creature;
        }

        public static SLaneEnchantment GetTargetLaneEnchantment(SGame sgame, ActionTarget target)
        {
            if (target.type != ActionTarget.Type.LaneEnchantment)
                return null;
            // The enchantment's lane is looked up on the team of the player named by PlayerIdx,
            // and the enchantment must still carry the target's iid.
            SPlayer controller = GetTargetController(sgame, target);
            if (controller == null)
                return null;
            var team = controller.Team;
            if (team == null)
                return null;

            var laneEnchantment = team.GetEnchantmentFromLane(target.index);
            if (!SLaneEnchantment.IsValid(laneEnchantment) || laneEnchantment.Iid != target.iid)
                return null;
            return laneEnchantment;
        }

        /// <summary>
        /// Lane targets are addressed by team, not player, so passing one here fails verification
        /// and returns null. An out-of-range PlayerIdx or an empty player slot also gives null.
        /// </summary>
        public static SPlayer GetTargetController(SGame sgame, ActionTarget target)
        {
            if (!XDebug.Verify(target.type != ActionTarget.Type.Lane))
                return null;

            if (target.PlayerIdx < 0 || target.PlayerIdx >= sgame.players.Count)
                return null;
            SPlayer result = sgame.players[target.PlayerIdx];
            if (result == null)
                return null;
            return result;
        }
        
        /// <summary>
        /// Unlike GetTargetController, this requires a Player-typed target and a matching player
        /// iid.
        /// </summary>
        private static SPlayer GetTargetPlayer(SGame sgame, ActionTarget target)
        {
            if (target.type != ActionTarget.Type.Player)
                return null;
            if (!sgame.players.IsValidIdx(target.PlayerIdx))
                return null;

            SPlayer result = sgame.players[target.PlayerIdx];
            if (result == null || result.Iid != target.iid)
                return null;
            return result;

        }

        /// <summary>
        /// Yields the lane index itself rather than an entity, or null when the type differs or the
        /// index is outside the team's lanes.
        /// </summary>
        private static int? GetTargetLaneIdx(SPlayer splayer, ActionTarget target)
        {
            if (target.type != ActionTarget.Type.Lane)
                return null;
            if (!splayer.Team.lanes.IsValidIdx(target.index))
                return null;
            return target.index;
        }

        /// <summary>
        /// Artifacts and brands share the PlayerModifiers array, so this and GetTargetBrand differ
        /// only in the required type tag and CardType.
        /// </summary>
        private static SPlayerModifier GetTargetPlayerModifier(SPlayer splayer, ActionTarget actionTarget)
        {
            if (actionTarget.type != ActionTarget.Type.PlayerModifier)
                return null;
            if (!splayer.PlayerModifiers.IsValidIdx(actionTarget.index))
                return null;

            var result = splayer.PlayerModifiers[actionTarget.index];
            if (result == null || result.Iid != actionTarget.iid || result.CardData.type != CardType.Artifact)
                return null;

            return result;
        }

        private static SPlayerModifier GetTargetBrand(SPlayer splayer, ActionTarget actionTarget)
        {
            if (actionTarget.type != ActionTarget.Type.Brand)
                return null;
            if (!splayer.PlayerModifiers.IsValidIdx(actionTarget.index))
                return null;

            var result = splayer.PlayerModifiers[actionTarget.index];
            if (result == null || result.Iid != actionTarget.iid || result.CardData.type != CardType.Brand)
                return null;

            return result;
        }

        private static ISEntity GetEntityFromActionTarget(SGame sgame, ActionTarget actionTarget)
        {
            switch (actionTarget.type)
            {
                // None and UntypedSource map to the shared NullSEntity rather than null, so "no
                // target" stays distinct from a failed lookup and survives the filtering in
                // GetEntitiesFromActionTargets.
                case ActionTarget.Type.None:
                case ActionTarget.Type.UntypedSource:
                    return NullSEntity.Instance;
                case ActionTarget.Type.Card:
                {var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null)
                        return GetTargetCard(controller, actionTarget);
                    break;
                }
                case ActionTarget.Type.LibraryCard:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null)
                        return GetTargetLibraryCard(controller, actionTarget);
                    break;
                }
                case ActionTarget.Type.Creature:
                    return GetTargetCreature(sgame, actionTarget);
                case ActionTarget.Type.LaneEnchantment:
                    return GetTargetLaneEnchantment(sgame, actionTarget);
                // Lanes are addressed by TeamIdx; an invalid team index or empty team slot fails
                // verification and falls through to null.
                case ActionTarget.Type.Lane:
                {
                    if (XDebug.Verify(sgame.teams.IsValidIdx(actionTarget.TeamIdx)))
                    {
                        var team = sgame.teams[actionTarget.TeamIdx];
                        if (XDebug.Verify(team != null))
                        {
                            return team.GetLaneEntity(actionTarget.index);
                        }
                    }
                    break;
                }
                case ActionTarget.Type.Player:
                    return GetTargetPlayer(sgame, actionTarget);
                // Repeats GetTargetPlayerModifier's checks inline, bounding the index by
                // PlayerModifiers.Length and requiring a matching iid and Artifact card type.
                case ActionTarget.Type.PlayerModifier:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null && actionTarget.index >= 0 && actionTarget.index < controller.PlayerModifiers.Length)
                    {
                        var slottedArtifact = controller.GetPlayerModifier(actionTarget.index);
                        if (slottedArtifact != null && slottedArtifact.Iid == actionTarget.iid && slottedArtifact.CardData.type == CardType.Artifact)
                        {
                            return slottedArtifact;
                        }
                    }
                    break;
                }
                // Only the slot index is bounds-checked; no iid comparison is made, so whatever
                // slot sits at that index is returned.
                case ActionTarget.Type.PlayerModifierSlot:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null && actionTarget.index >= 0 && actionTarget.index < controller.PlayerModifierSlots.Length)
                    {
                        return controller.GetPlayerModifierSlot(actionTarget.index);
                    }
                    break;
                }
                case ActionTarget.Type.Brand:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null && actionTarget.index >= 0 && actionTarget.index < controller.PlayerModifiers.Length)
                    {
                        var slottedBrand = controller.GetPlayerModifier(actionTarget.index);
                        if (slottedBrand != null && slottedBrand.Iid == actionTarget.iid && slottedBrand.CardData.type == CardType.Brand)
                        {
                            return slottedBrand;
                        }
                    }
                    break;
                }
                // Path, Power, Library and Graveyard are per-player zones: only the controller is
                // needed, and the target's index and iid are ignored.
                case ActionTarget.Type.Path:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null)
                    {
                        return controller.Path;
                    }
                    break;
                }
                case ActionTarget.Type.Power:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null)
                    {
                        return controller.Power;
                    }
                    break;
                }
                case ActionTarget.Type.Library:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null)
                    {
                        return controller.Library;
                    }
                    break;
                }
                case ActionTarget.Type.Graveyard:
                {
                    var controller = GetTargetController(sgame, actionTarget);
                    if (controller != null)
                    {
                        return controller.Graveyard;
                    }
                    break;
                }
            }
            // Every break above ends here, so any failed lookup, and any type without a case,
            // returns null.
            return null;
        }

        /// <summary>
        /// A null sequence returns null rather than an empty array. Entries that fail to resolve
        /// are logged and skipped, so the result can be shorter than the input and positions need
        /// not line up. For example, three targets with the middle one stale give a two-element
        /// array.
        /// </summary>
        private static ISEntity[] GetEntitiesFromActionTargets(SGame sgame, IEnumerable<ActionTarget> actionTargets)
        {
            ISEntity[] targetEntities = null;
            if (actionTargets != null)
            {
                List<ISEntity> targetEntityList = new List<ISEntity>();
                foreach (ActionTarget at in actionTargets)
                {
                    var entity = GetEntityFromActionTarget(sgame, at);
                    if (XDebug.Verify(entity != null, "Failed to get entity from actionTarget: {0}", at))
                        targetEntityList.Add(entity);
                }
                targetEntities = targetEntityList.ToArray();
            }
            return targetEntities;
        }
    }
}
