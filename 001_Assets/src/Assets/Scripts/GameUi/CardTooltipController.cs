/*
 * Shows a single enlarged card tooltip beside a target transform, either at once or after a delay,
 * and keeps a pool of card objects for copies it creates itself. Each public static entry point
 * checks the scene singleton and its arguments, then hands off to a private instance method. The
 * tooltip on screen lives in `cur`, which is owned by the MonoBehaviour that asked for it, and
 * only that owner can update or hide it. Copies the controller creates are marked temp; when
 * hidden they go into `hiding`, and Update moves them into `cardCache` once they turn inactive, so
 * getOrCreateCard can reuse them. Delayed showing runs two coroutines in turn: first the card,
 * then its secondary tooltip collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg {
  public class CardTooltipController : SceneSingleton<CardTooltipController> {
    /// <summary>
    /// Handle for the pending card delay; hide stops it and doShowCardDelayed clears it when the
    /// wait ends.
    /// </summary>
    private Coroutine showCardDelayedCoroutine;
    /// <summary>
    /// Handle for the pending secondary-tooltip delay started by showInternal.
    /// </summary>
    private Coroutine showTooltipsDelayedCoroutine;
    /// <summary>
    /// Set while hideOthers runs, so a nested call into hideOthers returns at once.
    /// </summary>
    private bool recursionGuard;

    /// <summary>
    /// The one tooltip currently shown or waiting to show; null when nothing is shown.
    /// </summary>
    private Node cur;

    public static Vector3 Offset {
      get { return GameDatabase.UiData.TooltipOffset; }
    }

    public float ShowCardDelay {
      get { return GameDatabase.UiData.TooltipDelay; }
    }

    public float ShowTooltipsDelay {
      get { return GameDatabase.UiData.SecondaryTooltipDelay; }
    }

    public static float CameraZOffset {
      get { return Card.GetSelectionCameraPlaneOffset(); }
    }
    #region Prefab caching

    /// <summary>
    /// Pool key. Path cards, the depletion card and ordinary cards come from different prefabs, so
    /// each type needs its own pool.
    /// </summary>
    private enum CardPrefabType {
      None,
      Card,
      PathCard,
      DepletionCard
    }

    /// <summary>
    /// Inactive, reusable tooltip cards, keyed by prefab type and reparented under this controller.
    /// </summary>
    private Dictionary<CardPrefabType, List<GameObject>> cardCache = new();
    /// <summary>
    /// Temp cards that were hidden but are not yet inactive; Update polls this list and moves each
    /// card to cardCache once its GameObject is no longer active.
    /// </summary>
    private List<BaseCard> hiding = new();

    /// <summary>
    /// Works out the pool type from data alone, before any object exists. Path cards take priority;
    /// an Event card counts as the depletion card only when its guid matches the database's
    /// depletion card data.
    /// </summary>
    private static CardPrefabType getCardType(CardData cardData) {
      if (cardData.UsePathCard) {
        return CardPrefabType.PathCard;
      } else if (cardData.type == CardType.Event &&
                 CardDatabase.Instance.DepletionCardData != null &&
                 cardData.guid == CardDatabase.Instance.DepletionCardData.guid) {
        return CardPrefabType.DepletionCard;
      } else {
        return CardPrefabType.Card;
      }
    }

    /// <summary>
    /// Works out the pool type of an existing card from its components, so a returned card goes
    /// back to the pool it came from. A null card, or one with neither PathCard nor Card, gives
    /// None.
    /// </summary>
    private static CardPrefabType getCardType(BaseCard baseCard) {
      if (!XDebug.Verify(baseCard != null, default)) {
        return CardPrefabType.None;
      }
      
      GameObject obj = baseCard.gameObject;
      if (obj.GetComponent<PathCard>() != null) {
        return CardPrefabType.PathCard;
      } else if (obj.GetComponent<Card>() != null) {
        // With no CardData the depletion check can't run, so the card falls back to the ordinary
        // Card pool.
        if (!XDebug.Verify(baseCard.CardData != null, default)) {
          return CardPrefabType.Card;
        } else if (baseCard.CardData.type == CardType.Event &&
                   CardDatabase.Instance.DepletionCardData != null &&
                   baseCard.CardData.guid == CardDatabase.Instance.DepletionCardData.guid) {
          return CardPrefabType.DepletionCard;
        } else {
          return CardPrefabType.Card;
        }
      }

      return CardPrefabType.None;
    }

    /// <summary>
    /// Builds a blank card of the given type with an invalid IID and owner index -1; the caller
    /// fills in the real data afterwards through setCardData.
    /// </summary>
    private static BaseCard instantiateCard(CardPrefabType cardPrefabType) {
      switch (cardPrefabType) {
      case CardPrefabType.Card:
        Card card = Card.Instantiate(null);
        card.Init(IID.Invalid, -1);
        return card;
      case CardPrefabType.PathCard:
        PathCard pathCard = PathCard.Instantiate();
        pathCard.Init(IID.Invalid, null, -1, CardFlags.None, false);
        return pathCard;
      case CardPrefabType.DepletionCard:
        // The depletion card is built from the depletion card data itself, because that prefab
        // variant depends on it.
        Card depletionCard = Card.Instantiate(CardDatabase.Instance.DepletionCardData);
        depletionCard.Init(IID.Invalid, null, -1, CardFlags.None, false);
        return depletionCard;
      default:
        XDebug.LogWarning("CardTooltipController.instantiateCard() unhandled CardPrefabType.", default);
        return null;
      }
    }

    /// <summary>
    /// Takes the first pooled card of the matching type and calls Clear on it. If the pooled entry
    /// is null it creates a new card instead. If the pooled object has no BaseCard, that object is
    /// destroyed and a new card is created.
    /// </summary>
    private BaseCard getOrCreateCard(Transform parent, CardData cardData) {
      CardPrefabType cardType = getCardType(cardData);
      List<GameObject> cards;
      if (cardCache.TryGetValue(cardType, out cards) && cards != null && cards.Count > 0) {
        GameObject cardObj = cards[0];
        cards.RemoveAt(0);
        if (XDebug.Verify(cardObj != null, default)) {
          BaseCard baseCard = cardObj.GetComponent<BaseCard>();
          if (XDebug.Verify(baseCard != null, default)) {
            baseCard.Clear();
            return baseCard;
          } else {
            Destroy(cardObj);
          }
        }
      }

      BaseCard newCard = instantiateCard(cardType);
      if (!XDebug.Verify(newCard != null, default)) {
        return null;
      }

      return newCard;
    }

    /// <summary>
    /// Puts the card under the target with an identity local transform; getCardPosition later sets
    /// its real pose.
    /// </summary>
    private static void setCardParent(BaseCard card, Transform parent) {
      if (!XDebug.Verify(card != null, default)) {
        return;
      }
      
      card.transform.SetParent(parent);
      card.transform.localPosition = Vector3.zero;
      card.transform.localRotation = Quaternion.identity;
      card.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Fills a card from bare data. Both reveal arguments get the game's AllPlayersRevealedFlags.
    /// The card is left inactive; showInternal's ShowCard is what displays it.
    /// </summary>
    private static void setCardData(BaseCard baseCard, CardData cardData, int playerIndex) {
      if (!XDebug.Verify(baseCard != null && cardData != null, default)) {
        return;
      }
      
      baseCard.SetOwnerIndex(playerIndex);
      baseCard.SetData(cardData);
      Card card = baseCard as Card;
      if (card != null) {
        uint allRevealFlags = GameController.Instance.SGame.AllPlayersRevealedFlags;
        card.SetReveal(allRevealFlags, allRevealFlags, false);
      }

      baseCard.RebuildFaceImposter();
      baseCard.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills a card from live game state: IID, owner, flags and burn state. For creatures it also
    /// copies the current attack and health, so the tooltip matches the board rather than the
    /// printed card.
    /// </summary>
    private static void setCardData(BaseCard baseCard, ISEntity sentity) {
      if (!XDebug.Verify(baseCard != null && sentity != null, default)) {
        return;
      }

      SCard sCard = sentity.SCard;
      if (!XDebug.Verify(sCard != null && sCard.CardData != null, default)) {
        return;
      }
      
      baseCard.SetIid(sCard.Iid);
      baseCard.SetOwnerIndex(sCard.GetPlayerIdx(sCard.SGame));
      baseCard.SetData(sCard);
      baseCard.CardFlags = sCard.Flags;
      Card card = baseCard as Card;
      if (card != null) {
        uint allRevealFlags = GameController.Instance.SGame.AllPlayersRevealedFlags;
        card.SetReveal(allRevealFlags, allRevealFlags, false, sentity: sentity);
        card.BurnState = sCard.BurnState;
        switch (sentity.ActionTargetType) {
        case ActionTarget.Type.Creature:
          SCreature sCreature = sentity as SCreature;
          if (XDebug.Verify(sCreature != null, default)) {
            card.Attack = sCreature.UnclampedAttack;
            card.SetHealth(sCreature.CurHealth, sCreature.MaxHealth);
          }
          break;
        }
      }
      
      // Setup and SetDisplayOnly both get the SCard here; the BaseCard overload below has no
      // SCard, so it passes null or nothing.
      baseCard.OverwriteAbilities(sCard);
      baseCard.Setup(sCard);
      baseCard.SetDisplayOnly(sCard);
      baseCard.RebuildFaceImposter();
      baseCard.gameObject.SetActive(false);
    }

    /// <summary>
    /// Copies another card's identity and state into a pooled card, so the tooltip can be shown
    /// without moving the original.
    /// </summary>
    private static void setCardData(BaseCard baseCard, BaseCard other) {
      if (!XDebug.Verify(baseCard != null && other != null, default)) {
        return;
      }
      
      if (!XDebug.Verify(other.CardData != null, default)) {
        return;
      }
      
      baseCard.SetIid(other.Iid);
      // Other.Owner is dereferenced without a check, so the source card is expected to have an
      // owner.
      baseCard.SetOwnerIndex(other.Owner.Index);
      baseCard.SetData(other.CardData);
      baseCard.CardFlags = other.CardFlags;
      Card card = baseCard as Card;
      if (card != null) {
        uint allRevealFlags = GameController.Instance.SGame.AllPlayersRevealedFlags;
        card.SetReveal(allRevealFlags, allRevealFlags, false);
        Card otherCard = other as Card;
        if (XDebug.Verify(otherCard != null, default)) {
          card.BurnState = otherCard.BurnState;
        }
      }
      
      // The abilities are cloned, not shared, so OverwriteAbilities on the tooltip copy works on a
      // separate collection from the source card's.
      baseCard.OverwriteAbilities(other.Abilities.Clone());
      baseCard.Setup(null);
      baseCard.SetDisplayOnly();
      baseCard.RebuildFaceImposter();
      baseCard.gameObject.SetActive(false);
    }

    #endregion
    #region Card showing

    /// <summary>
    /// True when the same owner already shows this card. A valid matching IID is enough; otherwise,
    /// including when the IIDs differ, the result falls back to comparing CardData, so two
    /// instances of one card count as already showing.
    /// </summary>
    private bool isShowing(MonoBehaviour behaviour, IID iid, CardData cardData) {
      if (cur == null || cur.behaviour != behaviour || cur.card == null) {
        return false;
      }

      if (iid != IID.Invalid && cur.card.Iid == iid) {
        return true;
      }

      return cur.card.CardData == cardData;
    }

    /// <summary>
    /// Shows the caller's own card at once, with temp=false, so it is never pooled or reused by
    /// this controller.
    /// </summary>
    public static void Show(MonoBehaviour behaviour, Transform target, BaseCard card, bool reposition = true) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && card != null, default)) {
        return;
      }

      if (SceneSingleton<CardTooltipController>.Instance.isShowing(
            behaviour, card.Iid, card.CardData)) {
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.show(behaviour, target, card, false, reposition);
    }

    /// <summary>
    /// Builds a pooled copy from card data and shows it at once; temp=true, so hide hands it back
    /// to the pool.
    /// </summary>
    public static void Show(MonoBehaviour behaviour, Transform target, CardData cardData, int playerIndex, bool reposition = true) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && cardData != null, default)) {
        return;
      }

      if (SceneSingleton<CardTooltipController>.Instance.isShowing(behaviour, IID.Invalid, cardData)) {
        return;
      }
      
      BaseCard card = SceneSingleton<CardTooltipController>.Instance.getOrCreateCard(target, cardData);
      if (!XDebug.Verify(card != null, default)) {
        return;
      }
      
      setCardParent(card, target);
      setCardData(card, cardData, playerIndex);
      SceneSingleton<CardTooltipController>.Instance.show(behaviour, target, card, true, reposition);
    }
    #region Delayed

    /// <summary>
    /// With clone=false the caller's card is shown after the delay. With clone=true a pooled copy
    /// of it is made first, and clone is passed on as temp, so only copies are recycled.
    /// </summary>
    public static void ShowDelayed(MonoBehaviour behaviour, Transform target, BaseCard card, bool clone = false,
                                   Func<bool> stillShow = null, bool checkModalStateSelectionDisabled = true,
                                   bool reposition = true) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && card != null, default)) {
        return;
      }

      if (SceneSingleton<CardTooltipController>.Instance.isShowing(behaviour, card.Iid, card.CardData)) {
        return;
      }

      if (clone) {
        BaseCard o = card;
        card = SceneSingleton<CardTooltipController>.Instance.getOrCreateCard(target, o.CardData);
        if (!XDebug.Verify(card != null, default)) {
          return;
        }
        
        setCardParent(card, target);
        setCardData(card, o);
      }

      SceneSingleton<CardTooltipController>.Instance.showDelayed(behaviour, target, card, clone,
                                                                 stillShow, checkModalStateSelectionDisabled, reposition);
    }

    /// <summary>
    /// Delayed form of the CardData overload; the pooled copy is made at once and only its display
    /// waits for the delay.
    /// </summary>
    public static void ShowDelayed(MonoBehaviour behaviour, Transform target, CardData cardData, int playerIndex,
                                   Func<bool> stillShow = null, bool checkModalStateSelectionDisabled = true,
                                   bool reposition = true) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && cardData != null, default)) {
        return;
      }

      if (SceneSingleton<CardTooltipController>.Instance.isShowing(behaviour, IID.Invalid, cardData)) {
        return;
      }
      
      BaseCard card = SceneSingleton<CardTooltipController>.Instance.getOrCreateCard(target, cardData);
      if (!XDebug.Verify(card != null, default)) {
        return;
      }
      
      setCardParent(card, target);
      setCardData(card, cardData, playerIndex);
      SceneSingleton<CardTooltipController>.Instance.showDelayed(behaviour, target, card, true,
                                                                 stillShow, checkModalStateSelectionDisabled, reposition);
    }

    /// <summary>
    /// Delayed tooltip for a live entity, copying its current combat state. Both the IID and the
    /// CardData from the SCard are used for the already-showing check.
    /// </summary>
    public static void ShowDelayed(MonoBehaviour behaviour, Transform target, ISEntity sentity,
                                   Func<bool> stillShow = null, bool checkModalStateSelectionDisabled = true,
                                   bool reposition = true) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && sentity != null, default)) {
        return;
      }

      SCard sCard = sentity.SCard;
      if (!XDebug.Verify(sCard != null, default)) {
        return;
      }

      if (SceneSingleton<CardTooltipController>.Instance.isShowing(
            behaviour, sCard.Iid, sCard.CardData)) {
        return;
      }
      
      BaseCard card = SceneSingleton<CardTooltipController>.Instance.getOrCreateCard(target, sCard.CardData);
      if (!XDebug.Verify(card != null, default)) {
        return;
      }
      
      setCardParent(card, target);
      setCardData(card, sentity);
      SceneSingleton<CardTooltipController>.Instance.showDelayed(behaviour, target, card, true,
                                                                 stillShow, checkModalStateSelectionDisabled, reposition);
    }

    #endregion
    #region Updating

    /// <summary>
    /// Re-fills the current tooltip from new data without restarting any delay; it does nothing
    /// unless behaviour owns the tooltip.
    /// </summary>
    public static void UpdateCard(MonoBehaviour behaviour, Transform target, CardData cardData, int playerIndex) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && cardData != null, default)) {
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.updateCard(behaviour, target, cardData, playerIndex);
    }

    public static void UpdateCard(MonoBehaviour behaviour, Transform target, ISEntity sentity) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && sentity != null, default)) {
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.updateCard(behaviour, target, sentity);
    }

    public static void UpdateCard(MonoBehaviour behaviour, Transform target, BaseCard card) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && target != null && card != null, default)) {
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.updateCard(behaviour, target, card);
    }

    /// <summary>
    /// Redraws the text of the current tooltip only when it shows exactly this CardData object and,
    /// if iid is valid, this IID.
    /// </summary>
    public static void RefreshCardText(MonoBehaviour behaviour, IID iid, CardData cardData) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated ||
          !XDebug.Verify(behaviour != null && cardData != null, default)) {
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.refreshCardText(behaviour, iid, cardData);
    }

    #endregion
    #endregion

    /// <summary>
    /// Asks the VisualHistory tooltip to hide, so only one kind of tooltip is on screen. The
    /// finally block resets the guard even when HideTooltip throws.
    /// </summary>
    private void hideOthers() {
      if (recursionGuard) {
        return;
      }
      
      try {
        recursionGuard = true;
        if (VisualHistory.IsInstantiated) {
          VisualHistory.Instance.HideTooltip();
        }
      } finally {
        recursionGuard = false;
      }
    }

    /// <summary>
    /// Replaces whatever is shown. hideAll runs before cur is reassigned so the previous owner's
    /// temp card is returned to the pool.
    /// </summary>
    private void show(MonoBehaviour behaviour, Transform target, BaseCard card, bool temp, bool reposition) {
      hideOthers();
      hideAll();
      cur = new Node() {
        behaviour = behaviour,
        target = target,
        reposition = reposition,
        card = card,
        temp = temp
      };
      showInternal();
    }

    /// <summary>
    /// Returns early while the same owner already holds cur, even for a different card, so repeated
    /// calls don't restart the timer.
    /// </summary>
    private void showDelayed(MonoBehaviour behaviour, Transform target, BaseCard card, bool temp,
                             Func<bool> stillShow = null, bool checkModalStateSelectionDisabled = true,
                             bool reposition = true) {
      if (cur != null && cur.behaviour == behaviour) {
        return;
      }

      hideOthers();
      hideAll();
      cur = new Node() {
        behaviour = behaviour,
        card = card,
        temp = temp,
        target = target,
        stillShow = stillShow,
        checkModalStateSelectionDisabled = checkModalStateSelectionDisabled,
        reposition = reposition
      };
      // Stores the delay coroutine in showCardDelayedCoroutine, so a later hide can stop it before
      // the card appears.
      this.SafeStartSingleCoroutine(ref showCardDelayedCoroutine, doShowCardDelayed());
    }

    private void updateCard(MonoBehaviour behaviour, Transform target, CardData cardData, int playerIndex) {
      if (cur == null || cur.behaviour != behaviour ||
          !XDebug.Verify(cardData != null, default)) {
        return;
      }

      BaseCard card = cur.card;
      if (card == null || card.gameObject == null) {
        return;
      }
      
      setCardParent(card, target);
      setCardData(card, cardData, playerIndex);
    }

    /// <summary>
    /// Keeps an open tooltip in step with the entity, for example after its health changes, by
    /// re-running the full copy into the existing card.
    /// </summary>
    private void updateCard(MonoBehaviour behaviour, Transform target, ISEntity sentity) {
      if (cur == null || cur.behaviour != behaviour ||
          !XDebug.Verify(sentity != null, default)) {
        return;
      }

      BaseCard card = cur.card;
      if (card == null || card.gameObject == null) {
        return;
      }
      
      setCardParent(card, target);
      setCardData(card, sentity);
    }

    private void updateCard(MonoBehaviour behaviour, Transform target, BaseCard other) {
      if (cur == null || cur.behaviour != behaviour ||
          !XDebug.Verify(other != null, default)) {
        return;
      }

      BaseCard card = cur.card;
      if (card == null || card.gameObject == null) {
        return;
      }
      
      setCardParent(card, target);
      setCardData(card, other);
    }

    private void refreshCardText(MonoBehaviour behaviour, IID iid, CardData cardData) {
      if (cur == null || cur.behaviour != behaviour ||
          !XDebug.Verify(cardData != null, default)) {
        return;
      }

      BaseCard card = cur.card;
      if (card == null || card.gameObject == null) {
        return;
      }

      // ReferenceEquals requires the very same CardData object, not just equal data.
      if (!ReferenceEquals(card.CardData, cardData) || (iid != IID.Invalid && card.Iid != iid)) {
        return;
      }

      Card c = card as Card;
      if (c != null) {
        c.RefreshCardText();
      }
    }

    /// <summary>
    /// Also hides CardTooltipCollection, which the instance hideAll does not touch.
    /// </summary>
    public static void HideAll() {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated) {
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.hideAll();
      CardTooltipCollection.HideAll();
    }

    public static void Hide(MonoBehaviour behaviour, bool lerp = true) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated) {
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.hide(behaviour, lerp);
    }

    private void hideAll(bool lerp = true) {
      hideOthers();
      if (cur != null) {
        hide(cur.behaviour, lerp);
      }
    }

    /// <summary>
    /// Only the owner of cur can hide it. Both pending coroutines are stopped, so a delayed show
    /// can't appear after hiding. A temp card goes into `hiding` to be pooled once it turns
    /// inactive.
    /// </summary>
    private void hide(MonoBehaviour behaviour, bool lerp) {
      if (cur == null || cur.behaviour != behaviour) {
        return;
      }

      this.SafeStopCoroutine(ref showCardDelayedCoroutine);
      this.SafeStopCoroutine(ref showTooltipsDelayedCoroutine);
      BaseCard card = cur.card;
      if (card != null) {
        if (cur.temp) {
          hiding.Add(card);
        }
        
        card.HideTooltipCollection();
        // A zoom-locked card, or one whose GameObject is gone, keeps its state and only logs a
        // warning.
        if (XDebug.VerifyWarn(!card.ZoomLocked && card.gameObject != null, default)) {
          card.ShowCard(0f, lerp);
        }
      }

      // Cleared in every case, so the next show or showDelayed starts fresh.
      cur = null;
    }

    private void Update() {
      // Walks backwards because entries are removed during the loop. Still-active cards stay in
      // the list and are checked again next frame.
      for (int i = hiding.Count - 1; i >= 0; i--) {
        BaseCard baseCard = hiding[i];
        // Unity null check: this also catches cards destroyed elsewhere, which are dropped without
        // being pooled.
        if (baseCard == null) {
          hiding.RemoveAt(i);
        } else if (baseCard.gameObject == null || !baseCard.gameObject.activeSelf) {
          hiding.RemoveAt(i);
          
          CardPrefabType cardType = getCardType(baseCard);
          // A card with no recognised prefab type leaves `hiding` but is not pooled.
          if (cardType == CardPrefabType.None) {
            continue;
          }
          
          List<GameObject> cards;
          if (!cardCache.TryGetValue(cardType, out cards)) {
            cards = new List<GameObject>();
            cardCache.Add(cardType, cards);
          }
          
          cards.Add(baseCard.gameObject);
          // Reparenting under the controller detaches the pooled card from the target it was shown
          // on.
          baseCard.transform.SetParent(transform);
        }
      }
    }

    /// <summary>
    /// Returns cur's card only if it still exists in the scene, so the coroutines can bail out
    /// after the card has been destroyed.
    /// </summary>
    private BaseCard getCard() {
      if (cur == null) {
        return null;
      }
      
      BaseCard card = cur.card;
      if (card == null || !card.ExistsInScene() || card.gameObject == null) {
        return null;
      }

      return card;
    }

    /// <summary>
    /// Checked after each delay: the tooltip is dropped if selection is disabled by a modal state
    /// (when the node asks for that check) or if the caller's predicate returns false.
    /// </summary>
    private bool stillShow() {
      if (cur == null) {
        return false;
      }

      if (cur.checkModalStateSelectionDisabled && ModalStates.Instance.IsSelectionDisabled()) {
        return false;
      }

      if (cur.stillShow != null && !cur.stillShow()) {
        return false;
      }
      
      return true;
    }

    /// <summary>
    /// After ShowCardDelay, shows the card only if cur still passes stillShow. A temp card that
    /// fails is returned to the pool and cur cleared; a non-temp card leaves cur set.
    /// </summary>
    private IEnumerator doShowCardDelayed() {
      yield return new WaitForSeconds(ShowCardDelay);
      // Cleared first, so hide won't try to stop a coroutine that has already finished.
      showCardDelayedCoroutine = null;
      BaseCard card = getCard();
      if (card == null || card.gameObject == null) {
        yield break;
      }

      if (!stillShow()) {
        if (cur.temp) {
          hiding.Add(card);
          cur = null;
        }
        yield break;
      }

      showInternal();
    }

    /// <summary>
    /// Final display step for both the immediate and the delayed paths. Nothing is shown while the
    /// GameEnd modal state is active and unsuppressed.
    /// </summary>
    private void showInternal() {
      if (ModalStates.Instance.IsActiveAndUnsuppressed(ModalState.GameEnd)) {
        return;
      }
      
      BaseCard card = getCard();
      if (card == null || card.gameObject == null) {
        return;
      }

      // A missing target or main camera means nothing can be positioned; a temp card is released
      // to the pool and cur cleared.
      if (cur.target == null) {
        if (cur.temp) {
          hiding.Add(card);
          cur = null;
        }
        return;
      }

      if (Camera.main == null) {
        if (cur.temp) {
          hiding.Add(card);
          cur = null;
        }
        return;
      }

      if (cur.reposition) {
        // Called for its side effect of moving the card; the out values are discarded.
        getCardPosition(card, cur.target,
                        out _, out _, out _);
      }

      card.SetCastsShadows(false);
      card.UpdateFaceActive();
      card.ShowCard(1f);
      // The tooltip collection is hidden first and brought back after ShowTooltipsDelay, so
      // secondary tooltips appear later than the card.
      if (card.HasTooltipCollection) {
        card.HideTooltipCollection();
        this.SafeStartSingleCoroutine(ref showTooltipsDelayedCoroutine, doShowTooltipsDelayed());
      }
    }

    /// <summary>
    /// Checks getCard and stillShow again after the wait, since the tooltip may have been hidden or
    /// replaced meanwhile.
    /// </summary>
    private IEnumerator doShowTooltipsDelayed() {
      yield return new WaitForSeconds(ShowTooltipsDelay);
      showTooltipsDelayedCoroutine = null;
      BaseCard card = getCard();
      if (card == null || !stillShow()) {
        yield break;
      }
      
      card.ShowTooltipCollection(card.IsZoomed);
    }

    /// <summary>
    /// Public way to ask where a card would sit as a tooltip; without the singleton it returns the
    /// identity pose (zero position, unit scale, no rotation).
    /// </summary>
    public static void GetCardPosition(BaseCard card, Transform target,
                                       out Vector3 position, out Quaternion rotation, out Vector3 localScale) {
      if (!SceneSingleton<CardTooltipController>.IsInstantiated) {
        position = Vector3.zero;
        localScale = Vector3.one;
        rotation = Quaternion.identity;
        return;
      }

      SceneSingleton<CardTooltipController>.Instance.getCardPosition(
        card, target, out position, out rotation, out localScale);
    }

    /// <summary>
    /// Moves the card as a side effect and returns the resulting pose. The fallback identity pose
    /// is returned, and the card left untouched, when there is no camera, card, data or target.
    /// </summary>
    private void getCardPosition(BaseCard card, Transform target,
                                 out Vector3 position, out Quaternion rotation, out Vector3 localScale) {
      Camera camera = Camera.main;
      if (camera == null ||
          card == null || !card.ExistsInScene() || card.CardData == null ||
          target == null) {
        position = Vector3.zero;
        localScale = Vector3.one;
        rotation = Quaternion.identity;
        return;
      }

      // The target's world position is projected onto a plane in front of the camera, offset by
      // CameraZOffset, so the card faces the viewer at a fixed depth.
      var cardPos = camera.ProjectToCameraPlane(target.position, CameraZOffset);

      card.transform.localScale = Vector3.one;
      card.transform.rotation = camera.transform.rotation;

      CardData cardData = card.CardData;
      // AllowNudgeY=false, so CardPositioning may not shift the card vertically.
      CardPositioningParams positioningParams = new CardPositioningParams() {
        AllowNudgeY = false
      };
      // PositionCard places the card using the tooltip Offset, the collider size and whether
      // custom tooltips exist; its result is stored in TooltipPosition.
      card.TooltipPosition = CardPositioning.PositionCard(
        card.gameObject,
        cardData, card.Abilities, card.Energy,
        false, false, cardPos, Offset, new CardPosition(card),
        card.Collider.size, card.HasOrAddCustomTooltips,
        positioningParams);

      position = card.transform.position;
      localScale = card.transform.localScale;
      rotation = card.transform.rotation;
    }
    
    /// <summary>
    /// True when the card's LerpToggleCard ConversionProportion is not negative and its GameObject
    /// is active.
    /// </summary>
    public static bool CardShown(BaseCard card) {
      return card.LerpToggleCard.ConversionProportion >= 0f && card.gameObject.activeSelf;
    }

    #region Node
    
    /// <summary>
    /// State of the one active tooltip. The temp field marks a copy owned by this controller that
    /// goes back to the pool on hide; stillShow and checkModalStateSelectionDisabled are only
    /// checked after a delay.
    /// </summary>
    private class Node {
      public MonoBehaviour behaviour;
      public Transform target;
      public BaseCard card;
      public Func<bool> stillShow;
      public bool reposition;
      public bool checkModalStateSelectionDisabled;
      public bool temp;
    }
    
    #endregion
  }
}
