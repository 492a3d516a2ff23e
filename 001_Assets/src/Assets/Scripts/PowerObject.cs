/*
 * Presents a player's power relic. It spawns the relic's visual prefab, keeps a cost badge up to
 * date, and lets the local player activate the power by click or drag, or zoom it with a long
 * press. Whether the power can be used is read from the game state by looking up the SRelic with
 * this object's Iid. UpdateActionIndicators refreshes the cost and the prefab's Animator on
 * enable, at play phase boundaries and when the action state changes. Targeted activations go
 * through TargetingController with IsValidTarget and the preview callbacks, then end in
 * OnEndTargeting, which either performs the action or reverts the threatened animation.
 */
using BrisaTec.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    public class PowerObject : RelicObject, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IBeginPlayPhaseHandler, IEndPlayPhaseHandler
    {
        /// <summary>
        /// Hashed once and applied to the Animator of the spawned prefab, so these names must match
        /// that prefab's controller.
        /// </summary>
        private static readonly int AnimatorParamCanUse = Animator.StringToHash("CanUse");
        private static readonly int AnimatorParamThreatenUse = Animator.StringToHash("ThreatenUse");
        private static readonly int AnimatorParamUnthreatenUse = Animator.StringToHash("UnthreatenUse");
        private static readonly int AnimatorParamBeginUse = Animator.StringToHash("BeginUse");

        public TouchableGraphic touchable;

        public RectTransform PointerHitRect
        {
            get
            {
                // Null when touchable isn't assigned.
                return touchable?.rectTransform;
            }
        }

        public Transform Container;
        public RectTransform Cost; // for players
        /// <summary>
        /// When set, this object is deactivated for an invalid or default power.
        /// </summary>
        public bool HideIfEmpty = false;

        /// <summary>
        /// The spawned prefab instance. This component owns it and destroys it on re-init and in
        /// OnDestroy.
        /// </summary>
        GameObject powerObject;

        private Animator animator;
        private Coroutine tooltipLongClickCoroutine;

        protected override void Start()
        {
            base.Start();
        }

        private void OnEnable()
        {
            // Updates are skipped while the object is inactive, so enabling it catches up on cost
            // and animator state.
            UpdateActionIndicators();
        }

        #region Power

        public static void CreateDefault(Presentation presentation, SPlayer splayer)
        {
            if (!XDebug.Verify(presentation.IsActive))
            {
                return;
            }

            // Add the Default Power.
            int playerIndex = splayer.Index;
            // Only the player index is captured, and the player is looked up again when the
            // sequenced callback runs.
            presentation.Sequence(splayer.Iid, 0, () =>
            {
                var player = GameController.GetPlayer(playerIndex);
                if(XDebug.Verify(player.Power != null && CardDatabase.Instance.Relics.DefaultPower != null))
                {
                    // Spawns the default power's visual on the player's existing Power object
                    // directly, without going through Init.
                    player.Power.instancePowerObject(player, CardDatabase.Instance.Relics.DefaultPower.guid);
                    player.Power.UpdateCost();
                }
               
            });
        }

        #endregion

        public override void Init(Player player, IID iid, PathCard card, Transform tooltipTarget)
        {
            base.Init(player, iid, card, tooltipTarget);

            // This runs before the Owner check, so the old visual is removed even when no new one
            // can be spawned.
            destroyPowerObject();

            if (XDebug.Verify(Owner != null))
            {
            	instancePowerObject(Owner, card.CardGuid);
            }
            UpdateCost();
        }

        void instancePowerObject(Player player, GUID cardGuid)
        {
            destroyPowerObject();

            RelicData relicData;
            if (CardDatabase.Instance.Relics.ByCardGuid.TryGetValue(cardGuid, out relicData))
            {
                // The back player gets the back asset and every other player the front one. The
                // instance is parented to Container, or to this transform when Container is null.
                string pathPower = player.IsBackPlayer ? relicData.assetback : relicData.assetfront;
                var prefab = AssetBundleLoader.Instance.Load<GameObject>(pathPower);
                if(prefab != null)
                {
                    powerObject = Instantiate(prefab, Container ?? this.transform);
                    if(powerObject != null)
                    {
                        // The Animator is taken only from the prefab's root object. If the root
                        // has none, every animator update in this class is skipped.
                        animator = powerObject.GetComponent<Animator>();
                    }
                }
            }
            else
            {
                // For an unknown guid no visual exists after this, because the previous one was
                // already destroyed.
                XDebug.LogWarning("Path card {0} missing world asset.", Card != null ? Card.Name : cardGuid.ToHexString());
            }
            // This check runs even when the lookup failed. An invalid guid and the default power
            // both count as empty.
            if (cardGuid == GUID.Invalid || cardGuid == CardDatabase.Instance.Relics.DefaultPower.guid)
            {
                // empty power
                if (HideIfEmpty)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        void destroyPowerObject()
        {
            if (powerObject != null)
            {
                Destroy(powerObject);
                powerObject = null;
                // The animator belonged to the destroyed instance, so it is cleared too and later
                // calls skip animating it.
                animator = null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            destroyPowerObject();
        }

        #region IBeginPlayPhaseHandler

        public void OnBeginPlayPhase(bool resume)
        {
            UpdateActionIndicators();
        }

        #endregion

        #region IEndPlayPhaseHandler

        public void OnEndPlayPhase()
        {
            UpdateActionIndicators();
        }

        #endregion

        #region IActionIndicator

        public void UpdateActionIndicators()
        {
            // Inactive objects update neither the cost nor the animator; OnEnable catches up
            // later.
            if (!isActiveAndEnabled)
                return;

            UpdateCost();

            if (animator != null)
            {
                bool canActivate = false;

                SGame sgame = GameController.Instance.SGame;
                SRelic power = sgame.GetEntity<SRelic>(Iid);

                // Readiness requires the controller's turn, a valid game, a turn that has begun,
                // and a relic entity present in the game state.
                if (Controller.IsCurrentTurn && GameController.IsGameValid && GameController.Instance.HasTurnBegun && power != null)
                {
                    canActivate = power.CanActivateAnyAbilities(sgame);
                }

                if (canActivate)
                {
                    animator.SetBool(AnimatorParamCanUse, true);
                    // Hints is notified on every refresh that finds the power ready, not only on
                    // the change from not ready.
                    Hints.OnPowerReady();
                }
                else
                {
                    // Animator triggers stay set until consumed, so leftover threaten or
                    // unthreaten triggers are cleared to stop them firing after use becomes
                    // unavailable.
                    animator.ResetTrigger(AnimatorParamThreatenUse);
                    animator.ResetTrigger(AnimatorParamUnthreatenUse);
                    animator.SetBool(AnimatorParamCanUse, false);
                }
            }
        }

        #endregion

        public override void UpdateHasAction(bool hasAction)
        {
            base.UpdateHasAction(hasAction);

            UpdateActionIndicators();
        }

        public override void OnSelected(SelectionController controller)
        {
            ShowCardTooltip(true, true);
        }

        public override void OnUnselected(SelectionController controller)
        {
            ShowCardTooltip(false, true);
        }

        public void EnableRaycast(bool value)
        {
            if (XDebug.Verify(touchable != null))
            {
                touchable.raycastTarget = value;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Starts a long-press timer. OnPointerUp stops it, so only a press held for
            // InputNormalizer.LongPressSeconds reaches the zoom.
            this.SafeStartSingleCoroutine(ref tooltipLongClickCoroutine, ShowCardTooltipDelayed());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            this.SafeStopCoroutine(ref tooltipLongClickCoroutine);
        }

        IEnumerator ShowCardTooltipDelayed()
        {
            yield return new WaitForSeconds(InputNormalizer.LongPressSeconds);

            // Skipped while targeting mode is active, so holding the power during targeting
            // doesn't select or zoom it.
            if (CanBeZoomed() && !ModalStates.Instance.IsActive(ModalState.Targeting))
            {
                SelectionController.FrontPlayer.TrySelect(this);

                Zoom();
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (!GameController.IsInstantiated || !XDebug.Verify(Controller != null && Card != null))
            {
                return;
            }

            // Only the left button is handled; other buttons do nothing.
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                {
                    if (Controller.IsUiEnabled && CanActivate && !ModalStates.Instance.IsActive(ModalState.Targeting))
                    {
                        ShowCardTooltip(false, true);

                        // A power that needs a target enters click targeting. Otherwise it
                        // activates at once with NullEntity as the target.
                        if (Card.RequiresTargetSelection(Trigger.Activate))
                        {
                            TargetingController.Instance.StartTargeting(GameController.GetActiveController(this), this, TargetingStyle.Default,
                                IsValidTarget, (args) => { OnEndTargeting(args.target); }, onEnterTargetFn, onExitTargetFn);
                        }
                        else
                        {
                            Activate();
                        }
                    }
                    break;
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!XDebug.Verify(Controller != null && Card != null))
            {
                return;
            }

            // Dragging only starts targeting for powers that need a target. ThreatenUse is
            // triggered with isLocalUIAction true, so no casting lines are drawn. The modal state
            // set here is cleared in OnEndTargeting.
            if (Controller.IsUiEnabled && CanActivate && Card.RequiresTargetSelection(Trigger.Activate))
            {
                BeginActivateAbility(0.1f, null, true);

                ModalStates.Instance.Set(ModalState.PowerActivateTargeting);
                TargetingController.Instance.StartDragTargeting(GameController.GetActiveController(this), this, TargetingStyle.Default,
                    IsValidTarget, (args) => { OnEndTargeting(args.target); }, onEnterTargetFn, onExitTargetFn);
            }
            else
            {
                // Clearing pointerDrag cancels the drag, so no further drag events arrive for this
                // press.
                eventData.pointerDrag = null;
            }
        }

        /// <summary>
        /// Unity's event system picks the drag receiver by IDragHandler, so these empty handlers
        /// keep OnBeginDrag being called.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Uses CanPerformNormalTurnActions, a different check from the turn tests in
        /// UpdateActionIndicators. Returns false when there is no card or controller.
        /// </summary>
        public bool CanActivate
        {
            get
            {
                bool canActivate = false;
                if (Card == null || Controller == null)
                {
                    return false;
                }

                if (GameController.CanPerformNormalTurnActions(Controller.Index))
                {
                    SGame sgame = GameController.Instance.SGame;
                    SRelic power = sgame.GetEntity<SRelic>(Iid);
                    canActivate = power != null && power.CanActivateAnyAbilities(sgame);
                }

                return canActivate;
            }
        }

        private bool IsValidTarget(IEntity target)
        {
            SGame sgame = GameController.Instance.SGame;
            // Sets the game's acting player to the owner as a side effect before querying. This
            // predicate runs for each candidate target.
            sgame.ActingPlayer = Owner.Index;
            SRelic power = sgame.GetEntity<SRelic>(Iid);
            if (power != null)
            {
                SEntity targetEntity = sgame.GetEntity<SEntity>(target.Iid);
                if (targetEntity != null)
                {
                    return power.IsTriggeredOnTarget(sgame, targetEntity.ISEntity, Trigger.Activate);
                }
            }
            return false;
        }

        private void onEnterTargetFn(IEntity target)
        {
            // The preview runs only when extended combat preview is enabled.
            if (!ClientController.Instance.ExtendedCombatPreview)
            {
                return;
            }

            SGame sgame = GameController.Instance.SGame;
            SRelic power = sgame.GetEntity<SRelic>(Iid);
            if (!XDebug.Verify(power != null))
            {
                return;
            }

            // Targets of type None map to NullSEntity so an untargeted slot can still be
            // previewed. Other targets are looked up by iid, and the preview is skipped if none is
            // found.
            var targetSEntity = target.ActionTargetType == ActionTarget.Type.None ? NullSEntity.Instance : sgame.GetEntity(target.Iid);
            if (targetSEntity == null)
            {
                return;
            }

            sgame.ActingPlayer = power.GetPlayerIdx(sgame);
            GameActionPreview gameActionPreview = new GameActionPreview(sgame, sgame.ActingPlayer, targetSEntity.Lane, true);
            GameAction activateAbilityAction = GameAction.BuildActivateAbility(power, targetSEntity.BuildActionTarget());
            gameActionPreview.SpecificOnly = false;
            // The activation is applied to a preview over the game state. If it returns an error,
            // a warning is logged and nothing is shown.
            string error = gameActionPreview.ApplyAction(PlayerIdx, activateAbilityAction);
            if (!XDebug.VerifyWarn(error == null, "Failed to preview activate power: {0}", error))
            {
                return;
            }
            gameActionPreview.Show();
        }

        void hidePreview()
        {
            // Removes persistent effects whose keys start with "$preview_" and hides the preview.
            // This runs both when the pointer leaves a target and when targeting ends.
            GameController.Instance.RemoveKeyedPersistentFx(key => key.StartsWith("$preview_"));
            GameActionPreview.Hide();
        }

        private void onExitTargetFn(IEntity target)
        {
            hidePreview();
        }

        private void OnEndTargeting(IEntity target)
        {
            hidePreview();
            ModalStates.Instance.Clear(ModalState.PowerActivateTargeting);
            // A null or NullEntity target means targeting was cancelled. The animation is then
            // reverted with UnthreatenUse and any casting arrows are cancelled.
            if (target != null && target != NullEntity.Instance)
            {
                Activate(target);
            }
            else
            {
                EndActivateAbility(0.1f);
            }
        }

        public void BeginActivateAbility(float animLength, IEnumerable<ISEntity> targets, bool isLocalUIAction)
        {
            if (animator != null)
            {
                animator.SetTrigger(AnimatorParamThreatenUse);
            }

            // Casting lines are drawn only when the call doesn't come from local UI and both the
            // game setting and the card's TargetingLine flag are on.
            if (!isLocalUIAction &&
                GameController.Instance.ShowCastingArrows &&
                CardData.TargetingLine)
            {
                ShowTargetingLines(Owner, targets);
            }

        }

        public void EndActivateAbility(float animLength)
        {
            if (animator != null)
            {
                animator.SetTrigger(AnimatorParamUnthreatenUse);
            }

            TargetingController.Instance.CancelCastingArrows(Iid);
        }

        private void Activate()
        {
            Activate(NullEntity.Instance);
        }

        private void Activate(IEntity target)
        {
            // State is checked again at the moment of activation, so a target chosen after the
            // turn or UI state changed performs nothing.
            if (XDebug.Verify(Controller != null && Controller.IsUiEnabled && CanActivate))
            {
                SGame sgame = GameController.Instance.SGame;
                SRelic power = sgame.GetEntity<SRelic>(Iid);
                if (power == null)
                {
                    return;
                }
                var targetSEntity = sgame.GetEntity(target.Iid);
                // If the target's iid isn't found in the game state, the action is built with
                // ActionTarget.None.
                GameAction activateAbilityAction = GameAction.BuildActivateAbility(power, targetSEntity != null ? targetSEntity.BuildActionTarget() : ActionTarget.None);
                GamePerformer.Instance.Perform(Controller, activateAbilityAction, true, true);

                if (animator != null)
                {
                    // BeginUse is triggered only after the action has been handed to
                    // GamePerformer.
                    animator.SetTrigger(AnimatorParamBeginUse);
                }
            }
        }

        public void UpdateCost()
        {
            if (Cost != null)
            {
                SGame sgame = GameController.Instance.SGame;
                // Nothing is updated before the game starts; the badge keeps its last state.
                if(sgame == null || !sgame.IsGameStarted)
                {
                    return;
                }

                SRelic power = sgame.GetEntity<SRelic>(Iid);
                if (power == null) // can occur at game start
                {
                    return;
                }

                int delta;
                // The cost shown is the returned base cost, and the badge is visible only when the
                // out delta is positive. For example, a delta of 0 hides the badge and a delta of
                // 2 shows it.
                int baseCost = power.CastingCostClear(sgame, out delta);
                if (delta > 0)
                {
                    Cost.gameObject.SetActive(true);
                    var player = GameController.GetPlayer(power.GetPlayerIdx(sgame));
                    if (!sgame.IsFourPlayer && player.IsBackPlayer)
                    {
						// Taking the absolute value makes the y position positive for the back
						// player and gives the same result when called again.
						Cost.anchoredPosition = new Vector2(Cost.anchoredPosition.x, Mathf.Abs(Cost.anchoredPosition.y)); // Needs to only happen for 2 players, can cause crash in 4p
					}

                    Text costText = Cost.gameObject.GetComponentInChildren<Text>();
                    if (XDebug.Verify(costText != null))
                    {
                        // Written as a plain integer into the first Text found under the badge.
                        costText.text = string.Format("{0}", baseCost);
                    }
                }
                else
                {
                    Cost.gameObject.SetActive(false);
                }
            }
        }

    }
}
