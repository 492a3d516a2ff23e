/*
 * Runs interactive target selection for a card-game board UI and the follow-up card pickers that
 * some abilities need. A caller starts a session in single-click, multi-toggle or drag mode.
 * TargetableObject pointer events then feed StickyTarget, SelectTarget and UnselectTarget, and
 * when the selected count reaches DesiredTargets the stored end callback fires and the Targeting
 * modal state is cleared. Clearing that state runs OnTargetingCancelled, which tears the session
 * down and reports a cancellation only if the session had not already completed. Hand, graveyard
 * and library abilities work in two phases: a board pick of the player or zone through
 * StartTargeting, then a CardWheel of candidate cards whose close event reports the chosen cards.
 * Casting arrows are kept apart from sessions, in lists keyed by source IID.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using Moona;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg {
    /// <summary>
    /// Scene singleton whose GameObject Awake switches off, so Update (right-click cancel) runs
    /// only between startTargeting, which activates it, and OnTargetingCancelled, which deactivates
    /// it again.
    /// </summary>
    public class TargetingController : SceneSingleton<TargetingController> {
        // 'Sticky' targeting refers to the behavior whereby, when you're selecting a target and you move the mouse away from the target it will either snap back to the unselected position, or continue to show it as selected until the left-button is explicitly selected
        public bool IsStickyTargeting = true;

        /// <summary>
        /// Pointer-following arrow reused by every session: startTargeting calls Begin from the
        /// source with no destination, OnTargetingCancelled calls End, and the StickyTarget setter
        /// gives it a transform to snap to.
        /// </summary>
        public TargetingArrowBase TargetingArrow;
        
        /// <summary>
        /// Created from the GameDatabase prefab the first time a decline-capable session starts,
        /// then reused and only shown or hidden afterwards.
        /// </summary>
        private DeclineActionPanel DeclineActionPanel;
        public XPanel DeclinePanel;
        public ProxyButton DeclineButton;
        
        /// <summary>
        /// Arrows from CreateCastingArrow, grouped by the IID of their source entity. They outlive
        /// targeting sessions and are removed only through CancelCastingArrows.
        /// </summary>
        private readonly Dictionary<IID, List<TargetingArrowBase>> castingArrows = new Dictionary<IID, List<TargetingArrowBase>>();

        // 'Targeting Arrow' refers to the arrow that appears during targeting that "points" from a selected entity to the card whose ability is being targeted, or which points from a card to the mouse position
        public bool UseSelectedTargetingArrows = true;
        /// <summary>
        /// Selected targets in the order they were picked. TargetEntity reads element 0, and the
        /// Count is compared against DesiredTargets after each selection.
        /// </summary>
        private readonly List<Target> Targets = new List<Target>();
        /// <summary>
        /// Caller's predicate for the current session. While it is null, IsValidTarget rejects
        /// every entity.
        /// </summary>
        private Predicate<IEntity> isValidTargetFn;
        /// <summary>
        /// Used by Single and DragSingle sessions. CancelTargeting(false) nulls this and
        /// onEndMultiTargetFn so a session can end without telling its caller.
        /// </summary>
        private Action<TargetingEndParams> onEndTargetingFn;
        /// <summary>
        /// Used by Toggle-mode sessions, which are started by the overload that takes
        /// desiredTargets.
        /// </summary>
        private Action<TargetingEndMultiParams> onEndMultiTargetFn;
        private Action<IEntity> onEnterTargetFn;
        private Action<IEntity> onExitTargetFn;

        public object TargetingParam => targetingParam;
        /// <summary>
        /// Caller-supplied value that is handed back unchanged in the end parameters and set to
        /// null once the session completes or is cancelled.
        /// </summary>
        private object targetingParam;

        /// <summary>
        /// Pairs a selected board object with the arrow drawn to it, which may be null when
        /// selected-target arrows are off or the source is not in the scene.
        /// </summary>
        private struct Target {
            public readonly TargetableObject TargetableObject;
            public readonly TargetingArrowBase TargetingArrow;

            public Target(TargetableObject targetableObject, TargetingArrowBase targetingArrow) {
                TargetableObject = targetableObject;
                TargetingArrow = targetingArrow;
            }

            /// <summary>
            /// Destroys only the arrow's GameObject; the targeted object itself is left untouched.
            /// </summary>
            public void Destroy() {
                if (TargetingArrow != null)
                    UnityEngine.Object.Destroy(TargetingArrow.gameObject);
            }
        }

        /// <summary>
        /// On completion, target holds every selected entity in pick order. On cancellation, target
        /// is null.
        /// </summary>
        public struct TargetingEndMultiParams {
            public bool isLocalUIAction;
            public object targetingParam;
            public List<IEntity> target;
        }

        /// <summary>
        /// On completion, target is the first selected entity. On cancellation, target is
        /// NullEntity.Instance rather than null, so callers that cast it to a concrete type get
        /// null.
        /// </summary>
        public struct TargetingEndParams {
            public bool isLocalUIAction;
            public object targetingParam;
            public IEntity target;
        }
        
        private TargetableObject stickyTarget;
        public TargetableObject StickyTarget {
            get => stickyTarget;
            // Runs only on a real change. The arrow snaps to the new target's DestinationTransform
            // only when IsStickyTargeting is set; otherwise it is given null and keeps following
            // the pointer. Listeners receive both the old and the new target.
            set {
                if (stickyTarget != value) {
                    TargetableObject old = stickyTarget;
                    stickyTarget = value;
                    TargetingArrow.StickyTarget = IsStickyTargeting && (stickyTarget != null) ? stickyTarget.DestinationTransform : null;
                    OnStickyTargetChanged?.Invoke(this, new ItemReplaced<TargetableObject>(old, value));
                }
            }
        }
        public event EventHandler<ItemReplaced<TargetableObject>> OnStickyTargetChanged;

        private bool usePointerTargetingArrows;

        public TargetingStyle Style { get; private set; }
        public bool IsTargeting { get; private set; }
        public IEntity Source { get; private set; }
        public TargetingMode TargetingMode { get; private set; }
        /// <summary>
        /// Number of selections that completes a session: 1 for the single and drag overloads, the
        /// caller's count for Toggle. SelectTarget tests for equality right after an Add, so the
        /// Count is at least 1 there, and a value of 0 or less can only end by cancellation.
        /// </summary>
        public int DesiredTargets { get; private set; } = 0;
        /// <summary>
        /// Also decides whether releasing the touch overlay with no sticky target cancels the
        /// session. It is false for both ActivateTargetedAbility styles.
        /// </summary>
        public bool AllowRightClickCancel { get; private set; }
        /// <summary>
        /// True only for the ActivateTargetedAbilityCancellable style; it gates whether the decline
        /// panel is shown and whether its button cancels.
        /// </summary>
        public bool CanDeclineActivation { get; private set; }

        public bool UsePointerTargetingArrows {
            get => usePointerTargetingArrows;
            // Reapplies the arrow only on a change, so startTargeting calls
            // UpdateUsePointerTargetingArrow afterwards to force the arrow to match even when the
            // value stayed the same.
            set {
                if (usePointerTargetingArrows != value) {
                    usePointerTargetingArrows = value;
                    UpdateUsePointerTargetingArrow();
                }
            }
        }

        public IEntity TargetEntity {
            get {
                // First selected entity, or null when nothing has been selected yet.
                return Targets.Count > 0 ? Targets[0].TargetableObject.TargetEntity : null;
            }
        }

        public List<IEntity> TargetEntities {
            get {
                // Built fresh on each access. Entries whose entity is null are reported through
                // XDebug.Verify and skipped, so the list can be shorter than Targets.
                var entities = new List<IEntity>();
                foreach (var target in Targets) {
                    if (XDebug.Verify(target.TargetableObject.TargetEntity != null)) {
                        entities.Add(target.TargetableObject.TargetEntity);
                    }
                }
                return entities;
            }
        }

        void Start() {
            // Applies the field's initial value (false unless set earlier) to the pointer arrow
            // before any session starts.
            UpdateUsePointerTargetingArrow();
        }

        public override void OnDestroy() {
            // The null check lets teardown go ahead when the InputController instance is already
            // gone; otherwise the drag pointer-up handler is unsubscribed.
            if (GlobalSingleton<InputController>.Instance != null) {
                GlobalSingleton<InputController>.Instance.OnPointerUp -= DragTargetingPointerUp;
            }

            base.OnDestroy();
        }

        void UpdateUsePointerTargetingArrow() {
            // Shows or hides the pointer arrow, then calls its Update directly so the change takes
            // effect now and not on the next frame.
            TargetingArrow.gameObject.SetActive(usePointerTargetingArrows);
            TargetingArrow.Update();
        }

        public void OnPointerEnter(TargetableObject obj) {
            // Any valid target under the pointer becomes sticky in every mode. Only the
            // single-target modes also play the hover sound, mark the object Targeted and raise
            // the enter callback; Toggle mode relies on clicks.
            if (IsValidTarget(obj.TargetEntity)) {
                StickyTarget = obj;

                if (TargetingMode == TargetingMode.Single || TargetingMode == TargetingMode.DragSingle) {
                    GlobalSingleton<AudioData>.Instance.GameplayTargetHover?.Play2D();
                    obj.SetTargetState(TargetableObject.TargetStateT.Targeted);
                    onEnterTargetFn?.Invoke(obj.TargetEntity);
                }
            }
        }

        public void OnPointerExit(TargetableObject obj) {
            // Leaving an object clears stickiness only when that object is the current sticky
            // target, so quickly entering another object is not undone by a late exit.
            if (obj == StickyTarget)
                StickyTarget = null;

            // UpdateTargetable recomputes the object's state now that it is no longer sticky: a
            // valid but unselected object drops back to Targetable.
            if (TargetingMode == TargetingMode.Single || TargetingMode == TargetingMode.DragSingle) {
                UpdateTargetable(obj);
                onExitTargetFn?.Invoke(obj.TargetEntity);
            }
        }

        public void OnPointerClick(TargetableObject obj) {
            // Clicks toggle membership in Targets. Invalid entities are ignored, and so is every
            // click while no session is running, because IsValidTarget returns false then.
            if (IsValidTarget(obj.TargetEntity)) {
                if (isSelected(obj)) {
                    UnselectTarget(obj);
                } else {
                    SelectTarget(obj);
                }
            }
        }

        private bool isSelected(TargetableObject obj) {
            // Compares object references, so the same entity reached through another
            // TargetableObject counts as a separate target.
            return Targets.Exists(t => t.TargetableObject == obj);
        }

        public bool IsValidTarget(IEntity entity) {
            // The session check comes first, so a null entity outside a session returns false
            // without a Verify report.
            if (!IsTargeting || isValidTargetFn == null)
                return false;

            if (!XDebug.Verify(entity != null))
                return false;

            return isValidTargetFn(entity);
        }

        /// <summary>
        /// Click-to-select single target. The callback and param are stored before the shared setup
        /// runs; completion reports the first selected entity.
        /// </summary>
        public void StartTargeting(
            int actingPlayer,
            IEntity source,
            TargetingStyle style,
            Predicate<IEntity> isValidTargetFn,
            Action<TargetingEndParams> onEndTargetingFn,
            Action<IEntity> onEnterTargetFn = null,
            Action<IEntity> onExitTargetFn = null,
            object param = null
        ) {
            DesiredTargets = 1;
            this.onEndTargetingFn = onEndTargetingFn;
            targetingParam = param;
            startTargeting(TargetingMode.Single, actingPlayer, source, style, isValidTargetFn, onEnterTargetFn, onExitTargetFn);
        }

        /// <summary>
        /// Multi-target Toggle session that completes on the click bringing the selection to
        /// exactly desiredTargets. For example, with 2, the first click selects and waits, and the
        /// second fires onEndMultiTargetFn with both entities.
        /// </summary>
        public void StartTargeting(
            int actingPlayer,
            IEntity source,
            TargetingStyle style,
            int desiredTargets,
            Predicate<IEntity> isValidTargetFn,
            Action<TargetingEndMultiParams> onEndTargetingFn,
            Action<IEntity> onEnterTargetFn = null,
            Action<IEntity> onExitTargetFn = null,
            object param = null
        ) {
            DesiredTargets = desiredTargets;
            onEndMultiTargetFn = onEndTargetingFn;
            targetingParam = param;
            startTargeting(TargetingMode.Toggle, actingPlayer, source, style, isValidTargetFn, onEnterTargetFn, onExitTargetFn);
        }

        /// <summary>
        /// Drag session: the pointer arrow is always on, and releasing the pointer anywhere ends
        /// the session.
        /// </summary>
        public void StartDragTargeting(
            int actingPlayer,
            IEntity source,
            TargetingStyle style,
            Predicate<IEntity> isValidTargetFn,
            Action<TargetingEndParams> onEndTargetingFn,
            Action<IEntity> onEnterTargetFn = null,
            Action<IEntity> onExitTargetFn = null,
            object param = null
        ) {
            DesiredTargets = 1;
            this.onEndTargetingFn = onEndTargetingFn;
            targetingParam = param;
            startTargeting(TargetingMode.DragSingle, actingPlayer, source, style, isValidTargetFn, onEnterTargetFn, onExitTargetFn);

            // Subscribed after startTargeting so the release handler only exists while a drag
            // session is set up. Clear removes it during teardown.
            GlobalSingleton<InputController>.Instance.OnPointerUp += DragTargetingPointerUp;
        }

        private void DragTargetingPointerUp(object sender, EventArgs args) {
            // A release over a valid sticky target selects it, which completes the session because
            // DesiredTargets is 1. A release anywhere else cancels.
            if (StickyTarget != null) {
                SelectTarget(StickyTarget);
            } else {
                CancelTargeting();
            }
        }

        private void startTargeting(
            TargetingMode targetingMode,
            int actingPlayer,
            IEntity source,
            TargetingStyle style,
            Predicate<IEntity> isValidTargetFn,
            Action<IEntity> onEnterTargetFn = null,
            Action<IEntity> onExitTargetFn = null
        ) {
            // The result is not acted on, so a second start while a session is running carries on
            // and overwrites the running session's setup.
            XDebug.Verify(!IsTargeting);

            // The game state's acting player is switched to the one making this choice before any
            // validity predicate is evaluated.
            SceneSingleton<GameController>.Instance.SGame.ActingPlayer = actingPlayer;
            TargetingMode = targetingMode;
            // Style must be assigned before Begin below, because targetingArrowColor reads it.
            Style = style;
            Source = source;
            this.isValidTargetFn = isValidTargetFn;
            this.onEnterTargetFn = onEnterTargetFn;
            this.onExitTargetFn = onExitTargetFn;

            IsTargeting = true;
            // Set after IsTargeting so the previous session's sticky target and the arrow's snap
            // point are reset at the start.
            StickyTarget = null;

            // Activating the object is what lets Update poll for the right-click cancel.
            gameObject.SetActive(true);
            TargetingArrow.Begin(targetingArrowColor, Source.Transform, null);
            // With a mouse, the pointer arrow shows for drags and for the listed styles. Without
            // one, only drags show it at once; single-target touch sessions switch it on when the
            // overlay is pressed.
            if (Input.mousePresent) {
                UsePointerTargetingArrows = (targetingMode == TargetingMode.DragSingle || style == TargetingStyle.SpellAbilitySecondPhase || style == TargetingStyle.SummonSecondPhase ||
                                             style == TargetingStyle.ActivateTargetedAbility || style == TargetingStyle.ActivateTargetedAbilityCancellable || style == TargetingStyle.Default);
            } else {
                UsePointerTargetingArrows = targetingMode == TargetingMode.DragSingle;
            }

            UpdateUsePointerTargetingArrow();
            // The end function runs whenever the Targeting modal state is cleared, so every exit
            // path funnels into OnTargetingCancelled. CancelTargeting replaces it first to pass
            // its own isLocalUIAction.
            ModalStates.Instance.Set(ModalState.Targeting, null, () => OnTargetingCancelled(true));
            AllowRightClickCancel = true;
            CanDeclineActivation = false;
            
            // Ability-activation styles cannot be dismissed by right-click or click-to-clear. Only
            // the Cancellable variant offers the decline button as a way out.
            if (style == TargetingStyle.ActivateTargetedAbility || style == TargetingStyle.ActivateTargetedAbilityCancellable )
            {
                AllowRightClickCancel = false;
                ModalStates.Instance.DisableClickToClear(ModalState.Targeting);
                CanDeclineActivation = style == TargetingStyle.ActivateTargetedAbilityCancellable;
            }
            
            // Must follow the CanDeclineActivation assignment above, since the panel is shown only
            // when it is true.
            initializeDeclineButton();
            
            // Darkening applies only to these three styles in non-drag sessions.
            // OnTargetingCancelled clears the darken state in all cases.
            if (targetingMode != TargetingMode.DragSingle) {
                switch (style) {
                    case TargetingStyle.SpellAbilitySecondPhase:
                    case TargetingStyle.ActivateTargetedAbility:
                    case TargetingStyle.ActivateTargetedAbilityCancellable:
                        ModalStates.Instance.Set(ModalState.TargetingDarken, null, null);
                        break;
                }
            }

            // On touch devices a single-target session is driven by the full-screen overlay: a
            // press shows the arrow and a release picks the sticky target.
            if (targetingMode == TargetingMode.Single && !Input.mousePresent) {
                SceneSingleton<FullScreenOverlay>.Instance.OnPointerDownEvent += OnDelayedSingleDragTargetingPointerDown;
                SceneSingleton<FullScreenOverlay>.Instance.OnPointerUpEvent += OnDelayedSingleDragTargetingPointerUp;
            }

            // Runs last, once IsTargeting and the predicate are set, so every targetable shows its
            // state for the new session.
            UpdateTargetables();
        }
        
        private void initializeDeclineButton()
        {
            // Returns early when declining is not allowed. It also returns without showing
            // anything if the prefab or the GameController's panel parent is missing.
            if (!CanDeclineActivation)
                return;

            if (DeclineActionPanel == null)
            {
                var prefab = GlobalSingleton<GameDatabase>.Instance?.prefabs?.DeclineActionPanel;
                var parent = SceneSingleton<GameController>.Instance.DeclineActionPanelTarget;

                if (!XDebug.Verify(prefab != null) || !XDebug.Verify(parent != null))
                {
                    return;
                }
                
                DeclineActionPanel = Instantiate(prefab, parent);
            }
            
            // On reuse the button is reconfigured on every show, so the text, localization flag
            // and handlers always point at this controller.
            DeclineActionPanel.Show();

            if (XDebug.Verify(DeclineActionPanel.Button != null)
                && XDebug.Verify(DeclineActionPanel.Button.Instance != null))
            {
                DeclineActionPanel.Button.Instance.Interactable = true;
                DeclineActionPanel.Button.Text = "No Target";
                DeclineActionPanel.Button.LocalizeText = true;
                DeclineActionPanel.Button.Instance.SetClickAction(onClickDecline);
                DeclineActionPanel.Button.Instance.SetPointerEnterAction(onDeclineEnter);
                DeclineActionPanel.Button.Instance.SetPointerExitAction(onDeclineExit);
            }
            
            // Social notifications stay suspended while the panel is up. OnTargetingCancelled
            // resumes them only if the panel was still active.
            SceneSingleton<GameController>.Instance.SocialNotification.Suspend(true);
        }

        private Color targetingArrowColor {
            get {
                Color color = GlobalSingleton<GameDatabase>.Instance.uiData.DefaultTargetingArrowColor;

                // Styles not listed here keep the database default colour.
                switch (Style) {
                    case TargetingStyle.Summon:
                    case TargetingStyle.SummonSecondPhase:
                        color = GlobalSingleton<GameDatabase>.Instance.uiData.SummonTargetingArrowColor;
                        break;
                    case TargetingStyle.StandardAction:
                        color = GlobalSingleton<GameDatabase>.Instance.uiData.StandardActionTargetingArrowColor;
                        break;
                    case TargetingStyle.SpellAbility:
                    case TargetingStyle.SpellAbilitySecondPhase:
                    case TargetingStyle.ActivateTargetedAbility:
                    case TargetingStyle.ActivateTargetedAbilityCancellable:
                        color = GlobalSingleton<GameDatabase>.Instance.uiData.SpellAbilityTargetingArrowColor;
                        break;
                }

                return color;
            }
        }
        
        private void onDeclineEnter(PointerEventData eventData)
        {
            // Hovering the decline button hides the pointer arrow so it does not point at the
            // button.
            UsePointerTargetingArrows = false;
        }

        private void onDeclineExit(PointerEventData eventData)
        {
            // The arrow comes back only if the Targeting state is still active, so leaving the
            // button after a decline click does not re-show it.
            if (ModalStates.Instance.IsActive(ModalState.Targeting))
            {
                UsePointerTargetingArrows = true;
            }
        }

        private void onClickDecline()
        {
            // A decline counts as a cancellation: single-target callers receive
            // NullEntity.Instance and multi-target callers receive null.
            if (XDebug.Verify(CanDeclineActivation))
            {
                CancelTargeting();
            }
        }

        public void CancelTargeting(bool callEndTargetingFxn = true, bool isLocalUIAction = true) {
            // Dropping both callbacks here means OnTargetingCancelled still tears down but reports
            // to no one.
            if (!callEndTargetingFxn) {
                onEndTargetingFn = null;
                onEndMultiTargetFn = null;
            }

            // Does nothing unless the Targeting state is active. Otherwise it swaps in an end
            // function carrying isLocalUIAction and then clears the state, which runs that
            // function.
            if (ModalStates.Instance.IsActive(ModalState.Targeting)) {
                ModalStates.Instance.SetEndFunction(ModalState.Targeting, () => OnTargetingCancelled(isLocalUIAction));
                ModalStates.Instance.Clear(ModalState.Targeting);
            }
        }

        private void SelectTarget(TargetableObject targetableObject) {
            IEntity targetEntity = targetableObject.TargetEntity;
            TargetingArrowBase newArrow = null;
            // Selected-target arrows are drawn only when enabled and when the source still exists
            // in the scene; otherwise the Target entry holds a null arrow.
            if (UseSelectedTargetingArrows && Source.ExistsInScene()) {
                newArrow = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.TargetingArrow);
                newArrow.Begin(GlobalSingleton<GameDatabase>.Instance.uiData.DefaultTargetingArrowColor, Source.Transform, targetableObject.DestinationTransform);
            }

            // No duplicate check is made here; OnPointerClick checks isSelected before it calls
            // this.
            Targets.Add(new Target(targetableObject, newArrow));

            // Completion: the mode picks which callback fires, and isLocalUIAction is always true
            // on this path. For example, Single with DesiredTargets 1 fires onEndTargetingFn with
            // the just-selected entity on the first call.
            if (Targets.Count == DesiredTargets) {
                switch (TargetingMode) {
                    case TargetingMode.Single:
                    case TargetingMode.DragSingle:
                        onEndTargetingFn?.Invoke(new TargetingEndParams {
                            isLocalUIAction = true,
                            target = TargetEntity,
                            targetingParam = targetingParam
                        });
                        break;
                    case TargetingMode.Toggle:
                    case TargetingMode.ToggleAndDrag:
                        onEndMultiTargetFn?.Invoke(new TargetingEndMultiParams {
                            isLocalUIAction = true,
                            target = TargetEntities,
                            targetingParam = targetingParam
                        });
                        break;
                }

                // Cleared before CancelTargeting so the teardown in OnTargetingCancelled skips its
                // cancellation callback and the caller is notified only once.
                IsTargeting = false;
                targetingParam = null;
                CancelTargeting();
            }
        }

        private void UnselectTarget(TargetableObject targetableObject) {
            // Removes the first matching entry and destroys its arrow. An object that is not
            // selected leaves the list unchanged.
            for (var i = 0; i < Targets.Count; ++i)
            {
                if (Targets[i].TargetableObject != targetableObject)
                    continue;
                
                Targets[i].Destroy();
                Targets.RemoveAt(i);
                return;
            }
        }

        public void Clear() {
            // Destroys every selection arrow and removes all three pointer handlers that drag and
            // touch sessions may have added.
            foreach (var currTarget in Targets) {
                currTarget.Destroy();
            }

            Targets.Clear();

            GlobalSingleton<InputController>.Instance.OnPointerUp -= DragTargetingPointerUp;

            SceneSingleton<FullScreenOverlay>.Instance.OnPointerDownEvent -= OnDelayedSingleDragTargetingPointerDown;
            SceneSingleton<FullScreenOverlay>.Instance.OnPointerUpEvent -= OnDelayedSingleDragTargetingPointerUp;
        }

        public override bool Awake() {
            // The base Awake result is only reported through Verify; the object then starts
            // inactive until a session begins.
            XDebug.Verify(base.Awake());
            gameObject.SetActive(false);
            return true;
        }

        public void Update() {
            if (!IsTargeting)
                return;
            
            // Right-click cancels only while a session is running, a mouse is present and the
            // style allows it.
            if (AllowRightClickCancel && Input.mousePresent && Input.GetMouseButtonDown((int)MouseButton.Right)) {
                CancelTargeting();
            }
        }

        /// <summary>
        /// Teardown run as the Targeting modal end function, whether the session completed or was
        /// cancelled.
        /// </summary>
        void OnTargetingCancelled(bool isLocalUIAction) {
            ModalStates.Instance.Clear(ModalState.TargetingDarken);

            TargetingArrow.End();

            // True here only when the session did not complete through SelectTarget. In that case
            // the caller receives a cancellation with NullEntity.Instance or a null list.
            if (IsTargeting) {
                IsTargeting = false;
                // The param is copied and the field cleared before the callback, so the callback
                // gets the value in its params while TargetingParam already reads null.
                object targetingParamLocal = targetingParam;
                targetingParam = null;
                switch (TargetingMode) {
                    case TargetingMode.Single:
                    case TargetingMode.DragSingle:
                        onEndTargetingFn?.Invoke(new TargetingEndParams {
                            isLocalUIAction = isLocalUIAction,
                            target = NullEntity.Instance,
                            targetingParam = targetingParamLocal
                        });
                        break;
                    case TargetingMode.Toggle:
                        onEndMultiTargetFn?.Invoke(new TargetingEndMultiParams {
                            isLocalUIAction = isLocalUIAction,
                            target = null,
                            targetingParam = targetingParamLocal
                        });
                        break;
                }
            }

            // Pairs with initializeDeclineButton: the button is made non-interactable, the panel
            // is hidden and social notifications resume.
            if (DeclineActionPanel != null && DeclineActionPanel.IsActive())
            {
                ProxyButton.VerifySetButtonInteractable(DeclineActionPanel.Button, false);
                DeclineActionPanel.Hide();
                SceneSingleton<GameController>.Instance.SocialNotification.Suspend(false);
            }
            
            // After Clear, IsValidTarget is false because IsTargeting is off, so UpdateTargetables
            // marks every targetable NotTargetable and disables it before the object is switched
            // off.
            Clear();
            UpdateTargetables();
            gameObject.SetActive(false);
        }

        void OnDelayedSingleDragTargetingPointerDown(object sender, EventArgs args) {
            // A touch press on the overlay shows the arrow for the duration of the drag.
            UsePointerTargetingArrows = true;
        }

        private void OnDelayedSingleDragTargetingPointerUp(object sender, EventArgs args) {
            // The arrow hides on release. Without a sticky target, sessions that forbid
            // right-click cancel keep waiting rather than cancelling.
            UsePointerTargetingArrows = false;

            if (StickyTarget != null) {
                SelectTarget(StickyTarget);
            } else if (AllowRightClickCancel) {
                CancelTargeting();
            }
        }

        private void UpdateTargetables() {
            // Only targetables still present in the scene are refreshed.
            foreach (var currTargetable in TargetableObject.Enumerate()) {
                if (currTargetable.ExistsInScene()) {
                    UpdateTargetable(currTargetable);
                }
            }
        }

        public void UpdateTargetable(TargetableObject targetable) {
            // The state is Targeting when the object is valid and either selected or sticky,
            // Targetable when it is only valid, and NotTargetable otherwise. The enabled flag
            // mirrors validity.
            bool isTargetableNow = IsValidTarget(targetable.TargetEntity);
            bool isTargetTargeted = isTargetableNow && (isSelected(targetable) || StickyTarget == targetable);

            targetable.enabled = isTargetableNow;

            if (!XDebug.Verify(targetable.SetTargetState != null))
                return;
            
            targetable.SetTargetState(isTargetTargeted ? 
                TargetableObject.TargetStateT.Targeting : 
                isTargetableNow ? 
                    TargetableObject.TargetStateT.Targetable : 
                    TargetableObject.TargetStateT.NotTargetable
            );
        }

        /// <summary>
        /// Picks cards from a player's hand. Without targetPlayer, it first starts a board session
        /// to choose a player and re-enters with that player, reporting null to onTargetsSelected
        /// if either phase fails; it returns true then because the outcome is still pending. With a
        /// player, it returns false if the game is over, the acting entity is missing from the game
        /// state, the wheel is absent or busy, or no hand card qualifies.
        /// </summary>
        public bool BeginHandTargeting(int actingPlayer,
                                       IEntity actingEntity,
                                       SCardAbility ability,
                                       int abilityIndex,
                                       Player targetPlayer,
                                       Action<SCardAbility, int, List<IEntity>> onTargetsSelected) {
            var sgame = SceneSingleton<GameController>.Instance.SGame;
            if (sgame.IsGameOver)
                return false;

            var scontroller = sgame.players[actingEntity.PlayerIdx];

            if (targetPlayer != null) {
                var sactingEntity = sgame.GetEntity(actingEntity.Iid);
                if (sactingEntity == null)
                    return false;

                var cardWheel = SceneSingleton<GameController>.Instance.CardWheel;
                if (XDebug.Verify(cardWheel != null) && !cardWheel.IsActive) {
                    int minReqTargets, maxReqTargets;
                    var sactingPlayer = sgame.GetPlayer(targetPlayer.Index);
                    sgame.ActingPlayer = actingPlayer;
                    // Fills the minimum and maximum selection counts for an Activate trigger,
                    // using the target player's state record. ActingPlayer is set just before the
                    // call.
                    SAbilities.GetTargetCounts(sgame, sactingEntity, Trigger.Activate, sactingPlayer, out minReqTargets, out maxReqTargets);
                    var validCandidates = new List<Card>();
                    // Each hand card is checked against the ability through a fresh activation
                    // context. Qualifying cards are activated and offered as candidates.
                    foreach (var card in targetPlayer.Hand.Cards)
                    {
                        var targetSEntity = sgame.GetEntity(card.Iid);
                        var instanceContext = new SActivationContext(sgame, sactingEntity, Trigger.Activate, targetSEntity);
                        if (ability.IsTriggeredOnTarget(instanceContext)) {
                            card.SetActive(true);
                            validCandidates.Add(card);
                        }
                    }

                    if (validCandidates.Count > 0) {
                        // Any previous wheel session is cancelled and its values reset before this
                        // one is configured.
                        cardWheel.Cancel();
                        cardWheel.ClearValues();
                        cardWheel.ControlFlags = CardWheelControlFlags.Ok | CardWheelControlFlags.Cancel;
                        // Single only when exactly one card is required. For example, min 1 and
                        // max 1 gives Single, while min 1 and max 3 or min 0 and max 1 gives
                        // Toggle.
                        cardWheel.TargetingMode = (minReqTargets == maxReqTargets) && (maxReqTargets == 1) ? TargetingMode.Single : TargetingMode.Toggle;
                        cardWheel.SetInstructions(ability.Data.WheelTitle, ability.CardGuid, minReqTargets, maxReqTargets);

                        // The validator drives whether OK is enabled as the selection count
                        // changes, and it is disposed by the second close handler.
                        var validator = new SelectionCountValidator(cardWheel, minReqTargets, maxReqTargets);
                        cardWheel.IsOkayValid = () => validator.IsValid;
                        validator.IsValidChanged += (sender, args) => cardWheel.OnOkayValidatorChanged();
                        // Close handlers run in the order they were added, so results are reported
                        // before the validator is disposed.
                        cardWheel.OnClose += (sender, args) => OnEndHandTargeting(onTargetsSelected, ability, abilityIndex, cardWheel, args);
                        cardWheel.OnClose += (sender, args) => validator.Dispose();

                        // The filter lambda evaluates the same ability check per card, resetting
                        // ActingPlayer each time.
                        cardWheel.Show(
                            CardWheelType.HandTargeting,
                            targetPlayer.Hand,
                            validCandidates,
                            card => {
                                var targetSEntity = sgame.GetEntity(card.Iid);
                                sgame.ActingPlayer = actingPlayer;
                                var instanceContext = new SActivationContext(sgame, sactingEntity, Trigger.Activate, targetSEntity);
                                return ability.IsTriggeredOnTarget(instanceContext);
                            },
                            false
                        );

                        return true;
                    }
                }

                return false;
            }

            // First phase: the board pick of a player. A cancelled or failed pick, or a failed
            // second phase, reports null to the caller.
            ActivateAbilityTargetHand(actingEntity, ability, (Player targetedPlayer) => {
                if (targetedPlayer != null) {
                    if (!BeginHandTargeting(actingPlayer, actingEntity, ability, abilityIndex, targetedPlayer, onTargetsSelected)) {
                        onTargetsSelected(ability, abilityIndex, null);
                    }
                } else {
                    onTargetsSelected(ability, abilityIndex, null);
                }
            });

            return true;
        }

        private void OnEndHandTargeting(Action<SCardAbility, int, List<IEntity>> onTargetsSelected, SCardAbility ability, int abilityIndex, CardWheel cardWheel, CardWheel.SelectionEventArgs args) {
            // Only a close whose flags equal exactly Ok counts as accepted.
            bool okay = args.SelectionControlFlags == CardWheelControlFlags.Ok;
            // Cards in the wheel are returned with the IdleInHand state before results are built.
            cardWheel.RemoveAll(CardState.IdleInHand);

            List<IEntity> targetResults = null;
            // An accepted close yields a list of the selected cards, while a cancelled one yields
            // null.
            if (okay) {
                targetResults = new List<IEntity>();
                foreach (var target in cardWheel.SelectedCards) {
                    targetResults.Add(target);
                }
            }

            onTargetsSelected(ability, abilityIndex, targetResults);
        }

        /// <summary>
        /// Board pick of a player entity whose relation to the acting entity's player passes the
        /// ability's target flags. A cancelled session delivers NullEntity.Instance, which casts to
        /// a null Player, so the Verify fails and null is passed on.
        /// </summary>
        public void ActivateAbilityTargetHand(IEntity actingEntity, SCardAbility ability, Action<Player> onTargetedGraveyard) {
            var sgame = SceneSingleton<GameController>.Instance.SGame;
            var scontroller = sgame.players[actingEntity.PlayerIdx];

            StartTargeting(
                GameController.GetActiveController(actingEntity),
                actingEntity,
                TargetingStyle.SpellAbilitySecondPhase,
                (entity) => entity.ActionTargetType == ActionTarget.Type.Player && ability.Data.targetFlags.CanTargetRelation(sgame.GetRelation(scontroller.GetPlayerIdx(sgame), entity.PlayerIdx)),
                x => {
                    var targetPlayer = x.target as Player;
                    if (XDebug.Verify(targetPlayer != null)) {
                        onTargetedGraveyard(targetPlayer);
                    } else {
                        onTargetedGraveyard(null);
                    }
                }
            );
        }

        /// <summary>
        /// Graveyard counterpart of BeginHandTargeting. It has no game-over check, but it returns
        /// false while the target's graveyard presentation channel is blocked.
        /// </summary>
        public bool BeginGraveyardTargeting(int actingPlayer,
                                            IEntity actingEntity,
                                            SCardAbility ability,
                                            int abilityIndex,
                                            Player targetPlayer,
                                            Action<SCardAbility, int, List<IEntity>> onTargetsSelected) {
            var sgame = SceneSingleton<GameController>.Instance.SGame;
            var scontroller = sgame.players[actingEntity.PlayerIdx];

            if (targetPlayer != null) {
                var sactingEntity = sgame.GetEntity(actingEntity.Iid);
                if (sactingEntity == null)
                    return false;

                if (PresentationQueue.Instance.IsBlocked(targetPlayer.Iid, PresentationChannel.Graveyard))
                    return false;

                var cardWheel = SceneSingleton<GameController>.Instance.CardWheel;
                if (XDebug.Verify(cardWheel != null) && !cardWheel.IsActive) {
                    int minReqTargets, maxReqTargets;
                    var sactingPlayer = sgame.GetPlayer(targetPlayer.Index);
                    sgame.ActingPlayer = actingPlayer;
                    SAbilities.GetTargetCounts(sgame, sactingEntity, Trigger.Activate, sactingPlayer, out minReqTargets, out maxReqTargets);
                    var validCandidates = new List<Card>();
                    foreach (var card in targetPlayer.Graveyard.Cards) {
                        var targetSEntity = sgame.GetEntity(card.Iid);
                        var instanceContext = new SActivationContext(sgame, sactingEntity, Trigger.Activate, targetSEntity);
                        if (ability.IsTriggeredOnTarget(instanceContext)) {
                            card.SetActive(true);
                            validCandidates.Add(card);
                        }
                    }

                    if (validCandidates.Count > 0) {
                        // Reversed so the wheel receives the candidates in the opposite order to
                        // Graveyard.Cards; the left-side label carries the localized GraveyardTop
                        // text.
                        validCandidates.Reverse();
                        cardWheel.Cancel();
                        cardWheel.ClearValues();
                        cardWheel.ControlFlags = CardWheelControlFlags.Ok | CardWheelControlFlags.Cancel;
                        cardWheel.TargetingMode = (minReqTargets == maxReqTargets) && (maxReqTargets == 1) ? TargetingMode.Single : TargetingMode.Toggle;
                        cardWheel.SetInstructions(ability.Data.WheelTitle, ability.CardGuid, minReqTargets, maxReqTargets);

                        var validator = new SelectionCountValidator(cardWheel, minReqTargets, maxReqTargets);
                        cardWheel.IsOkayValid = () => validator.IsValid;
                        validator.IsValidChanged += (sender, args) => cardWheel.OnOkayValidatorChanged();
                        cardWheel.OnClose += (sender, args) => OnEndGraveyardTargeting(onTargetsSelected, ability, abilityIndex, cardWheel, args);
                        cardWheel.OnClose += (sender, args) => validator.Dispose();

                        cardWheel.SetLeftRightLabels(Localization.Get("GraveyardTop"), null);
                        cardWheel.Show(
                            CardWheelType.GraveyardTargeting,
                            targetPlayer.Graveyard,
                            validCandidates,
                            card => {
                                var targetSEntity = sgame.GetEntity(card.Iid);
                                sgame.ActingPlayer = actingPlayer;
                                var instanceContext = new SActivationContext(sgame, sactingEntity, Trigger.Activate, targetSEntity);
                                return ability.IsTriggeredOnTarget(instanceContext);
                            },
                            false
                        );

                        return true;
                    }
                }

                return false;
            }

            ActivateAbilityTargetGraveyard(actingEntity, ability, (Player targetedPlayer) => {
                if (targetedPlayer != null) {
                    if (!BeginGraveyardTargeting(actingPlayer, actingEntity, ability, abilityIndex, targetedPlayer, onTargetsSelected)) {
                        onTargetsSelected(ability, abilityIndex, null);
                    }
                } else {
                    onTargetsSelected(ability, abilityIndex, null);
                }
            });

            return true;
        }

        /// <summary>
        /// After a graveyard wheel closes, each wheel card is routed: unselected ones, or all of
        /// them on cancel, go back to their owner's graveyard, and selected ones are detached from
        /// any visual container. The caller then receives the selected cards, or null on cancel.
        /// </summary>
        private void OnEndGraveyardTargeting(Action<SCardAbility, int, List<IEntity>> onTargetsSelected, SCardAbility ability, int abilityIndex, CardWheel cardWheel, CardWheel.SelectionEventArgs args) {
            bool okay = args.SelectionControlFlags == CardWheelControlFlags.Ok;

            foreach (var card in cardWheel.Cards) {
                if (XDebug.Verify(card != null)) {
                    // A card whose container is no longer the wheel is reported through Verify,
                    // and the current zoom is released.
                    if (!XDebug.Verify(card.VisualContainer == cardWheel))
                        GameController.ZoomTarget.Unzoom();

                    if (!okay || !cardWheel.IsSelected(card)) {
                        if (XDebug.Verify(card.Owner != null)) {
                            card.Owner.AddCardToGraveyard(card);
                        }
                    } else {
                        card.SetVisualContainer(null, 0);
                    }
                }
            }

            List<IEntity> targetResults = null;
            if (okay) {
                targetResults = new List<IEntity>();
                foreach (var target in cardWheel.SelectedCards) {
                    targetResults.Add(target);
                }
            }

            onTargetsSelected(ability, abilityIndex, targetResults);
        }

        /// <summary>
        /// Same board pick as ActivateAbilityTargetHand, but for Graveyard entities; the callback
        /// receives the graveyard's Owner.
        /// </summary>
        public void ActivateAbilityTargetGraveyard(IEntity actingEntity, SCardAbility ability, Action<Player> onTargetedGraveyard) {
            var sgame = SceneSingleton<GameController>.Instance.SGame;
            var scontroller = sgame.players[actingEntity.PlayerIdx];

            StartTargeting(
                GameController.GetActiveController(actingEntity),
                actingEntity,
                TargetingStyle.SpellAbilitySecondPhase,
                (entity) => entity.ActionTargetType == ActionTarget.Type.Graveyard && ability.Data.targetFlags.CanTargetRelation(sgame.GetRelation(scontroller.GetPlayerIdx(sgame), entity.PlayerIdx)),
                x => {
                    var targetPlayer = x.target as Graveyard;
                    if (XDebug.Verify(targetPlayer != null)) {
                        onTargetedGraveyard(targetPlayer.Owner);
                    } else {
                        onTargetedGraveyard(null);
                    }
                }
            );
        }

        /// <summary>
        /// Library counterpart. Candidates come from the game-state library, not the visual one,
        /// and each qualifying entry is materialised as a card drawn into view. Selections are
        /// reported as library ActionTargets built from a card-to-target map.
        /// </summary>
        public bool BeginLibraryTargeting(int actingPlayer,
                                          IEntity actingEntity,
                                          SCardAbility ability,
                                          int abilityIndex,
                                          Player targetPlayer,
                                          Action<SCardAbility, int, List<ActionTarget>> onTargetsSelected) {
            var sgame = SceneSingleton<GameController>.Instance.SGame;
            var scontroller = sgame.players[actingEntity.PlayerIdx];

            if (targetPlayer != null) {
                var sactingEntity = sgame.GetEntity(actingEntity.Iid);
                if (sactingEntity == null)
                    return false;

                if (PresentationQueue.Instance.IsBlocked(targetPlayer.Iid, PresentationChannel.Library))
                    return false;

                var cardWheel = SceneSingleton<GameController>.Instance.CardWheel;
                if (XDebug.Verify(cardWheel != null) && !cardWheel.IsActive) {
                    int minReqTargets, maxReqTargets;
                    var sactingPlayer = sgame.GetPlayer(targetPlayer.Index);
                    sgame.ActingPlayer = actingPlayer;
                    SAbilities.GetTargetCounts(sgame, sactingEntity, Trigger.Activate, sactingPlayer, out minReqTargets, out maxReqTargets);
                    var validCandidates = new List<Card>();
                    var cardToLibCardActionTarget = new Dictionary<Card, ActionTarget>();
                    // Entries with an Invalid iid are skipped. Eligibility is decided only by the
                    // ability's target-type flags, not by a per-card trigger check as in hand and
                    // graveyard.
                    for (int i = 0; i < sactingPlayer.library.Count; i++) {
                        var libCard = sactingPlayer.library[i];
                        if (libCard.iid == IID.Invalid)
                            continue;

                        if (ability.Data.targetFlags.CanTargetType(libCard.Data.ActionTargetType)) {
                            // Reveal flags are computed for the acting controller's index and
                            // applied to the drawn card.
                            var revealFlags = SPlayer.Reveal(libCard.revealed, scontroller.Index, true);
                            var card = targetPlayer.Library.DrawCard(libCard.iid, libCard.Guid, libCard.BurnState, revealFlags, revealFlags, libCard.Flags);
                            validCandidates.Add(card);
                            // The map links each drawn visual card to a library ActionTarget so
                            // the selection can be translated back on close.
                            cardToLibCardActionTarget.Add(card, ActionTarget.BuildLibraryCard(libCard.iid, targetPlayer.Index, libCard.Guid));
                        }
                    }

                    // The wheel opens only when there are enough candidates. For example, a
                    // minimum of 2 with one candidate skips it, while a minimum of 0 opens it even
                    // with none.
                    if (validCandidates.Count >= minReqTargets) {
                        cardWheel.ClearValues();
                        cardWheel.ControlFlags = CardWheelControlFlags.Ok | CardWheelControlFlags.Cancel;
                        cardWheel.TargetingMode = (minReqTargets == maxReqTargets) && (maxReqTargets == 1) ? TargetingMode.Single : TargetingMode.Toggle;
                        cardWheel.SetInstructions(ability.Data.WheelTitle, ability.CardGuid, minReqTargets, maxReqTargets);

                        var validator = new SelectionCountValidator(cardWheel, minReqTargets, maxReqTargets);
                        cardWheel.IsOkayValid = () => validator.IsValid;
                        validator.IsValidChanged += (sender, args) => cardWheel.OnOkayValidatorChanged();
                        // Returning null allows adding the card; once the validator reaches its
                        // maximum, the localized MaxCardsSelected text is returned to refuse it.
                        cardWheel.CanTarget = (card) => {
                            return validator.CanAdd ? null : Localization.Get("MaxCardsSelected");
                        };
                        cardWheel.OnClose += (sender, args) => OnEndLibraryTargeting(onTargetsSelected, ability, abilityIndex, targetPlayer, cardToLibCardActionTarget, cardWheel, args);
                        cardWheel.OnClose += (sender, args) => validator.Dispose();

                        cardWheel.SetLeftRightLabels(null, Localization.Get("LibraryTop"));
                        cardWheel.Show(CardWheelType.LibraryTargeting, targetPlayer.Library, validCandidates, (cc) => false, false);

                        return true;
                    }

                    // When the wheel is not shown, every drawn card is animated back onto the top
                    // of the target's library before false is returned.
                    foreach (var card in validCandidates) {
                        targetPlayer.Library.AnimateAddCardTop(card, GlobalSingleton<GameDatabase>.Instance.uiData.UnzoomTime);
                    }
                }

                return false;
            }

            ActivateAbilityTargetLibrary(actingEntity, ability, (Player targetedPlayer) => {
                if (targetedPlayer != null) {
                    if (!BeginLibraryTargeting(actingPlayer, actingEntity, ability, abilityIndex, targetedPlayer, onTargetsSelected)) {
                        onTargetsSelected(ability, abilityIndex, null);
                    }
                } else {
                    onTargetsSelected(ability, abilityIndex, null);
                }
            });

            return true;
        }

        /// <summary>
        /// Board pick of Library entities under the ability's relation flags; the callback receives
        /// the library's Player, or null on cancel.
        /// </summary>
        private void ActivateAbilityTargetLibrary(IEntity actingEntity, SCardAbility ability, Action<Player> onTargetedLibrary) {
            var sgame = SceneSingleton<GameController>.Instance.SGame;
            var scontroller = sgame.players[actingEntity.PlayerIdx];

            StartTargeting(
                GameController.GetActiveController(actingEntity),
                actingEntity,
                TargetingStyle.SpellAbilitySecondPhase,
                (entity) => entity.ActionTargetType == ActionTarget.Type.Library && ability.Data.targetFlags.CanTargetRelation(sgame.GetRelation(scontroller.GetPlayerIdx(sgame), entity.PlayerIdx)),
                (x) => {
                    var targetPlayer = x.target as Library;
                    if (XDebug.Verify(targetPlayer != null)) {
                        onTargetedLibrary(targetPlayer.Player);
                    } else {
                        onTargetedLibrary(null);
                    }
                }
            );
        }

        private void OnEndLibraryTargeting(Action<SCardAbility,
                                                  int,
                                                  List<ActionTarget>> onTargetsSelected,
                                           SCardAbility ability,
                                           int abilityIndex,
                                           Player targetPlayer,
                                           Dictionary<Card, ActionTarget> cardToLibCardActionTarget,
                                           CardWheel cardWheel,
                                           CardWheel.SelectionEventArgs args) {
            // Cache the dictionary lookup on the player (which may survive longer than targeting), in case things need to be decoded later for debugging purposes.
            targetPlayer.LibraryCardTargets = cardToLibCardActionTarget;

            bool okay = args.SelectionControlFlags == CardWheelControlFlags.Ok;

            // Unselected cards, or all of them on cancel, animate back onto their owner's library
            // top; selected cards are detached from the wheel.
            foreach (var card in cardWheel.Cards) {
                if (XDebug.Verify(card != null)) {
                    if (!XDebug.Verify(card.VisualContainer == cardWheel))
                        GameController.ZoomTarget.Unzoom();

                    if (!okay || !cardWheel.IsSelected(card)) {
                        if (XDebug.Verify(card.Owner != null)) {
                            card.Owner.Library.AnimateAddCardTop(card, GlobalSingleton<GameDatabase>.Instance.uiData.UnzoomTime);
                        }
                    } else {
                        card.SetVisualContainer(null, 0);
                    }
                }
            }

            List<ActionTarget> targetResults = null;

            // A selected card missing from the map makes the method call
            // TryCleanupLibraryCardTargets and stop, so the caller receives only the targets
            // translated before it.
            if (okay) {
                targetResults = new List<ActionTarget>();

                foreach (var target in cardWheel.SelectedCards) {
                    if (cardToLibCardActionTarget.TryGetValue(target, out var value)) {
                        targetResults.Add(value);
                    } else {
                        targetPlayer.TryCleanupLibraryCardTargets();
                        break;
                    }
                }
            }

            onTargetsSelected(ability, abilityIndex, targetResults);
        }
        
        /// <summary>
        /// Finds the slot for a player-modifier card. A negative index means no free slot, so the
        /// player is shown an instruction and picks one of their own occupied slots to replace. A
        /// cancel yields NullEntity.Instance, which casts to null for the callback.
        /// </summary>
        public void GetArtifactCastTarget(Player controller, IEntity source, CardData toCast, Action<PlayerModifierSlot> callback) {
            int playerArtifactIndex = SceneSingleton<GameController>.Instance.SGame.GetPlayer(controller.Index).GetCastPlayerModifierSlotIndex(toCast.EffectFlags, toCast);
            if (playerArtifactIndex < 0) {
                int instructionId = SceneSingleton<GameController>.Instance.DisplayInstruction(Localization.Get("MaxPlayerModifierChooseReplacement"));
                StartTargeting(GameController.GetActiveController(controller),
                    source,
                    TargetingStyle.SpellAbility,
                    (target) => IsValidArtifactReplacementSlot(target, controller.Index),
                    (args) => {
                        SceneSingleton<GameController>.Instance.HideInstruction(instructionId);
                        callback(args.target as PlayerModifierSlot);
                    },
                    null,
                    null);
            } else {
                // With a free slot index the callback runs at once, with null if that slot cannot
                // be fetched.
                var playerModifierSlot = controller.GetPlayerModifierSlot(playerArtifactIndex);
                if (XDebug.Verify(playerModifierSlot != null)) {
                    callback(playerModifierSlot);
                } else {
                    callback(null);
                }
            }
        }

        private static bool IsValidArtifactReplacementSlot(IEntity target, int playerIndex) {
            var playerModifierSlot = target as PlayerModifierSlot;
            // Accepts only a player-modifier slot that is occupied and belongs to the given player
            // index.
            return (playerModifierSlot != null) && (playerModifierSlot.PlayerModifier != null) && (playerModifierSlot.PlayerIdx == playerIndex);
        }

        /// <summary>
        /// Draws a tracked arrow from source to target. A null target gives a null destination, and
        /// DestroyIfNullTarget is set on the arrow.
        /// </summary>
        public void CreateCastingArrow(Color color, IEntity source, IEntity target) {
            if (!XDebug.Verify(source != null && TargetingArrow != null))
                return;

            var castingArrow = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.TargetingArrow, transform.parent);

            if (!XDebug.Verify(castingArrow != null))
                return;

            Transform targetTransform = null;
            if (target != null) {
                targetTransform = target.Transform;

                // Player targets point at their portrait image when one is present; otherwise the
                // entity's own transform is used.
                if (target.ActionTargetType == ActionTarget.Type.Player) {
                    var player = target as Player;
                    if (XDebug.Verify(player != null && player.Portrait != null && player.Portrait.portraitImage != null)) {
                        targetTransform = player.Portrait.portraitImage.transform;
                    }
                }
            }

            castingArrow.Begin(color, source.Transform, targetTransform);
            castingArrow.DestroyIfNullTarget = true;

            // The list is created on first use for a source or when a null list is stored, so
            // later arrows from the same source add to it.
            if (!castingArrows.TryGetValue(source.Iid, out var arrows) || (arrows == null)) {
                castingArrows[source.Iid] = arrows = new List<TargetingArrowBase>();
            }

            arrows.Add(castingArrow);
        }

        public void CancelCastingArrows(IID iid) {
            // An unknown IID does nothing. Otherwise every arrow is ended and destroyed and the
            // key is removed.
            if (castingArrows.TryGetValue(iid, out var arrows)) {
                if (arrows != null) {
                    foreach (var ca in arrows) {
                        // Unity's overloaded null check treats destroyed objects as null, so
                        // arrows already destroyed elsewhere are skipped.
                        if (ca != null) {
                            ca.End();
                            Destroy(ca.gameObject);
                        }
                    }
                }

                castingArrows.Remove(iid);
            }
        }
    }
}
