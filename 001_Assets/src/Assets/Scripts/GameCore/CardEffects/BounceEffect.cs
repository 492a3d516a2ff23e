/*
 * Moves creatures, lane enchantments, player modifiers and cards out of their current zone and
 * into their owner's hand or library. Activate and CanTarget both go through InternalActivate,
 * which hands each target to a bounce method for its type; the perform flag decides whether game
 * state changes or the same checks only run as a dry run. All bounce methods share one
 * ActivationResult passed by ref, so flags and errors from one target carry into the next. Removal
 * from play, hand or graveyard comes first, then sendCardToDestination picks the hand or library
 * path, and LeavePlay abilities fire last. In a presentation game each step also queues an
 * animation that replays the change on the client objects.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
    public class BounceEffect : CardEffect
    {
        /// <summary>
        /// Where a bounced card ends up; every destination belongs to the card's owner, looked up
        /// through scard.owner, not to the player who controls it in play.
        /// </summary>
        public enum Destination
        {
            ToOwnersHand = 0,
            ShuffledIntoOwnersLibrary = 1,
            TopOfOwnersLibrary = 2,
            BottomOfOwnersLibrary = 3
        }

        private enum CardSource
        {
            None,
            Hand,
            Graveyard
        }

        private readonly Destination destination;
        /// <summary>
        /// Passed only to the library's AddCardToTop, so only TopOfOwnersLibrary uses it.
        /// </summary>
        private readonly int offset;

        public BounceEffect(Destination destination, int offset = 0)
        {
            this.destination = destination;
            this.offset = offset;
        }

        /// <summary>
        /// Accepts targets of any relation that are creatures, lane enchantments or cards.
        /// </summary>
        public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | new TargetFlagSet(TargetFlag.Creature, TargetFlag.LaneEnchantment, TargetFlag.Card);

        /// <summary>
        /// Runs the whole bounce as a dry run and accepts the targets whenever no error was
        /// recorded, so a result flagged only CantTarget, Destroyed or NoTargets still returns
        /// true.
        /// </summary>
        public override bool CanTarget(SActivationContext context, SCardAbility ability, int effectIndex, bool evaluateForTriggerScheduling)
        {
            return InternalActivate(ref context, ability, effectIndex, false).Error == null;
        }

        /// <summary>
        /// Starts as NoTargets, and each target that reaches a destination clears that flag, so an
        /// empty target list returns NoTargets with no error. An unhandled target type ends the
        /// loop at once with an error; errors from the per-type methods do not end it and stay in
        /// the shared result.
        /// </summary>
        private ActivationResult InternalActivate(ref SActivationContext context, SCardAbility ability, int effectIndex, bool perform)
        {
            var result = new ActivationResult(ActivationResultType.NoTargets, null);
            InitializeActivationResultStealth(ref result, context.sactor, ability);

            foreach (var starget in context.GetTargets())
            {
                switch (starget.ActionTargetType)
                {
                    case ActionTarget.Type.Creature:
                        bounceCreature(ref context, starget as SCreature, destination, ability, effectIndex, perform,
                            ref result);
                        break;
                    case ActionTarget.Type.LaneEnchantment:
                        bounceLaneEnchantment(ref context, starget as SLaneEnchantment, destination, ability, effectIndex, perform,
                            ref result);
                        break;
                    case ActionTarget.Type.PlayerModifier:
                        bounceArtifact(ref context, starget as SPlayerModifier, destination, ability, effectIndex, perform,
                            ref result);
                        break;
                    case ActionTarget.Type.Card:
                        bounceCard(ref context, starget as SCard, destination, ability, effectIndex, perform, ref result);
                        break;
                    default:
                        result.SetError("BounceEffect - unhandled target type");
                        return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Bounces one entity outside any ability. It builds a one-off effect and a context with no
        /// triggers, then performs with a null ability and effect index -1, so no secondary effect
        /// runs and the graveyard target-flag check is skipped. Returns null on success or the
        /// error text.
        /// </summary>
        public static string BounceCard(SGame sgame, SPlayer splayer, ISEntity target, Destination destination, int offset = 0)
        {
            var e = new BounceEffect(destination, offset);
            var context = new SActivationContext(sgame, splayer, TriggerSet.None, target);
            var result = e.InternalActivate(ref context, null, -1, true);
            return result.Error;
        }

        private void bounceCreature(ref SActivationContext context, SCreature screature, Destination destination, SCardAbility ability, int effectIndex,
            bool perform, ref ActivationResult result)
        {
            // Null here means the target reported the Creature type but the cast to SCreature
            // failed.
            if (screature == null)
            {
                result.SetError("BounceEffect - error casting creature");
                return;
            }
            
            // try to bounce the card
            var scard = screature.SCard;
            if (scard == null)
            {
                result.SetError("BounceEffect: creature missing scard");
                return;
            }

            // A creature already destroyed is left alone and reported as Destroyed rather than as
            // an error.
            if (screature.Destroyed)
            {
                if (context.sgame.IsPresentation)
                    XDebug.Log("BounceEffect failed to activate on {0} because creature is destroyed ({1}).", screature,
                        screature.Destroyed);
                result.Destroyed = true;
                return;
            }
            // The reveal step runs before the ephemeral check, so ephemeral creatures go through
            // it as well.
            TryRevealStealthAndPresent(ref result, context.sgame, context.sactor, context.STarget, perform: perform);

            // Ephemeral creatures are killed instead of moved, and the result reports Destroyed.
            if (screature.IsEphemeral)
            {
                if (perform)
                {
                    GameSimulator.KillCreature(context.sgame, screature);
                }
                result.Destroyed = true;
                return;
            }

            SPlayer powner = context.sgame.players[scard.owner];
            SPlayer prestingPlayer = context.sgame.players[screature.GetPlayerIdx(context.sgame)];
            // Built before the creature leaves play, with the creature as both actor and target,
            // so its LeavePlay abilities can fire once the card has reached its destination.
            SActivationContext newcontext = new SActivationContext(context.sgame, screature, Trigger.LeavePlay, screature, null);
            if (perform)
            {
                // remove the creature from play
                if (!screature.ReturnFromPlay(context))
                {
                    // If ReturnFromPlay reports false, the bounce stops before the card is moved
                    // and no LeavePlay triggers fire.
                    result.SetError(
                        "bounceCreature failed to remove creature from play");
                    return;
                }
            }

            // Runs in dry runs too; sendToLibrary checks the owner even then, so CanTarget sees
            // that error.
            sendCardToDestination(ref context, scard, destination, ability, effectIndex, perform, ref result);
            // An error while sending skips the LeavePlay triggers for this creature.
            if (result.Error != null)
            {
                return;
            }

            if (perform)
            {
                // Triggers fire only after the card is in its new zone.
                SAbilities.TriggerAbilities(newcontext);
            }
        }

        private void bounceLaneEnchantment(ref SActivationContext context, SLaneEnchantment slaneEnchantment, Destination detistination,
            SCardAbility ability, int effectIndex, bool perform,
            ref ActivationResult result)
        {
            if (slaneEnchantment == null)
            {
                result.SetError("BounceEffect - error casting lane enchantment");
                return;
            }
            
            // try to bounce the card
            var scard = slaneEnchantment.SCard;
            if (scard == null)
            {
                result.SetError("BounceEffect: lane enchantment missing scard");
                return;
            }

            // Finds the player controlling the enchantment and checks its Lane against that team's
            // lanes. A missing player gives the same error as a bad lane.
            SPlayer powner = context.sgame.GetPlayer(slaneEnchantment.GetPlayerIdx(context.sgame));
            if (XDebug.Verify(powner != null))
            {
                SLanes lanes = powner.Team.lanes;
                if (!lanes.IsValidIdx(slaneEnchantment.Lane))
                {
                    result.SetError("BounceEffect: invalid lane enchantment lane");
                    return;
                }
            }
            else
            {
                result.SetError("BounceEffect: invalid lane enchantment lane");
                return;
            }
            TryRevealStealthAndPresent(ref result, context.sgame, context.sactor, context.STarget, perform: perform);

            // destroy ephemeral card
            if (slaneEnchantment.IsEphemeral)
            {
                // Ephemeral enchantments are destroyed instead of moved and reported as Success,
                // whereas ephemeral creatures report Destroyed.
                if (perform)
                {
                    GameSimulator.DestroyEnchantment(context.sgame, slaneEnchantment);
                }
                result.Success = true;
                return;
            }

            SPlayer scardOwner = context.sgame.players[scard.owner];
            SPlayer prestingPlayer = context.sgame.players[slaneEnchantment.GetPlayerIdx(context.sgame)];
            // As with creatures, the LeavePlay context is made before removal and fired after the
            // card has been sent on.
            SActivationContext newcontext = new SActivationContext(context.sgame, slaneEnchantment, Trigger.LeavePlay, slaneEnchantment, null);
            if (perform)
            {
                // remove the enchantment from play
                if (!slaneEnchantment.ReturnFromPlay(context))
                {
                    result.SetError(
                        "bounceLaneEnchantment failed to remove enchantment from play");
                    return;
                }
            }

            sendCardToDestination(ref context, scard, destination, ability, effectIndex, perform, ref result);
            if (perform)
            {
                SAbilities.TriggerAbilities(newcontext);
            }
        }

        private void bounceArtifact(ref SActivationContext context, SPlayerModifier sartifact, Destination detistination,
            SCardAbility ability, int effectIndex, bool perform,
            ref ActivationResult result)
        {
            if (sartifact == null)
            {
                result.SetError("BounceEffect - error casting player modifier");
                return;
            }

            // try to bounce the card
            var scard = sartifact.SCard;
            if (scard == null)
            {
                result.SetError("BounceEffect: artifact missing scard");
                return;
            }

            SPlayer powner = context.sgame.GetPlayer(sartifact.GetPlayerIdx(context.sgame));
            // A missing player, or a slot index at or beyond the owner's PlayerModifiersMax, is
            // rejected before anything is revealed or moved.
            if (!XDebug.Verify(powner != null) || sartifact.SlotIndex >= powner.PlayerModifiersMax)
            {
                result.SetError("BounceEffect: invalid artifact slot");
                return;
            }
            TryRevealStealthAndPresent(ref result, context.sgame, context.sactor, context.STarget, perform: perform);

            // destroy ephemeral card
            if (sartifact.IsEphemeral)
            {
                if (perform)
                {
                    // Ephemeral modifiers are destroyed rather than moved and reported as Success.
                    GameSimulator.DestroyPlayerModifier(context.sgame, sartifact);
                }
                result.Success = true;
                return;
            }

            SPlayer prestingPlayer = context.sgame.players[scard.owner];
            // LeavePlay context with the modifier as actor and target, fired after the card has
            // been sent to its destination.
            SActivationContext newcontext = new SActivationContext(context.sgame, sartifact, Trigger.LeavePlay, sartifact, null);
            if (perform)
            {
                // remove the artifact from play
                if (!sartifact.ReturnFromPlay(context))
                {
                    result.SetError(
                        "BounceEffect failed to remove artifact from play");
                    return;
                }
            }

            sendCardToDestination(ref context, scard, destination, ability, effectIndex, perform, ref result);
            if (perform)
            {
                SAbilities.TriggerAbilities(newcontext);
            }
        }

        /// <summary>
        /// Handles cards that are not in play, found in hand or graveyard. removeCardFromSource
        /// runs first, and only when it sets Success does the card go on to its destination.
        /// </summary>
        private void bounceCard(ref SActivationContext context, SCard scard, Destination destination,
            SCardAbility ability, int effectIndex, bool perform, ref ActivationResult result)
        {
            if (scard == null)
            {
                result.SetError("BounceEffect - error casting card");
                return;
            }
            
            // if this is an event, a burn card will refuse this return effect
            // Only continue to bounce the card if it is not a burn card played during CastSpell
            if (context.triggers.HasAny(Trigger.CastSpell) && scard.BanishAfterUse)
            {
                // Flagged as CantTarget rather than as an error, so CanTarget still returns true
                // and any other targets are still processed.
                result.CantTarget = true;
                return;
            }

            removeCardFromSource(ref context, scard, ability, effectIndex, perform, ref result);
            // Destroyed and CantTarget outcomes do not set Success, so such a card is not sent
            // anywhere.
            if (!result.Success)
            {
                return;
            }

            sendCardToDestination(ref context, scard, destination, ability, effectIndex, perform, ref result);
        }

        private void removeCardFromSource(ref SActivationContext context, SCard scard, SCardAbility ability, int effectIndex, bool perform, ref ActivationResult result)
        {
            // A card whose Iid no longer resolves to a game entity has left the game and is
            // reported as Destroyed.
            if (context.sgame.GetEntity(scard.Iid) == null)
            {
                result.Destroyed = true;
                return;
            }

            if (!scard.CanBeBounced)
            {
                result.CantTarget = true;
                return;
            }

            SPlayer sowner = context.sgame.GetPlayer(scard.owner);
            if (sowner == null)
            {
                result.SetError("simulate BounceEffect: invalid card owner");
                return;
            }

            // When the ability targets graveyard cards, the card must be in its owner's graveyard.
            // Otherwise hand is tried before graveyard, and a card found in neither is removed
            // from nowhere but still marked Success.
            if (ability != null && ability.Data != null && ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInGraveyard | TargetFlag.InGraveyard))
            {
                if (!sowner.graveyard.Contains(scard))
                {
                    result.SetError("simulate BounceEffect: card not in graveyard");
                    return;
                }
                removeFromGraveyard(ref context, ref ability, scard, sowner, perform, ref result);
            }
            else if (sowner.hand.Contains(scard))
            {
                removeFromHand(ref context, ref ability, scard, sowner, perform, ref result);
            }
            else if (sowner.graveyard.Contains(scard))
            {
                removeFromGraveyard(ref context, ref ability, scard, sowner, perform, ref result);
            }

            result.Success = true;
        }

        private void removeFromGraveyard(ref SActivationContext context, ref SCardAbility ability, SCard scard, SPlayer sowner,
            bool perform, ref ActivationResult result)
        {
            TryRevealStealthAndPresent(ref result, context.sgame, context.sactor, context.STarget, perform: perform);

            if (perform)
            {
                sowner.graveyard.Remove(context.sgame, scard);
                // The values the animation needs are copied into locals, so the queued callback
                // uses them as they are at this point instead of reading the simulated card.
                if (context.sgame.IsPresentation)
                {
                    var scardIid = scard.Iid;
                    var ownerIndex = scard.owner;
                    var revealed = scard.revealed;
                    var revealedStealth = scard.revealedStealth;
                    using (var updates = Presentation.Build(context.sgame, "BounceEffect.RemoveFromSource"))
                    {
                        // The move on the card's Position channel lasts DrawZoomStart from the
                        // game's UI data.
                        var animationLength =
                            GlobalSingleton<GameDatabase>.Instance.uiData.DrawZoomStart;
                        updates.Sequence(scardIid, PresentationChannel.Position, 0, animationLength, () =>
                        {
                            var player = GameController.GetPlayer(ownerIndex);
                            if (XDebug.Verify(player != null))
                            {
                                var card = GameController.Instance.TryGetObject<Card>(scardIid);
                                if (XDebug.Verify(card != null))
                                {
                                    // Takes the client card out of the graveyard view and applies
                                    // the reveal state captured above.
                                    player.Graveyard.TryRemove(card);
                                    card.SetReveal(revealed, revealedStealth, true);
                                }
                            }
                        });
                    }
                }
            }

            result.Success = true;
        }
        
        private void removeFromHand(ref SActivationContext context, ref SCardAbility ability, SCard scard, SPlayer sowner, bool perform,
            ref ActivationResult result)
        {
            TryRevealStealthAndPresent(ref result, context.sgame, context.sactor, context.STarget, perform: perform);

            if (perform)
            {
                sowner.TryRemoveCardFromHand(scard);
                if (context.sgame.IsPresentation)
                {
                    var scardIid = scard.Iid;
                    var ownerIndex = scard.owner;
                    var revealed = scard.revealed;
                    var revealedStealth = scard.revealedStealth;
                    using (var updates = Presentation.Build(context.sgame, "BounceEffect.RemoveFromSource"))
                    {
                        var animationLength =
                            GlobalSingleton<GameDatabase>.Instance.uiData.DrawZoomStart;
                        updates.Sequence(scardIid, PresentationChannel.Position, 0, animationLength, () =>
                        {
                            var player = GameController.GetPlayer(ownerIndex);
                            if (XDebug.Verify(player != null))
                            {
                                var card = GameController.Instance.TryGetObject<Card>(scardIid);
                                if (XDebug.Verify(card != null))
                                {
                                    // Same as the graveyard path, except the client card is taken
                                    // out of the hand view.
                                    player.Hand.TryRemove(card);
                                    card.SetReveal(revealed, revealedStealth, false);
                                }
                            }
                        });
                    }
                }
            }

            result.Success = true;
        }

        private void sendCardToDestination(ref SActivationContext context, SCard scard, Destination destination, SCardAbility ability, int effectIndex,
            bool perform, ref ActivationResult result)
        {
            if (scard == null)
            {
                result.SetError("BounceEffect.SendToDestination() scard was null");
                return;
            }

            switch (destination)
            {
                case Destination.ToOwnersHand:
                    sendToHand(ref context, scard, ability, effectIndex, perform, ref result);
                    break;
                case Destination.TopOfOwnersLibrary:
                case Destination.BottomOfOwnersLibrary:
                case Destination.ShuffledIntoOwnersLibrary:
                    sendToLibrary(ref context, scard, destination, ability, effectIndex, perform, ref result);
                    break;
                default:
                    string estring = string.Format("Unhandled bounce destination: {0}", destination);
                    result.SetError(estring);
                    break;
            }
        }

        private void sendToHand(ref SActivationContext context, SCard scard, SCardAbility ability, int effectIndex,
            bool perform,
            ref ActivationResult result)
        {
            // The owner lookup and every change happen only when performing; a dry run always ends
            // with NoTargets cleared and Success set.
            if (perform)
            {
                SPlayer sowner = context.sgame.GetPlayer(scard.owner);
                if (sowner == null)
                {
                    result.SetError("BounceEffect.sendToHand() null owner");
                    return;
                }

                // An ephemeral card is removed from the game's entities instead of joining the
                // hand, and its client card is banished.
                if (scard.IsEphemeral)
                {
                    context.sgame.RemoveEntity(scard.Iid);
                }
                else
                {
                    sowner.AddCardToHand(scard);
                }
                if (context.sgame.IsPresentation)
                {
                    var scardIid = scard.Iid;
                    var ownerIndex = scard.owner;
                    var revealed = scard.revealed;
                    var revealedStealth = scard.revealedStealth;
                    var isEphemeral = scard.IsEphemeral;
                    using (Presentation updates = Presentation.Build(context.sgame, "BounceEffect.sendToHand"))
                    {
                        var animationLength =
                            GlobalSingleton<GameDatabase>.Instance.uiData.BoardToHandTime;
                        updates.Sequence(scardIid, PresentationChannel.Position, 0, animationLength, () =>
                        {
                            var player = GameController.GetPlayer(ownerIndex);
                            if (XDebug.Verify(player != null))
                            {
                                var card = GameController.Instance.TryGetObject<Card>(scardIid);
                                if (XDebug.Verify(card != null))
                                {
                                    card.SetReveal(revealed, revealedStealth, true);
                                    // The client card is also taken out of the graveyard view,
                                    // which covers cards bounced from the graveyard.
                                    player.Graveyard.TryRemove(card);
                                    if (isEphemeral)
                                    {
                                        card.BanishFromGame();
                                    }
                                    else
                                    {
                                        player.Hand.PutCardInHand(card, animationLength);
                                    }
                                }
                            }
                        });
                    }
                }

                // The secondary effect sees the bounced card as its target under an AddCardToHand
                // trigger and starts from the caller's ValueStore.
                var newcontext = new SActivationContext(context.sgame, context.sactor, Trigger.AddCardToHand,
                    scard, context.ValueStore);
                if (ability != null && ability.Data != null)
                {
                    // An error from the secondary effect ends the call before the value store is
                    // copied back and before AddCardToHand abilities fire. Otherwise its stealth
                    // flags are merged into this result.
                    var secondaryResult = ApplySecondaryEffect(this, ref newcontext, ability, effectIndex);
                    if (secondaryResult.Error != null)
                    {
                        result.SetError(secondaryResult.Error);
                        return;
                    }

                    MergeStealthActivationResult(ref result, secondaryResult.Type);
                }
                
                // Copies the value store back so that values written by the secondary effect reach
                // the caller's context.
                context.ValueStore = newcontext.ValueStore;
                // The bounced card itself is the actor for AddCardToHand abilities, with no
                // target.
                SAbilities.TriggerAbilities(
                    new SActivationContext(context.sgame, scard, Trigger.AddCardToHand, NullSEntity.Instance));
            }

            result.NoTargets = false;
            result.Success = true;
        }

        private void sendToLibrary(ref SActivationContext context, SCard scard, Destination destination, SCardAbility ability, int effectIndex,
            bool perform, ref ActivationResult result)
        {
            // The owner is checked in dry runs too, so CanTarget fails for a card without a valid
            // owner.
            SPlayer sowner = context.sgame.GetPlayer(scard.owner);
            if (sowner == null)
            {
                result.SetError("BounceEffect.sendToLibrary() null owner");
                return;
            }

            if (perform)
            {
                // Ephemeral cards are never placed in the library; RemoveEntity below runs for
                // both kinds of card.
                if (!scard.IsEphemeral)
                {
                    switch (destination)
                    {
                        case Destination.TopOfOwnersLibrary:
                            // Only the top placement takes the revealed state and offset. Bottom
                            // placement takes neither, and shuffled placement draws on the game's
                            // rng.
                            sowner.library.AddCardToTop(scard, scard.revealed, offset);
                            break;
                        case Destination.BottomOfOwnersLibrary:
                            sowner.library.AddCardToBottom(scard);
                            break;
                        case Destination.ShuffledIntoOwnersLibrary:
                            sowner.library.AddCardShuffled(context.sgame.rng, scard);
                            break;
                    }
                }


                context.sgame.RemoveEntity(scard.Iid);
                if (context.sgame.IsPresentation)
                {
                    var scardIid = scard.Iid;
                    var libraryIid = sowner.Iid;
                    var ownerIndex = scard.owner;
                    // banish and addcount are opposites: an ephemeral card is banished by the
                    // animation with addcount false, and any other card passes addcount true.
                    var banish = scard.IsEphemeral;
                    var addcount = !banish;
                    
                    // run individual card layer animation
                    using (Presentation updates = Presentation.Build(context.sgame, "BounceEffect.sendToLibrary"))
                    {
                        var animationLength =
                            GlobalSingleton<GameDatabase>.Instance.uiData.BoardToLibraryTime;
                        
                        // Sequence for card
                        PresentationNode pnode = null;
                        // pnode is declared before the call so the callback can refer to the node
                        // that Sequence returns. When the client player or card is missing, or the
                        // destination is unknown, the callback marks the node released itself;
                        // otherwise the node is handed to the library animation.
                        pnode = updates.Sequence(scardIid, PresentationChannel.Position, 0,
                            animationLength + 0.1f, false,
                            () =>
                            {
                                var player = GameController.GetPlayer(ownerIndex);
                                if (!XDebug.Verify(player != null))
                                {
                                    pnode.released = true;
                                    return;
                                }

                                var card = GameController.Instance.TryGetObject<Card>(scardIid);
                                if (!XDebug.Verify(card != null))
                                {
                                    pnode.released = true;
                                    return;
                                }

                                card.ShowTooltips(false);

                                // The card is pulled from both the hand and graveyard views
                                // because this method is not told which zone it came from.
                                player.Hand.TryRemove(card);
                                player.Graveyard.TryRemove(card);
                                switch (destination)
                                {
                                    case Destination.ShuffledIntoOwnersLibrary:
                                        player.Library.AnimateAddCardShuffled(card,
                                            animationLength, addcount, banish,
                                            pnode);
                                        break;
                                    case Destination.TopOfOwnersLibrary:
                                        player.Library.AnimateAddCardTop(card, animationLength, addcount, banish,
                                            pnode);
                                        break;
                                    case Destination.BottomOfOwnersLibrary:
                                        player.Library.AnimateAddCardBottom(card, animationLength,
                                            addcount, banish, pnode);
                                        break;
                                    default:
                                        pnode.released = true;
                                        break;
                                }
                            });

                        // sequence for library
                        if (destination == Destination.ShuffledIntoOwnersLibrary)
                        {
                            // A shuffled destination also queues a shuffle animation on the
                            // library channel, keyed by the owner's Iid.
                            var shuffleLength =
                                GlobalSingleton<GameDatabase>.Instance.uiData.LibraryShuffleAnimLength;
                            updates.Sequence(libraryIid, PresentationChannel.Library, 0, shuffleLength, () =>
                            {
                                var player = GameController.GetPlayer(ownerIndex);
                                if (XDebug.Verify(player != null))
                                {
                                    player.Library.AnimateShuffle();
                                }
                            });
                        }

                        // Presents the owner's known library list after the card and shuffle
                        // sequences have been queued.
                        Library.PresentKnownList(updates, sowner, 0);
                    }
                }
                else
                {
                    // Outside presentation, a game being populated on reload records the card as
                    // tracked in its owner's library zone instead of animating it.
                    if (context.sgame.IsPopulateOnReload)
                    {
                        GameController.TrackCard(scard.owner, sowner.Index, scard.Iid, scard.CardGuid, scard.BurnState, scard.Flags, scard.revealedStealth, CardTracker.TrackedZone.Library);
                    }
                }
            }

            result.NoTargets = false;
            result.Success = true;
        }

        public override ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex)
        {
            // Same path as CanTarget, but with perform set so that state changes and animations
            // happen.
            return InternalActivate(ref context, ability, effectIndex, true);
        }
    }
}
