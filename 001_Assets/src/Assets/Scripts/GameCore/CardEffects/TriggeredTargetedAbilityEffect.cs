/*
 * Resolves a card effect that activates a secondary, targeted ability of the acting entity.
 * InternalActivate finds that ability by the GUID stored on the effect, checks its activation
 * condition and pre-evaluates the effect's value expression into a value store. It then either
 * resolves the ability at once when the target is forced, or pushes an
 * ActivateTargetedAbilityPhaseState carrying that store so a player can choose. ActivatePhaseState
 * reveals eligible hand cards and schedules PresentTriggeredTargeting, which opens battle-mat
 * targeting or a card wheel over hand, graveyard or library on the scene side, and choices made
 * there are sent as ActivateTriggeredAbility game actions through GamePerformer. ApplyAction
 * checks the pending phase state, resolves the ability with the chosen targets through
 * activateTriggeredTargetedAbility and pops the state, and the phase state's ValueStore feeds
 * every target check along this path.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{

public class TriggeredTargetedAbilityEffect : CardEffect
{
	/// <summary>
	/// Extra data handed to TargetingController.StartTargeting by the battle-mat path; it carries
	/// only the IID of the phase state being answered.
	/// </summary>
	public class TargetingParams {
		public IID phaseStateIid;
	}
	
	/// <summary>
	/// The effect itself accepts any player as target; the targets of the secondary ability come
	/// from that ability's own targetFlags.
	/// </summary>
	public override TargetFlagSet ValidTargetFlags { get { return TargetFlagPreset.AnyPlayer; } }

	/// <summary>
	/// Always passes perform: true, so after the checks the effect either resolves the secondary
	/// ability or pushes a phase state.
	/// </summary>
	public override ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex)
	{
		return InternalActivate(ref context, ability, effectIndex, perform: true);
	}

	/// <summary>
	/// Checks run in a fixed order, each mapping to a result: a missing or finished game gives
	/// GameOver; a missing acting player, a card-less actor or an unresolvable secondary ability
	/// gives Error; a false activation condition gives Fizzled. With perform false it stops after
	/// these checks with Success and changes nothing.
	/// </summary>
	private ActivationResult
	InternalActivate(	ref SActivationContext			context,
						SCardAbility					ability,
						int								effectIndex,
						bool							perform
					)
	{
		// The game may have ended between the trigger and this activation; that case is reported
		// as GameOver, not as an error.
		if (context.sgame == null || context.sgame.IsGameOver)
			return new ActivationResult(ActivationResultType.GameOver);

		SPlayer actingSplayer = context.ActingPlayer;
		if (actingSplayer == null)
			return new ActivationResult(ActivationResultType.Error, "simulate TriggeredTargetedAbilityEffect: invalid acting splayer");

		ISEntity sactor = context.sactor;
		if (sactor == null || sactor.HasCard == false)
			return new ActivationResult(ActivationResultType.Error, "simulate TriggeredTargetedAbilityEffect: invalid actor");

		// A negative index means the effect names no valid secondary ability, or the actor has no
		// ability with that GUID.
		int triggeredAbilityIndex = getTriggeredAbilityIndex(sactor, ability, effectIndex);
		if (triggeredAbilityIndex < 0)
			return new ActivationResult(ActivationResultType.Error, "simulate TriggeredTargetedAbilityEffect: invalid triggered ability index");

		// The index came from this same actor's ability list, so it is expected to be in range
		// here.
		SCardAbility[] sabilities = sactor.Abilities.GetAbilities(sactor.CardData);
		SCardAbility triggeredAbility = sabilities[triggeredAbilityIndex];

		if (XDebug.Verify(triggeredAbility != null) == false)
			return new ActivationResult(ActivationResultType.Error, "simulate TriggeredTargetedAbilityEffect: invalid triggered ability");

		// The condition belongs to the secondary ability, not to the effect's own ability, and is
		// evaluated against the current context; failing it is a quiet Fizzled rather than an
		// error.
		if (CardAbilityData.EvaluateConditionEval(triggeredAbility.Data.activationConditionEval, ref context) == false)
			return new ActivationResult(ActivationResultType.Fizzled);

		if (perform == false)
			return new ActivationResult(ActivationResultType.Success);

		// Pre-evaluate any integer expressions provided by the effect
		IEval<long> valueEval = null;
		// Reads the Values array of the effect at effectIndex and takes its entry at that same
		// effectIndex when the array is long enough; for example effectIndex 1 needs at least two
		// entries, otherwise the lookup falls back to the ability's own Values below.
		AbilityValue[] abilityEffectValues = ability.Data.effects[effectIndex]?.Values;
		if (abilityEffectValues != null && effectIndex < abilityEffectValues.Length)
			valueEval = abilityEffectValues[effectIndex].EvalLong;

		// Second source: the entry at effectIndex in the ability-level Values. EvalLong may be
		// null there too, and then no store is created.
		if (valueEval == null)
			valueEval = ability.Values[effectIndex].EvalLong;

		// Stays null when there is no expression, so the phase state gets no copied entries and
		// the direct path passes null on.
		IDictionary<string, object> valueStore = null;
		if (valueEval != null)
		{
			// A fresh store is wrapped into a copy of the context for the evaluation. The long the
			// expression returns is discarded; only valueStore is passed on to the target checks
			// and to the resolved ability.
			valueStore = EvalValueStore.Create();
			SActivationContext evalContext = new SActivationContext(context, valueStore);
			valueEval.Evaluate(ref evalContext);
		}

		ActivationResult result;
		// True means a final result is known (resolved directly, NoTargets, or an error). False
		// means a player must choose, so a phase state is pushed instead and the result from this
		// call is not used.
		if (defaultActivateTriggeredTargetedAbility(ref context, valueStore, actingSplayer, sactor, triggeredAbilityIndex, out result))
			return result;

		// The phase state gets a new IID from the game and records the acting player, the actor
		// and the secondary ability; ActivatePhaseState and ApplyAction later read it back as the
		// game's current phase state.
		ActivateTargetedAbilityPhaseState phaseState = new ActivateTargetedAbilityPhaseState(context.sgame.GenerateIID(), context.sgame,
																							actingSplayer, context.sactor, sabilities[triggeredAbilityIndex]);
		if (valueStore != null)
		{
			// Entries are copied one by one into the phase state's own ValueStore, so every later
			// target check and the final resolution see the pre-evaluated values.
			foreach (KeyValuePair<string, object> kvp in valueStore)
				phaseState.ValueStore.Add(kvp.Key, kvp.Value);
		}
		context.sgame.PushPhaseState(phaseState);
		// Success here only means targeting is pending; the ability has not resolved yet.
		return new ActivationResult(ActivationResultType.Success);
	}

	/// <summary>
	/// Maps the effect's secondaryAbility GUID to the index of the first ability with that GUID on
	/// the actor; an invalid GUID trips a debug verify and yields -1.
	/// </summary>
	private static int
	getTriggeredAbilityIndex(	ISEntity					sactor,
								SCardAbility				triggeringAbility,
								int							effectIndex
							)
	{
		GUID triggeredAbilityGuid = triggeringAbility.Data.effects[effectIndex].secondaryAbility;
		if (XDebug.Verify(triggeredAbilityGuid != GUID.Invalid) == false)
			return -1;

		return sactor.Abilities.GetFirstAbilityWithGuid(sactor.CardData, triggeredAbilityGuid);
	}

	/// <summary>
	/// Tries to settle the target without asking anyone. Returns true with result set when the
	/// ability was resolved here or has no candidates. Returns false with a placeholder Success
	/// when a player has to choose (several candidates, or a declinable ability), which makes
	/// InternalActivate push a phase state.
	/// </summary>
	private bool
	defaultActivateTriggeredTargetedAbility(	ref SActivationContext			context,
												IDictionary<string, object>		valueStore,
												SPlayer							actingSplayer,
												ISEntity						sactor,
												int								triggeredAbilityIndex,
												out ActivationResult			result
											)
	{
		// Repeats the actor check from InternalActivate; this error path returns false, so the
		// caller goes on to push a phase state rather than stopping.
		if (XDebug.Verify(sactor.HasCard) == false)
		{
			result = new ActivationResult(ActivationResultType.Error, "defaultActivateTriggeredTargetedAbility - actor missing card");
			return false;
		}

		SCardAbility[] sabilities = sactor.Abilities.GetAbilities(sactor.CardData);
		SCardAbility triggeredAbility = sabilities[triggeredAbilityIndex];
		CardAbilityData triggeredAbilityData = triggeredAbility.Data;

		ISEntity stargetSingle = null;

		// Target flags are classified in order: none; effect controller or owner player; opposing
		// player; activator; otherwise a real target search. In the first four cases a
		// non-declinable ability gets a fixed target (the null entity, the acting player, the
		// opposite player or the actor). A declinable one keeps no target, so the player is
		// offered the choice. In single-enemy games the friendly and enemy "Player" flags count as
		// the acting and the opposite player.
		if (triggeredAbilityData.targetFlags == TargetFlagPreset.None)
		{
			// No target scenario
			// Single-target no-target - if we can't decline we best assume the actor is the target
			if (triggeredAbilityData.CanDeclineActivation == false)
				stargetSingle = NullSEntity.Instance;
		}
		// Activator scenario
		else if (triggeredAbilityData.targetFlags.TargetsEffectController
				|| triggeredAbilityData.targetFlags == (TargetFlagPreset.Owner | TargetFlag.Player)
				|| (context.sgame.SinglularEnemy && triggeredAbilityData.targetFlags == (TargetFlagPreset.Friendly | TargetFlag.Player)))
		{
			// "target: Player" by itself is legacy data, meaning the player controlling the effect.
			// If not single enemy, that is the same as TargetsOwner. In single enemy "target: Player" by itself
			// means either the acting player or the opposing player qualifies as a valid target
			if (triggeredAbilityData.CanDeclineActivation == false)
				stargetSingle = actingSplayer;
		}
		// Opposing player scenario
		else if (triggeredAbilityData.targetFlags.TargetsOpposingPlayer
				|| triggeredAbilityData.targetFlags == (TargetFlagPreset.Opponent | TargetFlag.Player)
				|| (context.sgame.SinglularEnemy && triggeredAbilityData.targetFlags == (TargetFlagPreset.Enemy | TargetFlag.Player)))
		{
			// "target: Player" by itself is legacy data, meaning the player controlling the effect.
			// If single enemy, in that context it is the player opposing the controller of the effect.
			if (triggeredAbilityData.CanDeclineActivation == false)
				stargetSingle = context.sgame.GetOppositePlayer(actingSplayer.Index);
		}
		// Actor scenario
		else if (triggeredAbilityData.targetFlags.TargetsActivator)
		{
			// "target: entity" by itself is legacy data, meaning the card casting the ability
			if (triggeredAbilityData.CanDeclineActivation == false)
				stargetSingle = sactor;
		}
		else
		{
			// Records whether at least one candidate was seen, because stargetSingle alone cannot
			// tell "none" from "several": both end as null.
			bool found = false;
			IEnumerable<ISEntity> stargets = context.sgame.GetTargets(actingSplayer, sactor, sabilities[triggeredAbilityIndex], triggeredAbilityIndex, valueStore);
			if (stargets != null)
			{
				// Stops at the second candidate: one candidate stays in stargetSingle, two or more
				// reset it to null. For example with candidates A and B, A is taken, then B finds
				// it set, clears it and breaks, while found stays true.
				foreach (ISEntity starget in stargets)
				{
					if (stargetSingle != null)
					{
						// more than one
						stargetSingle = null;
						break;
					}
					stargetSingle = starget;
					found = true;
				}
			}

			// Zero candidates end the activation with NoTargets, and no phase state is pushed.
			if (found == false)
			{
				result = new ActivationResult(ActivationResultType.NoTargets);
				return true;
			}

			// Even a sole candidate is not picked automatically when the ability can be declined,
			// so the player can still choose none.
			if (stargetSingle != null && triggeredAbilityData.CanDeclineActivation)
			{
				stargetSingle = null;	// almost always a pop up occurs to ask for targeting, but they do have an option to just decline
			}
		}

		// A non-null target here means the ability resolves right away without any player input.
		if (stargetSingle != null)
		{
			// Single target scenario
			if (triggeredAbilityData.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInHand))
			{
				// A target that is not a card trips the verify and skips the reveal step, but
				// resolution below still proceeds.
				SCard scardInHand = stargetSingle as SCard;			// should be there is only one eligible card, or none.
				if (XDebug.Verify(scardInHand != null))
				{
					// A negative player index skips the reveal.
					int targetPlayerIndex = stargetSingle.GetPlayerIdx(context.sgame);
					if (targetPlayerIndex >= 0)
					{
						SPlayer targetPlayer = context.sgame.GetPlayer(targetPlayerIndex);

						// Built with the TriggeredActivation trigger, this card as target and the
						// pre-evaluated store, matching the check used during interactive
						// targeting.
						SActivationContext ctxTemp = new SActivationContext(context.sgame,
																			actingSplayer,
																			Trigger.TriggeredActivation,
																			stargetSingle,
																			valueStore);
						// check if the ability can be triggered.
						if (triggeredAbility.IsTriggeredOnTarget(ctxTemp))
						{
							// reveal the card the acting player if target has a secret in his hand, otherwise we would just present it
							scardInHand.RevealCardFaceAndStealthToTeam(context.sgame, actingSplayer.Index);

							// The simulation reveal above has already happened; this block only
							// adds the scene-side step for a presentation run.
							if (context.sgame.IsPresentation) {
								// Performed an extra presentation to make the card show before any other activity, otherwise it will wait for the timeout
								Presentation presentation = Presentation.Build(context.sgame, "TriggeredTargetedAbilityEffect.InternalActivate");
								using (presentation) {
									// The IID and reveal masks are copied into locals now because
									// the sequence callback runs later and must apply the reveal
									// as it stood at this step.
									IID cardIid = scardInHand.Iid;
									uint revealed = scardInHand.revealed;
									uint revealedStealth = scardInHand.revealedStealth;

									presentation.Sequence(scardInHand.Iid, PresentationChannel.All, 0f,
															GlobalSingleton<GameDatabase>.Instance.uiData.HandAdjustTime,
															() => {
																// The card may have no scene object when the
																// callback runs; then only the target player's hand
																// is re-laid.
																Card card = SceneSingleton<GameController>.Instance.TryGetObject<Card>(cardIid);
																if (card != null) {
																	card.SetReveal(revealed, revealedStealth, true);
																	card.Owner.Hand.AdjustCardPositions();
																}
																var targetPlayerObj = GameController.GetPlayer(targetPlayerIndex);
																if (targetPlayerObj != null) {
																	targetPlayerObj.Hand.AdjustCardPositions();
																}
															});
								}
							}
						}
					}
				}
			}

			string errs;

			// No phase state exists on this path, so null is passed, and the call counts as a
			// local UI action.
			errs = activateTriggeredTargetedAbility(context.sgame, null, actingSplayer, sactor,
												sabilities[triggeredAbilityIndex], triggeredAbilityIndex,
												new ISEntity[] { stargetSingle }, valueStore, isLocalUIAction: true);

			// Assigned even when valueStore is null, replacing whatever store the context held.
			context.ValueStore = valueStore;	// such that it is also available to the activated ability (created by pre-cast)
			// activateTriggeredTargetedAbility returns null on success or an error string.
			result = new ActivationResult(errs == null ? ActivationResultType.Success : ActivationResultType.Error, errs);
			return true;
		}

		// Reached with no forced target; the caller ignores this result and pushes a phase state.
		result = new ActivationResult(ActivationResultType.Success);
		return false;
	}

	/// <summary>
	/// Resolves the ability with the given targets. It reveals card targets to the acting team,
	/// runs the begin presentation, triggers the ability through the actor's abilities, runs the
	/// end presentation and removes a one-time ability. Returns null on success or an error string.
	/// Both the direct path (phaseState null) and ApplyAction use it.
	/// </summary>
	private static string
	activateTriggeredTargetedAbility(	SGame							sgame,
										ActivateTargetedAbilityPhaseState phaseState,
										SPlayer							actingSplayer,
										ISEntity						sactor,
										SCardAbility					ability,
										int								abilityIndex,
										ISEntity[]						stargets,
										IDictionary<string, object>		valueStore,
										bool							isLocalUIAction = true
									)
	{
		// Reveal snapshots are taken before the presentation is built, so the scene later shows
		// the masks as they were right after revealing.
		List<PresentationContext> needReveal = new List<PresentationContext>();

		if (stargets != null)
		{
			foreach (ISEntity starget in stargets)
			{
				SCard starcard = starget as SCard;
				if (starcard != null)
				{
					// Only the face is revealed here, unlike the hand path which also reveals
					// stealth; the stealth mask is still copied into the snapshot.
					starcard.RevealCardFaceToTeam(sgame, actingSplayer.Index);
					needReveal.Add(new PresentationContext(starcard.Iid, starcard.revealed, starcard.revealedStealth));
				}
			}
		}

		// The using block disposes the presentation on every exit, including the error returns
		// below.
		using (Presentation presentation = Presentation.Build(sgame, "activateTriggeredTargetedAbilityCreature"))
		{
			if (presentation.IsActive)
			{
				PresentReveal(presentation, needReveal);

				// The acting player's scene-side decision timer is cancelled, since the choice has
				// been made.
				Player player = GameController.GetPlayer(actingSplayer.Index);
				if (XDebug.Verify(player != null))
					player.CancelDecisionTimer();
			}

			// In case this is a creature with attack and this presentation includes an attack
			// (such as lead on an attacking creature), the presentation must be delayed.
			beginActivateAbilityPresentation(phaseState, ability.Data, presentation, sactor, stargets, isLocalUIAction: isLocalUIAction);

			// Holds the lane of the only target when exactly one is given; zero or several targets
			// leave -1. It is passed next to sactor.Lane into the evaluation context.
			int actorLane = -1;
			if (stargets != null && stargets.Length == 1)
				actorLane = stargets[0].Lane;

			SActivationContext evalContext = new SActivationContext(sgame, sactor, Trigger.TriggeredActivation,
																	stargets, sactor.Lane, actorLane,
																	valueStore);

			// A creature actor with health at or below zero is killed before its ability triggers;
			// for example a creature at 0 health is removed first, and its ability still resolves
			// afterwards.
			if (sactor.ActionTargetType == ActionTarget.Type.Creature)
			{
				SCreature screature = sactor as SCreature;
				if (screature != null && screature.CurHealth <= 0)
					GameSimulator.KillCreature(sgame, screature, false);
			}
			
			bool oneTimeTriggerUsed;
			// oneTimeTriggerUsed reports whether the ability must be removed after this trigger.
			string errs = sactor.Abilities.TriggerAbility(sactor.CardData, evalContext, abilityIndex, out oneTimeTriggerUsed);
			// An error here returns before the end presentation and before any one-time removal.
			if (errs != null)
				return "invalid ActivateAbility action: " + errs;

			endActivateAbilityPresentation(ability.Data, presentation, sactor, isLocalUIAction: isLocalUIAction);

			// One-time abilities are removed from their source after triggering; an error from the
			// removal is returned even though the trigger itself has already happened.
			if (oneTimeTriggerUsed)
			{
				errs = GameSimulator.RemoveAbility(ref evalContext, ability.Data, ability.Source);
				if (errs != null)
					return errs;
			}
		} // using interactive presentation

		return null;
	}

	/// <summary>
	/// Adds the actor's wind-up animation to the presentation. Nothing is added without an active
	/// presentation, for card actors, or for actor types not listed in the switch.
	/// </summary>
	private static void
	beginActivateAbilityPresentation(	ActivateTargetedAbilityPhaseState	phaseState,
										CardAbilityData						abilityData,
										Presentation						presentation,
										ISEntity							sactor,
										IEnumerable<ISEntity>				targets			= null,
										bool								isLocalUIAction	= false
									)
	{
		if (presentation.IsActive == false)
			return;

		ActionTarget.Type actorTargetType = sactor.ActionTargetType;
		switch (actorTargetType)
		{
		case ActionTarget.Type.Card:
			break;

		case ActionTarget.Type.Creature:
			IID actorIid = sactor.Iid;
			// The length is the configured attack wind-up plus half a second; with a wind-up of
			// 0.3 s the sequence lasts 0.8 s.
			float animLength =  GlobalSingleton<GameDatabase>.Instance.uiData.CombatAnimationBase.AttackWindUpTime + 0.5f;
			// The IID is captured instead of the entity, and the scene creature is looked up when
			// the callback runs; a missing creature is skipped. The SetCurrentTime that follows
			// moves later steps of the presentation past this wind-up.
			presentation.Sequence(actorIid, PresentationChannel.Position, 0f, animLength, () => {
				Creature creature = SceneSingleton<GameController>.Instance.GetObject<Creature>(actorIid);
				if (creature != null)
					creature.BeginActivateAbility(abilityData, targets, isLocalUIAction);
			});
			// To allow the acting creature to animate to the target
			presentation.SetCurrentTime(animLength);
			break;
		}
	}


	/// <summary>
	/// Closes the actor's animation after the ability has resolved. Creatures get an unwind
	/// sequence, and every other type a zero-length step. Both destroy temporary graveyard cards
	/// when their sequence runs, such as a source card built by instantiateUntypedSource.
	/// </summary>
	private static void
	endActivateAbilityPresentation(		CardAbilityData						abilityData,
										Presentation presentation,
										ISEntity							sactor,
										bool								isLocalUIAction
								)
	{
		if (presentation.IsActive == false)
			return;

		ActionTarget.Type actorTargetType = sactor.ActionTargetType;

		switch (actorTargetType)
		{
		case ActionTarget.Type.Creature:
			IID creatureIid = sactor.Iid;
			// One second of delay only when the ability draws a targeting line and the action came
			// from the local UI; otherwise the unwind starts at once.
			float delay = (abilityData != null && abilityData.TargetingLine && isLocalUIAction) ? 1.0f : 0f;
			float animLength = GlobalSingleton<GameDatabase>.Instance.uiData.CombatAnimationBase.AttackUnwindTime;
			SAbilities abilities = sactor.Abilities;
			// Cloned now, so the callback writes the abilities as they stand at this point, before
			// the caller removes any one-time ability, and later simulation changes do not reach
			// the scene creature through it.
			SAbilities abilitiesClone = abilities.Clone();
			presentation.Block(sactor.SCard.Iid, PresentationChannel.Property);
			presentation.Sequence(creatureIid, PresentationChannel.Position, delay, animLength, () => {
				Creature creature = SceneSingleton<GameController>.Instance.GetObject<Creature>(creatureIid);
				if (creature != null) {
					creature.EndActivateAbility(animLength);
					creature.OverwriteAbilities(abilitiesClone);
				}

				// Must do here, between Unzoom & AttackUnwindTime when Zoom begin was the Attack Windup
				SceneSingleton<GameController>.Instance.DestroyTempGraveyardCards();
			});
			break;

		default:
			IID actorIid = sactor.Iid;
			// Only an actor that has a card blocks that card's Property channel.
			if (sactor.HasCard)
				presentation.Block(sactor.SCard.Iid, PresentationChannel.Property);
			presentation.Sequence(actorIid, PresentationChannel.Position, 0f, 0f, () => {
				// Must do here, between Unzoom & AttackUnwindTime when Zoom begin was the Attack Windup
				SceneSingleton<GameController>.Instance.DestroyTempGraveyardCards();
			});
			break;
		}
	}
	/// <summary>
	/// Runs when the ActivateTargetedAbility phase state becomes current. Returns an error string
	/// unless the game is in that phase, the current state has that type and is still pending, and
	/// its stored index and IID name the same player. It then clears Pending and reveals every hand
	/// card the ability can target to the acting team. For a presentation run it also schedules the
	/// reveal and the targeting UI.
	/// </summary>
	public static string ActivatePhaseState(SGame sgame)
	{
		if (sgame.GamePhase != GamePhaseT.ActivateTargetedAbility)
			return "Expected game phase to be ActivateTargetedAbility";

		ActivateTargetedAbilityPhaseState phaseState = sgame.CurrentPhaseState as ActivateTargetedAbilityPhaseState;
		if (phaseState == null)
			return "Null ActivateTargetedAbilityPhaseState";
		if (phaseState.Pending == false)
			return "Expected ActivateTargetedAbilityPhaseState to be pending";
		SPlayer actingPlayer = sgame.GetPlayer(phaseState.actingPlayerIndex);
		if (actingPlayer == null || actingPlayer.Iid != phaseState.actingPlayerIID)
			return "Unable to get acting player";
		
		// Cleared before any further work, so a second call for the same state fails with the
		// pending error.
		phaseState.Pending = false;

		List<PresentationContext> needReveal = null;
		SCardAbility ability = phaseState.ability;
		if (ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInHand))
		{
			// The target player comes from the relation flags; -1 (no matching relation) skips the
			// reveal entirely.
			int targetPlayerIndex = getTargetPlayerIndex(sgame, actingPlayer.Index, ability.Data.targetFlags);
			if (targetPlayerIndex >= 0)
			{
				SPlayer targetPlayer = sgame.GetPlayer(targetPlayerIndex);

				// Falls back to a source built from the phase state when the actor is no longer in
				// the game.
				ISEntity actor = getActor(sgame, phaseState);
				// Starts with the null entity as target; the loop swaps in each hand card in turn
				// and reuses the one context.
				SActivationContext evalContext = new SActivationContext(sgame, actor, Trigger.TriggeredActivation, NullSEntity.Instance, phaseState.ValueStore);
				needReveal = new List<PresentationContext>();

				foreach (SCard scardInHand in targetPlayer.hand)
				{
					evalContext.targets = new ACTargets(scardInHand);
					if (ability.IsTriggeredOnTarget(evalContext))
					{
						// Both face and stealth are revealed, and the resulting masks are
						// snapshotted for each eligible card.
						scardInHand.RevealCardFaceAndStealthToTeam(sgame, actingPlayer.Index);
						needReveal.Add(new PresentationContext(scardInHand.Iid, scardInHand.revealed, scardInHand.revealedStealth));
					}
				}
			}
		}

		// needReveal stays null when nothing was scanned; PresentReveal ignores a null or empty
		// list.
		if (sgame.IsPresentation)
		{
			using (Presentation presentation = Presentation.Build(sgame, "TriggeredTargetedAbilityEffect.InternalActivate"))
			{
				PresentReveal(presentation, needReveal);
				// isReload is false, so the ability's normal TriggeredTargetingDelay applies.
				PresentTriggeredTargeting(sgame, presentation, phaseState, false);
			}
		}

		return null;
	}


	/// <summary>
	/// Snapshot of one card's IID and reveal masks taken in the simulation, applied to the scene
	/// card when the presentation reaches it.
	/// </summary>
	private class PresentationContext {
		public readonly IID Iid;
		public readonly uint Revealed;
		public readonly uint RevealedStealth;

		public PresentationContext(IID iid, uint revealed, uint revealedStealth) {
			this.Iid = iid;
			this.Revealed = revealed;
			this.RevealedStealth = revealedStealth;
		}
	}

	/// <summary>
	/// With an active presentation and at least one snapshot, blocks every listed card for the
	/// hand-adjust time. It then adds one sequence that applies each snapshot to its scene card and
	/// re-lays the hands. Cards without a scene object are skipped.
	/// </summary>
	private static void
	PresentReveal(Presentation presentation, List<PresentationContext> contexts)
	{
		if (presentation.IsActive && contexts != null &&  contexts.Count > 0) {
			float handAdjustTime = GlobalSingleton<GameDatabase>.Instance.uiData.HandAdjustTime;
			foreach (var c in contexts) {
				presentation.Block(c.Iid, PresentationChannel.All, 0f, handAdjustTime);
			}

			presentation.Sequence(IID.Invalid, PresentationChannel.All, 0f, handAdjustTime, () => {
				// Collects the player index of each updated card, so each such hand is re-laid
				// once more after all reveals are applied; duplicates collapse in the set.
				var players = new HashSet<int>();
				foreach (var c in contexts) {
					Card card = SceneSingleton<GameController>.Instance.TryGetObject<Card>(c.Iid);
					if (card != null) {
						card.SetReveal(c.Revealed, c.RevealedStealth, true);
						players.Add(card.PlayerIdx);
						card?.Owner.Hand.AdjustCardPositions();
					}
				}

				foreach (var playerIdx in players) {
					var p = GameController.GetPlayer(playerIdx);
					if (p != null) {
						p.Hand.AdjustCardPositions();
					}
				}

			});
		}
	}

	/// <summary>
	/// Schedules the targeting UI for a pending phase state. It blocks the actor for the delay,
	/// then in a callback finds or builds the scene actor, looks up the ability by GUID and opens
	/// the matching targeting mode. On reload fixed delays replace the ability's
	/// TriggeredTargetingDelay: 0.5 s, or 1.1 s when card targets are involved.
	/// </summary>
	public static void PresentTriggeredTargeting(SGame sgame, Presentation presentation, ActivateTargetedAbilityPhaseState phaseState, bool isReload = false)
	{
		if (XDebug.Verify(phaseState.ability.Data != null) == false)
			return;
		
		// A clone is captured so the callback, which runs after the delay, works on the state as
		// scheduled, even if the live phase state changes or is popped.
		ActivateTargetedAbilityPhaseState capturedPhaseState = phaseState.Clone(null) as ActivateTargetedAbilityPhaseState;
		if (XDebug.Verify(capturedPhaseState != null) == false)
			return;

		float delay = isReload ? 0.5f : phaseState.ability.Data.TriggeredTargetingDelay;
		
		SPlayer actingSplayer = sgame.GetPlayer(phaseState.actingPlayerIndex);
		// Card targeting also blocks the acting player's focus-card channel and the position
		// channel of each of that player's hand cards, from the delay for the card wheel's
		// animate-in time.
		if ((capturedPhaseState.ability.Data.targetFlags & TargetFlag.Card).HasAnyFlags())
		{
			delay = isReload ? 1.1f : phaseState.ability.Data.TriggeredTargetingDelay; // a bit longer to wait for cards to be positioned
			
			GameController controller = SceneSingleton<GameController>.Instance;
			float adjustTime = controller.CardWheel.AnimateInTime;
			presentation.Block(phaseState.actingPlayerIID, PresentationChannel.FocusCard, delay, adjustTime);
			foreach (SCard scard in actingSplayer.hand)
			{
				presentation.Block(scard.iid, PresentationChannel.Position, delay, adjustTime);
			}
		}

		// The actor is blocked from the start for the whole delay, and the targeting callback is
		// placed at the delay on the acting player's IID.
		presentation.Block(capturedPhaseState.actorIID, PresentationChannel.All, 0f, delay);
		presentation.Sequence(phaseState.actingPlayerIID, PresentationChannel.All, delay, 0f, () => {

			// The game can end during the delay; then no targeting starts.
			if (SceneSingleton<GameController>.Instance.SGame.GamePhase == GamePhaseT.GameOver)
				return;

			Player player = GameController.GetPlayer(capturedPhaseState.actingPlayerIndex);

			// A source with no scene object is instantiated as a temporary graveyard card.
			IEntity actor = SceneSingleton<GameController>.Instance.TryGetObject<Entity>(capturedPhaseState.actorIID) as IEntity;
			if (actor == null)
				actor = instantiateUntypedSource(capturedPhaseState, player);

			if (XDebug.Verify(actor != null) == false)
				return;

			// The index is looked up again on the scene actor by the ability's GUID; a negative
			// result aborts.
			int abilityIndex = actor.Abilities.GetFirstAbilityWithGuid(actor.CardData, capturedPhaseState.ability.Data.guid);
			if (XDebug.Verify(abilityIndex >= 0) == false)
				return;

			// The branches are tested in this order and the first match wins, so an ability whose
			// flags hit both the hand group and the graveyard group opens the hand wheel.
			if (capturedPhaseState.ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInHand | TargetFlag.Card))
			{
				beginActivateAbilityTargetingCardInHand(capturedPhaseState, player, actor, abilityIndex);
			}
			else if (capturedPhaseState.ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInGraveyard | TargetFlag.InGraveyard))
			{
				beginActivateAbilityTargetingCardInGraveyard(capturedPhaseState, player, actor, abilityIndex);
			}
			else if (capturedPhaseState.ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInLibrary | TargetFlag.InLibrary))
			{
				beginActivateAbilityTargetingCardInLibrary(capturedPhaseState, player, actor, abilityIndex);
			}
			else
			{
				beginActivateAbilityTargetingBattleMat(capturedPhaseState, player, actor, abilityIndex);
			}

			// The time limit comes from the game settings' out-of-turn decision limit, converted
			// to seconds.
			if (player.IsCurrentTurn == false && SceneSingleton<GameController>.Instance.IsTurnTimerActive()) {
				// interrupts of opponents turn forcefully checked until a proper card gets selected
				player.SetDecisionTimer((float)GlobalSingleton<ClientController>.Instance.GameSettings.OutOfTurnDecisionTimeLimit.TotalSeconds);
			}
		});
	}

	/// <summary>
	/// Builds a scene card for a source that exists only in the simulation. It looks up card data
	/// by the phase state's card GUID and initialises the card with the phase state's actor IID and
	/// burn state, revealed to the acting player. It then adds the card to the acting player's
	/// graveyard as a temporary card and attaches the ability. Returns null when the card data is
	/// missing.
	/// </summary>
	private static Card
	instantiateUntypedSource(ActivateTargetedAbilityPhaseState phaseState, Player actingPlayer)
	{
		// Should be a Spell that cannot be cast cuz the nature of being a source of a triggered ability.
		CardData triggerSourceCardData = MTSingleton<CardDatabase>.Instance.GetCardData(phaseState.cardGuid);
		if (XDebug.Verify(triggerSourceCardData != null) == false)
			return null;

		Card typedSource = Card.Instantiate(triggerSourceCardData);
		// Starts from a reveal mask of 0 and adds the acting player's index; the same mask is used
		// for both face and stealth.
		uint revealed = SPlayer.Reveal(0, actingPlayer.Index, true);
		typedSource.Init(phaseState.actorIID, triggerSourceCardData, phaseState.burnState, actingPlayer.Index, CardFlags.None, revealed, revealed, false, false);

		actingPlayer.Graveyard.AddTempCard(typedSource);
		AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext();
		typedSource.AddAbility(phaseState.ability, ref context);
		return typedSource;
	}
	
	/// <summary>
	/// Starts free targeting on the battle mat. Returns without doing anything unless the acting
	/// player's UI is visible and the recorder is live. Otherwise it shows a marquee prompt, sets
	/// the modal state, cancels a hand drag and marks a creature actor as targeting. It then starts
	/// the targeting controller with a per-entity filter and an end callback.
	/// </summary>
	private static void
	beginActivateAbilityTargetingBattleMat(ActivateTargetedAbilityPhaseState		phaseState,
											Player									actingPlayer,
											IEntity									actor,
											int										abilityIndex
										)
	{
		// Targeting is purely a UI thing
		if (actingPlayer.IsUiVisible == false || GameRecorder.IsLive == false)
			return;

		int marqueeId = showMarqueePrompt(phaseState);

		ModalStates.Instance.Set(ModalState.TriggeredActivateTargeting);

		actingPlayer.Hand.CancelDragCard();
		actingPlayer.Hand.UpdateCastableHighlights();

		ActionTarget.Type actorTargetType = actor.ActionTargetType;
		switch (actorTargetType)
		{
		case ActionTarget.Type.Card:
			if (XDebug.Verify(actor as Card != null) == false)
				break;

			break;

		case ActionTarget.Type.Creature:
			Creature creature = actor as Creature;
			// Only a Creature actor enters its targeting state; card actors need nothing here.
			if (XDebug.Verify(creature != null))
				creature.BeginActivateAbilityTargeting();
			break;
		}

		// Declinable abilities use the cancellable targeting style.
		TargetingStyle targetingStyle = phaseState.ability.Data.CanDeclineActivation ? TargetingStyle.ActivateTargetedAbilityCancellable : TargetingStyle.ActivateTargetedAbility;
		SceneSingleton<TargetingController>.Instance.StartTargeting(
			phaseState.actingPlayerIndex,
			actor,
			targetingStyle,
			(entity) => activeAbilityFiltering(phaseState, actor, entity),
			(targetingEndParams) => onEndActivateAbilityTargetingBattleMat(phaseState, actor, targetingEndParams.target, abilityIndex, marqueeId, targetingEndParams.isLocalUIAction),
			null,
			null,
			new TargetingParams() {
				phaseStateIid = phaseState.Iid
			}
		);
	}

	/// <summary>
	/// Returns -1 when the ability has no wheel title. Otherwise it shows a prompt formatted from
	/// the card and ability names with infinite duration, so it stays until the end callback
	/// cancels it by this id.
	/// </summary>
	private static int showMarqueePrompt(ActivateTargetedAbilityPhaseState phaseState) {
		int marqueeId = -1;
		if (phaseState.ability.Data.WheelTitle != null) {
			string cardName = Localization.Get(MTSingleton<CardDatabase>.Instance.GetCardData(phaseState.cardGuid).name);
			string abilityName = Localization.TryGet(phaseState.ability.Data.name);
			string text = Localization.GetFormatted(phaseState.ability.Data.WheelTitle, cardName, abilityName);
			marqueeId = SceneSingleton<GameController>.Instance.Marquee.Display(text, TextAnchor.MiddleCenter, GlobalSingleton<GameDatabase>.Instance.uiData.MarqueeHintColor, float.PositiveInfinity, true, -1, Marquee.EntryBehavior.FadeIn, Marquee.ExitBehavior.FadeOut);
		}
		return marqueeId;
	}

	/// <summary>
	/// The filter the targeting controller calls for each candidate entity. It maps scene entities
	/// back to simulation entities and reuses IsTriggeredOnTarget with the phase state's store. As
	/// a side effect it sets the game's ActingPlayer to the phase state's player.
	/// </summary>
	private static bool
	activeAbilityFiltering(	ActivateTargetedAbilityPhaseState phaseState,
							IEntity actor,
							IEntity target) {
		SGame sgame = SceneSingleton<GameController>.Instance.SGame;
		sgame.ActingPlayer = phaseState.actingPlayerIndex;

		ISEntity sactor = sgame.GetEntity(actor.Iid);
		if (sactor == null) { // may have come from a card (such as summon ability)
			sactor = sgame.GetPlayer(phaseState.actingPlayerIndex);
		}

		ISEntity starget = sgame.GetEntity(target.Iid);
		// A scene target with no simulation entity is checked as the null entity.
		if (starget == null) {
			starget =  NullSEntity.Instance;
		}

		return phaseState.ability.IsTriggeredOnTarget(new SActivationContext(sgame,
																			sactor,
																			Trigger.TriggeredActivation,
																			starget,
																			phaseState.ValueStore));
	}

	/// <summary>
	/// Runs when battle-mat targeting ends. It clears the modal state and the marquee. Only a local
	/// UI action performs the activation; otherwise it just tidies up, and endTargeting runs in
	/// both cases.
	/// </summary>
	private static void
	onEndActivateAbilityTargetingBattleMat(	ActivateTargetedAbilityPhaseState	phaseState,
											IEntity								actor,
											IEntity								target,
											int									abilityIndex,
											int									marqueeId,
											bool								isLocalUIAction
										)
	{
		ModalStates.Instance.Clear(ModalState.TriggeredActivateTargeting);

		// -1 means no marquee was shown.
		if (marqueeId != -1)
			SceneSingleton<GameController>.Instance.Marquee.Cancel(ref marqueeId);

		Player actingPlayer = GameController.GetPlayer(phaseState.actingPlayerIndex);
		if (isLocalUIAction)
		{
			performActivateAbility(phaseState, actor, target, abilityIndex);
		}
		endTargeting(actor);
	}

	/// <summary>
	/// Undoes the scene-side targeting state of the actor. A card actor with no card registered
	/// under its IID in the GameController has its GameObject destroyed, and a creature actor
	/// cancels its targeting. An actor of creature type that is not a Creature clears the creature
	/// targeting modal and refreshes every player's castable highlights.
	/// </summary>
	private static void endTargeting(IEntity actor) {
		ActionTarget.Type actorTargetType = actor.ActionTargetType;
		switch (actorTargetType) {
			case ActionTarget.Type.Card:
				Card card = actor as Card;
				if (card != null && SceneSingleton<GameController>.Instance.TryGetObject<Card>(card.Iid) == null)
					UnityEngine.Object.Destroy(card.gameObject);
				break;

			case ActionTarget.Type.Creature:
				Creature creature = actor as Creature;
				if (creature != null) {
					creature.CancelActivateAbilityTargeting(false);
				} else {
					// Deactivate all in play card highlights
					ModalStates.Instance.Clear(ModalState.CreatureActivateAbilityTargeting);
					foreach (Player player in SceneSingleton<GameController>.Instance.Players) {
						player.Hand.UpdateCastableHighlights();
					}
				}

				break;
		}
	}

	/// <summary>
	/// Prefers the live simulation entity; when the actor has left the game, a source built from
	/// the phase state takes its place.
	/// </summary>
	private static ISEntity getActor(SGame sgame, ActivateTargetedAbilityPhaseState phaseState)
	{
		ISEntity sactor = sgame.GetEntity(phaseState.actorIID);
		if (sactor == null) {
			sactor = phaseState.BuildUntypedSource();
		}
		return sactor;
	}

	/// <summary>
	/// Reads the flags from the phase state's ability; null ability data gives -1.
	/// </summary>
	private static int getTargetPlayerIndex(SGame sgame, ActivateTargetedAbilityPhaseState phaseState)
	{
		CardAbilityData triggeredAbilityData = phaseState.ability.Data;
		if (XDebug.Verify(triggeredAbilityData != null) == false)
			return -1;

		return getTargetPlayerIndex(sgame, phaseState.actingPlayerIndex, triggeredAbilityData.targetFlags);
	}

	/// <summary>
	/// Keeps only the relation bits of the flags and maps them to a player index. Controller or
	/// Owner gives the acting player, and opposing or Opponent the opposite player. In four-player
	/// games Ally gives the acting player's ally and OpponentAlly the ally of the opposite player.
	/// Anything else gives -1; for example relation bits of exactly Opponent return the opposite
	/// index of the acting player.
	/// </summary>
	private static int
	getTargetPlayerIndex(SGame						sgame,
						int							actingPlayerIndex,
						TargetFlagSet				triggeredAbilityTargetFlags
	)
	{
		TargetFlagSet triggeredEntityTargetFlags = triggeredAbilityTargetFlags & TargetFlagPreset.AnyRelation;
		if (triggeredAbilityTargetFlags.TargetsEffectController || triggeredEntityTargetFlags == TargetFlagPreset.Owner)
		{
			return actingPlayerIndex;
		}
		else if (triggeredAbilityTargetFlags.TargetsOpposingPlayer || triggeredEntityTargetFlags == TargetFlagPreset.Opponent)
		{
			return sgame.GetOppositePlayerIndex(actingPlayerIndex);
		}
		else if (sgame.IsFourPlayer) {
			if (triggeredEntityTargetFlags == TargetFlagPreset.Ally)
				return sgame.GetAlliedPlayerIndex(actingPlayerIndex);
			if (triggeredEntityTargetFlags == TargetFlagPreset.OpponentAlly)
				return sgame.GetAlliedPlayerIndex(sgame.GetOppositePlayerIndex(actingPlayerIndex));
		}

		return -1;
	}

	/// <summary>
	/// Asks SAbilities for the allowed selection counts on the target player for a triggered
	/// activation. A missing actor or a negative player index gives false with both counts at 0.
	/// </summary>
	public static bool
	GetTargetCounts(	SGame									sgame,
						ActivateTargetedAbilityPhaseState		phaseState,
						int										targetPlayerIndex,
						out int									minCount,
						out int									maxCount
					)
	{
		ISEntity sactor = getActor(sgame, phaseState);

		if (XDebug.Verify(sactor != null && targetPlayerIndex >= 0))
		{
			SPlayer targetsplayer = sgame.GetPlayer(targetPlayerIndex);
			SAbilities.GetTargetCounts(sgame, sactor, Trigger.TriggeredActivation, targetsplayer, out minCount, out maxCount);
			return true;
		}

		minCount = 0;
		maxCount = 0;
		return false;
	}

	/// <summary>
	/// Keeps the cards the ability can trigger on and sets each kept card active. Returns null only
	/// when no actor can be resolved. Hand and graveyard candidates arrive as the lazy sequence
	/// from filterCardCandidates, so enumerating them here also runs that filter, and each card is
	/// checked twice.
	/// </summary>
	private static List<Card>
	getCardTargets(	ActivateTargetedAbilityPhaseState	phaseState,
					IEnumerable<Card>					cards
				)
	{
		SGame sgame = SceneSingleton<GameController>.Instance.SGame;

		ISEntity sactor = getActor(sgame, phaseState);
		if (XDebug.Verify(sactor != null) == false)
			return null;

		List<Card> filteredCards = new List<Card>();

		foreach (Card card in cards)
		{
			ISEntity starget = sgame.GetEntity(card.Iid);
			SActivationContext evalContext = new SActivationContext(sgame,
																	sactor,
																	Trigger.TriggeredActivation,
																	starget,
																	phaseState.ValueStore);
			if (phaseState.ability.IsTriggeredOnTarget(evalContext))
			{
				card.SetActive(true);
				filteredCards.Add(card);
			}
		}

		return filteredCards;
	}

	/// <summary>
	/// Opens the card wheel for hand or graveyard targeting, and only when the acting player's UI
	/// is enabled. It aborts on game over, unknown counts or no candidates. It picks single or
	/// toggle selection from the counts, adds a "NONE" button for declinable abilities, and wires
	/// the close handlers that perform the action.
	/// </summary>
	private static void
	beginActivateAbilityTargetingCardWheel(ActivateTargetedAbilityPhaseState phaseState,
											Player							actingPlayer,
											IEntity							actor,
											int								abilityIndex,
											Player							targetPlayer,
											CardWheelType					cardWheelType,
											ICardContainer					source,
											IEnumerable<Card>				candidates,
											CardState						returnState)
	{
		// Ability targeting cards along with the EventPreview tag opens a working Card Wheel UI, but a stub UI for other users
		if (actingPlayer.IsUiEnabled)
		{
			SGame sgame = SceneSingleton<GameController>.Instance.SGame;
			if (sgame.IsGameOver)
				return;

			int minCount, maxCount;
			if (XDebug.Verify(GetTargetCounts(sgame, phaseState, targetPlayer.Index, out minCount, out maxCount)) == false)
				return;

			List<Card> cardCandidates = getCardTargets(phaseState, candidates);
			// No candidate left after filtering aborts before the modal state is set.
			if (XDebug.Verify(cardCandidates != null && cardCandidates.Count > 0) == false)
				return;

			CardWheel cardWheel = SceneSingleton<GameController>.Instance.CardWheel;
			if (XDebug.Verify(cardWheel != null) == false)
				return;

			ModalStates.Instance.Set(ModalState.TriggeredActivateTargeting);

			// Any open wheel is cancelled and cleared before it is reused.
			cardWheel.Cancel();
			cardWheel.ClearValues();

			cardWheel.ControlFlags = CardWheelControlFlags.Ok;
			if (phaseState.ability.Data.CanDeclineActivation)
			{
				cardWheel.ControlFlags |= CardWheelControlFlags.Custom0;
				cardWheel.Custom0Button.Text = Localization.Get("NONE");
			}

			cardWheel.OverlayClickCancels = false;	// must [X] to cancel
			// Single selection only when exactly one card is both required and allowed; for
			// example min 0 and max 2 gives toggle mode.
			cardWheel.TargetingMode = (minCount == 1 && maxCount == 1) ? TargetingMode.Single : TargetingMode.Toggle;
			cardWheel.ControllingPlayer = actingPlayer;

			string title = phaseState.ability.Data.WheelTitle;
			cardWheel.SetInstructions(title, phaseState.ability.CardGuid, minCount, maxCount);

			// The validator tracks the wheel's selection against the counts, and Okay is enabled
			// only while it is valid.
			SelectionCountValidator validator = new SelectionCountValidator(cardWheel, minCount, maxCount);
			cardWheel.IsOkayValid = () => validator.IsValid;
			validator.IsValidChanged += (sender, args) => cardWheel.OnOkayValidatorChanged();
			// Returns null to allow a card, or a message once the maximum is reached.
			cardWheel.CanTarget = (card) => validator.CanAdd ? null : Localization.Get("MaxCardsSelected");

			// Handlers run in subscription order, so the selection is handled before the validator
			// is disposed.
			cardWheel.OnClose += (sender, args) => onCardsSelected(cardWheel, phaseState, actingPlayer, actor, abilityIndex, minCount, maxCount, returnState, args);
			cardWheel.OnClose += (sender, args) => validator.Dispose();

			// Graveyard gets a left label and library a right label; hand gets none.
			if (cardWheelType == CardWheelType.GraveyardTargeting)
				cardWheel.SetLeftRightLabels(Localization.Get("GraveyardTop"), null);
			else if (cardWheelType == CardWheelType.LibraryTargeting)
				cardWheel.SetLeftRightLabels(null, Localization.Get("LibraryTop"));

			cardWheel.Show(cardWheelType, source, cardCandidates, null, false);
		}
	}

	/// <summary>
	/// Opens the wheel over the target player's hand, which may be the opponent's; candidates are
	/// filtered lazily, and cards return to IdleInHand when the wheel closes.
	/// </summary>
	private static void
	beginActivateAbilityTargetingCardInHand(ActivateTargetedAbilityPhaseState phaseState,
											Player							actingPlayer,
											IEntity							actor,
											int								abilityIndex)
	{
		// The scene player must be the one recorded in the phase state.
		if (XDebug.Verify(actingPlayer != null && actingPlayer.Iid == phaseState.actingPlayerIID) == false)
			return;

		SGame sgame = SceneSingleton<GameController>.Instance.SGame;
		int targetPlayerIndex = getTargetPlayerIndex(sgame, phaseState);
		if (XDebug.Verify(targetPlayerIndex >= 0) == false)
			return;
		
		Player targetPlayer = GameController.GetPlayer(targetPlayerIndex);
		IEnumerable<Card> candidates = filterCardCandidates(phaseState, targetPlayer.Hand.Cards);
		
		beginActivateAbilityTargetingCardWheel(phaseState, actingPlayer, actor, abilityIndex, targetPlayer,
												CardWheelType.HandTargeting, targetPlayer.Hand, candidates, CardState.IdleInHand);
	}

	private static void
	beginActivateAbilityTargetingCardInGraveyard(ActivateTargetedAbilityPhaseState phaseState,
											Player							actingPlayer,
											IEntity							actor,
											int								abilityIndex)
	{
		if (XDebug.Verify(actingPlayer != null && actingPlayer.Iid == phaseState.actingPlayerIID) == false)
			return;

		SGame sgame = SceneSingleton<GameController>.Instance.SGame;
		int targetPlayerIndex = getTargetPlayerIndex(sgame, phaseState);
		if (XDebug.Verify(targetPlayerIndex >= 0) == false)
			return;

		Player targetPlayer = GameController.GetPlayer(targetPlayerIndex);
		IEnumerable<Card> candidates = filterCardCandidates(phaseState, targetPlayer.Graveyard.Cards);

		beginActivateAbilityTargetingCardWheel(phaseState, actingPlayer, actor, abilityIndex, targetPlayer,
												CardWheelType.GraveyardTargeting, targetPlayer.Graveyard, candidates, CardState.IdleInGraveyard);
	}

	/// <summary>
	/// Lazy filter: nothing runs, including the actor lookup, until the sequence is enumerated, and
	/// it runs again on every enumeration. A card without a simulation entity is passed to the
	/// check as a null target.
	/// </summary>
	private static IEnumerable<Card>
	filterCardCandidates(ActivateTargetedAbilityPhaseState	phaseState,
						IEnumerable<Card>					candidates) {
		SGame sgame = SceneSingleton<GameController>.Instance.SGame;
		ISEntity sactor = getActor(sgame, phaseState);
		foreach (Card card in candidates)
		{
			ISEntity starget = sgame.GetEntity(card.Iid);
			SActivationContext evalContext = new SActivationContext(sgame,
																	sactor,
																	Trigger.TriggeredActivation,
																	starget,
																	phaseState.ValueStore);
			if (phaseState.ability.IsTriggeredOnTarget(evalContext)) {
				yield return card;
			}
		}
	}

	/// <summary>
	/// Library cards have no scene objects, so each eligible one is drawn into a scene card
	/// revealed to the acting player and mapped to a library action target. Eligibility here checks
	/// only whether the flags can target the card's type, not IsTriggeredOnTarget. The wheel is
	/// then set up as in the hand and graveyard path but gated on IsUiVisible, and its close
	/// handler turns cards back into targets through the map.
	/// </summary>
	private static void
	beginActivateAbilityTargetingCardInLibrary(ActivateTargetedAbilityPhaseState phaseState,
											Player							actingPlayer,
											IEntity							actor,
											int								abilityIndex)
	{
		if (XDebug.Verify(actingPlayer != null && actingPlayer.Iid == phaseState.actingPlayerIID) == false)
			return;

		SGame sgame = SceneSingleton<GameController>.Instance.SGame;
		int targetPlayerIndex = getTargetPlayerIndex(sgame, phaseState);
		if (XDebug.Verify(targetPlayerIndex >= 0) == false)
			return;

		Player targetPlayer = GameController.GetPlayer(targetPlayerIndex);
		SPlayer targetsplayer = SceneSingleton<GameController>.Instance.SGame.GetPlayer(targetPlayerIndex);

		List<Card> candidates = new List<Card>();
		Dictionary<Card, ActionTarget> cardToLibCardActionTarget = new Dictionary<Card, ActionTarget>();
		for (int i = 0; i < targetsplayer.library.Count; i++)
		{
			SLibCard slibCard = targetsplayer.library[i];
			// Peeking still works normally since slibCard.Flags is not used to make the card face down (activeFlags are)
			if (slibCard.iid != IID.Invalid && phaseState.ability.Data.targetFlags.CanTargetType(slibCard.Data.ActionTargetType)) {

				// Adds the acting player to the library card's existing reveal mask, for face and
				// stealth alike.
				uint revealed = SPlayer.Reveal(slibCard.revealed, actingPlayer.Index, true);
				Card libCard = targetPlayer.Library.DrawCard(slibCard.iid, slibCard.Guid, slibCard.BurnState, revealed, revealed, slibCard.Flags, false);
				candidates.Add(libCard);
				cardToLibCardActionTarget.Add(libCard, ActionTarget.BuildLibraryCard(slibCard.iid, targetPlayer.Index, slibCard.Guid));
			}
		}

		// No eligible library card aborts before any UI is shown.
		if (XDebug.Verify(candidates.Count > 0) == false)
			return;
		
		if (actingPlayer.IsUiVisible)
		{
			int minCount, maxCount;
			if (XDebug.Verify(GetTargetCounts(sgame, phaseState, targetPlayerIndex, out minCount, out maxCount)) == false)
				return;

			CardWheel cardWheel = SceneSingleton<GameController>.Instance.CardWheel;
			if (XDebug.Verify(cardWheel != null) == false)
				return;

			ModalStates.Instance.Set(ModalState.TriggeredActivateTargeting);

			cardWheel.Cancel();
			cardWheel.ClearValues();

			cardWheel.ControlFlags = CardWheelControlFlags.Ok;
			if (phaseState.ability.Data.CanDeclineActivation)
			{
				cardWheel.ControlFlags |= CardWheelControlFlags.Custom0;
				cardWheel.Custom0Button.Text = Localization.Get("NONE");
			}

			cardWheel.OverlayClickCancels = false;	// must [X] to cancel
			cardWheel.TargetingMode = (minCount == 1 && maxCount == 1) ? TargetingMode.Single : TargetingMode.Toggle;
			cardWheel.ControllingPlayer = actingPlayer;

			string title = phaseState.ability.Data.WheelTitle;
			cardWheel.SetInstructions(title, phaseState.ability.CardGuid, minCount, maxCount);

			SelectionCountValidator validator = new SelectionCountValidator(cardWheel, minCount, maxCount);
			cardWheel.IsOkayValid = () => validator.IsValid;
			validator.IsValidChanged += (sender, args) => cardWheel.OnOkayValidatorChanged();
			cardWheel.CanTarget = (card) => validator.CanAdd ? null : Localization.Get("MaxCardsSelected");

			// The map goes along so selections can be turned back into library action targets.
			cardWheel.OnClose += (sender, args) => onLibraryCardsSelected(cardWheel, phaseState, actingPlayer, actor, abilityIndex, targetPlayer, minCount, maxCount, cardToLibCardActionTarget, args);
			cardWheel.OnClose += (sender, args) => validator.Dispose();
			cardWheel.SetLeftRightLabels(null, Localization.Get("LibraryTop"));
			cardWheel.Show(CardWheelType.LibraryTargeting, targetPlayer.Library, candidates, null, false);
		}
	}

	/// <summary>
	/// Handles the closing of the hand or graveyard wheel. A hard close returns all cards with
	/// returnState, cancels the decision timer and performs nothing. Otherwise Ok performs with the
	/// selected cards, and any other close, such as the "NONE" button, performs with no targets,
	/// which ApplyAction accepts only for declinable abilities. Afterwards the modal state is
	/// cleared and targeting ends.
	/// </summary>
	private static void
	onCardsSelected(CardWheel				cardWheel,
					ActivateTargetedAbilityPhaseState	phaseState,
					Player					actingPlayer,
					IEntity					actor,
					int						abilityIndex,
					int						minCount,
					int						maxCount,
					CardState				returnState,
					CardWheel.SelectionEventArgs args)
	{
		List<Card> unselected = new List<Card>();
		// HardClose is tested as a bit, so any close that carries it counts as hard regardless of
		// other flags.
		if ((args.SelectionControlFlags & CardWheelControlFlags.HardClose) != 0)
		{
			unselected.AddRange(cardWheel.Cards);
			// Cancel required cause it could have a timer on it
			actingPlayer.CancelDecisionTimer();
			cardWheel.RemoveAll(returnState);
		}
		else
		{
			List<Card> selected = new List<Card>();
			// Ok must be the only flag set; Ok combined with another flag counts as a non-Ok close
			// and performs with no targets.
			if (args.SelectionControlFlags == CardWheelControlFlags.Ok)
			{
				selected.AddRange(cardWheel.SelectedCards);
				foreach (Card card in cardWheel.Cards)
				{
					if (cardWheel.IsSelected(card) == false)
						unselected.Add(card);
				}
			} else {
				unselected.AddRange(cardWheel.Cards);
			}

			cardWheel.RemoveAll(returnState, false);

			performActivateAbilityMulti(phaseState, actor, selected.ToActionTargetArray(), abilityIndex);
		}
		// Deactivate the cards in case it is not being discarded.
		if (phaseState.ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInGraveyard | TargetFlag.InGraveyard))
		{
			// Only cards found in the acting player's own graveyard are added back; cards from
			// another player's graveyard stay as the wheel returned them.
			foreach (Card card in unselected) {
				if (actingPlayer.Graveyard.Contains(card)) {
					actingPlayer.Graveyard.Add(card, -1f);
				}
			}
		}

		ModalStates.Instance.Clear(ModalState.TriggeredActivateTargeting);

		endTargeting(actor);
	}

	/// <summary>
	/// Handles the closing of the library wheel. The map is stored on the target player first, so
	/// cleanup can put every drawn card back on top of its owner's library. Ok performs with the
	/// mapped targets, a soft close performs with none, and a hard close performs nothing. The
	/// non-Ok paths end with cleanup and endTargeting; the Ok path cleans up the library cards
	/// without calling endTargeting.
	/// </summary>
	private static void
	onLibraryCardsSelected(CardWheel				cardWheel,
					ActivateTargetedAbilityPhaseState	phaseState,
					Player					actingPlayer,
					IEntity					actor,
					int						abilityIndex,
					Player					targetPlayer,
					int						minCount,
					int						maxCount,
					Dictionary<Card, ActionTarget>	cardToActionTarget,
					CardWheel.SelectionEventArgs args)
	{
		ModalStates.Instance.Clear(ModalState.TriggeredActivateTargeting);

		targetPlayer.LibraryCardTargets = cardToActionTarget;

		if (args.SelectionControlFlags == CardWheelControlFlags.Ok)
		{
			List<ActionTarget> targets = new List<ActionTarget>();
			foreach (Card card in cardWheel.SelectedCards)
			{
				XDebug.Verify(card.VisualContainer == cardWheel);
				ActionTarget target;
				// A selected card missing from the map cancels the whole selection before anything
				// is performed.
				if (XDebug.Verify(cardToActionTarget.TryGetValue(card, out target)))
				{
					targets.Add(target);
					// Selected cards are detached from the wheel before the action is performed.
					card.SetVisualContainer(null, 0);
				}
				else
				{
					cancelLibraryTargeting(actor, targetPlayer);
					return;
				}
			}

			// Afterwards every mapped card, selected ones included, is animated back to the top of
			// its owner's library.
			performActivateAbilityMulti(phaseState, actor, targets.ToArray(), abilityIndex);

			// Cleanup since card was not destroyed (just meta changed and moved to another container)
			tryCleanupLibraryCardTargets(targetPlayer);
		}
		else
		{
			// Any non-Ok close without HardClose, such as the "NONE" button, is sent as an empty
			// target list.
			if ((args.SelectionControlFlags & CardWheelControlFlags.HardClose) == 0)
				performActivateAbilityMulti(phaseState, actor, new ActionTarget[0], abilityIndex);
			cancelLibraryTargeting(actor, targetPlayer);
		}
	}

	private static void
	cancelLibraryTargeting(	IEntity					actor,
							Player					targetPlayer
						)
	{
		tryCleanupLibraryCardTargets(targetPlayer);
		endTargeting(actor);
	}

	/// <summary>
	/// Animates each mapped card back to the top of its owner's library over the unzoom time, then
	/// drops the map; a null map is just reset.
	/// </summary>
	private static void
	tryCleanupLibraryCardTargets(Player targetPlayer)
	{
		// Cleanup since card was not destroyed (just meta changed and moved to another container)
		if (targetPlayer.LibraryCardTargets != null) {
			foreach (Card card in targetPlayer.LibraryCardTargets.Keys) {
				card.Owner.Library.AnimateAddCardTop(card, GlobalSingleton<GameDatabase>.Instance.uiData.UnzoomTime, true, false);
			}
		}
		targetPlayer.LibraryCardTargets = null;
	}

	/// <summary>
	/// Sends the chosen target as an ActivateTriggeredAbility game action for the acting player; a
	/// null target becomes the null entity, so an action target can still be built.
	/// </summary>
	private static void
	performActivateAbility(	ActivateTargetedAbilityPhaseState phaseState,
							IEntity				actor,
							IEntity				target,
							int					abilityIndex
							)
	{
		if (target == null)
			target = NullEntity.Instance;

		Player actingPlayer = GameController.GetPlayer(phaseState.actingPlayerIndex);
		GameAction gameAction = GameAction.BuildActivateTriggeredAbility(actor.BuildActionTarget(), target.BuildActionTarget(), abilityIndex);
		GamePerformer.Instance.Perform(actingPlayer, gameAction, true);
	}

	/// <summary>
	/// Like performActivateAbility but for a list of action targets; an empty array stands for
	/// declining.
	/// </summary>
	private static void
	performActivateAbilityMulti(ActivateTargetedAbilityPhaseState phaseState, IEntity actor, ActionTarget[] targets, int abilityIndex)
	{
		Player actingPlayer = GameController.GetPlayer(phaseState.actingPlayerIndex);
		GameAction gameAction = GameAction.BuildActivateTriggeredAbility(actor.BuildActionTarget(), targets, abilityIndex);
		GamePerformer.Instance.Perform(actingPlayer, gameAction, true);
	}

	/// <summary>
	/// Resolves the pending phase state with the chosen targets. Each check trips a debug verify
	/// and returns an error string. The game must be in the ActivateTargetedAbility phase with that
	/// state current, the player and actor must exist, and abilityIndex must be in range on the
	/// actor with the same GUID as the phase state's ability.
	/// </summary>
	public static string
	ApplyAction(SGame					sgame,
				SPlayer					splayer,
				ISEntity				sactor,
				ISEntity[]				stargets,
				int						abilityIndex,
				bool					isLocalUIAction
				)
	{
		if (XDebug.Verify(sgame != null) == false)
			return "TriggeredTargetedAbilityEffect.ApplyAction - null game";

		if (XDebug.Verify(sgame.GamePhase == GamePhaseT.ActivateTargetedAbility) == false)
			return "TriggeredTargetedAbilityEffect.ApplyAction - invalid phase state";

		ActivateTargetedAbilityPhaseState phaseState = sgame.CurrentPhaseState as ActivateTargetedAbilityPhaseState;
		if (XDebug.Verify(phaseState != null) == false)
			return "TriggeredTargetedAbilityEffect.ApplyAction - null phase state";

		if (XDebug.Verify(splayer != null) == false)
			return "TriggeredTargetedAbilityEffect.ApplyAction - null player";

		if (XDebug.Verify(sactor != null) == false)
			return "TriggeredTargetedAbilityEffect.ApplyAction - null actor";

		SCardAbility[] sabilities = sactor.Abilities.GetAbilities(sactor.CardData);
		// The GUID match ties the index to the ability that targeting was opened for, not just to
		// any ability at that position.
		if (XDebug.Verify(sabilities != null
							&& abilityIndex >= 0
							&& abilityIndex < sabilities.Length
							&& sabilities[abilityIndex].Data.guid == phaseState.ability.Data.guid) == false)
		{
			return "TriggeredTargetedAbilityEffect.ApplyAction - invalid ability";
		}

		// A null or empty target array, or a first target of type None, counts as declining, which
		// only declinable abilities allow. For example a "NONE" choice on a non-declinable ability
		// returns this error, and the phase state stays current.
		if (stargets == null || stargets.Length == 0 || stargets[0].ActionTargetType == ActionTarget.Type.None)
		{
			if (sabilities[abilityIndex].Data.CanDeclineActivation == false)
				return "TriggeredTargetedAbilityEffect.ApplyAction - ability cannot be declined";
		}

		// The phase state's ValueStore reaches the resolved ability here, so the values
		// pre-evaluated in InternalActivate apply.
		string errs = activateTriggeredTargetedAbility(sgame, phaseState, splayer, sactor,
														sabilities[abilityIndex], abilityIndex,
														stargets, phaseState.ValueStore, isLocalUIAction);
		// On error the phase state stays current; it is popped only after a successful resolution.
		if (errs != null)
			return errs;

		// Great Success!
		sgame.PopPhaseState();
		return null;
	}
}


}
