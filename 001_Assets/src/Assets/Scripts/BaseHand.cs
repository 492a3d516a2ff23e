/*
 * A Unity component that stands for one player's hand in a card game. It keeps two orders of
 * cards: a logical list (`cards`) and a visual order, which is the child order under this
 * transform and may include `Placeholder` children that hold a slot for a card on its way in. Each
 * frame, `Update` rechecks the rect size and refreshes tooltips, and it notices when interaction
 * becomes allowed or blocked. Layout always runs through `AdjustCardPositions`, which walks the
 * children and asks the abstract `GetPositionInHand` where each slot goes. Adding a card needs
 * `card.LogicalContainer` set to this hand first. Then `AddLogical` and `AddVisual` put it in the
 * list and under the transform, unless the card wheel takes it. Selection goes through
 * `HandCardSelect` actions, and the `Select`/`Unselect` callbacks update `FrontCardIdx` and the
 * tooltip timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec;
using BrisaTec.Util;
using Moona;

namespace BrisaTec.Ccg
{
/// <summary>
/// Derived classes supply the fan layout through `GetPositionInHand`. Enumerating the hand walks
/// the logical list, not the child transforms.
/// </summary>
public abstract class BaseHand : MonoBehaviour, IBeginPlayPhaseHandler, IEndPlayPhaseHandler, ISettingsChangeHandler, ICardContainer, IEnumerable<Card>
{
    /// <summary>
    /// When set, the card up vector is flipped in `getCardRotation`, selection no longer
    /// straightens a card, and `UpdateTooltips` never shows tooltips.
    /// </summary>
    public bool back;

    /// <summary>
    /// When assigned, the inverse of this canvas's local scale becomes `cardscale` in
    /// `updateHandDimensions`. When null, the scale is one.
    /// </summary>
    public Canvas Canvas;

    #region private

    /// <summary>
    /// Last rect seen by `updateHandDimensions`. A relayout happens only when the current rect
    /// differs from it.
    /// </summary>
    protected Rect handRect;
    protected RectTransform rectTransform;

    /// <summary>
    /// Inverse canvas scale; for example, a canvas scale of 0.5 gives 2 on each axis.
    /// </summary>
    protected Vector3 cardscale = Vector3.one;
    protected float cardwidth = 1;
    /// <summary>
    /// `Time.time` of the last selection. Tooltips wait `TooltipDelay` past this, and `Unselect`
    /// sets it to infinity so no tooltip timer runs.
    /// </summary>
    protected float SelectedCardStart = 0;
    protected bool manualSelection = false;
    /// <summary>
    /// Logical order of the cards this hand owns. It can differ in length from the child list,
    /// because placeholders and cards still animating also sit under the transform.
    /// </summary>
    protected List<Card> cards = new List<Card>();

    #endregion

    #region events

    /// <summary>
    /// Raised only through `raiseOnPointerEvent`. Nothing is raised when there are no subscribers.
    /// </summary>
    public event EventHandler<PointerEventArgs> OnPointerEvent;
    
    /// <summary>
    /// Binds the owning player. Until this is called, most state checks return false or null,
    /// because they test `Player` first.
    /// </summary>
    public void Init (Player player)
    {
        Player = player;
    }

    /// <summary>
    /// Null when there is no front player or when its selected object is not a `Card`.
    /// </summary>
    public Card FrontPlayerSelectedCard     { get { return SelectionController.FrontPlayer != null ? SelectionController.FrontPlayer.SelectedObject as Card : null; } }
    /// <summary>
    /// Uses this hand owner's own selection controller, unlike `FrontPlayerSelectedCard`.
    /// </summary>
    protected Card SelectedCard             { get { return Player != null && Player.SelectionController != null ? Player.SelectionController.SelectedObject as Card : null; } }

    #endregion

    #region hierarchy

    public Player Player                    { get; private set; }
    public List<Card> Cards                 { get { return cards; } }
    /// <summary>
    /// Index of the card last brought to the front by selection or a move. The pointer hit test
    /// searches outward from it.
    /// </summary>
    public int FrontCardIdx                 { get; set; }
    public int Count                        { get { return Cards.Count; } }
    /// <summary>
    /// Counts every child, placeholders included, so it can be larger than `Count`.
    /// </summary>
    public int VisualCount                  { get { return transform.childCount; } }
    /// <summary>
    /// Combines the hand's world scale with `cardscale`; z is fixed at 1.
    /// </summary>
    public Vector3 CardScale                { get { return new Vector3(transform.lossyScale.x * cardscale.x, transform.lossyScale.y * cardscale.y, 1); } }
    /// <summary>
    /// Returns the game's card wheel only while its `Source` is this hand. Otherwise, and when
    /// there is no game controller, it returns null.
    /// </summary>
    public CardWheel CardWheel
    {
        get
        {
            if (GameController.Instance == null)
            {
                return null;
            }

            var cardWheel = GameController.Instance.CardWheel;

            if (cardWheel == null || cardWheel.Source != this)
            {
                return null;
            }

            return cardWheel;
        }
    }

    #endregion

    #region state

    /// <summary>
    /// The checks run in order. Replay reveals everything once the game has started and a player is
    /// bound. Next comes the local player's hidden-info rights, then the recorder state: a revealed
    /// hand shows, a spectator sees nothing more, and in a live game the front player's hand shows.
    /// </summary>
    public bool IsVisible()
    {
        var debugReveal = false;
        if (GameController.Instance.IsReplay)
        {
            debugReveal = true;
        }

        if (Player == null || !GameController.Instance.IsGameStarted)
        {
            return false;
        }

        if (debugReveal || (GameController.Instance.LocalPlayer != null && GameController.Instance.LocalPlayer.CanSeeHiddenInfoFrom(Player.Index)))
        {
            return true;
        }

        if (GameController.Instance != null)
        {
            if (GameRecorder.IsReplay)
            {
                return true;
            }

            if (Player.IsHandRevealed)
            {
                return true;
            }
            else if (GameRecorder.IsSpectator)
            {
                return false;
            }
            else if (GameRecorder.IsLive && Player.IsFrontPlayer)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// False before the game starts or while any of the listed drag, wheel or targeting modes is
    /// active. Otherwise it is true when the whole hand is visible or when at least one card is
    /// visible on its own.
    /// </summary>
    public bool IsInteractionAllowed
    {
        get
        {
            if (!GameController.IsInstantiated || !GameController.Instance.SGame.IsGameStarted || Player == null)
            {
                return false;
            }

            if (ModalStates.Instance.IsActive(ModalState.CreatureDragging)
                || ModalStates.Instance.IsActive(ModalState.CreatureActionMenuPre)
                || ModalStates.Instance.IsActive(ModalState.CreatureActionMenu)
                || ModalStates.Instance.IsActive(ModalState.CardWheel)
                || ModalStates.Instance.IsActive(ModalState.CardWheelModal)
                || ModalStates.Instance.IsActive(ModalState.TriggeredActivateTargeting)
                || ModalStates.Instance.IsActive(ModalState.CreatureActivateAbilityTargeting)
                || ModalStates.Instance.IsActive(ModalState.PlayerModifierActivateTargeting)
                || ModalStates.Instance.IsActive(ModalState.PowerActivateTargeting))
            {
                return false;
            }

            if (IsVisible())
            {
                return true;
            }

            foreach (var card in Cards)
            {
                if (card.IsVisible)
                {
                    return true;
                }
            }

            return false;
        }
    }
    /// <summary>
    /// Called only on a change, so the inner branch runs only on a true-to-false change. Any drag
    /// is cancelled and the selected card is laid out again. Castable highlights are refreshed on
    /// every change.
    /// </summary>
    protected virtual void OnIsInteractionAllowedChanged(bool wasInteractionAllowed)
    {
        if (wasInteractionAllowed || !IsInteractionAllowed)
            if (wasInteractionAllowed && !IsInteractionAllowed)
            {
                CancelDragCard();
                if (FrontPlayerSelectedCard != null)
                    AdjustCardPositions(false);
            }

        UpdateCastableHighlights();
    }

    public void Show(bool visible)
    {
        gameObject.SetActive(visible);
    }

    /// <summary>
    /// Playable only when interaction is allowed and the owner is a local human player.
    /// </summary>
    public bool IsPlayable
    {
        get
        {
            if (!IsInteractionAllowed)
            {
                return false;
            }

            return Player.IsLocal && !Player.IsAi;
        }
    }

    /// <summary>
    /// True when the frame's raycast hits this object and the top object under pointer -1 is either
    /// none or this object. Any other object on top counts as blocking.
    /// </summary>
    public bool IsPointerInside()
    {
        bool result = FramePointerData.Current.GetRaycastResults().ContainsGameObject (gameObject);
        GameObject go = FramePointerData.Current.GetPointerOverGameObject (-1);
        bool goIsInBackground = go != null && go.gameObject != gameObject;
        return result && !goIsInBackground;
    }
    /// <summary>
    /// Set only by derived classes.
    /// </summary>
    public bool PointerCaptured { get; protected set; }

    #endregion

    #region unity

    /// <summary>
    /// Caches the `RectTransform` that `updateHandDimensions` reads every frame.
    /// </summary>
    protected virtual void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        SetBackgroundColor(GameDatabase.Instance.uiData.HandBackgroundColor);
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Value of `IsInteractionAllowed` from the previous completed `Update`. It starts false.
    /// </summary>
    bool lastIsInteractionAllowed;
    /// <summary>
    /// Dimensions are updated even while the app is unfocused. The early returns for lost focus or
    /// card zoom also skip change detection, so a change is picked up on the first frame after they
    /// clear.
    /// </summary>
    public void Update()
    {
        if (!GameController.IsGameValid)
        {
            return;
        }

        updateHandDimensions();

        if (!Application.isFocused)
        {
            return;
        }
        if (ModalStates.Instance.IsActive(ModalState.CardZoom))
        {
            return;
        }

        if (IsInteractionAllowed)
        {
            UpdateTooltips();
        }

        if (lastIsInteractionAllowed != IsInteractionAllowed)
        {
            OnIsInteractionAllowedChanged(lastIsInteractionAllowed);
        }
        lastIsInteractionAllowed = IsInteractionAllowed;
    }

    /// <summary>
    /// A tooltip needs every condition to hold. The card must be selected, idle, in place and not
    /// on a back hand, and the delay must have passed. For example, a card selected at t=10 with a
    /// 0.5 delay shows its tooltips after t=10.5. `TriedToShowTooltipsButHadNone` stops repeated
    /// attempts.
    /// </summary>
    protected void UpdateTooltips()
    {
        var front = FrontPlayerSelectedCard;

        if (front != null && !front.TriedToShowTooltipsButHadNone && !front.IsTooltipCollectionShown && VisualContains (front) && isAtDesiredPosition (front) && !front.Dragging && !back && front.IsVisible && Time.time > SelectedCardStart + GameDatabase.Instance.uiData.TooltipDelay)
        {
            front.ShowTooltipCollection (front.IsZoomed);
        }
    }

    public virtual void SetSelectionDelay(float delay) { }

    /// <summary>
    /// Asks the card's current visual container for its target pose. It uses Unity's approximate
    /// `==` on vectors and quaternions, so a card still tweening does not count.
    /// </summary>
    private bool isAtDesiredPosition(Card card)
    {
        Vector3 desiredPos, desiredScale;
        Quaternion desiredRot;

        card.VisualContainer.GetCardPosition(card, out desiredPos, out desiredRot, out desiredScale);

        return card.transform.position == desiredPos
            && card.transform.rotation == desiredRot
            && card.transform.localScale == desiredScale;
    }


    /// <summary>
    /// The action may be refused, so the result is read back from the controller instead of being
    /// assumed.
    /// </summary>
    protected bool trySelect(SelectionController controller, Card card)
    {
        GamePerformer.Instance.Perform(new HandCardSelect(controller.Player, card, true));
        return controller.IsSelected(card);
    }

    /// <summary>
    /// A card can be deselected only when it is idle, not being cast, and still a child of this
    /// hand.
    /// </summary>
    protected virtual bool canUnselect(Card card)
    {
        return card != null
            && !card.Dragging
            && !card.Zooming
            && !card.Zoomed
            && !card.Casting
            && !card.PendingCast
            && card.VisualContainer == this
            && GetVisualIndexInHand(card) >= 0;
    }

    /// <summary>
    /// Applies only to the front player's selection.
    /// </summary>
    protected void tryUnselect()
    {
        Card card = FrontPlayerSelectedCard;

        if(canUnselect(card))
        {
            unselect(SelectionController.FrontPlayer, card);
        }
    }

    protected void unselect(SelectionController controller, Card card)
    {
        GamePerformer.Instance.Perform(new HandCardSelect(controller.Player, card, false));
    }

    /// <summary>
    /// No range check here; a bad index throws from the list.
    /// </summary>
    public Card GetLogicalCard(int index)
    {
        return Cards[index];
    }

    /// <summary>
    /// A placeholder child maps to the card it stands in for. An out-of-range index is reported
    /// through `XDebug.Verify` and gives null.
    /// </summary>
    public Card GetVisualCard(int index)
    {
        if (!XDebug.Verify(index >= 0 && index < VisualCount, "Invalid card index:{0}  max:{1}", index, VisualCount - 1))
        {
            return null;
        }

        var child = transform.GetChild(index);

        var card = child.GetComponent<Card>();
        if (card != null)
        {
            return card;
        }
        else
        {
            var placeholder = child.GetComponent<Placeholder>();
            if (placeholder != null)
            {
                return placeholder.card as Card;

            }
        }

        return null;
    }

    #endregion

    #region IEnumerable<Card>

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    /// <summary>
    /// Enumerates the logical list.
    /// </summary>
    public IEnumerator<Card> GetEnumerator() { return (Cards as IEnumerable<Card>).GetEnumerator(); }

    #endregion

    #region ICardContainer
    #region required

    /// <summary>
    /// Placeholders are parented here, so they take child slots and shift visual indices.
    /// </summary>
    public Transform PlaceholderParent { get { return transform; } }

    /// <summary>
    /// -1 for a non-`Card` or for a card not in the logical list.
    /// </summary>
    public int  LogicalIndex(BaseCard baseCard) { var card = baseCard as Card; if (!XDebug.Verify(card != null))  return -1; var index = Cards.IndexOf(card); return index < 0 ? -1 : index; }
    /// <summary>
    /// Scans the children directly, so it works even when the card is parented elsewhere.
    /// Placeholder children never match, because they carry no `Card` component.
    /// </summary>
    public int  VisualIndex(BaseCard baseCard)
    {
        if (baseCard == null)
        {
            return -1;
        }

        var card = baseCard as Card;
        if (!XDebug.Verify(card != null))
        {
            return -1;
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            var c = transform.GetChild(i).GetComponent<Card>();
            if (c == card)
            {
                return i;
            }
        }

        return -1;
    }

    public bool LogicalContains(Card card)  { return LogicalIndex(card) != -1; }
    public bool VisualContains(Card card)   { return VisualIndex(card) != -1; }

    #endregion

    /// <summary>
    /// Looks the card up by id and returns it only when it is a direct child here; logical
    /// membership is not checked.
    /// </summary>
    public Card GetCardInHand (IID iid)
    {
        if (!GameController.IsInstantiated)
        {
            return default(Card);
        }

        var card = GameController.Instance.TryGetObject<Card> (iid);

        if (card != null && card.transform.parent == transform)
        {
            return card;
        }

        return null;
    }

    /// <summary>
    /// Returns the sibling index within whatever parent the card has, so callers must already know
    /// the card is a child of this hand.
    /// </summary>
    public int GetVisualIndexInHand(BaseCard baseCard)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify (card != null))
            return -1;

        return card.transform.GetSiblingIndex();
    }
    /// <summary>
    /// Position in the logical list, -1 when absent.
    /// </summary>
    public int GetLogicalIndexInHand(BaseCard baseCard)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify (card != null))
            return -1;

        return Cards.IndexOf(card);
    }

    /// <summary>
    /// Precondition: the card's `LogicalContainer` is already this hand. A duplicate add leaves the
    /// list unchanged but still refreshes the hand button count.
    /// </summary>
    public void AddLogical(BaseCard baseCard)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify(card != null && card.LogicalContainer == this))
            return;

        if (!Cards.Contains(card))
        {
            Cards.Add(card);
        }
        if (Player != null && Player.HandButton != null)
        {
            Player.HandButton.UpdateCount(Count);
        }
    }
    /// <summary>
    /// `MoveCard` relayouts by itself when it moves something. Otherwise the relayout is done here.
    /// The move uses the logical list, so the card's logical slot is aligned with the visual index
    /// it was added at.
    /// </summary>
    protected virtual void onAddVisual(Card card, int index)
    {
        if (!MoveCard(card, index))
        {
            AdjustCardPositions();
        }
        if (Player != null && Player.ManaBar != null)
        {
            Player.ManaBar.OnAddCardToHand ();
        }
    }

    /// <summary>
    /// The sibling index is set after reparenting, which would otherwise put the card last. A card
    /// diverted to the card wheel skips the hand layout entirely.
    /// </summary>
    public void AddVisual(BaseCard baseCard, int index)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify(card != null && card.LogicalContainer == this))
            return;

        card.transform.SetParent(transform);
        card.transform.SetSiblingIndex(index);
        card.SetLayer(Layers.Default);
        card.UpdateCastableHighlight();

        if (divertToCardWheel(card))
        {
            return;
        }
        onAddVisual(card, index);
    }

    /// <summary>
    /// Also pulls the card out of the card wheel when it is shown there, so the wheel does not keep
    /// a card the hand no longer owns.
    /// </summary>
    public void RemoveLogical(BaseCard baseCard)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify(card != null && card.LogicalContainer == this))
            return;

        if (XDebug.Verify(Cards.Contains(card)))
        {
            Cards.Remove(card);
            if (card.IsInCardWheel() == true)
            {
                GameController.Instance.CardWheel.RemoveCard(card);
            }
            if (Player != null && Player.HandButton != null)
            {
                Player.HandButton.UpdateCount(Count);
            }
        }
    }
    /// <summary>
    /// Needs both `VisualContainer` and the actual parent to be this hand. If the removed card held
    /// the front index and that index is not below `Count`, the index steps back one: with `Count`
    /// 3 and a front index of 3 it becomes 2, and with a front index of 1 it stays. The card is
    /// detached before the relayout so that it is not positioned again.
    /// </summary>
    public void RemoveVisual(BaseCard baseCard)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify(card != null && card.VisualContainer == this))
            return;

        if (!XDebug.Verify(card.transform.parent == transform, "Card {0}'s parent transform is {1}. Expected {2}", card, card.transform.parent, this))
        {
            return;
        }

        if (card.transform.GetSiblingIndex() == FrontCardIdx)
        {
            FrontCardIdx = FrontCardIdx >= Count ? FrontCardIdx - 1 : FrontCardIdx;
        }

        card.transform.SetParent(null);

        AdjustCardPositions();

        if (card == FrontPlayerSelectedCard)
        {
            Player.ManaBar.ClearGlows();
        }
    }

    /// <summary>
    /// The completion callback refreshes the highlight only if the card is still in a hand when the
    /// unzoom ends.
    /// </summary>
    public void Unzoom(BaseCard baseCard)
    {
        var card = baseCard as Card;
        if (XDebug.Verify(card != null))
            card.Unzoom(CardState.IdleInHand, Layers.Default, false, () => { if (card.IsInHand) { card.UpdateCastableHighlight(); }});
    }

    /// <summary>
    /// Detaches the card through its zoom-aware container setter, then closes the gap. An absent
    /// card is reported through `Verify`.
    /// </summary>
    public void Remove(Card card)
    {
        if(XDebug.Verify(Cards.Contains(card)))
        {
            card.SetContainerZoomAware(null, 0);
            AdjustCardPositions();
        }
    }

    /// <summary>
    /// Same as `Remove`, but silently ignores cards not in the list.
    /// </summary>
    public void TryRemove(Card card)
    {
        if (Cards.Contains(card))
        {
            card.SetContainerZoomAware(null, 0);
            AdjustCardPositions();
        }
    }

    #endregion

    #region hand-specific functionality

    /// <summary>
    /// Height is taken as absolute, so a flipped rect compares equal to its upright size. For
    /// example, a canvas scale of 0.01 gives a `cardscale` of 100, and the relayout is instant, not
    /// animated.
    /// </summary>
    protected void updateHandDimensions()
    {
        Rect rect = rectTransform.rect;
        rect.height = XMath.Abs(rect.height);

        if (rect == handRect)
        {
            return;
        }

        this.handRect = rect;

        if (Canvas != null)
        {
            Vector3 canvasScale = Canvas.transform.localScale;
            cardscale = new Vector3(1 / canvasScale.x, 1 / canvasScale.y, 1 / canvasScale.z);
            cardwidth = cardscale.x;
        }
        else
        {
            cardscale = Vector3.one;
            cardwidth = 1;
        }

        AdjustCardPositions (true);
    }

    /// <summary>
    /// Settings can change the layout and the castability rules, so both are redone at once.
    /// </summary>
    public void OnSettingsChange()
    {
        AdjustCardPositions(true);
        UpdateCastableHighlights();
    }

    private delegate void DoCardFunc(Card card);
    private delegate void DoPlaceholderFunc(Placeholder placeholder);
    /// <summary>
    /// Walks children in visual order. Placeholders are visited only when a placeholder callback is
    /// given; other children are ignored.
    /// </summary>
    private void ForEachVisualCard(DoCardFunc doFunc, DoPlaceholderFunc placeholderFunc = null)
    {
        foreach (Transform child in transform)
        {
            var card = child.GetComponent<Card>();
            if (card != null)
            {
                doFunc(card);
            }
            else if (placeholderFunc != null)
            {
                var placeholder = child.GetComponent<Placeholder>();
                if (placeholder != null)
                {
                    placeholderFunc(placeholder);
                }
            }
        }
    }
    /// <summary>
    /// Walks the logical list, skipping null entries.
    /// </summary>
    private void ForEachLogicalCard(DoCardFunc doFunc)
    {
        foreach (var card in Cards)
        {
            if (card != null)
            {
                doFunc(card);
            }
        }
    }

    public void UpdateCastableHighlights()
    {
        ForEachLogicalCard(card => card.UpdateCastableHighlight());
    }
    public void UpdateBurnButtons()
    {
        ForEachLogicalCard(card => card.UpdateBurnButton());
    }

    /// <summary>
    /// The start and the end of the play phase refresh the same two things, because both depend on
    /// the phase.
    /// </summary>
    public void OnBeginPlayPhase(bool resume)
    {
        UpdateBurnButtons();
        UpdateCastableHighlights();
    }

    public void OnEndPlayPhase()
    {
        UpdateBurnButtons();
        UpdateCastableHighlights();
    }

    /// <summary>
    /// Builds a base rotation from the hand's forward and up; a back hand uses the inverted up.
    /// Face-down cards are turned 180 degrees about y and have the fan angle and direction
    /// mirrored. A selected card on a front hand stands straight with no tilt. Example: angle 0.2
    /// rad with dir 1, face up, gives a z of about 11.5 - 90 = -78.5 degrees; face down gives about
    /// +78.5 degrees.
    /// </summary>
    protected Quaternion getCardRotation(bool selected, bool revealed, float angle, float dir)
    {
        bool front = IsVisible() || revealed;

        Vector3 forward, up;
        if (back)
        {
            forward = this.transform.forward;
            up = -this.transform.up;
        }
        else
        {
            forward = this.transform.forward;
            up = this.transform.up;
        }

        var quaternion = Quaternion.LookRotation(forward, up);

        if (!selected || back)
        {
            if (!front)
            {
                angle = -angle;
                dir *= -1;
            }
        }
        else
        {
            angle = 0;
            dir = 0;
        }

        var q = Quaternion.Euler(0, (front) ? 0 : 180, angle * Mathf.Rad2Deg - 90 * dir);

        if (q.IsValid())
        {
            quaternion *= q;
        }

        return quaternion;
    }

    /// <summary>
    /// Does nothing unless the presentation is active. It queues two steps on the card's position
    /// channel. The first starts at `initialDelay` and lasts `DrawZoomTime - DrawZoomEnd` (for
    /// example, 1.0 - 0.25 = 0.75). The second fires right after it ends. `visualPosition` is
    /// shared by both closures: the first step records the hand's child count, and the second uses
    /// it as the visual slot.
    /// </summary>
    public void PresentDrawCardFromWheel(IID cardIid, uint revealed, uint revealedStealth, Presentation presentation, float initialDelay)
    {
        if (presentation.IsActive)
        {
            int visualPosition = 0;
            GameDatabase.UIData ud = GameDatabase.Instance.uiData;
            float animLength = ud.DrawZoomTime - ud.DrawZoomEnd;
            presentation.Sequence(cardIid, PresentationChannel.Position, initialDelay, animLength, () =>
            {
                // The card is fetched again by id when the step runs, because the presentation may
                // run well after this call.
                Card card = GameController.Instance.GetObject<Card>(cardIid);
                if (XDebug.Verify(card != null))
                {
                    // stop zoom
                    AnimPath.Cancel(card.gameObject, true);
                    // move into hand
                    if (GameDatabase.Instance.prefabs.CardDrawFromWheel != null)
                    {
                        FxParams fxParams = new FxParams()
                        {
                            Source  = new FxEntity(card)
                        };
                        FxRoot.PlayFromPrefab(GameDatabase.Instance.prefabs.CardDrawFromWheel, fxParams);
                    }
                    Player p = card.Owner;
                    // Read before the placeholder is created, so the placeholder does not count
                    // toward the slot.
                    visualPosition = p.Hand.VisualCount;
                    card.SetLogicalContainer(p.Hand);
                    card.SetReveal(revealed, revealedStealth, true);
                    card.BeginDraw();
                    GameController.TrackCard(p.Index, p.Index, card.Iid, card.CardGuid, card.BurnState, card.CardFlags, card.RevealedAndRevealedStealthFlags, CardTracker.TrackedZone.Hand);
                    // placeholder anim to reserve room in hand
                    Placeholder ph = card.CreatePlaceholder(p.Hand, 0);
                    AnimPath.Node[] nodes = new AnimPath.Node[]
                    {
                        new AnimPath.Node(ph.transform, animLength, AnimPath.FieldFlags.Position | AnimPath.FieldFlags.Rotation)
                    };
                    AnimPath.Animate(card.gameObject, nodes);
                }
            });
            presentation.Sequence(cardIid, PresentationChannel.Position, initialDelay + animLength, 0.0f, () =>
            {
                Card card = GameController.Instance.GetObject<Card>(cardIid);
                if (XDebug.Verify(card != null))
                {
                    // The placeholder must go before the card takes its visual slot; otherwise
                    // both would hold a child position.
                    card.DestroyPlaceholder();
                    card.SetVisualContainer(card.Owner.Hand, visualPosition);
                    card.GoIdleAfterDraw();
                }
            });
        }
    }

    /// <summary>
    /// Only the wheel sourced from this hand and currently active can take the card. The scale is
    /// set before `AddCard`. The hand-arrival sound is delayed to 0.05 s before the path finishes,
    /// never below zero: with `FinishTime` 1.2 the delay is 1.15.
    /// </summary>
    private bool divertToCardWheel(Card card)
    {
        CardWheel cardWheel = CardWheel;
        if (cardWheel != null && cardWheel.IsActive)
        {
            card.transform.localScale = cardscale;
            if (cardWheel.AddCard(card))
            {
                AnimPath path = card.GetComponent<AnimPath>();
                if (path != null)
                {
                    float delay = XMath.Max(0, path.FinishTime - 0.05f);
                    AudioData.Instance.GameplayCardToHand?.Play(card.transform, -1f, 1f, delay);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The order matters. Casting arrows and the burn button are reset first. If the zoom-aware
    /// container setter reports that it handled the move, the method returns early, and tracking is
    /// skipped as it is on the wheel path. Otherwise the card animates to its slot when
    /// `animLength` is positive, or snaps there and goes idle at once.
    /// </summary>
    public void PutCardInHand(Card card, float animLength )
    {
        TargetingController.Instance.CancelCastingArrows(card.Iid);

        card.UpdateBurnButton();

        if (card.SetContainerZoomAware(this, Count))
        {
            return;
        }

        card.ShowCard(1, false);

        if (divertToCardWheel(card))
        {
            return;
        }
        Vector3 desiredPosition, desiredScale;
        Quaternion desiredRotation;
        GetCardPosition(card, out desiredPosition, out desiredRotation, out desiredScale);

        if (animLength > 0)
        {
            if (Player.Index == GameController.Instance.FrontPlayerIdx)
            {
                card.Draw(new AnimPath.Node(desiredPosition, desiredRotation, desiredScale, animLength));
            }
            else
            {
                card.Draw(new AnimPath.Node(desiredPosition, desiredRotation, desiredScale, animLength));
            }
        }
        else
        {
            card.SetPosition(desiredPosition);
            card.transform.rotation = desiredRotation;
            card.transform.localScale = desiredScale;
            card.GoIdleAfterDraw();
        }

        GameController.TrackCard(card.Owner.Index, Player.Index, card.Iid, card.CardGuid, card.BurnState, card.CardFlags, card.RevealedAndRevealedStealthFlags, CardTracker.TrackedZone.Hand);
    }

    #endregion

    #region state changes

    /// <summary>
    /// Acts only on cards in the logical list. An out-of-range index is reported and clamped to
    /// 0..`Count`. For example, moving the card at 0 to 2 sets the sibling index to 2, moves the
    /// list entry, deselects the card, sets `FrontCardIdx` to 2 and relayouts. It returns false
    /// when nothing moved, so callers know to lay out the hand themselves.
    /// </summary>
    public bool MoveCard(Card card, int insertionIndex)
    {
        if (Cards.Contains(card))
        {
            if (!XDebug.Verify(insertionIndex >= 0 && insertionIndex < Cards.Count))
            {
                insertionIndex = Mathf.Clamp(insertionIndex, 0, Cards.Count);
            }

            int idx = Cards.IndexOf(card);
            if(idx != insertionIndex)
            {
                card.transform.SetSiblingIndex(insertionIndex);
                Cards.Move(idx, insertionIndex);

                unselect (Player.SelectionController, card);

                FrontCardIdx = Cards.IndexOf(card);

                AdjustCardPositions();

                return true;
            }
        }

        return false;
    } 
    #endregion

    #region rendering

    /// <summary>
    /// Number of cards the fan is spread over; derived classes may count differently.
    /// </summary>
    protected virtual int getCardFanCount()
    {
        return cards.Count;
    }

    /// <summary>
    /// Searches outward from `FrontCardIdx`, alternating left then right, so the cards nearest the
    /// front win where cards overlap. With a front index of 2 and 5 children, the order is 2, 3, 1,
    /// 4, 0. Cards still drawing are ignored.
    /// </summary>
    protected Card getCardFromIntersectionXY(Vector3 screenPos)
    {
        int left = FrontCardIdx;
        int right = left + 1;
        while (left >= 0 || right < VisualCount)
        {
            if(left >= 0 && left < VisualCount)
            {
                var card = GetVisualCard(left);
                if(card != null && !card.Drawing && card.ScreenPositionIsInside(screenPos))
                {
                    return card;
                }
            }
            if(right < VisualCount)
            {
                var card = GetVisualCard(right);
                if(card != null && !card.Drawing && card.ScreenPositionIsInside(screenPos))
                {
                    return card;
                }
            }

            left--;
            right++;
        }

        return null;

    }

    /// <summary>
    /// Converts a screen point into this hand's rect space using the main camera.
    /// </summary>
    protected Vector2 getLocalPointerPosition(Vector3 position)
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, position, Camera.main, out localPoint);
        return localPoint;
    }

    /// <summary>
    /// Hook for derived classes; the base keeps the index unchanged.
    /// </summary>
    protected virtual int adjustIndexForInsertion(int index)
    {
        return index;
    }

    /// <summary>
    /// Always restarts the tooltip timer. Sound, the front index, the relayout and the mana glows
    /// apply only when the selector belongs to a local player; the glows also need the card to be
    /// revealed to this hand's owner.
    /// </summary>
    void ICardContainer.Select(BaseCard baseCard, SelectionController selector)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify(card != null))
        {
            return;
        }
        SelectedCardStart = Time.time;

        bool debug = (selector != null && selector.Player.IsLocal);
        if (debug)
        {
            AudioData.Instance.GameplayCardHoverOn?.Play (card.transform.position);
        }

        if (debug)
        {
            if(XDebug.Verify(Cards.Contains(card)))
            {
                FrontCardIdx = Cards.IndexOf(card);
                AdjustCardPositions();
            }
        }

        if (debug && card.IsRevealed (Player))
        {
            Player.ManaBar.InitGlows (card);
        }

    }

    /// <summary>
    /// The hover-off sound is skipped when the owner's pending selection is another card in this
    /// hand, as when moving straight between cards. Tooltips and glows are cleared, and the timer
    /// is set to infinity.
    /// </summary>
    public void Unselect(BaseCard baseCard, SelectionController selector)
    {
        var card = baseCard as Card;
        if (!XDebug.Verify(card != null)){
            return;
        }

        Card pendingCard = Player.SelectionController.PendingSelectObject as Card;
        if (pendingCard == null || pendingCard.VisualContainer != this)
        {
            AudioData.Instance.GameplayCardHoverOff?.Play (card.transform.position);
        }

        card.ShowTooltips(false, false);
        Player.ManaBar.ClearGlows();

        AdjustCardPositions();
        SelectedCardStart = Mathf.Infinity;
    }

    /// <summary>
    /// Steps `dir` slots from the front player's selected card. With no selection, a `dir` of zero
    /// or less picks the first card and a positive `dir` picks the last. For example, a selection
    /// at 2 with `dir` -1 tries index 1. It returns false at either edge or when the selection is
    /// refused.
    /// </summary>
    public bool SelectNext(int dir)
    {
        var frontCard = FrontPlayerSelectedCard;

        int idx = -1;
        if(frontCard != null)
        {
            idx = GetVisualIndexInHand(frontCard) + dir;
        }
        else if(VisualCount > 0)
        {
            idx = dir <= 0 ? 0 : VisualCount - 1;
        }

        if (idx >= 0 && idx < VisualCount )
        {
            var card = GetVisualCard(idx);
            if (card != null)
            {
                manualSelection = true;
                if (trySelect(SelectionController.FrontPlayer, card))
                {
                    return true;
                }
            }
        }

        return false;
    }

    #endregion

    #region Positioning

    /// <summary>
    /// A card counts as selected only while interaction is allowed: it is the front player's
    /// selection, or this hand's own selection when the owner is the back player. A non-`Card`
    /// passes index -1 and a revealed flag of true to the layout.
    /// </summary>
    public void GetCardPosition(BaseCard baseCard, out Vector3 pos, out Quaternion rot, out Vector3 sca)
    {
        int idx = -1;
        bool selected = false;
        bool revealed = true;
        var card = baseCard as Card;
        if(XDebug.Verify(card != null))
        {
            idx = GetVisualIndexInHand(card);

            if (IsInteractionAllowed)
            {
                selected = card == FrontPlayerSelectedCard;
                if (Player != null && Player.IsBackPlayer && card == SelectedCard)
                {
                    selected = true;
                }
            }

            revealed = card.IsVisible;
        }

        GetPositionInHand(idx, out pos, out rot, out sca, selected, revealed);
    }

    /// <summary>
    /// Uses the card's logical index unless the placeholder is a child here, in which case its
    /// sibling index wins. Placeholders are never laid out as selected.
    /// </summary>
    public void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
    {
        int idx = GetLogicalIndexInHand(placeholder.card);
        if (placeholder.transform.parent == transform)
        {
            idx = placeholder.transform.GetSiblingIndex();
        }

        bool revealed = true;
        var card = placeholder.card as Card;
        if (card != null)
        {
            revealed = card.IsVisible;
        }

        GetPositionInHand(idx, out pos, out rot, out sca, false, revealed);
    }
    /// <summary>
    /// Only placeholders for cards owned logically by this hand are moved. The pose is set
    /// directly, with no animation.
    /// </summary>
    private void AdjustPlaceholderPosition(Placeholder placeholder)
    {
        if (placeholder.card != null && placeholder.card.LogicalContainer == this)
        {
            Vector3 pos, sca;
            Quaternion rot;

            GetCardPosition (placeholder, out pos, out rot, out sca);
            placeholder.transform.position = pos;
            placeholder.transform.rotation = rot;
            placeholder.transform.localScale = sca;
        }
    }

    /// <summary>
    /// `animate` false forces instant placement. Every card child refreshes its hidden state, but
    /// only cards owned logically here and allowing adjustment are moved. `combatTarget` reflects
    /// the owner's selection controller.
    /// </summary>
    public virtual void AdjustCardPositions(bool instant = false, bool animate = true)
    {
        instant |= !animate;
        ForEachVisualCard((card) =>
        {
            card.UpdateHidden();
            if ((card.LogicalContainer == this) && card.CanAdjust)
            {
                Vector3 pos, sca;
                Quaternion rot;
                GetCardPosition (card, out pos, out rot, out sca);
                bool combatTarget = Player.SelectionController.IsSelected(card);
                card.Adjust(pos, rot, sca, instant, combatTarget);
            }
        },
        (placeholder) =>
        {
            AdjustPlaceholderPosition(placeholder);
        });
    }

    /// <summary>
    /// Layout contract for derived hands. `index` may be -1 when the card's slot could not be
    /// found.
    /// </summary>
    public abstract void GetPositionInHand(int index, out Vector3 pos, out Quaternion rot, out Vector3 sca, bool selected = false, bool revealed = true);
    #endregion

    #region external pointer events

    /// <summary>
    /// Needs a `TouchableGraphic` on this object; `Start` applies the database colour through it.
    /// </summary>
    public void SetBackgroundColor(Color color)
    {
        (transform as RectTransform).GetComponent<TouchableGraphic>().color = color;
    }


    /// <summary>
    /// Deselects only when the pointer has left the hand, so a card unzoomed under the pointer
    /// stays raised.
    /// </summary>
    public void UnzoomToHand(Card card)
    {
        if (!IsPointerInside())
            unselect (SelectionController.FrontPlayer, card);
    }

    protected void raiseOnPointerEvent (PointerEventArgs args)
    {
        if (OnPointerEvent != null)
            OnPointerEvent (this, args);
    }

    public virtual void CancelDragCard ()
    {
    }

    #endregion

    /// <summary>
    /// Cards pending a cast keep their current text.
    /// </summary>
    public void RefreshCardText()
    {
        foreach (var c in cards)
        {
            if (!c.PendingCast)
            {
                c.RefreshCardText(null);
            }
        }
    }

    /// <summary>
    /// Reads `Player.Index`, so `Init` must have been called.
    /// </summary>
    public override string ToString()
    {
        return $"Hand(Player:{Player.Index}, Count: {Count})";
    }

    /// <summary>
    /// Checks the hand against its state-side counterpart. A count mismatch returns false right
    /// away. The two maps then check for duplicates and for missing cards on each side, and run a
    /// per-card `Validate`. Those later problems are only reported through `XDebug.Verify`, and the
    /// method still returns true.
    /// </summary>
    public bool Validate(SPlayer splayer)
    {
        if (!XDebug.Verify(splayer.hand.Count == Count, "Player {0} Hand mismatch (Presentation:{1}  SGame:{2})", splayer.Desc, Count, splayer.hand.Count))
        {
            return false;
        }

        var existing = new Dictionary<IID, SCard>();
        foreach (var sc in splayer.hand)
        {
            XDebug.Verify(!existing.ContainsKey(sc.Iid), "Duplicate card in Hand:{0} IID:{1}", splayer.Desc, sc.Iid);
            existing.Add(sc.Iid, sc);
        }

        var existingCards = new Dictionary<IID, Card>();

        foreach (var card in Cards)
        {
            XDebug.Verify(!existingCards.ContainsKey(card.Iid), "Duplicate card in Hand:{0} IID:{1}", Player.Desc, card.Iid);
            if (XDebug.Verify(existing.ContainsKey(card.Iid), "Hand mismatch SPlayer:{0} missing Card:{1}", splayer.Desc, card.Desc))
            {
                card.Validate(existing[card.Iid]);
            }
            existingCards.Add(card.Iid, card);
        }

        foreach (var sc in splayer.hand)
        {
            if (XDebug.Verify(existingCards.ContainsKey(sc.Iid), "Hand mismatch Player:{0} missing SCard:{1}", splayer.Desc, sc.Desc))
            {
                existingCards[sc.Iid].Validate(sc);
            }
        }

        return true;
    }

}
}
