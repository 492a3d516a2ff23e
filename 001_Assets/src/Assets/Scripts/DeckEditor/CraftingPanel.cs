/*
 * Lets the player make another copy of the selected deck-editor card, paying essence or spending a
 * wild card, or unmake one for essence. updateInfo rebuilds the whole panel from the card, the
 * client's essence and wild-card counts and the static undo record: button enablement, cost text
 * and the Essence/Wild toggles. A Make click goes through confirmMake to make; an Unmake click
 * goes through a deck-checking coroutine to unmake. Each sets pendingCraft and the Crafting modal
 * state while the client request runs, then plays an effect toward a counter icon. When that
 * effect reaches its contact time, the card is refreshed through updateFn, pendingCraft is cleared
 * and updateInfo runs again.
 */
using System;
using System.Collections;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
  public class CraftingPanel : XPanel
  {
    /// <summary>
    /// Static, so shared by every panel: the card whose net make/unmake count is recorded by
    /// RecordForUndo, read by GetMakeAmount and GetUnmakeAmount to swap prices.
    /// </summary>
    public static GUID UndoCard { get; set; }

    public static int UndoCount { get; set; }

    /// <summary>
    /// Kept out of serialization, so these values come from the initializers rather than from saved
    /// scene data.
    /// </summary>
    [NonSerialized] public int DetailTextSize = 20;

    [NonSerialized] public Color MakeAmountColor = Color.red;

    [NonSerialized] public Color UnmakeAmountColor = Color.green;

    public GameObject MakeButtonPanel;

    public ProxyButton MakeButton;

    public GameObject UnmakeButtonPanel;

    public ProxyButton UnmakeButton;

    public LerpToggleBase LerpToggle;

    public CanvasGroup CanvasGroup;

    public float Spacing;

    public XPanel CraftingTooltipsButtonPanel;

    public ProxyButton CraftingTooltipsToggleButton;

    public XToggle EssenceButton;

    public XToggle WildButton;

    public AnimatedNumberCounter EssenceNumberCounter;

    public Image EssenceIcon;

    public AnimatedNumberCounter WildCounter;

    public Image WildIcon;

    /// <summary>
    /// Supplied by Init and called with the card after a successful make or unmake, once the effect
    /// reaches its target.
    /// </summary>
    private Action<EditorCard> updateFn;
    private Coroutine confirmUnmakeCoroutine;
    /// <summary>
    /// Non-null only while a post-make refresh is scheduled; updateCardAfterMake clears it first,
    /// so the refresh runs once whether the delay, Hide or OnDisable reaches it.
    /// </summary>
    private Coroutine updateCardAfterMakeCoroutine;

    /// <summary>
    /// Gates Interactable and both buttons; Show and Hide set it before any lerp finishes.
    /// </summary>
    private bool visible;
    /// <summary>
    /// True from the start of a make or unmake until its refresh or error, and keeps Hide's lerp
    /// callback from deactivating the panel meanwhile.
    /// </summary>
    private bool pendingCraft;

    private bool initialized;

    private Mode mode = Mode.Wild;

    private int essenceCounterToken;

    /// <summary>
    /// When Card.CardData differs from this, updateInfo snaps the counters to their values instead
    /// of animating from the old card's numbers.
    /// </summary>
    private CardData prevData;

    public EditorCard Card { get; set; }

    public bool OverlapsTooltips { get; set; }

    public bool Enabled { get; set; }

    public CardInfoPanel InfoPanel { get; set; }

    /// <summary>
    /// Clears the shared undo record so the client's normal make and unmake prices apply to every
    /// card.
    /// </summary>
    public static void ResetUndo()
    {
      UndoCard = GUID.Invalid;
      UndoCount = 0;
    }

    protected override void Awake()
    {
      // Only the toggle being switched on changes the mode; the off event from the other toggle is
      // ignored.
      if (XDebug.Verify(EssenceButton != null))
        EssenceButton.onValueChanged.AddListener(
          value =>
          {
            if (value) onClickCost(Mode.Essence);
          });
      if (XDebug.Verify(WildButton != null))
        WildButton.onValueChanged.AddListener(
          value =>
          {
            if (value) onClickCost(Mode.Wild);
          });
    }

    protected override void Start()
    {
      base.Start();
      XDebug.Verify((CanvasGroup = GetComponent<CanvasGroup>()) != null);
    }

    /// <summary>
    /// Runs any scheduled post-make refresh now, so it is not lost when the object is deactivated
    /// before the delay ends.
    /// </summary>
    protected override void OnDisable()
    {
      updateCardAfterMake(Card);
      if (TopBar.Instance != null)
        TopBar.Instance.EssenceCounter.ReenableAnimation(ref essenceCounterToken);
    }

    public void ClearCard()
    {
      Card = null;
    }

    /// <summary>
    /// Removes any pending lerp callback before snapping closed, so a finishing fade cannot act on
    /// the panel afterwards.
    /// </summary>
    public void Clear()
    {
      if (XDebug.Verify(LerpToggle != null))
      {
        LerpToggle.ClearOnLerpComplete();
        LerpToggle.SnapTo(0);
      }

      gameObject.SetActive(false);

      if (XDebug.Verify(CraftingTooltipsButtonPanel != null))
      {
        CraftingTooltipsButtonPanel.Hide(true);
      }
    }

    public void Init(CardInfoPanel infoPanel, EditorCard card, Action<EditorCard> updateFn)
    {
      InfoPanel = infoPanel;
      Card = card;
      visible = true;

      // Wild is a starting guess; updateInfo(true) replaces it with Essence when no applicable
      // wild cards exist.
      mode = Mode.Wild;
      updateInfo(true);

      this.updateFn = updateFn;

      // Set last, so the first updateInfo still sees it as false and snaps the counters.
      initialized = true;
    }

    /// <summary>
    /// Puts the tooltips button panel at the card's bottom edge. The offset is half the collider
    /// height, scaled and rotated with the card: collider height 2 at scale 1 gives one unit down.
    /// </summary>
    void position()
    {
      if (!XDebug.Verify(InfoPanel.Canvas != null))
        return;
      if (XDebug.Verify(CraftingTooltipsButtonPanel != null))
      {
        var offset =
          Card.transform.rotation * -Vector3.up *
          Card.transform.lossyScale.y * Card.Collider.size.y * 0.5f;
        CraftingTooltipsButtonPanel.AnchoredPosition =
          WorldToCanvasPosition(Card.transform.position + offset, InfoPanel.Canvas);
      }
    }

    public override void Show(bool immediate = false)
    {
      position();

      // Enabled chooses between showing the crafting controls and fading them out. With
      // OverlapsTooltips, the shared toggle button switches roles to offer the other view.
      if (Enabled)
      {
        visible = true;
        gameObject.SetActive(true);
        updateInfo(true);
        LerpToggle.ClearOnLerpComplete();
        LerpToggle.IsOn = true;

        if (OverlapsTooltips)
        {
          if (XDebug.Verify(CraftingTooltipsButtonPanel != null && Card != null))
          {
            CraftingTooltipsButtonPanel.Show(immediate);
            CraftingTooltipsToggleButton.Text = "Crafting_ShowTooltips";
            ProxyButton.VerifySetButtonClickHandler(CraftingTooltipsToggleButton, onTooltipsButtonClicked);
            Card.ShowTooltipCollection(false, false);
            // Leaves the tooltips button panel shown, skipping the hide below.
            return;
          }
        }

        if (CraftingTooltipsButtonPanel.IsActive())
        {
          CraftingTooltipsButtonPanel.Hide(immediate);
        }
      }
      else
      {
        visible = false;
        LerpToggle.ClearOnLerpComplete();
        // The object is deactivated only once the fade-out completes.
        LerpToggle.SetIsOnWithComplete(false, (s, a) => gameObject.SetActive(false));

        if (OverlapsTooltips)
        {
          if (XDebug.Verify(CraftingTooltipsButtonPanel != null && Card != null))
          {
            CraftingTooltipsButtonPanel.Show(immediate);
            CraftingTooltipsToggleButton.Text = "Crafting_ShowCrafting";
            ProxyButton.VerifySetButtonClickHandler(CraftingTooltipsToggleButton, onCraftingButtonClicked);
            Card.ShowTooltipCollection(true, true);
          }
        }
      }
    }

    /// <summary>
    /// Switches the overlapping view back to crafting by enabling both panels and showing the info
    /// panel again.
    /// </summary>
    void onCraftingButtonClicked()
    {
      if (!Enabled)
      {
        Enabled = true;

        if (XDebug.Verify(InfoPanel != null))
        {
          InfoPanel.Enabled = true;
          InfoPanel.Show();
        }
      }
    }

    void onTooltipsButtonClicked()
    {
      if (Enabled && Interactable)
      {
        Enabled = false;

        if (XDebug.Verify(InfoPanel != null))
        {
          InfoPanel.Enabled = false;
          InfoPanel.Show();
        }
      }
    }

    /// <summary>
    /// Fades the panel without changing visible; a fade-in is refused while crafting is disabled.
    /// </summary>
    public void FadeInOut(bool fadeIn)
    {
      if (!Enabled && fadeIn)
      {
        return;
      }

      if (XDebug.Verify(LerpToggle != null))
      {
        LerpToggle.IsOn = fadeIn;
      }

      if (CraftingTooltipsButtonPanel != null)
      {
        if (fadeIn)
        {
          if (OverlapsTooltips)
          {
            CraftingTooltipsButtonPanel.Show();
          }
        }
        else
        {
          CraftingTooltipsButtonPanel.Hide();
        }
      }
    }

    public override void Hide(bool immediate = false)
    {
      // Applies any scheduled post-make refresh before the panel goes away.
      updateCardAfterMake(Card);
      visible = false;
      Interactable = false;

      if (XDebug.Verify(LerpToggle != null))
      {
        LerpToggle.ClearOnLerpComplete();

        if (immediate)
        {
          LerpToggle.SnapTo(0);
          gameObject.SetActive(false);
        }
        else
        {
          // If a craft is still pending, the object stays active, and clearPendingCraft
          // deactivates it later.
          LerpToggle.SetIsOnWithComplete(false, (s, a) =>
          {
            if (!pendingCraft)
            {
              gameObject.SetActive(false);
            }
          });
        }
      }

      this.SafeStopCoroutine(ref confirmUnmakeCoroutine);

      if (XDebug.Verify(CraftingTooltipsButtonPanel != null) && CraftingTooltipsButtonPanel.IsActive())
      {
        CraftingTooltipsButtonPanel.Hide(immediate);
      }
    }

    /// <summary>
    /// Completes a deactivation deferred by Hide, which happens only if the panel was hidden and
    /// its fade-out has already finished.
    /// </summary>
    void clearPendingCraft()
    {
      pendingCraft = false;
      if (!visible && LerpToggle.IsLerpComplete)
      {
        gameObject.SetActive(false);
      }
    }

    public override bool Interactable
    {
      get { return CanvasGroup.interactable; }
      // Can never become true while the panel is not visible.
      set { CanvasGroup.interactable = visible && value; }
    }

    /// <summary>
    /// Normally the client's make price. If this card is the undo card with a negative UndoCount,
    /// making it back is priced at its unmake amount: UndoCard X and UndoCount -1 make X cost
    /// GetUnmakeAmount(X).
    /// </summary>
    public static int GetMakeAmount(CardData cardData)
    {
      return cardData.guid != UndoCard || UndoCount >= 0
        ? GlobalSingleton<ClientController>.Instance.GetMakeAmount(cardData)
        : GlobalSingleton<ClientController>.Instance.GetUnmakeAmount(cardData);
    }

    /// <summary>
    /// Mirror of GetMakeAmount: a positive UndoCount for this card makes unmaking pay the make
    /// amount.
    /// </summary>
    public static int GetUnmakeAmount(CardData cardData)
    {
      return cardData.guid != UndoCard || UndoCount <= 0
        ? GlobalSingleton<ClientController>.Instance.GetUnmakeAmount(cardData)
        : GlobalSingleton<ClientController>.Instance.GetMakeAmount(cardData);
    }

    /// <summary>
    /// Two-line label: "Make", "-40", red and size 20 give
    /// "Make\n&lt;size=20&gt;&lt;color=#FF0000&gt;-40&lt;/color&gt;&lt;/size&gt;".
    /// </summary>
    string generateDoubleLineButtonText(string textA, string textB, Color color)
    {
      return string.Format("{0}\n<size={1}><color=#{2}>{3}</color></size>", textA, DetailTextSize,
        ColorUtility.ToHtmlStringRGB(color), textB);
    }

    void updateInfo(bool resetMode = false)
    {
      // With no card, nothing is refreshed; the controls keep their previous state.
      if (Card == null || !XDebug.Verify(Card.CardData != null))
        return;

      var refresh = !initialized || Card.CardData != prevData;
      prevData = Card.CardData;

      // Locks the panel while a craft is in flight.
      Interactable = !pendingCraft;

      var isWildCard = Card.CardData.type == CardType.Wild;

      var makeAmount = GetMakeAmount(Card.CardData);
      var unmakeAmount = GetUnmakeAmount(Card.CardData);
      // Wild cards are never maxed out; other cards are maxed once the owned count reaches the
      // rarity's per-deck limit.
      var maxedOut = !isWildCard && Card.Count >= GameDatabase.GetMaxCountInDeckByRarity(Card.CardData.rarity);
      // Compares against the possibly undo-adjusted make amount.
      var hasEssence = GlobalSingleton<ClientController>.Instance.Essence >= makeAmount;

      // Update Wild card icon
      if (XDebug.Verify(WildIcon != null))
      {
        var wildCardIcon = GlobalSingleton<GameDatabase>.Instance.GetWildCardIcon(CardSet.Core, Card.CardData.rarity, Card.CardData.burn);
        if (XDebug.Verify(wildCardIcon != null))
        {
          WildIcon.sprite = wildCardIcon;
        }
      }

      var wildCount = GlobalSingleton<ClientController>.Instance.GetApplicableWildCardCount(Card.CardData);
      var availableWildCards = !isWildCard && wildCount > 0;

      // Only Init and Show reset the mode; toggle clicks and post-craft refreshes keep the
      // player's choice.
      if (resetMode)
      {
        mode = availableWildCards ? Mode.Wild : Mode.Essence;
      }

      if (XDebug.Verify(MakeButton != null && MakeButtonPanel != null))
      {
        // Essence mode needs enough essence, and Wild mode needs an applicable wild card.
        var allowedWildCraft = mode == Mode.Essence ? hasEssence : availableWildCards;


        if (!isWildCard)
        {
          MonoBehaviourUtil.SetGameObjectActive(MakeButtonPanel, true);

          MakeButton.Instance.Interactable =
            visible && !maxedOut && allowedWildCraft && !(Card.CardData.set == CardSet.CorePurple);
          ProxyButton.VerifySetButtonClickHandler(MakeButton, () => confirmMake(Card));

          var costText = mode == Mode.Essence
            ? string.Format("-{0}", makeAmount)
            : Localization.Get("Crafting_Wild");

          MakeButton.Text = generateDoubleLineButtonText(Localization.Get("Crafting_Make"), costText, MakeAmountColor);
        }
        else
        {
          MonoBehaviourUtil.SetGameObjectActive(MakeButtonPanel, false);
        }
      }

      if (XDebug.Verify(UnmakeButton != null))
      {
        // Unmaking needs player level 1 or more and at least one owned copy.
        var unmakePanelShowing = GlobalSingleton<ClientController>.Instance.PlayerLevel >= 1 && Card.Count != 0;

        UnmakeButton.Instance.Interactable = visible && unmakePanelShowing;
        ProxyButton.VerifySetButtonClickHandler(UnmakeButton, () => confirmUnmake(Card));
        UnmakeButton.Text = generateDoubleLineButtonText(Localization.Get("Crafting_Unmake"), string.Format("+{0}", unmakeAmount), UnmakeAmountColor);
      }

      if (XDebug.Verify(EssenceNumberCounter != null && EssenceButton != null))
      {
        MonoBehaviourUtil.SetGameObjectActive(EssenceButton, true);
        EssenceButton.isOn = mode == Mode.Essence;
        EssenceButton.interactable = true;
        var essence = GlobalSingleton<ClientController>.Instance.Essence;
        // On refresh the counter jumps to the value; otherwise it animates toward the new target.
        if (refresh) EssenceNumberCounter.DisplayValue = essence;
        EssenceNumberCounter.TargetValue = essence;
      }

      if (XDebug.Verify(WildCounter != null && WildButton != null))
      {
        // The Wild toggle is hidden when no applicable wild card exists, and its state is left
        // untouched.
        MonoBehaviourUtil.SetGameObjectActive(WildButton, availableWildCards);
        if (availableWildCards)
        {
          WildButton.isOn = mode == Mode.Wild;
          WildButton.interactable = true;
          if (refresh) WildCounter.DisplayValue = (int)wildCount;
          WildCounter.TargetValue = (int)wildCount;
        }
      }
    }

    /// <summary>
    /// Accumulates per card and restarts on a new card: (X,1) then (X,1) gives X,2; then (Y,-1)
    /// gives Y,-1.
    /// </summary>
    public static void RecordForUndo(GUID cardGuid, int count)
    {
      if (UndoCard == cardGuid)
      {
        UndoCount += count;
      }
      else
      {
        UndoCard = cardGuid;
        UndoCount = count;
      }
    }

    enum Mode
    {
      Essence,
      Wild
    }

    // Make
    void confirmMake(EditorCard card)
    {
      if (!XDebug.Verify(card != null))
        return;

      // A Wild make asks for confirmation first; cancelling restores interactivity, while
      // confirming proceeds to make.
      if (mode == Mode.Wild)
      {
        Interactable = false;
        GameDialog.Show(Localization.Get("WildMakeWarning"), Localization.Get("MakeConfirm"),
          tok =>
          {
            GameDialog.Hide(tok);
            make(card);
          }, Localization.Get("Cancel"),
          tok =>
          {
            GameDialog.Hide(tok);
            Interactable = true;
          });
      }
      else
      {
        make(card);
      }
    }

    void make(EditorCard card)
    {
      if (!XDebug.Verify(card != null))
        return;

      Interactable = false;

      pendingCraft = true;

      // Mode and card data are captured before the request, so a toggle click during it cannot
      // change what the callback uses.
      var useWild = mode == Mode.Wild;
      var cardData = card.CardData;
      // Held for the duration of the request and cleared first in its callback, on success or
      // error.
      ModalStates.Instance.Set(ModalState.Crafting, null, () => { });
      GlobalSingleton<ClientController>.Instance.MakeCard(card.Guid, useWild, error =>
      {
        ModalStates.Instance.Clear(ModalState.Crafting);
        if (error != null)
        {
          // On error the pending flag is released and the panel is rebuilt from the client's
          // current numbers.
          clearPendingCraft();
          updateInfo();
        }
        else
        {
          if (XDebug.Verify(EssenceNumberCounter != null))
          {
            EssenceNumberCounter.TargetValue = GlobalSingleton<ClientController>.Instance.Essence;
          }

          if (XDebug.Verify(WildCounter != null))
          {
            var count = GlobalSingleton<ClientController>.Instance.GetApplicableWildCardCount(cardData);
            WildCounter.TargetValue = (int)count;
          }

          var counterIcon = useWild ? WildIcon : EssenceIcon;

          var fxPrefab = useWild
            ? GlobalSingleton<GameDatabase>.Instance.prefabs.MakeWildFx
            : GlobalSingleton<GameDatabase>.Instance.prefabs.MakeFx;

          if (XDebug.Verify(fxPrefab != null && counterIcon != null))
          {
            var fxParams = new FxParams(card.gameObject, //entity
              counterIcon.gameObject); //target
            var root = FxRoot.PlayFromPrefab(fxPrefab, fxParams);
            // The card and panel refresh waits until the effect reaches the counter icon.
            updateCardAfterMakeCoroutine = this.DoAfterDelay(
              root.ContactTime, () => updateCardAfterMake(card));
          }
        }
      });
    }

    void updateCardAfterMake(EditorCard card)
    {
      // Returns when no make refresh is scheduled; clearing the handle before the work keeps a
      // later Hide or OnDisable from repeating it.
      if (updateCardAfterMakeCoroutine == null) return;
      updateCardAfterMakeCoroutine = null;
      uint tmp;
      bool isNew;
      // Only the is-new flag is used, to set up the card's new-card visuals.
      GlobalSingleton<ClientController>.Instance.Collection.GetCardInfo(card.Guid, out tmp, out isNew);
      card.IsNew = isNew;
      card.SetupNewVfx();
      if (updateFn != null)
      {
        updateFn(card);
      }
      clearPendingCraft();
      updateInfo();
    }

    // Unmake
    void confirmUnmake(EditorCard card)
    {
      if (!XDebug.Verify(card != null && card.Count != 0))
        return;

      Interactable = false;

      // Stored so Hide can stop the deck check before it reaches unmake.
      confirmUnmakeCoroutine = StartCoroutine(ConfirmUnmakeCoroutine(card));
    }

    IEnumerator ConfirmUnmakeCoroutine(EditorCard card)
    {
      bool gotResponse = false;
      // Waits until the decks request reports true; a false result keeps the coroutine waiting.
      GlobalSingleton<ClientController>.Instance.RetrieveAllDecks(b => { gotResponse = b; });
      yield return new WaitUntil(() => gotResponse);
      bool inDeck = false;
      // Warns if any deck uses at least as many copies as owned, or if a deck cannot be loaded.
      // Owning 2 with a deck holding 2 warns; a deck holding 1 does not.
      foreach (var digest in GlobalSingleton<ClientController>.Instance.DeckDigests)
      {
        var deck = GlobalSingleton<ClientController>.Instance.GetDeck(digest.Dbid);
        if (!XDebug.Verify(deck != null))
        {
          inDeck = true;
          break;
        }

        var cardCount = deck.GetCardCount(card.Guid);
        if (cardCount >= card.Count)
        {
          inDeck = true;
          break;
        }
      }

      if (!inDeck)
      {
        unmake(card);
        yield break;
      }

      GameDialog.Show(Localization.Get("UnmakeWarning"), Localization.Get("UnmakeConfirm"),
        tok =>
        {
          GameDialog.Hide(tok);
          unmake(card);
        }, Localization.Get("UnmakeCancel"),
        tok =>
        {
          GameDialog.Hide(tok);
          Interactable = true;
        });
    }

    void unmake(EditorCard card)
    {
      if (!XDebug.Verify(card != null && card.Count != 0))
        return;

      // Unlike make, unmake sets pendingCraft before locking the panel, so the Interactable write
      // does not depend on it.
      pendingCraft = true;
      Interactable = false;

      ModalStates.Instance.Set(ModalState.Crafting, null, () => { });
      GlobalSingleton<ClientController>.Instance.UnmakeCard(card.Guid, error =>
      {
        ModalStates.Instance.Clear(ModalState.Crafting);
        if (error != null)
        {
          clearPendingCraft();
          updateInfo();
        }
        else
        {
          if (XDebug.Verify(EssenceNumberCounter != null))
          {
            EssenceNumberCounter.TargetValue = GlobalSingleton<ClientController>.Instance.Essence;
          }

          var fxParams = new FxParams(card.gameObject, //entity
            EssenceIcon.gameObject); //target
          var root = FxRoot.PlayFromPrefab(GlobalSingleton<GameDatabase>.Instance.prefabs.UnmakeFx, fxParams);
          // Run on the card rather than the panel, so the refresh survives the panel being
          // deactivated.
          card.StartCoroutine(updateCardAfterUnmake(card, root.ContactTime));
        }
      });
    }

    IEnumerator updateCardAfterUnmake(EditorCard card, float wait)
    {
      yield return new WaitForSeconds(wait);
      // Restores the top bar essence counter's animation, using the same token that OnDisable
      // uses.
      TopBar.Instance.EssenceCounter.ReenableAnimation(ref essenceCounterToken);
      uint tmp;
      bool isNew;
      GlobalSingleton<ClientController>.Instance.Collection.GetCardInfo(card.Guid, out tmp, out isNew);
      card.IsNew = isNew;
      card.SetupNewVfx();
      if (updateFn != null)
      {
        updateFn(card);
      }
      clearPendingCraft();
      updateInfo();
    }

    /// <summary>
    /// Switches between essence and wild payment and rebuilds the buttons without resetting the
    /// mode.
    /// </summary>
    void onClickCost(Mode target)
    {
      if (Card == null || !XDebug.Verify(Card.CardData != null))
        return;
      mode = target;
      updateInfo();
    }
  }
}
