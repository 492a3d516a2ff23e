using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Security.Policy;

namespace BrisaTec.Ccg
{
    public partial class GameSimulator
    {
        private static string ApplyActivateCreatureAbilityAction(SGame sgame, SPlayer activatingPlayer, SCreature screature, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            if (screature == null)
            {
                return "invalid ActivateAbility action: invalid creature";
            }

            SCardAbility[] activatableAbilities = screature.Abilities.GetAbilities(screature.CardData);
            // value0 must be below the number of abilities GetAbilities returns for this card
            // data, and the same index is passed on to CanActivateAbility and TriggerAbility.
            if (action.value0 >= activatableAbilities.Length)
            {
                return "invalid ActivateAbility action: invalid ability index";
            }

            SCardAbility ability = activatableAbilities[action.value0];
            var abilityData = ability.Data;
            int abilityIdx = (int)action.value0;

            // Check the ability can be activated
            if (!screature.CanActivateAbility(sgame, activatingPlayer, activatableAbilities[action.value0], (int)action.value0, false))
            {
                return "invalid ActivateAbility action: creature cannot activate ability";
            }

            // Resolve targets
            ISEntity[] targets = GetEntitiesFromActionTargets(sgame, action.targets);
            // Every action target has to resolve. A partial resolution rejects the whole action,
            // not just the bad targets.
            if (targets == null || targets.Length != action.targets.Length)
            {
                return "invalid ActivateAbility action: unable to resolve target";
            }

            // This runs before the wind-up is queued, so any reveal it presents is scheduled ahead
            // of the activation animation.
            screature.TryRevealStealthAndPresent(sgame, presentation);

            if (presentation.IsActive)
            {
                presentation.DebugDesc = "ApplyActivateAbilityAction";

                // The delegate runs later in the scene. It looks the creature up by IID and does
                // nothing if the creature is gone by then.
                IID creatureIid = screature.Iid;
                float attackWindUp = GlobalSingleton<GameDatabase>.Instance.uiData.CombatAnimationBase.AttackWindUpTime;
                // The effect fires half a second after the wind-up ends. For example, a wind-up of
                // 0.3 gives 0.8.
                float timeToActivateEffect = attackWindUp + 0.5f;

                presentation.Block(activatingPlayer.Iid, PresentationChannel.ManaBar, 0, 0.1f);

                // play wind up anim and fire off ability - apply presentation effects, per target
                presentation.Sequence(creatureIid, PresentationChannel.Position, 0f, timeToActivateEffect, delegate
                {
                    Creature creature = SceneSingleton<GameController>.Instance.GetObject<Creature>(creatureIid);
                    if (creature != null)
                    {
                        creature.BeginActivateAbility(abilityData, targets, isLocalUIAction);
                    }
                });

                // This moves the presentation clock past the activation, so later presentation
                // from the simulation starts after the effect fires.
                presentation.IncrementCurrentTime(timeToActivateEffect);
            }

            // move targets to ACTargets
            ACTargets targets2;
            int targetLane;
            // With no targets, the context gets NullSEntity and a target lane of -1.
            if (targets != null && targets.Length > 0)
            {
                targets2 = new ACTargets(targets);
                targetLane = targets[0].Lane;
            }
            else
            {
                targets2 = new ACTargets(NullSEntity.Instance);
                targetLane = -1;
            }

            // Simulate ability
            SActivationContext triggerCtx = new SActivationContext(sgame, screature, Trigger.Activate, targets2, targets2, screature.Lane, targetLane, screature.Lane, targetLane);

            // Copy added values from action to context
            CopyActionValueStoreToContext(action, ref triggerCtx);

            // Pay activation costs
            XDebug.Verify(activatingPlayer.PayAbilityCost(sgame, screature, ability, ref triggerCtx));
            // CanActivateAbility was checked above, so both payments are expected to succeed here.
            XDebug.Verify(screature.PayAbilityCost(sgame, activatingPlayer, ability));

            // Paying the cost can reduce the creature's health. A creature at zero or less is
            // killed here, but its ability is still triggered below.
            if (screature.CurHealth <= 0)
            {
                KillCreature(sgame, screature, banish: false);
            }

            // When remove is set, the ability is removed only after it has triggered and after the
            // end animation has captured the abilities.
            string msg = screature.scard.abilities.TriggerAbility(screature.CardData, triggerCtx, abilityIdx, out bool remove);
            if (msg != null)
            {
                return "invalid ActivateAbility action: " + msg;
            }

            // The unwind animation is queued only if the creature is still alive and in play after
            // the ability resolves.
            if (presentation.IsActive && screature.IsAlive && screature.IsInPlay(sgame))
            {
                IID creatureIid = screature.Iid;
                
                float attackUnwind = GlobalSingleton<GameDatabase>.Instance.uiData.CombatAnimationBase.AttackUnwindTime;
                float animLength = attackUnwind;
                // Flags and abilities are captured at this point, so the delegate applies the
                // state as it stood after the ability resolved.
                var flags = screature.flags;
                var abilitiesClone = screature.Abilities.Clone();

                // Block state change
                presentation.Block(screature.scard.Iid, PresentationChannel.Property);

                presentation.Sequence(creatureIid, PresentationChannel.Position, 0f, animLength, delegate
                {
                    Creature creature = SceneSingleton<GameController>.Instance.GetObject<Creature>(creatureIid);
                    if (creature != null)
                    {
                        creature.EndActivateAbility(animLength);
                        creature.Flags = flags;
                        creature.OverwriteAbilities(abilitiesClone);
                        TutorialController.OnAbility(creature);
                    }
                });
            }

            if (remove)
            {
                screature.RemoveAbility(ref triggerCtx, abilityData, ability.Source);
            }

            cancelSoftEndTurn(sgame, activatingPlayer, presentation);

            return null;
        }

        private static string ApplySummonAction(SGame sgame, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            // This is the turn-checked entry point. ApplySummonOutOfTurn skips the turn check, and
            // the caller must supply the player.
            SPlayer splayer = GetActingPlayerAndCheckTurn(sgame, action);
            if (splayer == null)
            {
                return "invalid Summon action: invalid acting player";
            }

            return ApplySummonActionCommon(sgame, splayer, action, presentation, isLocalUIAction);
        }

        /// <summary>
        /// This is used to apply a Summon ACTION during another player's turn.  For example when the AI wants to use FlightPath to 
        /// snipe back at Dynamo.
        /// </summary>
        public static string ApplySummonOutOfTurn(SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            if (splayer == null)
            {
                return "invalid SummonOutOfTurn action: invalid acting player";
            }

            return ApplySummonActionCommon(sgame, splayer, action, presentation, isLocalUIAction);
        }

        private static string ApplySummonActionCommon(SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            // Validate game state
            if (splayer == null)
            {
                return "invalid Summon action: invalid acting player";
            }

            STeam steam = sgame.GetTeam(splayer.TeamIndex);
            if (steam == null)
            {
                return "invalid Summon action: invalid team";
            }

            SCard scard = GetTargetCard(splayer, action.actor, allowCreature: true);
            if (scard == null)
            {
                return "invalid Summon action: invalid card";
            }

            // The card must be in hand. cardIdx is its index before removal, and it is passed to
            // the PreEnterPlay context.
            int cardIdx = splayer.GetIndexInHand(scard);
            if (cardIdx < 0)
            {
                XDebug.Log("Error: invalid Summon action: card [{0}] is not in hand. GameId={1}", scard.Name, sgame.GameId);
                return "invalid Summon action: card is not in hand";
            }

            // Check casting cost
            if (!splayer.CanPayCastingCost(scard) || scard.CardData.type != CardType.Creature)
            {
                return "invalid Summon action: cannot cast card";
            }

            // Get target
            int? tgtLaneIdx = GetTargetLaneIdx(splayer, action.Target);
            if (!tgtLaneIdx.HasValue || !steam.CanControl(sgame, splayer.Index, tgtLaneIdx.Value))
            {
                return "invalid Summon action: invalid target lane";
            }

            // Check no creature in target lane
            if (steam.GetCreatureFromLane(tgtLaneIdx.Value) != null)
            {
                return "invalid Summon action: target lane occupied";
            }


            // Move the card from the player's hand and enqueue TriggerPreEnterPlay abilities (before the creature exists)
            splayer.TryRemoveCardFromHand(scard);
            // PreEnterPlay triggers run after the card leaves the hand but before the cost is paid
            // and before the creature exists.
            string msg = SAbilities.TriggerAbilities(new SActivationContext(sgame, scard, Trigger.PreEnterPlay, scard, cardIdx, tgtLaneIdx.Value));
            if (msg != null)
            {
                return "invalid PreEnterPlay TriggerAbilities action: " + msg;
            }

            scard.InitializeAbilityRevealForCreatureSummon(sgame);

            // Pay casting cost
            var activationCtx = new SActivationContext(sgame, scard, Trigger.PlayCard, splayer);
            // The same context is used later for the PlayCard triggers, so anything the payment
            // writes into it is visible to them.
            splayer.PayCastingCost(scard, ref activationCtx);

            // Generate IID that the ACTION presentation and the SCREATURE will share
            IID creatureIid = sgame.GenerateIID();
            if (presentation.IsActive)
            {
                // Do presentation to focus the card in a targeting mode while the mana pays off and the mod applies
                presentation.DebugDesc = "ApplySummonAction";

                // Data capture
                int playerIndex = splayer.Index;
                IID cardIid = scard.Iid;
                CardData scardData = scard.CardData;
                int lane = tgtLaneIdx.Value;
                int line = scard.GetLaneLine();
                // The mana arrays are cloned after payment, so the delegate shows the post-payment
                // mana rather than whatever the player holds when it runs.
                int[] mana = (int[])splayer.mana.Clone();
                int[] manaTemporary = null;
                if (splayer.ManaTemporary != null)
                {
                    manaTemporary = (int[])splayer.ManaTemporary.Clone();
                }

                uint revealed = scard.revealed;
                uint revealedStealth = scard.revealedStealth;

                SAbilities abilities = scard.Abilities.Clone();

                // The reveal icon is shown only for stealth cards that are already revealed to the
                // opposing team.
                bool showRevealIcon = scard.HasStealth && SPlayer.IsRevealedToOpposingTeam(sgame, revealedStealth, playerIndex);

                // Summoning animation, two phases:
                //   1. play the summon focus for the card at the center of the screen
                //   2. when the focus finishes, transition the card (on battlemat) and release

                GameDatabase.UIData uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
                // The timing patterns for phases 1 and 2. The exact values in battle will be different from this data because
                // the animation will speed up based on how deep the opponent's queue is.
                float animLength = uiData.CreatureSummonToDisplayTargetTime;
                float timeToPresentationSettle = uiData.CreatureSummonDisplayPauseTime;
                // This is the total time until the creature lands. For example, 0.5 + 0.3 + 0.4 +
                // 0.2 gives 1.4.
                float timeToBattleMat = animLength + timeToPresentationSettle + uiData.CreatureSummonToBattleMat + uiData.CreatureSummonDelay;

                // A local action shortens only the first two phases. The to-battlemat time and the
                // delay stay the same.
                if (isLocalUIAction)
                {
                    // Shorten everything since the result is already being shown
                    animLength = uiData.CreatureSummonLocalToDisplayTargetTime;
                    timeToPresentationSettle = uiData.CreatureSummonLocalDisplayPauseTime;
                    timeToBattleMat = animLength + timeToPresentationSettle + uiData.CreatureSummonToBattleMat + uiData.CreatureSummonDelay;
                }
                else
                {
                    // Block the Player from creating opponent hand overlays for the opponent card-return lerp animation (to hand).
                    presentation.Block(splayer.Iid, PresentationChannel.FocusCard, animLength, timeToPresentationSettle);
                }

                presentation.Block(splayer.Iid, PresentationChannel.ManaBar, 0f, 0.1f);

                // Block all presentation for the creature until the summoning animations are done.  The delay is adjusted
                // based on the length of the opponent's presentation queue.
                presentation.Block(creatureIid, PresentationChannel.All, 0f, timeToBattleMat);

                // Creature summon animation
                // Actually instantiate the creature at the end of the summoning animation from hand to lane
                presentation.Sequence(scard.Iid, PresentationChannel.All, default(float), delegate ()
                {
                    Player player = GameController.GetPlayer(playerIndex);
                    Card card = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);
                    if (XDebug.Verify(player != null && card != null))
                    {
                        // The mana display is updated from the captured arrays before the card
                        // leaves the scene hand and is summoned to the lane.
                        player.PayManaCost(mana, manaTemporary);
                        card.PrepareToCastOrBurn();
                        player.Hand.Remove(card);

                        card.SetData(scardData);
                        card.OverwriteAbilities(abilities);
                        card.SetReveal(revealed, revealedStealth, showRevealIcon);

                        // Summon will set the lane and line to pool and initiate the summoning sequence (if successfully triggered)
                        card.Summon(player.GetLaneByIndex(lane), line, isLocalUIAction: isLocalUIAction);
                    }
                });

                // The clock is set to the landing time, so presentation queued by SummonCreature
                // starts after the card reaches the battlemat.
                presentation.SetCurrentTime(timeToBattleMat);
            }
            else if (sgame.IsPopulateOnReload)
            {
                // When reloading a game, construct ephemeral card to store Guid
                GameController.TrackCard(scard.owner, splayer.Index, scard.Iid, scard.CardGuid, scard.BurnState, scard.Flags,
                    scard.revealedStealth, CardTracker.TrackedZone.InPlay);
            }

            // Activate the cast trigger abilities
            msg = SAbilities.TriggerAbilities(activationCtx);
            if (msg != null)
            {
                return "invalid TriggerAbilities action: " + msg;
            }

            // Fire ccg script event - PlayCard
            ScenarioScript.FireEvent(GameScriptContext.PlayCard(sgame, splayer, scard, presentation));

            // Summon creature - use focus presentation channels to wait for the focusing to happen
            msg = SummonCreature(sgame, creatureIid, scard, splayer, tgtLaneIdx.Value, presentation);
            if (msg != null)
            {
                return msg;
            }

            cancelSoftEndTurn(sgame, splayer, presentation);

            return null;
        }

        public static string SummonCreature(SGame sgame, IID creatureIid, SCard scard, SPlayer splayer, int laneIdx, Presentation presentation)
        {
            // This checks card type, team and lane range only. Callers must make sure the lane is
            // empty.
            if (scard.CardData.type != CardType.Creature)
            {
                return "invalid creature scard";
            }

            STeam steam = sgame.GetTeam(splayer.TeamIndex);
            if (steam == null)
            {
                return "invalid Summon action: invalid team";
            }

            // Validate lane index is in range for player
            splayer.GetLaneIndexes(out int minLaneIdx, out int maxLaneIdx);
            if (laneIdx < minLaneIdx || laneIdx > maxLaneIdx)
            {
                return "invalid lane index";
            }

            SCreature screature = new SCreature(sgame, creatureIid, scard, steam.TeamIndex);
            // The creature is flagged as entering before it is added to the lane. The
            // FinalizeEnterPlay node scheduled below completes the entry.
            screature.IsEnteringPlay = true;
            // The creature is counted as soon as it is created, even if its EnterPlay triggers
            // fail below.
            splayer.CreaturesCreatedThisTurnCount++;
            steam.AddCreatureToLane(screature, laneIdx);

            string msg = null;

            if (presentation.IsActive)
            {
                presentation.MergeChildren();

                int playerIndex = splayer.Index;
                IID cardIid = scard.Iid;

                int laneLine = screature.GetLaneLine();

                // For the presentation copy, extract all of the presentation flags
                var laneScreenFlag = screature.flags & SCreature.CreatureFlags.PresentMask;

                Creature.PresentationFlag screenFlags = screature.GetPresentationFlags(sgame);


                // Passed temporary creature stats for presentation. At this point they have already been applied to the
                // actual creature.
                var screenAttackActions = screature.StandardActions;
                var screenMoveActions = screature.MoveActions;
                var screenAttack = screature.Attack;
                var screenHealth = screature.CurHealth;
                var screenMaxHealth = screature.MaxHealth;
                TutorialController.OnSummonBegin();
                // Schedule creature entry into the lane - after the summon animation is done
                float animLength = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureSummonRelease;
                presentation.Sequence(creatureIid, PresentationChannel.All, 0f, animLength, delegate ()
                {
                    Player player = GameController.GetPlayer(playerIndex);
                    Lane lane = player.GetLaneByIndex(laneIdx);
                    Card card = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);
                    if (XDebug.Verify(player != null))
                    {
                        if (XDebug.Verify(card != null))
                        {
                            if (XDebug.Verify(lane != null))
                            {
                                Creature creature = player.Summon(creatureIid, card, lane, laneLine, screenAttackActions, screenMoveActions, laneScreenFlag,
                                    screenFlags, screenAttack, screenHealth, screenMaxHealth);
                                if (XDebug.Verify(creature != null))
                                {
                                    // The awaken effect is skipped while a stealth card's identity
                                    // is hidden, so the effect cannot reveal it.
                                    if (!string.IsNullOrEmpty(creature.CardData.AwakenFx) && !card.HasStealthAndIdentityHidden)
                                    {
                                        FxParams fxParams = new FxParams(creature, creature, creature.CurHealth);
                                        FxRoot.PlayFromResource(
                                            creature.CardData.AwakenFx,
                                            fxParams
                                        );
                                    }
                                }

                                TutorialController.OnSummonEnd(player, creature);
                            }
                        }
                    }
                });
            }

            // Queue EnterPlay trigger - before or after the summon FX, doesn't matter
            msg = SAbilities.TriggerAbilities(new SActivationContext(sgame, screature, new TriggerSet(Trigger.Summon, Trigger.EnterPlay), screature));
            if (msg != null)
            {
                return "invalid TriggerAbilities action: " + msg;
            }

            // Queue up a node to finish entering the battlefield after the current action completes
            sgame.Schedule(TriggerQueueNode.Type.FinalizeEnterPlay, new SActivationContext(sgame, screature, TriggerSet.None, NullSEntity.Instance));

            // Game program events:
            if (presentation.IsActive)
            {
                presentation.MergeChildren();
            }

            ScenarioScript.FireEvent(GameScriptContext.Summon(sgame, scard, screature, presentation));

            return null;
        }

        /// <summary>
        /// This is the turn-checked entry point. ApplyEnchantLaneOutOfTurn skips the turn check.
        /// </summary>
        private static string ApplyEnchantLaneAction(SGame sgame, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            SPlayer splayer = GetActingPlayerAndCheckTurn(sgame, action);
            if (splayer == null)
            {
                return "invalid enchant lane action: invalid acting player";
            }

            return ApplyEnchantLaneActionCommon(sgame, splayer, action, presentation, isLocalUIAction);
        }

        /// <summary>
        /// This is used to apply an EnchantLane ACTION during another player's turn.  This is currently not
        /// used but is here for parity with Summon actions and may eventually be useful for stuff like 
        /// Trait: Auction.
        /// </summary>
        public static string ApplyEnchantLaneOutOfTurn(SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            if (splayer == null)
            {
                return "invalid enchant lane action: invalid acting player";
            }

            return ApplyEnchantLaneActionCommon(sgame, splayer, action, presentation, isLocalUIAction);
        }

        private static string ApplyEnchantLaneActionCommon(SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            // Validate game state
            if (splayer == null)
            {
                return "invalid enchant lane action: invalid acting player";
            }

            STeam steam = sgame.GetTeam(splayer.TeamIndex);
            if (steam == null)
            {
                return "invalid enchant lane action: invalid team";
            }

            SCard scard = GetTargetCard(splayer, action.actor, allowCreature: true);
            if (scard == null)
            {
                return "invalid enchant lane action: invalid card";
            }

            {
                // Only membership in hand is needed here. The index is not used afterwards.
                int cardIdx = splayer.GetIndexInHand(scard);
                if (cardIdx < 0)
                {
                    XDebug.Log("Error: invalid EnchantLane action: card [{0}] is not in hand. GameId={1}", scard.Name, sgame.GameId);
                    return "invalid EnchantLane action: card is not in hand";
                }
            }

            // Check casting cost
            if (!splayer.CanPayCastingCost(scard) || scard.CardData.type != CardType.LaneEnchantment)
            {
                return "invalid enchant lane action: cannot cast card";
            }

            // Get target
            int? tgtLaneIdx = GetTargetLaneIdx(splayer, action.Target);
            if (!tgtLaneIdx.HasValue || !steam.CanControl(sgame, splayer.Index, tgtLaneIdx.Value))
            {
                return "invalid enchant lane action: invalid target lane";
            }

            // Replacement legality depends on whether this is the local/AI player's clobber toggle, or of another
            // player on the same team.
            SLaneEnchantment sexistingEnchant = steam.GetEnchantmentFromLane(tgtLaneIdx.Value);
            // A player opted into clobber may replace any enchantment. Otherwise the new card's
            // AllowClobberTags must share at least one tag with the existing enchantment's Tags.
            // For example, {A, B} can replace {B}, but {A} cannot replace {C}.
            if (sexistingEnchant != null && !splayer.AllowEnchantmentClobber)
            {
                // This player is NOT opted into clobber.  See if the enchantment is allowed anyway.
                HashSet<string> newAllowedTags = scard.AllowClobberTags;
                if (newAllowedTags == null)
                {
                    // This enchantment is not clobberable.
                    return "invalid enchant lane action: target lane occupied";
                }

                HashSet<string> currentTags = sexistingEnchant.Tags;
                if (currentTags == null)
                {
                    // This is bad data.  This is only on enchantments that don't have tags set up for some reason.
                    return "invalid enchant lane action: cannot clobber lane enchantment without tags";
                }

                if (!newAllowedTags.Overlaps(currentTags))
                {
                    return "invalid enchant lane action: clobber tag mismatch";
                }
            }

            // Move the card from the player's hand
            splayer.TryRemoveCardFromHand(scard);
            // Unlike a creature summon, a lane enchantment is fully revealed as soon as it leaves
            // the hand.
            scard.RevealAll(sgame);

            // Pay casting cost
            SActivationContext activationCtx = new SActivationContext(sgame, scard, Trigger.PlayCard, splayer);
            splayer.PayCastingCost(scard, ref activationCtx);

            // Generate IID that the ACTION presentation and the enchantment will share
            IID enchantmentIid = sgame.GenerateIID();
            if (presentation.IsActive)
            {
                // Child presentation is merged before the enchant animation is queued.
                presentation.MergeChildren();

                // Do presentation to focus the card in a targeting mode while the mana pays off and the mod applies
                presentation.DebugDesc = "ApplyEnchantLaneAction";

                // Data capture
                int playerIndex = splayer.Index;
                IID cardIid = scard.Iid;
                CardData scardData = scard.CardData;
                int lane = tgtLaneIdx.Value;
                int[] mana = (int[])splayer.mana.Clone();
                int[] manaTemporary = null;
                if (splayer.ManaTemporary != null)
                {
                    manaTemporary = (int[])splayer.ManaTemporary.Clone();
                }

                uint revealed = scard.revealed;
                uint revealedStealth = scard.revealedStealth;

                // Summoning animation, two phases:
                //   1. play the summon focus for the card at the center of the screen
                //   2. when the focus finishes, transition the card (on battlemat) and release

                // The timing patterns for phases 1 and 2. The exact values in battle will be different from this data because
                // the animation will speed up based on how deep the opponent's queue is.
                float animLength = 1.5f;

                if (isLocalUIAction)
                {
                    // Shorten everything since the result is already being shown
                    animLength = 1.0f;
                }
                else
                {
                    presentation.Block(splayer.Iid, PresentationChannel.FocusCard, 0.6f, 1.3f);
                }

                presentation.Block(splayer.Iid, PresentationChannel.ManaBar, 0f, 0.1f);

                // Block all presentation for the enchantment current time is set
                presentation.Block(enchantmentIid, PresentationChannel.All, 0f, animLength);

                // Enchantment animation
                presentation.Sequence(cardIid, PresentationChannel.Position, 0f, animLength, delegate ()
                {
                    // Actually instantiate the enchantment at the end of the FX sequence
                    Player player = GameController.GetPlayer(playerIndex);
                    Card card = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);

                    if (XDebug.Verify(player != null && card != null))
                    {
                        card.PrepareToCastOrBurn();
                        player.Hand.Remove(card);
                        card.SetReveal(revealed, revealedStealth, false);
                        player.PayManaCost(mana, manaTemporary);
                        card.SetData(scardData);
                        card.Enchant(player.GetLaneByIndex(lane), animLength, isLocalUIAction: isLocalUIAction);
                    }
                });

                // The clock is set to the end of the animation, so presentation that follows
                // starts after the card has been placed.
                presentation.SetCurrentTime(animLength);
            }
            else if (sgame.IsPopulateOnReload)
            {
                // When reloading a game, construct ephemeral card to store Guid
                GameController.TrackCard(scard.owner, splayer.Index, scard.Iid, scard.CardGuid, scard.BurnState, scard.Flags, 
                    scard.revealedStealth, CardTracker.TrackedZone.InPlay);
            }

            // Activate the cast trigger abilities
            string msg = SAbilities.TriggerAbilities(activationCtx);
            if (msg != null)
            {
                // On failure, the presentation queued so far is cancelled before the error is
                // returned.
                presentation.Cancel();
                return "invalid enchant lane action - TriggerAbilities(CastSpell): " + msg;
            }

            // Enchant the lane
            msg = EnchantLane(sgame, enchantmentIid, scard, splayer, tgtLaneIdx.Value);
            if (msg != null)
            {
                presentation.Cancel();
                return "invalid enchant lane action - TriggerAbilities(EnterPlay): " + msg;
            }

            cancelSoftEndTurn(sgame, splayer, presentation);
            ScenarioScript.FireEvent(GameScriptContext.PlayCard(sgame, splayer, scard, presentation));

            return null;
        }

        public static string EnchantLane(SGame sgame, IID enchantmentIid, SCard scard, SPlayer splayer, int laneIdx)
        {
            // Validate lane index is in range for player
            splayer.GetLaneIndexes(out int minLaneIdx, out int maxLaneIdx);
            // The lane must fall within the player's own min and max lane indexes, inclusive.
            if (laneIdx < minLaneIdx || laneIdx > maxLaneIdx)
            {
                return "invalid lane index";
            }

            STeam steam = sgame.GetTeam(splayer.TeamIndex);
            if (steam == null)
            {
                return "invalid enchant action: invalid team";
            }

            SCreature sexistingCreature = steam.GetCreatureFromLane(laneIdx);

            // Destroy enchant in lane if there is one
            SLaneEnchantment sexistingEnchant = steam.GetEnchantmentFromLane(laneIdx);
            if (sexistingEnchant != null)
            {
                // The old enchantment is destroyed before the new one is added, so the lane holds
                // at most one. The old reference is still used below for the Clobber trigger and
                // the cross-fade.
                SimulateDestroyEnchantment(sgame, sexistingEnchant, banish: false);
            }

            // Create the scenario card, add it to the player's battlefield
            SLaneEnchantment slaneEnchantment = new SLaneEnchantment(sgame, enchantmentIid, scard, steam.TeamIndex);
            steam.AddEnchantmentToLane(slaneEnchantment, laneIdx);

            // Schedule enchantment into the lane - after the summon animation is done
            if (sgame.IsPresentation)
            {
                // This uses its own presentation, built only when the game is presenting.
                using (Presentation presentation = new Presentation("GameSimulator.EnchantLane"))
                {
                    IID cardIid = scard.Iid;

                    // The old enchantment's data is captured now because the simulation has
                    // already destroyed it before the delegates run.
                    IID existingSEnchantmentIid = IID.Invalid;
                    SAbilities existingSLaneEnchantmentAbilities = default;
                    bool existingSLaneEnchantmentEphemeral = false;
                    if (sexistingEnchant != null)
                    {
                        existingSEnchantmentIid = sexistingEnchant.Iid;
                        existingSLaneEnchantmentAbilities = sexistingEnchant.Abilities.Clone();
                        existingSLaneEnchantmentEphemeral = sexistingEnchant.IsEphemeral;
                    }

                    // Cross-fade the enchantments when there is a change.
                    float crossFadeTime = GlobalSingleton<GameDatabase>.Instance.uiData.LaneEnchFadePeriod;

                    // Block the card presentation until the new enchantment is in place
                    presentation.Block(cardIid, PresentationChannel.Position, 0f, 0.1f);  // This block may need to be removed - if other presentation blocks things so that a different card appears here, this will forever block it

                    presentation.Sequence(enchantmentIid, 0f, crossFadeTime, delegate ()
                    {
                        if (existingSEnchantmentIid.IsValid)
                        {
                            LaneEnchantment existingLaneEnchantment = SceneSingleton<GameController>.Instance.GetObject<LaneEnchantment>(existingSEnchantmentIid);
                            if (existingLaneEnchantment != null)
                            {
                                // Lowering the old art's sorting order draws it behind the new
                                // enchantment during the cross-fade.
                                existingLaneEnchantment.art.sortingOrder--;
                            }
                        }

                        // Actually instantiate the enchantment after the cross fade
                        Player player = GameController.GetPlayer(splayer.Index);
                        Card card = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);
                        Lane lane = player.GetLaneByIndex(laneIdx);
                        if (XDebug.Verify(player != null && card != null && lane != null))
                        {
                            player.Enchant(enchantmentIid, card, lane);
                        }
                    });

                    if (existingSEnchantmentIid.IsValid)
                    {
                        // The old enchantment is handled after the fade-in. With a fade period of
                        // 0.5, the arguments are 0.5 and 1.1.
                        presentation.Sequence(existingSEnchantmentIid, crossFadeTime, crossFadeTime * 2f + 0.1f, delegate ()
                        {
                            LaneEnchantment existingLaneEnchantment = SceneSingleton<GameController>.Instance.GetObject<LaneEnchantment>(existingSEnchantmentIid);
                            if (existingLaneEnchantment != null)
                            {
                                existingLaneEnchantment.OverwriteAbilities(existingSLaneEnchantmentAbilities);

                                // Destroy it after the crossfade out
                                if (existingSLaneEnchantmentEphemeral)
                                {
                                    if (existingLaneEnchantment.Card != null && existingLaneEnchantment.Card is Card card)
                                    {
                                        GameController.TrackCard(card.OwnerIndex, card.OwnerIndex, card.Iid, card.CardGuid, card.BurnState, card.CardFlags,
                                            SceneSingleton<GameController>.Instance.SGame.AllPlayersRevealedFlags, CardTracker.TrackedZone.Banished);

                                    }
                                    existingLaneEnchantment.RemoveFromGame();
                                }
                                else
                                {
                                    existingLaneEnchantment.SendToGraveyard();
                                }
                            }
                        });
                    }
                }

            }

            // Queue clobber trigger if applicable - do before the enter play trigger to make sure it's ready ( or not, clobber uses LeavePlay triggers when it triggers)
            string msg = null;
            if (sexistingEnchant != null)
            {
                // The Clobber trigger is queued before EnterPlay. The new enchantment is the
                // source and the replaced one is the target.
                msg = SAbilities.TriggerAbilities(new SActivationContext(sgame, slaneEnchantment, new TriggerSet(Trigger.Clobber), sexistingEnchant));
                if (msg != null)
                {
                    return "invalid TriggerAbilities action: " + msg;
                }
            }

            // Queue EnterPlay trigger
            msg = SAbilities.TriggerAbilities(new SActivationContext(sgame, slaneEnchantment, new TriggerSet(Trigger.Summon, Trigger.EnterPlay), slaneEnchantment));
            if (msg != null)
            {
                return "invalid TriggerAbilities action: " + msg;
            }

            return null;
        }

        private static string ApplyAttackAction(SGame sgame, GameAction action, Presentation presentation, bool isLocalUIAction)
        {
            // DebugDesc is set before validation, so even rejected attacks carry it.
            presentation.DebugDesc = "ApplyAttackAction";

            SPlayer splayer = GetActingPlayerAndCheckTurn(sgame, action);
            if (splayer == null)
            {
                return "invalid Attack action: invalid acting player";
            }

            SCreature screature = GetTargetCreature(splayer, action.actor);
            if (screature == null)
            {
                return "invalid Attack action: invalid attacker";
            }

            if (!screature.CanAttack(sgame))
            {
                return "invalid Attack action: attacker cannot attack";
            }

            // Only creature and player targets are valid. Only the creature path receives
            // isLocalUIAction.
            if (action.Target.type == ActionTarget.Type.Creature)
            {
                return ResolveAttack(sgame, splayer, screature, action.Target, presentation, isLocalUIAction);
            }
            else if (action.Target.type == ActionTarget.Type.Player)
            {

                return ResolveAttackPlayer(sgame, splayer, screature, action.Target, presentation);
            }

            return "invalid Attack action: invalid target type";
        }

        private static string killCreature(SGame sgame, SCreature screature, bool banish, out bool success)
        {
            // success stays false on the early no-op returns. Once it is set, it stays true even
            // if the death triggers return an error.
            success = false;
            // Killing an already destroyed creature, or one without a card, does nothing and is
            // not an error.
            if (screature.Destroyed || !screature.HasCard)
            {
                return null;
            }

            // Make sure creature is still in a lane
            STeam steam = screature.Team;
            if (!steam.lanes.IsValidIdx(screature.lane))
            {
                // Player may have changed teams - do nothing
                return null;
            }

            success = true;

            // If carry-over would take it out of play - destroy
            banish |= screature.HasEffectFlag(CardEffectFlag.BanishOnKilled);

            // Banish or destroy?
            bool banishBecauseEphemeral = banish || screature.SCard.IsEphemeral;

            // Queue OnDeath events while creature is still in lane
            using var presentation = Presentation.Build(sgame, "GameSimulator.killCreature");
            // The player index is read while the creature is still in its lane.
            int spidx = screature.GetPlayerIdx(sgame);
            // Health is zeroed before the triggers run, so they see a dead creature.
            screature.TemporaryHealth = 0;
            screature.BaseHealth = 0;

            // LeavePlay always fires. Death is added only when the creature is not banished.
            TriggerSet deathTrigger = new TriggerSet(Trigger.LeavePlay);
            if (!banish)
            {
                deathTrigger |= Trigger.Death;
            }


            string msg = SAbilities.TriggerAbilities(new SActivationContext(sgame, screature, deathTrigger, screature));
            if (msg != null)
            {
                return "invalid OnDeath action: " + msg;
            }

            // Do this after all the triggers - sometimes death triggers are where the creature removes itself from play (phase outs)
            int lane = screature.Lane;
            steam.RemoveCreatureFromLane(screature);

            if (sgame.IsPresentation)
            {
                IID creatureIid = screature.Iid;
                IID laneIid = steam.GetLaneEntity(lane).Iid;

                // Block on the lane Property channel so that modifications to the lane's summoning sickness animate properly
                presentation.Block(laneIid, PresentationChannel.Property);

                // Block on the Position channel so that nothing else can move the card around
                presentation.Block(screature.SCard.Iid, PresentationChannel.Position);

                presentation.Sequence(creatureIid, PresentationChannel.Position | PresentationChannel.Property, default(float), default(float), delegate ()
                {
                    // TryGetObject is used because the scene creature may already be gone when
                    // this runs.
                    Creature creature = SceneSingleton<GameController>.Instance.TryGetObject<Creature>(creatureIid);
                    if (creature != null)
                    {
                        creature.SetState(Creature.State.Dying);
                        creature.Controller.RemoveCreatureFromLane(creature);

                        if (creature.Card != null && !string.IsNullOrEmpty(creature.CardData.DeathFx))
                        {
                            FxParams fxParams = new FxParams(creature, creature);
                            FxRoot.PlayFromResource(
                                creature.CardData.DeathFx,
                                fxParams
                            );
                        }
                    }
                });
            }

            if (banishBecauseEphemeral)
            {
                // Creature will be removed from play by program, but the death and leave trigger abilities should be allowed to fire
                // and the rug shouldn't be pulled out from under them when creature is not in play.  Give the creature one more
                // turn before removing it.

                screature.IsMarkedForBanish = true;
                sgame.Schedule(TriggerQueueNode.Type.FinalizeDeathRemoveFromPlay, new SActivationContext(sgame, screature, TriggerSet.None, NullSEntity.Instance));
            }
            else
            {
                screature.IsMarkedForDeath = true;
                sgame.Schedule(TriggerQueueNode.Type.FinalizeDeath, new SActivationContext(sgame, screature, TriggerSet.None, NullSEntity.Instance));
            }

            ScenarioScript.FireEvent(GameScriptContext.Death(sgame, screature, presentation));

            // Only a real death that happens during another player's turn sets the owner's flag.
            if (!banish)
            {
                SPlayer sPlayerOfCreatureThatDied = sgame.GetPlayer(spidx);
                if (!sPlayerOfCreatureThatDied.IsCurrentTurn)
                {
                    sPlayerOfCreatureThatDied.HasCreaturedKilledDuringOpponentsTurn = true;
                }
            }

            return null;
        }
    }
}
