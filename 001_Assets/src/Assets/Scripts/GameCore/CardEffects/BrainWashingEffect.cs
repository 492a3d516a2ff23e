/*
 * Takes control of enemy creatures and moves each target into the same lane index on the acting
 * player's side. Activate and CanTarget share InternalActivate; with perform false it runs every
 * check and the reveal step without changing control. The first failing target ends the whole
 * activation with an error or a Destroyed result and drops the result built up for earlier
 * targets. When performing in a presentation game, the lane entities on both sides are blocked and
 * an animation moves the client creature across.
 */
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class BrainWashingEffect : CardEffect
    {
        public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Enemy | TargetFlag.Creature;

        /// <summary>
        /// Requires both no error and Success, so an empty target list, which leaves the result as
        /// NoTargets, gives false. Effect index 0 is passed in place of the caller's.
        /// </summary>
        public override bool CanTarget(SActivationContext context, SCardAbility ability, int effectIndex,
            bool evaluateForTriggerScheduling)
        {
            var result = InternalActivate(ref context, ability, 0, false);
            return result.Error == null && result.Success;
        }

        private ActivationResult InternalActivate(ref SActivationContext context, SCardAbility ability, int effectIndex, bool perform)
        {
            // The acting player's team is where the creature will land, so both the player and the
            // team must exist before any target is checked.
            SPlayer activatingSPlayer = context.ActingPlayer;
            if(activatingSPlayer == null)
            {
                return new ActivationResult(ActivationResultType.Error,"simulate BrainWashingEffect: invalid activating player");
            }

            STeam sourceSTeam = activatingSPlayer.Team;
            if (sourceSTeam == null)
            {
                return new ActivationResult(ActivationResultType.Error, "simulate BrainWashingEffect: null team");
            }

            var result = new ActivationResult(ActivationResultType.NoTargets, null);
            InitializeActivationResultStealth(ref result, context.sactor, ability);
            foreach (var starget in context.GetTargets())
            {
                if (starget is not SCreature spawn)
                {
                    return new ActivationResult(ActivationResultType.Error, "simulate BrainWashingEffect: invalid creature");
                }
                STeam spawnTeam = context.sgame.GetPlayer(spawn.GetPlayerIdx(context.sgame))?.Team;
                if (spawnTeam == null)
                {
                    return new ActivationResult(ActivationResultType.Error, "simulate BrainWashingEffect: null team");
                }

                // A creature that is out of play or dead returns Destroyed with no error, which
                // CanTarget treats as false because Success is unset.
                if(!spawn.IsInPlay(context.sgame) || !spawn.IsAlive)
                {
                    return new ActivationResult(ActivationResultType.Destroyed, null);
                }

                int laneIndex = spawn.Lane;
                // The target's lane index must exist on the acting team's side, and that lane must
                // be empty. For example, a creature in enemy lane 2 needs the acting team's lane 2
                // to be free.
                if (!sourceSTeam.lanes.IsValidIdx(laneIndex))
                {
                    return new ActivationResult(ActivationResultType.Error, "simulate BrainWashingEffect: invalid lane index");
                }

                if (sourceSTeam.GetCreatureFromLane(laneIndex) != null)
                {
                    return new ActivationResult(ActivationResultType.Error, "simulate BrainWashingEffect: opposing lane must not have a creature in it");
                }

                // Both the actor and the target creature go through the reveal step, each with no
                // target entity.
                TryRevealStealthAndPresent(ref result, context.sgame, context.sactor, NullSEntity.Instance, perform: perform);
                TryRevealStealthAndPresent(ref result, context.sgame, spawn, NullSEntity.Instance, perform: perform);

                if (perform)
                {
                    // The old controller is read before ChangeController so the animation can
                    // remove the creature from that player's lane view.
                    var oldSPlayer = context.sgame.GetPlayer(spawn.GetPlayerIdx(context.sgame));
                    spawn.ChangeController(context.sgame, activatingSPlayer, laneIndex);
                    if (context.sgame.IsPresentation)
                    {
                        var creatureIid = spawn.Iid;
                        var oldPlayerIndex = oldSPlayer.Index;
                        var newPlayerIndex = activatingSPlayer.index;
                        var newTeamIndex = context.sgame.GetTeamIndex(newPlayerIndex);

                        using (var updates = Presentation.Build(context.sgame, "BrainWashingEffect"))
                        {
                            var animTime = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureBrainWashingTime;
                            
                            // Blocks the Property channel of the lane entity on each side in this
                            // update before the creature sequence is added.
                            var svalueBeforeNode = spawnTeam.GetLaneEntity(laneIndex).Iid;
                            updates.Block(svalueBeforeNode, PresentationChannel.Property);
                            
                            var tvalueBeforeNode = sourceSTeam.GetLaneEntity(laneIndex).Iid;
                            updates.Block(tvalueBeforeNode, PresentationChannel.Property);

                            // The callback checks the client creature and the new player, looks up
                            // the destination lane by index, detaches the creature from its old
                            // player, plays the move over animTime and then switches its team.
                            updates.Sequence(creatureIid, PresentationChannel.All, 0, animTime, () => 
                            {
                                var creature = GameController.Instance.TryGetObject<Creature>(creatureIid);
                                var oldPlayer = GameController.GetPlayer(oldPlayerIndex);
                                var newPlayer = GameController.GetPlayer(newPlayerIndex);
                                if(XDebug.Verify(creature != null && newPlayer != null))
                                {
                                    var newTeam = newPlayer.Team;
                                    if (XDebug.Verify(newTeam != null))
                                    {
                                        var tlane = newTeam.GetLaneByIndex(laneIndex);
                                        if (XDebug.Verify(tlane != null)) 
                                        {
                                            oldPlayer.RemoveCreatureFromLane(creature);
                                            creature.PlayRootMotionToLane(tlane, animTime);
                                            creature.ChangeTeam(newTeamIndex, tlane);
                                        }
                                    }
                                }
                                
                            });
                        }
                    }
                }

                // Reaching this point for a target clears NoTargets and marks Success.
                result.NoTargets = false;
                result.Success = true;
            }

            return result;
        }

        public override ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex)
        {
            return InternalActivate(ref context, ability, effectIndex, true);
        }
    }
}
