/*
 * Brings a dead creature back from the acting player's graveyard into an empty lane of the acting
 * team, as a new creature with a new IID. canTargetInternal holds the legality rules and yields
 * the lane; CanTarget uses it as a dry run and Activate re-runs it before acting. Activation
 * follows a fixed order: PreEnterPlay triggers on the card, the creature is placed with
 * IsEnteringPlay set, the client copy is built from a snapshot, the secondary effect and EnterPlay
 * triggers run, and FinalizeEnterPlay is scheduled.
 */
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class ReanimateEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags
		{
			get { return new TargetFlagSet(TargetFlag.Lane); }
		}

		/// <summary>
		/// Ignores effectIndex and checks every Reanimate effect of the ability; the target is
		/// valid if any one of them passes.
		/// </summary>
		public override bool CanTarget(SActivationContext context, SCardAbility ability, int effectIndex, bool evaluateForTriggerScheduling)
		{
			bool ok = false;
			for (int i = 0; i < ability.Data.effects.Length; i++)
			{
				if (ability.Data.effects[i].effectType != CardEffect.Type.Reanimate)
				{
					continue;
				}
				int ignored;
				if (canTargetInternal(context, ability, i, out ignored).Error == null)
				{
					ok = true;
				}
			}
			return ok;
		}

		/// <summary>
		/// The lane comes from context.dstLane, not from the target, and a negative lane is
		/// rejected. Cases: no card or marked for banish gives Destroyed; a living creature, one
		/// carrying a tag listed in the secondary ability's abilityTags, or one the acting player
		/// cannot control gives CantTarget; an occupied lane on context.Team gives Blocked.
		/// </summary>
		private ActivationResult canTargetInternal(SActivationContext context, SCardAbility ability, int effectIndex, out int lane)
		{
			SPlayer player = context.ActingPlayer;
			if (player == null )
			{
				lane = -1;
				return new ActivationResult(ActivationResultType.Error, "ReanimateEffect: null acting player");
			}

			lane = context.dstLane;
			if (context.STarget.ActionTargetType == ActionTarget.Type.Creature)
			{
				if (lane < 0)
				{
					return new ActivationResult(ActivationResultType.Error, "ReanimateEffect: target lane was invalid");
				}
				SCreature creature = context.STarget as SCreature;
				if (!XDebug.Verify(creature != null))
				{
					return new ActivationResult(ActivationResultType.Error, "ReanimateEffect: unable to resolve target to creature");
				}
				if (!creature.HasCard || creature.IsMarkedForBanish)
				{
					return new ActivationResult(ActivationResultType.Destroyed);
				}
				if (creature.IsAlive)
				{
					return new ActivationResult(ActivationResultType.CantTarget);
				}
				if (ability.Data.effects[effectIndex].SecondaryAbility != null)
				{
					HashSet<string> invalidTags = ability.Data.effects[effectIndex].SecondaryAbility.abilityTags;
					if (invalidTags != null)
					{
						// Don't reanimate special creatures, like unique-per-player creatures.
						HashSet<string> creatureTags = creature.SCard.Tags;
						foreach (string tag in invalidTags)
						{
							if (creatureTags.Contains(tag))
							{
								return new ActivationResult(ActivationResultType.CantTarget);
							}
						}
					}
				}
				if (!creature.CanBeControlledBy(context.sgame, player.Index))
				{
					return new ActivationResult(ActivationResultType.CantTarget);
				}
				if (context.Team.GetCreatureFromLane(lane) != null)
				{
					return new ActivationResult(ActivationResultType.Blocked);
				}
			}
			else
			{
				return new ActivationResult(ActivationResultType.Error, "ReanimateEffect: invalid target type");
			}


			return new ActivationResult(ActivationResultType.Success);
		}

		public override ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex)
		{
			// Perform full error/success check, as well as determine the index of the targeted lane.
			int lane;
			// canTargetInternal also supplies the lane used below; any non-Success result, such as
			// Blocked or CantTarget, is returned unchanged.
			ActivationResult result = canTargetInternal(context, ability, effectIndex, out lane);
			if (!result.Success)
			{
				return result;
			}

			SPlayer player = context.ActingPlayer;
			if (player == null)
			{
				return new ActivationResult(ActivationResultType.Error, "ReanimateEffect: null acting player");
			}

			STeam team = context.Team;
			SCreature origCreature = context.STarget as SCreature;
			if (origCreature == null)
			{
				return new ActivationResult(ActivationResultType.Error, "ReanimateEffect: target is null");
			}
			// Repeated after canTargetInternal, this check also rejects a Destroyed creature,
			// which the dry run does not test.
			if (!origCreature.HasCard || origCreature.Destroyed || origCreature.IsAlive || origCreature.IsMarkedForBanish)
			{
				if (context.sgame.IsPresentation)
				{
					XDebug.Log("ReanimateEffect failed to activate on {0} because creature is destroyed ({1}) or alive ({2}).",
						origCreature, origCreature.Destroyed, origCreature.IsAlive);
				}
				return new ActivationResult(ActivationResultType.Destroyed);
			}
			SCard card = origCreature.SCard;
			if (team.GetCreatureFromLane(lane) != null)
			{
				if (context.sgame.IsPresentation)
				{
					XDebug.Log("ReanimateEffect failed to activate on {0} because lane is occupied by {1}.",
						origCreature, team.GetCreatureFromLane(lane));
				}
				return new ActivationResult(ActivationResultType.Blocked);
			}

			ActivationResult result2 = InitializeAndTryRevealStealthAndPresent(context.sgame, context.sactor, ability, context.STarget, null, true);

			// The card leaves the graveyard and the old creature is finalized before the new one
			// exists, the same order the client sequence keeps.
			player.Graveyard.Remove(context.sgame, card);
			origCreature.FinalizeRemoveCard(context.sgame);
			card.RevealAll(context.sgame);

			// PreEnterPlay is raised on the card itself, before any creature for it is on the
			// board; an error here aborts before the new creature is created.
			string triggerErr = SAbilities.TriggerAbilities(new SActivationContext(
				context.sgame, card, Trigger.PreEnterPlay, card, context.srcLane, context.dstLane));
			if (triggerErr != null)
			{
				return new ActivationResult(ActivationResultType.Error,
					"simulate reanimate effect: invalid PreEnterPlay TriggerAbilities action: " + triggerErr);
			}

			IID newIid = context.sgame.GenerateIID();
			SCreature reanimatedCreature = new SCreature(context.sgame, newIid, card, team.TeamIndex);
			// Set the entering play state before applying enter play effects
			reanimatedCreature.IsEnteringPlay = true;
			// The count is raised and the creature placed before the presentation snapshot, so the
			// client copy is built with its lane and stats as they stand before enter-play effects
			// apply.
			player.CreaturesCreatedThisTurnCount++;
			team.AddCreatureToLane(reanimatedCreature, lane);
			if (context.sgame.IsPresentation)
			{
				using (Presentation presentation = new Presentation("Reanimiate"))
				{
					int playerIndex = player.Index;
					int teamIndex = team.TeamIndex;
					IID oldIid = origCreature.Iid;
					IID cardIid = card.Iid;
					int creatureLane = lane;
					int laneLine = reanimatedCreature.GetLaneLine();
					int attack = reanimatedCreature.Attack;
					int curHealth = reanimatedCreature.CurHealth;
					int maxHealth = reanimatedCreature.MaxHealth;
					uint revealed = reanimatedCreature.Revealed;
					uint revealedStealth = reanimatedCreature.RevealedStealth;
					bool isRevealedToOpposingTeam = SPlayer.IsRevealedToOpposingTeam(context.sgame, revealedStealth, playerIndex);
					SCreature.CreatureFlags flags = reanimatedCreature.flags & SCreature.CreatureFlags.PresentMask;
					Creature.PresentationFlag presentationFlags = reanimatedCreature.GetPresentationFlags(context.sgame);
					ushort standardActions = reanimatedCreature.StandardActions;
					ushort moveActions = reanimatedCreature.MoveActions;
					presentation.Sequence(newIid, 0, () =>
					{
						// This sequence is required for PresentationChannel.Owner to work for Card/Creature objects with this Iid
					});
					// Keyed to the old creature's IID, this sequence replaces the graveyard card
					// on the client with a new Creature initialized from the snapshot values
					// above.
					presentation.Sequence(origCreature.Iid, 0, () =>
					{
						Player player2 = GameController.GetPlayer(playerIndex);
						if (!XDebug.Verify(player2 != null))
						{
							return;
						}
						Card clientCard = GameController.Instance.GetObject<Card>(cardIid);
						if (!XDebug.Verify(clientCard != null))
						{
							return;
						}
						player2.Graveyard.TryRemove(clientCard);
						// Finalize remove original creature after
						// it was removed from graveyard because
						// RemoveCard() sends the card back to hand
						// and pool.
						Creature origCreature2 = GameController.Instance.TryGetObject<Creature>(oldIid);
						if (origCreature2 != null)
						{
							origCreature2.FinalizeRemoveCard();
						}
						// The client lane must be empty, matching the simulation's Blocked check;
						// otherwise no client creature is created.
						if (!XDebug.Verify(player2.Team.Lanes.GetCreature(creatureLane) == null))
						{
							return;
						}
						Creature clientCreature = Creature.Instantiate();
						if (!XDebug.Verify(clientCreature != null))
						{
							return;
						}
						clientCreature.Init(newIid, clientCard, teamIndex, standardActions, moveActions, flags, presentationFlags, attack, curHealth, maxHealth);
						player2.AddCreatureToLane(clientCreature, player2.Team.Lanes.Get(creatureLane), laneLine);
						clientCreature.SetState(Creature.State.IdleInPlay);
						clientCreature.UpdateTargetableIfTargeting();
						clientCreature.SetReveal(revealed, revealedStealth, isRevealedToOpposingTeam);
						// A zoom-locked card is left as it is rather than forced into its
						// idle-in-play pose.
						if (!clientCard.ZoomLocked)
						{
							clientCard.GoIdleInPlay();
						}
					});
				}
			}

			// Finalize the entering play state after applying enter play effects
			SActivationContext secondaryContext = new SActivationContext(context.sgame, context.sactor, Trigger.EnterPlay,
				reanimatedCreature, context.ValueStore);
			// The secondary effect runs as an EnterPlay activation targeting the new creature with
			// the caller's ValueStore; the updated store is copied back so later effects of the
			// ability can read what it wrote.
			ActivationResult secondaryResult = ApplySecondaryEffect(this, ref secondaryContext, ability, effectIndex);
			if (secondaryResult.Error != null)
			{
				return secondaryResult;
			}
			context.ValueStore = secondaryContext.ValueStore;
			// The creature's own EnterPlay abilities fire after the secondary effect, and
			// FinalizeEnterPlay is queued rather than run, so IsEnteringPlay stays set until the
			// trigger queue reaches it.
			triggerErr = SAbilities.TriggerAbilities(new SActivationContext(
				context.sgame, reanimatedCreature, Trigger.EnterPlay, reanimatedCreature));
			if (triggerErr != null)
			{
				return new ActivationResult(ActivationResultType.Error, triggerErr);
			}
			context.sgame.Schedule(TriggerQueueNode.Type.FinalizeEnterPlay, new SActivationContext(
				context.sgame, reanimatedCreature, TriggerSet.None, NullSEntity.Instance));

			result2.Success = true;
			return result2;
		}
	}
}
