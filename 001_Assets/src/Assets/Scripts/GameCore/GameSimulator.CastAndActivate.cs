/*
 * Validates and applies the player actions that cast artifacts, spells and items, or that activate
 * abilities on creatures, artifacts, brands, powers and pending triggered abilities. Each method
 * returns an error string on rejection and null on success. Most paths check the acting player,
 * the actor and the resolved targets before touching state. After that they move cards, pay costs
 * through an SActivationContext and trigger abilities. When the presentation is active, they also
 * queue delayed UI delegates that work from locally captured values. The cast paths then run
 * ProcessTriggerQueue and call cancelSoftEndTurn.
 */
using BrisaTec.Util;
using UnityEngine;
using System;
using System.Collections.Generic;
namespace BrisaTec.Ccg
{
	public partial class GameSimulator
	{
		/// <summary>
		/// Validation runs in a fixed order: player, card, artifact type, in hand, affordable, then
		/// exactly one resolved target. That target must be a player modifier slot owned by the
		/// caster. After that the card leaves the hand and its PlayCard abilities fire before the
		/// slot is filled. If the slot is occupied, a matching stacking artifact wraps the old one.
		/// Otherwise the old modifier is destroyed and the artifact goes to the first open slot.
		/// </summary>
		private static string ApplyCastArtifactCommon(SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction)
		{
			if (splayer == null)
			{
				return "invalid CastArtifact action: invalid acting player";
			}
			SCard card = GetTargetCard(splayer, action.actor, true);
			if (card == null)
			{
				return "invalid CastArtifact action: invalid card";
			}
			if (card.CardData.type != CardType.Artifact)
			{
				return "invalid CastArtifact action: card is not a spell";
			}
			if (splayer.GetIndexInHand(card) < 0)
			{
				XDebug.Log<string, DBID>("Error: invalid CastArtifact action: card [{0}] is not in hand. GameId={1}", card.Name, sgame.GameId);
				return "invalid CastArtifact action: card is not in hand";
			}
			if (!splayer.CanPayCastingCost(card))
			{
				return "invalid CastArtifact action: cannot cast card";
			}
			ISEntity[] entitiesFromActionTargets = GetEntitiesFromActionTargets(sgame, action.targets);
			if (entitiesFromActionTargets == null)
			{
				return "invalid CastArtifact action: couldn't resolve target";
			}
			if (entitiesFromActionTargets.Length != 1)
			{
				return "invalid CastArtifact action: expected single target";
			}
			SPlayerModifierSlot sPlayerModifierSlot = entitiesFromActionTargets[0] as SPlayerModifierSlot;
			if (sPlayerModifierSlot == null)
			{
				return "invalid CastArtifact action: expected player modifier slot target";
			}
			// Ownership is compared by player index, so a slot belonging to any other player is
			// rejected even if it resolved.
			if (sPlayerModifierSlot.GetPlayerIdx(sgame) != splayer.GetPlayerIdx(sgame))
			{
				return "invalid CastArtifact action: target slot not owned by casting player";
			}
			int slotIndex = sPlayerModifierSlot.SlotIndex;
			// The steps run in this order: the card leaves the hand, is revealed, pays its cost
			// into the context, and then its PlayCard abilities are triggered. All of this happens
			// before the slot contents are examined below.
			splayer.TryRemoveCardFromHand(card);
			card.RevealCardFaceToAllAndStealthToTeam(sgame);
			SActivationContext activationContext = new SActivationContext(sgame, card, Trigger.PlayCard, entitiesFromActionTargets);
			splayer.PayCastingCost(card, ref activationContext);
			SAbilities.TriggerAbilities(activationContext);
			// The current occupant of the targeted slot is read only after the PlayCard abilities
			// have been triggered.
			SPlayerModifier playerModifier = splayer.GetPlayerModifier(slotIndex);
			bool isStacking = false;
			bool stealth = false;
			SPlayerModifier sPlayerModifier = null;
			List<SPlayerModifier.PlayerModifierToDestroy> playerModifiersToDestroy = null;
			if (playerModifier != null)
			{
				SAbilities abilities = playerModifier.Abilities;
				CardEffectFlagSet effectFlags = abilities.GetEffectFlags(playerModifier.CardData);
				// Stacking needs both the StackingArtifact flag on the existing modifier and
				// identical CardData. For example, casting a second copy of a stacking artifact
				// into its slot stacks. A different artifact, or a copy without the flag, falls
				// through to replacement.
				isStacking = (effectFlags.HasFlags(CardEffectFlag.StackingArtifact) && playerModifier != null && playerModifier.CardData == card.CardData);
				if (isStacking)
				{
					// The new modifier keeps the old one as its SubEntity and copies its
					// HasAction. The slot entry is cleared before SetPlayerModifier, so the old
					// modifier survives only inside the new one.
					sPlayerModifier = new SPlayerModifier(sgame, card, slotIndex);
					sPlayerModifier.SubEntity = playerModifier;
					splayer.PlayerModifiers[slotIndex] = null;
					sPlayerModifier.HasAction = playerModifier.HasAction;
					splayer.SetPlayerModifier(sgame, sPlayerModifier, slotIndex);
				}
				else
				{
					// The destroy is simulated as stealth for any occupant whose action target
					// type is not PlayerModifier.
					if (playerModifier.ActionTargetType != ActionTarget.Type.PlayerModifier)
					{
						stealth = true;
					}
					// The simulated destroy fills playerModifiersToDestroy, which the presentation
					// later replays. Any error string it returns aborts the cast.
					string text = SimulateDestroyPlayerModifier(sgame, playerModifier, stealth, true, ref playerModifiersToDestroy);
					if (text != null)
					{
						return text;
					}
					// After a replacement, slotIndex is reassigned to the first open slot, which
					// need not be the slot the player targeted.
					slotIndex = splayer.GetOpenPlayerModifierSlotIndex();
					if (!XDebug.Verify(slotIndex >= 0))
					{
						return "Failed to find empty modifier slot";
					}
				}
			}
			// This branch handles both the empty-slot case and the replacement case; only the
			// stacking branch has already installed a modifier.
			if (sPlayerModifier == null)
			{
				sPlayerModifier = new SPlayerModifier(sgame, card, slotIndex);
				splayer.SetPlayerModifier(sgame, sPlayerModifier, slotIndex);
			}
			// Everything the delegate needs is copied into locals here, including cloned mana
			// arrays. This way the UI replays the values as they are now, even if the simulation
			// changes them before the delegate runs.
			if (sgame.IsPresentation && presentation.IsActive)
			{
				IID cardIid = card.Iid;
				int playerIndex = splayer.Index;
				uint revealed = card.revealed;
				uint revealedStealth = card.revealedStealth;
				int[] mana = splayer.mana.Clone() as int[];
				int[] manaTemporary = null;
				if (splayer.ManaTemporary != null)
				{
					manaTemporary = (int[])splayer.ManaTemporary.Clone();
				}
				// Example: if PlayCardAnimateTime is 0.5 and ShowCastArtifactTime is 1.0, a remote
				// cast lasts 1.0 + 0.5 * 2 = 2.0 seconds, and a local UI cast lasts 1.0 second.
				float animationTime = (isLocalUIAction ? 0f : GlobalSingleton<GameDatabase>.Instance.uiData.ShowCastArtifactTime) + GlobalSingleton<GameDatabase>.Instance.uiData.PlayCardAnimateTime * 2f;
				// The mana bar is blocked briefly so it updates with the cast. Only remote casts
				// also block the focus card channel, using the same uiData timings that make up
				// animationTime.
				presentation.Block(splayer.Iid, PresentationChannel.ManaBar, 0f, 0.1f);
				if (!isLocalUIAction)
				{
					presentation.Block(splayer.Iid, PresentationChannel.FocusCard, GlobalSingleton<GameDatabase>.Instance.uiData.PlayCardAnimateTime, GlobalSingleton<GameDatabase>.Instance.uiData.ShowCastArtifactTime);
				}
				presentation.Sequence(cardIid, PresentationChannel.All, 0f, animationTime, delegate
				{
					// Each lookup is wrapped in Verify, so a missing player or card object skips
					// the visual instead of throwing.
					if (XDebug.Verify(ListExtensions.IsValidIdx(SceneSingleton<GameController>.Instance.Players, playerIndex)))
					{
						Player player = GameController.GetPlayer(playerIndex);
						if (XDebug.Verify(player != null))
						{
							Card cardObject = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);
							if (XDebug.Verify(cardObject != null))
							{
								player.PayManaCost(mana, manaTemporary);
								cardObject.PrepareToCastOrBurn();
								player.Hand.Remove(cardObject);
								cardObject.SetReveal(revealed, revealedStealth, false);
								// The duration of the UI cast animation must equal animationTime
								// above, otherwise the verify fails.
								XDebug.Verify(animationTime == cardObject.CastArtifact(player, slotIndex, isLocalUIAction));
							}
						}
					}
				});
				presentation.UpdateTimeToCurrent();
				// Only the replacement path queues the destroy animation. It uses the list and
				// stealth flag produced by SimulateDestroyPlayerModifier.
				if (playerModifier != null && !isStacking)
				{
					PlayerModifier.SequenceDestroyPlayerModifier(sgame, playerIndex, playerModifiersToDestroy, stealth, presentation, true);
				}
				PlayerModifier.SequenceAddPlayerModifier(sPlayerModifier.Iid, cardIid, splayer, slotIndex, presentation);
				// The awaken effect plays only when the card data names a non-empty AwakenFx. The
				// new modifier object serves as both source and target of the effect.
				presentation.Sequence(sPlayerModifier.Iid, 0f, delegate
				{
					Card cardObject = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);
					PlayerModifier playerModifierObject = SceneSingleton<GameController>.Instance.GetObject<PlayerModifier>(sPlayerModifier.Iid);
					if (XDebug.Verify(cardObject != null) && XDebug.Verify(playerModifierObject != null) && !string.IsNullOrEmpty(cardObject.CardData.AwakenFx))
					{
						FxParams fxParams = new FxParams((FxEntity)(Entity)playerModifierObject, (FxEntity)(Entity)playerModifierObject);
						FxRoot.PlayFromResource(cardObject.CardData.AwakenFx, fxParams);
					}
				});
				presentation.UpdateTimeToCurrent();
			}
			else if (sgame.IsPopulateOnReload)
			{
				// During populate-on-reload without an active presentation, the card is tracked
				// directly as in play instead of being animated.
				GameController.TrackCard(card.owner, splayer.Index, card.Iid, card.CardGuid, card.BurnState, card.Flags, card.revealedStealth, CardTracker.TrackedZone.InPlay);
			}
			cancelSoftEndTurn(sgame, splayer, presentation);
			// If the trigger queue reports an error it is returned, and the scenario PlayCard
			// event is not fired.
			string result = ProcessTriggerQueue(sgame, false);
			if (result != null)
			{
				return result;
			}
			ScenarioScript.FireEvent(GameScriptContext.PlayCard(sgame, splayer, card, presentation));
			return null;
		}
		/// <summary>
		/// This is the normal in-turn entry point: the acting player comes from
		/// GetActingPlayerAndCheckTurn, and a null player rejects the action.
		/// </summary>
		private static string ApplyCastSpellAction(SGame sgame, GameAction action, Presentation presentation, bool isLocalUIAction)
		{
			SPlayer actingPlayerAndCheckTurn = GetActingPlayerAndCheckTurn(sgame, action);
			if (actingPlayerAndCheckTurn == null)
			{
				return "invalid CastSpell action: invalid acting player";
			}
			return ApplyCastSpellActionCommon(sgame, actingPlayerAndCheckTurn, action, presentation, isLocalUIAction);
		}
		/// <summary>
		/// The out-of-turn entry point takes the player from the caller and skips the turn check.
		/// All other validation happens in ApplyCastSpellActionCommon.
		/// </summary>
		public static string ApplyCastSpellOutOfTurn(SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction)
		{
			if (splayer == null)
			{
				return "invalid CastSpellOutOfTurn action: invalid acting player";
			}
			return ApplyCastSpellActionCommon(sgame, splayer, action, presentation, isLocalUIAction);
		}
		/// <summary>
		/// This method casts both spells and items. Every action target must resolve, which the
		/// length comparison checks. The card then triggers PlayCard together with its own cast
		/// trigger. Unlike artifacts, the card leaves the hand only after at least one ability
		/// activates without error. At the end it is either banished or sent to the graveyard.
		/// </summary>
		private static string ApplyCastSpellActionCommon(SGame sgame, SPlayer splayer, GameAction action, Presentation presentation, bool isLocalUIAction)
		{
			if (splayer == null)
			{
				return "invalid CastSpell action: invalid acting player";
			}
			SCard card = GetTargetCard(splayer, action.actor, true);
			if (card == null)
			{
				return "invalid CastSpell action: invalid card";
			}
			if (card.CardData.type != CardType.Spell && card.CardData.type != CardType.Item)
			{
				return "invalid CastSpell action: card is not a spell";
			}
			if (splayer.GetIndexInHand(card) < 0)
			{
				XDebug.Log<string, DBID>("Error: invalid CastSpell action: card [{0}] is not in hand. GameId={1}", card.Name, sgame.GameId);
				return "invalid CastSpell action: card is not in hand";
			}
			if (!splayer.CanPayCastingCost(card))
			{
				return "invalid CastSpell action: cannot cast card";
			}
			ISEntity[] entitiesFromActionTargets = GetEntitiesFromActionTargets(sgame, action.targets);
			if (entitiesFromActionTargets == null || entitiesFromActionTargets.Length != action.targets.Length)
			{
				return "invalid CastSpell action: couldn't resolve target";
			}
			// The card data must supply a cast trigger, which is combined with PlayCard into one
			// TriggerSet.
			if (!card.CardData.TryGetCastSpellOrItemTrigger(out var castTrigger))
			{
				return "invalid CastSpell action: cound't get trigger";
			}
			card.RevealCardFaceAll(sgame);
			TriggerSet triggerSet = new TriggerSet(Trigger.PlayCard, castTrigger);
			SActivationContext activationContext = new SActivationContext(sgame, card, triggerSet, entitiesFromActionTargets);
			CopyActionValueStoreToContext(action, ref activationContext);
			// A CastingChoice stored on the action takes priority. Otherwise a nonzero value0 is
			// used: for example, value0 = 2 with no stored key gives CastingChoice 2. A value0 of
			// 0 adds nothing.
			if (action.TryGetValue("CastingChoice", out int value))
			{
				activationContext.GetOrCreateValueStore()["CastingChoice"] = value;
			}
			else if (action.value0 != 0)
			{
				activationContext.GetOrCreateValueStore()["CastingChoice"] = (int)action.value0;
			}
			splayer.PayCastingCost(card, ref activationContext);
			int activeAbilityCount = 0;
			// TriggerAbilities reports through activeAbilityCount how many abilities fired. A cast
			// that activates none is rejected.
			string text = SAbilities.TriggerAbilities(activationContext, ref activeAbilityCount);
			if (text != null)
			{
				return "invalid CastSpell action: " + text;
			}
			if (activeAbilityCount == 0)
			{
				return "invalid CastSpell action: no abilities activated";
			}
			splayer.TryRemoveCardFromHand(card);
			cancelSoftEndTurn(sgame, splayer, presentation);
			if (presentation.IsActive)
			{
				presentation.DebugDesc = "ApplyCastSpellAction";
				int currentPlayer = splayer.Index;
				IID cardIid = card.Iid;
				CardData cardData = card.CardData;
				uint revealed = card.revealed;
				uint revealedStealth = card.revealedStealth;
				int[] mana = splayer.mana.Clone() as int[];
				int[] manaTemporary = null;
				if (splayer.ManaTemporary != null)
				{
					manaTemporary = (int[])splayer.ManaTemporary.Clone();
				}
				// Remote casts block the focus card channel for a fixed 0.6 and 1.3, instead of
				// the uiData timings the artifact path uses.
				if (!isLocalUIAction)
				{
					presentation.Block(splayer.Iid, PresentationChannel.FocusCard, 0.6f, 1.3f);
				}
				presentation.Block(splayer.Iid, PresentationChannel.ManaBar, 0f, 0.1f);
				float playCardAnimateTime = GlobalSingleton<GameDatabase>.Instance.uiData.PlayCardAnimateTime;
				// The delegate reapplies the captured CardData before paying mana, removing the
				// card from the hand and restoring the captured reveal masks.
				presentation.Sequence(cardIid, PresentationChannel.Position, 0f, playCardAnimateTime, delegate
				{
					Player player = GameController.GetPlayer(currentPlayer);
					Card cardObject = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);
					if (XDebug.Verify(player != null && cardObject != null))
					{
						cardObject.SetData(cardData);
						player.PayManaCost(mana, manaTemporary);
						cardObject.PrepareToCastOrBurn();
						player.Hand.Remove(cardObject);
						cardObject.SetReveal(revealed, revealedStealth, desired: false);
						cardObject.CastSpell(player, entitiesFromActionTargets, isLocalUIAction);
					}
				});
				presentation.UpdateTimeToCurrent();
			}
			text = ProcessTriggerQueue(sgame, false);
			if (text != null)
			{
				return text;
			}
			// Child presentations are merged after the trigger queue, before the disposal
			// animations are queued.
			presentation.MergeChildren();
			// Disposal happens only if the card still exists in the game and has no valid parent.
			// A card that was removed or given a parent during resolution is left where it is.
			if (sgame.GetEntity(card.Iid) != null && !card.ParentEntityIid.IsValid)
			{
				// Banish-after-use and ephemeral cards are banished and then removed from the game
				// entirely. All other cards go to the graveyard.
				if (card.BanishAfterUse || card.IsEphemeral)
				{
					if (presentation.IsActive)
					{
						int playerIndex = splayer.Index;
						GUID scardGuid = card.Guid;
						IID scardIid = card.Iid;
						int owner = card.owner;
						BurnState scardBurnState = card.BurnState;
						CardFlags scardFlags = card.Flags;
						uint scardRevealed = card.revealedStealth;
						float cardBanishTime = GlobalSingleton<GameDatabase>.Instance.uiData.CardBanishTime;
						presentation.Sequence(card.Iid, PresentationChannel.All, 0f, cardBanishTime, delegate
						{
							Card cardObject = SceneSingleton<GameController>.Instance.GetObject<Card>(scardIid);
							if (XDebug.Verify(cardObject != null))
							{
								cardObject.BanishFromGame();
							}
							GameController.TrackCard(owner, playerIndex, scardIid, scardGuid, scardBurnState, scardFlags, scardRevealed, CardTracker.TrackedZone.Banished);
						});
					}
					else if (sgame.IsPopulateOnReload)
					{
						GameController.TrackCard(card.owner, splayer.Index, card.Iid, card.CardGuid, card.BurnState, card.Flags, card.revealedStealth, CardTracker.TrackedZone.Banished);
					}
					// The entity is removed after its fields have been copied for the banish
					// delegate, so the delegate never needs the removed SCard.
					sgame.RemoveEntity(card.Iid);
				}
				else
				{
					splayer.SendCardToGraveyard(sgame, card);
					if (presentation.IsActive)
					{
						int currentPlayer = splayer.Index;
						IID cardIid = card.Iid;
						float graveyardAddTimeSec = GlobalSingleton<GameDatabase>.Instance.uiData.GraveyardAddTimeSec;
						// The abilities are cloned now, so the graveyard card object receives a
						// snapshot of them as they stand at this point.
						SAbilities abilities = card.Abilities.Clone();
						presentation.Sequence(splayer.Iid, PresentationChannel.Graveyard, 0f, graveyardAddTimeSec, delegate
						{
							Player player = GameController.GetPlayer(currentPlayer);
							Card cardObject = SceneSingleton<GameController>.Instance.GetObject<Card>(cardIid);
							if (XDebug.Verify(player != null && cardObject != null))
							{
								cardObject.OverwriteAbilities(abilities);
								cardObject.SendToGraveyard();
							}
						});
					}
				}
			}
			return null;
		}
		/// <summary>
		/// The action is dispatched on the actor type. Artifacts and brands both use the player
		/// modifier path, after their CardData type is checked. A power resolves to the acting
		/// player's Power relic. Any other actor type is rejected.
		/// </summary>
		private static string ApplyActivateAbilityAction(SGame sgame, GameAction action, Presentation presentation, bool isLocalUIAction)
		{
			SPlayer actingPlayerAndCheckTurn = GetActingPlayerAndCheckTurn(sgame, action);
			if (actingPlayerAndCheckTurn == null)
			{
				return "invalid ActivateAbility: invalid acting player";
			}
			switch (action.actor.type)
			{
			case ActionTarget.Type.Creature:
			{
				SCreature targetCreature = GetTargetCreature(actingPlayerAndCheckTurn, action.actor);
				if (targetCreature == null)
				{
					return "invalid ActivateAbility: creature actor not found";
				}
				return ApplyActivateCreatureAbilityAction(sgame, actingPlayerAndCheckTurn, targetCreature, action, presentation, isLocalUIAction);
			}
			case ActionTarget.Type.PlayerModifier:
			{
				SPlayerModifier targetPlayerModifier = GetTargetPlayerModifier(actingPlayerAndCheckTurn, action.actor);
				if (targetPlayerModifier == null || targetPlayerModifier.CardData.type != CardType.Artifact)
				{
					return "invalid ActivateAbility: artifact actor not found or invalid";
				}
				return ApplyActivatePlayerModifierAbilityAction(sgame, actingPlayerAndCheckTurn, targetPlayerModifier, action, presentation, isLocalUIAction);
			}
			case ActionTarget.Type.Brand:
			{
				SPlayerModifier targetBrand = GetTargetBrand(actingPlayerAndCheckTurn, action.actor);
				if (targetBrand == null || targetBrand.CardData.type != CardType.Brand)
				{
					return "invalid ActivateAbility: brand actor not found or invalid";
				}
				return ApplyActivatePlayerModifierAbilityAction(sgame, actingPlayerAndCheckTurn, targetBrand, action, presentation, isLocalUIAction);
			}
			case ActionTarget.Type.Power:
			{
				SRelic power = actingPlayerAndCheckTurn.Power;
				if (power == null)
				{
					return "invalid ActivateAbility: power actor not found";
				}
				return ApplyActivateRelicAbilityAction(sgame, actingPlayerAndCheckTurn, power, action, presentation, isLocalUIAction);
			}
			default:
				return "invalid ActivateAbility: invalid actor type";
			}
		}
		/// <summary>
		/// This path is valid only during the ActivateTargetedAbility phase, and only for the actor
		/// recorded in that phase state. When no actor is passed in, it is looked up by iid. If
		/// that entity no longer exists, an untyped source is built from the phase state. value0 is
		/// forwarded as an int.
		/// </summary>
		private static string ApplyActivateTriggeredAbilityAction(SGame sgame, GameAction action, Presentation presentation, bool isLocalUIAction, ISEntity sactor)
		{
			SPlayer actingPlayerAndCheckTurn = GetActingPlayerAndCheckTurn(sgame, action);
			if (actingPlayerAndCheckTurn == null)
			{
				return "invalid ActivateTriggeredAbility: invalid acting player";
			}
			if (sgame.GamePhase != GamePhaseT.ActivateTargetedAbility)
			{
				return "invalid ActivateTriggeredAbility: invalid game phase";
			}
			ActivateTargetedAbilityPhaseState activateTargetedAbilityPhaseState = sgame.CurrentPhaseState as ActivateTargetedAbilityPhaseState;
			if (activateTargetedAbilityPhaseState == null)
			{
				return "invalid ActivateTriggeredAbility: invalid game phase";
			}
			if (action.actor.iid != activateTargetedAbilityPhaseState.actorIID)
			{
				return "invalid ActivateTriggeredAbility: invalid actor";
			}
			if (sactor == null)
			{
				sactor = sgame.GetEntity(activateTargetedAbilityPhaseState.actorIID);
				if (sactor == null)
				{
					sactor = activateTargetedAbilityPhaseState.BuildUntypedSource();
				}
			}
			ISEntity[] entitiesFromActionTargets = GetEntitiesFromActionTargets(sgame, action.targets);
			if (entitiesFromActionTargets == null || entitiesFromActionTargets.Length != action.targets.Length)
			{
				return "invalid ActivateTriggeredAbilityAction action: unable to resolve targets";
			}
			return TriggeredTargetedAbilityEffect.ApplyAction(sgame, actingPlayerAndCheckTurn, sactor, entitiesFromActionTargets, (int)action.value0, isLocalUIAction);
		}
		/// <summary>
		/// Every Activate-triggered ability on the modifier is checked for both player and modifier
		/// costs before any cost is paid. One unaffordable ability therefore rejects the action
		/// with nothing paid. Afterwards the path queues a wind-up animation, pays the costs,
		/// triggers the abilities and queues a wind-down.
		/// </summary>
		private static string ApplyActivatePlayerModifierAbilityAction(SGame sgame, SPlayer splayer, SPlayerModifier splayerModifier, GameAction action, Presentation presentation, bool isLocalUIAction)
		{
			if (splayerModifier == null)
			{
				return "invalid ActivateAbility action: invalid splayer modifier";
			}
			if (!splayerModifier.CanActivate(sgame))
			{
				return "invalid ActivateAbility action: player modifier cannot activate";
			}
			ISEntity[] targets = GetEntitiesFromActionTargets(sgame, action.targets);
			if (targets == null || targets.Length != action.targets.Length)
			{
				return "invalid ActivateAbility action: unable to resolve target";
			}
			List<SCardAbility> list = new List<SCardAbility>(splayerModifier.GetAbilitiesTriggeredOnTargets(sgame, targets, Trigger.Activate));
			if (list == null || list.Count == 0)
			{
				return "invalid ActivateAbility action: no modifier abilities activated";
			}
			SActivationContext activationContext = new SActivationContext(sgame, splayerModifier, Trigger.Activate, targets);
			CopyActionValueStoreToContext(action, ref activationContext);
			foreach (SCardAbility item in list)
			{
				if (!splayer.CanPayAbilityCost(splayerModifier, item))
				{
					return "invalid ActivateAbility action: cannot pay modifier player ability cost";
				}
				if (!splayerModifier.CanPayAbilityCost(item))
				{
					return "invalid ActivateAbility action: cannot pay modifier ability cost";
				}
			}
			if (presentation.IsActive)
			{
				IID iid = splayerModifier.Iid;
				float animLength = GlobalSingleton<GameDatabase>.Instance.uiData.ArtifactActivateWindUpTime;
				presentation.Sequence(iid, PresentationChannel.Position, 0f, animLength, delegate
				{
					PlayerModifier playerModifierObject = SceneSingleton<GameController>.Instance.GetObject<PlayerModifier>(iid);
					if (playerModifierObject != null)
					{
						// A missing modifier object silently skips the wind-up visual; no Verify
						// is used here.
						playerModifierObject.BeginActivateAbilityTargeting(animLength, targets, isLocalUIAction);
					}
				});
			}
			foreach (SCardAbility item2 in list)
			{
				// Each payment is expected to succeed because the checks above passed; the results
				// are only verified.
				XDebug.Verify(splayer.PayAbilityCost(sgame, splayerModifier, item2, ref activationContext));
				XDebug.Verify(splayerModifier.PayAbilityCost(item2, presentation));
			}
			int activeAbilityCount = 0;
			string text = SAbilities.TriggerAbilities(activationContext, ref activeAbilityCount);
			if (text != null)
			{
				return "invalid ActivateAbility action: " + text;
			}
			if (presentation.IsActive)
			{
				IID iid = splayerModifier.Iid;
				// The wind-down starts 1 second later for remote actions whose card draws a
				// targeting line, leaving time for the line to show. Otherwise it starts
				// immediately.
				float startTime = (!isLocalUIAction && splayerModifier.CardData.TargetingLine) ? 1f : 0f;
				float animLength = GlobalSingleton<GameDatabase>.Instance.uiData.ArtifactActivateWindDownTime;
				presentation.Sequence(iid, PresentationChannel.Position, startTime, animLength, delegate
				{
					PlayerModifier playerModifierObject = SceneSingleton<GameController>.Instance.GetObject<PlayerModifier>(iid);
					if (playerModifierObject != null)
					{
						playerModifierObject.EndActivateAbilityTargeting(animLength);
					}
				});
			}
			cancelSoftEndTurn(sgame, splayer, presentation);
			return null;
		}
		/// <summary>
		/// Mirrors the player modifier path for a relic. The trigger set adds UsePower when the
		/// relic acts as a power. With exactly one target, the context relation is set from the two
		/// owners' player indices. Abilities are selected using the full context.
		/// </summary>
		private static string ApplyActivateRelicAbilityAction(SGame sgame, SPlayer splayer, SRelic srelic, GameAction action, Presentation presentation, bool isLocalUIAction)
		{
			if (srelic == null)
			{
				return "invalid ActivateAbility action: invalid relic";
			}
			if (!srelic.CanActivateAnyAbilities(sgame))
			{
				return "invalid ActivateAbility action: srelic cannot activate";
			}
			ISEntity[] targets = GetEntitiesFromActionTargets(sgame, action.targets);
			if (targets == null || targets.Length != action.targets.Length)
			{
				return "invalid ActivateAbility action: unable to resolve target";
			}
			TriggerSet triggerSet = Trigger.Activate;
			if (srelic.ActionTargetType == ActionTarget.Type.Power)
			{
				triggerSet |= Trigger.UsePower;
			}
			SActivationContext activationContext = new SActivationContext(sgame, srelic, triggerSet, targets);
			if (targets.Length == 1)
			{
				// The relation is computed only for a single target. With zero or several targets,
				// the context keeps its default relation.
				activationContext.relation = sgame.GetRelation(srelic.GetPlayerIdx(sgame), targets[0].GetPlayerIdx(sgame));
			}
			CopyActionValueStoreToContext(action, ref activationContext);
			List<SCardAbility> list = new List<SCardAbility>(srelic.GetAbilitiesTriggeredOnTargets(activationContext));
			if (list == null || list.Count == 0)
			{
				return "invalid ActivateAbility action: no modifier abilities activated";
			}
			// As with modifiers, all costs are checked before any is paid, so a failure here
			// leaves the relic and player untouched.
			foreach (SCardAbility item in list)
			{
				if (!splayer.CanPayAbilityCost(srelic, item))
				{
					return "invalid ActivateAbility action: cannot pay modifier player ability cost";
				}
				if (!srelic.CanPayAbilityCost(item))
				{
					return "invalid ActivateAbility action: cannot pay modifier ability cost";
				}
			}
			if (presentation.IsActive)
			{
				int playerIdx = splayer.Index;
				IID iid = srelic.Iid;
				float animLength = GlobalSingleton<GameDatabase>.Instance.uiData.ArtifactActivateWindUpTime;
				presentation.Sequence(iid, PresentationChannel.Position, 0f, animLength, delegate
				{
					Player player = GameController.GetPlayer(playerIdx);
					if (XDebug.Verify(player != null && player.Power != null && player.Power.Iid == iid))
					{
						player.Power.BeginActivateAbility(animLength, targets, isLocalUIAction);
					}
				});
			}
			foreach (SCardAbility item2 in list)
			{
				// Only abilities that still report IsTriggeredOnTarget for this context are
				// charged. The modifier path, by contrast, charges every listed ability.
				if (item2.IsTriggeredOnTarget(activationContext))
				{
					XDebug.Verify(splayer.PayAbilityCost(sgame, srelic, item2, ref activationContext));
					XDebug.Verify(srelic.PayAbilityCost(item2, presentation));
				}
			}
			int activeAbilityCount = 0;
			string text = SAbilities.TriggerAbilities(activationContext, ref activeAbilityCount);
			if (text != null)
			{
				return "invalid ActivateAbility action: " + text;
			}
			presentation.MergeChildren();
			if (presentation.IsActive)
			{
				IID iid = srelic.Iid;
				float startTime = (!isLocalUIAction && srelic.CardData.TargetingLine) ? 1f : 0f;
				float animLength = GlobalSingleton<GameDatabase>.Instance.uiData.ArtifactActivateWindDownTime;
				presentation.Sequence(iid, PresentationChannel.Position, startTime, animLength, delegate
				{
					Player player = GameController.GetPlayer(splayer.Index);
					// The visual runs only if the player's current Power object still has this
					// relic's iid.
					if (XDebug.Verify(player != null && player.Power != null && player.Power.Iid == iid))
					{
						player.Power.EndActivateAbility(animLength);
					}
				});
			}
			cancelSoftEndTurn(sgame, splayer, presentation);
			return null;
		}
	}
}
