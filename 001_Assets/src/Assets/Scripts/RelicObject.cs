/*
 * Abstract on-board relic entity that holds a single PathCard and acts as that card's container,
 * with one slot at index 0. It can also be selected and zoomed. Init registers it with
 * GameController and OnDestroy removes it by Iid. The card field is set through AddLogical, while
 * Init only passes the card to SetContainerZoomAware. Pointer enter, exit and click drive
 * selection, the delayed tooltip and zoom, but only for relics that are not the default relic.
 * pointerInside ties these handlers to the unzoom callback, which brings back either the tooltip
 * or the plain card.
 */
using BrisaTec.Util;
using Mathd = System.Math;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
namespace BrisaTec.Ccg {
public abstract class RelicObject : Entity, IEntity, ICardContainer, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectableObject, IZoomableObject
{

    /// <summary>
    /// Stays Invalid until Init succeeds.
    /// </summary>
    private IID iid = IID.Invalid;
    private Player owner;
    private PathCard card;
    private Transform cardTooltipTarget;
    /// <summary>
    /// Read by the delayed-tooltip condition and by onUnzoom to decide what to show.
    /// </summary>
    private bool pointerInside = false;

    protected virtual void Start()
    {
    }

    /// <summary>
    /// Returns without registering or activating when the player or the card is null. The tooltip
    /// target is kept only when it is non-null.
    /// </summary>
    public virtual void Init(Player player, IID iid, PathCard card, Transform tooltipTarget)
    {
        if (XDebug.Verify(player != null && card != null) == false)
        {
            return;
        }
        owner = player;
        this.iid = iid;
        if (XDebug.Verify(tooltipTarget != null) == true)
        {
            this.cardTooltipTarget = tooltipTarget;
        }
        // The entity is added under this relic's Iid, and OnDestroy removes it by the same Iid.
        GameController.AddEntity(this);
        gameObject.SetActive(true);

        card.SetContainerZoomAware(this, 0);
    }

    public virtual void OnDestroy()
    {
        CardTooltipController.Hide(this, true);
        GameController.RemoveEntity(Iid);
    }

    public override IEntity IEntity { get { return this; } }

    public IID Iid { get { return iid; } }

    public string Desc { get { return $"{Name}[{Iid}]"; } }

    public int PlayerIdx { get { return Controller.Index; } }

    public bool HasCard { get { return true; } }

    public BaseCard Card { get { return card; } }

    /// <summary>
    /// Gives GUID.Invalid when no card is held.
    /// </summary>
    public GUID CardGuid{ get { return Card ? Card.CardGuid : GUID.Invalid; } }

    public CardData CardData { get { return Card?.CardData; } }

    public int Lane { get { return -1; } }
    public SAbilities Abilities => Card.Abilities;

    public ActionTarget.Type ActionTargetType {
        get
        {
            // Path when the card data type is Path; otherwise, including when there is no card
            // data, Power.
            return CardData != null ? (CardData.type == CardType.Path ? ActionTarget.Type.Path : ActionTarget.Type.Power) : ActionTarget.Type.Power;
        }
    }

    public ActionTarget BuildActionTarget()
    {
        return ActionTarget.BuildRelic(this);
    }

    public MonoBehaviour ToMonoBehaviour()
    {
        return this;
    }

    public Transform Transform { get { return transform; } }

    public string Name { get { return CardData?.name ?? string.Empty; } }

    public Player Controller { get { return owner; } }

    public Player Owner { get { return owner; } }

    /// <summary>
    /// Each zoom-state helper is false when there is no card; Idle means the card is in play.
    /// </summary>
    private bool Zoomed { get { return Card != null && Card.Zoomed; } }

    private bool Zooming { get { return Card != null && Card.Zooming; } }

    private bool Unzooming { get { return Card != null && Card.Unzooming; } }

    private bool Idle { get { return Card != null && Card.InPlay; } }

    /// <summary>
    /// Only a PathCard is accepted. Any other card fails the check and leaves the current card
    /// unchanged.
    /// </summary>
    public void AddLogical(BaseCard baseCard)
    {
        PathCard newCard = baseCard as PathCard;
        if (XDebug.Verify(newCard != null) == false)
        {
            return;
        }
        card = newCard;
    }

    public void RemoveLogical(BaseCard card)
    {
    }

    public void Select(BaseCard card, SelectionController selector) { }  // Needed by ICardContainer, but irrelevant to RelicObject (in the front row)

    public void Unselect(BaseCard card, SelectionController selector) { } // Needed by ICardContainer, but irrelevant to RelicObject (in the front row)
    public bool SelectNext(int dir) { return false; } // Needed by ICardContainer, but irrelevant to RelicObject (in the front row)

    /// <summary>
    /// Single slot: index 0 for the held card and -1 for any other card, the same for the logical
    /// and the visual index.
    /// </summary>
    public int LogicalIndex(BaseCard card) { return this.card == card ? 0 : -1; }

    public int VisualIndex(BaseCard card) { return this.card == card ? 0 : -1; }

    public Transform PlaceholderParent
    {
        get { return cardTooltipTarget; }
    }

    public void AddVisual(BaseCard card, int index)
    {
        // Reparents the card only when it is the held card and it names this relic as its visual
        // container.
        if (XDebug.Verify(card != null && card.VisualContainer == this && Card == card) == false)
        {
            return;
        }

        card.transform.SetParent(cardTooltipTarget);
    }

    public void RemoveVisual(BaseCard card)
    {
        if (XDebug.Verify(card != null && card.VisualContainer == this && Card == card) == false)
        {
            return;
        }
        // SetParent(null) moves the card to the scene root.
        Card.transform.SetParent(null);
    }

    public void GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca)
    {
        // Position, rotation and scale are computed by CardTooltipController relative to the
        // tooltip target.
        CardTooltipController.GetCardPosition(card, cardTooltipTarget, out pos, out rot, out sca);
    }

    public void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
    {
        XDebug.Verify(placeholder.card != null);
        GetCardPosition(placeholder.card, out pos, out rot, out sca);
    }

    public void Unzoom(BaseCard card)
    {
        if (XDebug.Verify(card != null && card == Card) == true)
            Unzoom();
    }

    public bool IsZoomed { get { return Zoomed; } }

    public bool CanBeZoomed()
    {
        // Zoom is allowed only while the card is in play; unzoom is allowed while it is zooming or
        // zoomed.
        return Idle;
    }

    public bool CanBeUnzoomed()
    {
        return Zooming || Zoomed;
    }

    public bool IsSelectable(SelectionController controller)
    {
        return true;
    }

    public virtual void OnSelected(SelectionController controller) { }

    public virtual void OnUnselected(SelectionController controller) { }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerInside = true;
        // Hover is ignored for the default relic and while the owner's hand has captured the
        // pointer. Selection also requires a GameController instance.
        if (card != null && (MTSingleton<CardDatabase>.Instance.Relics.IsDefaultRelic(card.CardGuid) == false) && Owner.Hand.PointerCaptured == false)
        {
            if (SceneSingleton<GameController>.Instance != null)
            {
                SelectionController.FrontPlayer.TrySelect(this);
            }
            ShowCardTooltip(true, true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (GameController.IsGameValid == false) return;
        if (card != null && (MTSingleton<CardDatabase>.Instance.Relics.IsDefaultRelic(card.CardGuid) == false))
        {
            // The relic stays selected while zoomed, so leaving the pointer does not drop the
            // zoomed selection.
            if (SceneSingleton<GameController>.Instance != null && !Zoomed)
            {
                SelectionController.FrontPlayer.Unselect(this);
            }
            ShowCardTooltip(false, true);
        }
        pointerInside = false;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (SceneSingleton<GameController>.IsInstantiated == false) return;
        if (card != null && (MTSingleton<CardDatabase>.Instance.Relics.IsDefaultRelic(card.CardGuid) == false))
        {
            SelectionController.FrontPlayer.TrySelect(this);
            Zoom();
        }
    }

    protected void ShowCardTooltip(bool show, bool lerp = true)
    {
        if (show)
        {
            // The condition is checked again after the delay, so the tooltip appears only if the
            // pointer is still inside and the card is not zoomed.
            CardTooltipController.ShowDelayed(this, cardTooltipTarget, card, false, () => pointerInside && !Zoomed, true, true);
        }
        else
        {
            CardTooltipController.Hide(this, lerp);
        }
    }

    public void Zoom()
    {
        // The tooltip is hidden first so it is not shown over the zoomed card.
        ShowCardTooltip(false, true);
        card.Zoom();
    }

    public void Unzoom()
    {
        if (XDebug.Verify(card != null) == true)
        {
            // Returns the card to the InPlay state on the Default layer, then calls onUnzoom.
            card.Unzoom(CardState.InPlay, Layers.Default, false, onUnzoom);
        }
    }

    private void onUnzoom()
    {
        // If the pointer is still over the relic the tooltip comes back; otherwise the card itself
        // is shown.
        if (pointerInside == true)
        {
            ShowCardTooltip(true, true);
        }
        else if (XDebug.Verify(card != null && card.gameObject != null) == true)
        {
            card.ShowCard(0, true);
        }
    }

    public virtual void UpdateEnergy(int energy)
    {
        // Sets the energy before refreshing the text, so the text shows the new value.
        card.Energy = energy;
        card.UpdateText();
    }

    public virtual void UpdateHasAction(bool hasAction)
    { }

    public void OverwriteAbilities(SAbilities source)
    {
        if (Card != null)
        {
            Card.OverwriteAbilities(source);
        }
    }
}

}
