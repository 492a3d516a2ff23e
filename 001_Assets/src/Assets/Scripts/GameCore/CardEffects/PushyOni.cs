/*
 * Moves a creature sideways within a team: the creature standing in the actor's own lane is
 * shifted to the targeted lane of that lane's team, then Move triggers fire and the client
 * animates the move. CanTarget and Activate share one routine, with perform deciding whether the
 * board changes.
 */
using System;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	class PushyOniEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags
		{
			get { return TargetFlagPreset.AnyRelation | TargetFlag.Lane; }
		}

		public override bool CanTarget(SActivationContext context, SCardAbility ability, int effectIndex, bool evaluateForTriggerScheduling)
		{
			return InternalActivate(ref context, ability, false).Error == null;
		}

		public override ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex)
		{
			return InternalActivate(ref context, ability, true);
		}

		/// <summary>
		/// Example: an actor in lane 1 targets lane 3 of a team, and that team's creature in lane 1
		/// goes to lane 3. No creature in lane 1 gives Fizzled, and an occupied lane 3 gives
		/// Blocked, both before anything is revealed or moved.
		/// </summary>
		private ActivationResult InternalActivate(ref SActivationContext context, SCardAbility ability, bool perform)
		{
			SLaneEntity targetedLane = context.STarget as SLaneEntity;
			if (targetedLane == null)
			{
				return new ActivationResult(ActivationResultType.Error, "simulate PushyOni: invalid target");
			}
			STeam team = context.sgame.GetTeam(targetedLane.TeamIndex);
			if (team == null)
			{
				return new ActivationResult(ActivationResultType.Error, "simulate PushyOni: null team");
			}
			int srcLane = context.sactor.Lane;
			SCreature targetedCreature = team.GetCreatureFromLane(srcLane);
			if (targetedCreature == null)
			{
				return new ActivationResult(ActivationResultType.Fizzled);
			}
			if (team.GetCreatureFromLane(targetedLane.Lane) != null)
			{
				return new ActivationResult(ActivationResultType.Blocked);
			}
			ActivationResult result = InitializeAndTryRevealStealthAndPresent(context.sgame, context.sactor, ability, context.STarget, null, perform);
			if (perform)
			{
				int dstLane = targetedLane.Lane;
				team.RemoveCreatureFromLane(targetedCreature);
				team.AddCreatureToLane(targetedCreature, dstLane);
				// Move abilities fire after the lane change, so the creature is already in dstLane
				// when they run; srcLane and dstLane are passed along with the trigger.
				SAbilities.TriggerAbilities(new SActivationContext(context.sgame, targetedCreature, Trigger.Move, targetedCreature, srcLane, dstLane));
				targetedCreature.MovedThisTurn = true;
				if (context.sgame.IsPresentation)
				{
					using (Presentation presentation = Presentation.Build(context.sgame, "PushyOni.InternalActivate"))
					{
						// Values are copied into locals so the deferred callback does not read the
						// simulation objects; the lane's Property channel is blocked while the
						// creature animates for 0.75 seconds.
						float moveDuration = .75f;
						IID currenLane = targetedLane.Iid;
						IID creatureIid = targetedCreature.Iid;
						int playerIndex = targetedCreature.GetPlayerIdx(context.sgame);
						presentation.Block(currenLane, PresentationChannel.Property);
						presentation.Sequence(creatureIid, PresentationChannel.Position | PresentationChannel.Fx, 0f, moveDuration, () =>
						{
							if (GameController.Instance.Players.IsValidIdx(playerIndex))
							{
								Player player = GameController.GetPlayer(playerIndex);
								if (player != null)
								{
									Creature clientCreature = GameController.Instance.TryGetObject<Creature>(creatureIid);
									if (clientCreature != null)
									{
										player.RemoveCreatureFromLane(clientCreature);
										player.AddCreatureToLane(clientCreature, player.GetLaneByIndex(dstLane), clientCreature.GetLaneLine());
										clientCreature.Flags |= SCreature.CreatureFlags.MovedThisTurn;
									}
								}
							}
						});
					}
				}
			}
			result.Success = true;
			return result;
		}
	}
}
