/*
 * Runs a top bar that each scene sets up through the static Init, which picks the back or settings
 * nav button, sets the localized title, shows the currency panels and the battery indicator, and
 * stores an escape callback that Update fires when Escape is pressed. Showing the currency panels
 * makes initCurrencyValues subscribe handlers to the client controller's inventory message and
 * property changes. These handlers feed the animated counters and the bonus pool bar, and
 * CleanupHandlers removes them when the panels are hidden or the bar is destroyed. Clicks on the
 * currency panels lead to the store, to pack opening or to the card collection. A coroutine
 * started in Start rewrites the clock at each minute boundary.
 */
using System;
using System.Collections;
using BrisaTec.Api;
using BrisaTec.Util;
using JetBrains.Annotations;
using Moona;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
  [UsedImplicitly]
  public class TopBar : SceneSingleton<TopBar>
  {
    public float DefaultHeight = 38;
    public RectTransform Background;
    public RectTransform SafeArea;
    public XButton SettingsButton;
    public XButton BackButton;
    public GameObject TitlePanel;
    public TypogenicText Title;
    public AnimatedNumberCounter BoosterCounter;
    public AnimatedNumberCounter EssenceCounter;
    public AnimatedNumberCounter GoldCounter;
    public AnimatedNumberCounter PremiumCounter;
    public GameObject BoosterIcon;
    public GameObject EssenceIcon;
    public GameObject GoldIcon;
    public GameObject PremiumIcon;
    public GameObject BoostersPanel;
    public GameObject EssencePanel;
    public GameObject GoldPanel;
    public GameObject PremiumPanel;
    public GameObject BonusPoolPanel;
    public GameObject BatteryIndicator;
    public BonusPoolProgressBar BonusPoolProgressBar;
    public Text ClockText;
    public LerpToggleBase LerpToggle;
    public CanvasGroup CanvasGroup;
    private bool showBatteryIndicator;
    /// <summary>
    /// Chooses which of BackButton and SettingsButton the NavButton property returns; setNavButton
    /// keeps it in step with which button is active.
    /// </summary>
    private NavButtonType navButtonType;
    /// <summary>
    /// Stays false until the first init completes, so the first showCurrencyPanel call always
    /// registers or cleans up handlers, even if the panel's active state already matches.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Set by init and called by Update on Escape; while it is null, Escape does nothing.
    /// </summary>
    private Action onEscape;

    public void SetInteractable(bool value)
    {
      CanvasGroup.interactable = value;
    }

    public bool Interactable => CanvasGroup.interactable;

    /// <summary>
    /// Initializes the client application before starting the clock loop, which then runs for the
    /// life of this component.
    /// </summary>
    public void Start()
    {
      ClientController.ApplicationInitialize();
      StartCoroutine(updateClock());
    }

    /// <summary>
    /// A LerpToggle target of 1 means fully shown; immediate snaps there, otherwise it animates.
    /// </summary>
    public void Show(bool immediate = false)
    {
      if (XDebug.Verify(LerpToggle != null))
      {
        if (immediate)
          LerpToggle.SnapTo(1);
        else
          LerpToggle.LerpTo(1);
      }
    }

    public void Hide(bool immediate = false)
    {
      if (XDebug.Verify(LerpToggle != null))
      {
        if (immediate)
          LerpToggle.SnapTo(0);
        else
          LerpToggle.LerpTo(0);
      }
    }

    public void Update()
    {
      // Escape presses are ignored while the application does not have focus.
      if (Application.isFocused && Input.GetKeyDown(KeyCode.Escape))
        onEscape?.Invoke();
    }

    public override void OnDestroy()
    {
      CleanupHandlers();
      base.OnDestroy();
    }

    /// <summary>
    /// Skipped when the ClientController is not instantiated, because there is then no controller
    /// to unregister from.
    /// </summary>
    private void CleanupHandlers()
    {
      if (GlobalSingleton<ClientController>.IsInstantiated)
      {
        GlobalSingleton<ClientController>.Instance.MessageHandler.Unregister(EMessage.GetInventory, onInventoryRetrieved);
        GlobalSingleton<ClientController>.Instance.UnregisterPropertyChangeHandler(Property.Gold, onGoldChanged);
        GlobalSingleton<ClientController>.Instance.UnregisterPropertyChangeHandler(Property.Essence,
          onEssenceChanged);
        GlobalSingleton<ClientController>.Instance.UnregisterPropertyChangeHandler(Property.Mythril, onMythrilChanged);
        GlobalSingleton<ClientController>.Instance.UnregisterPropertyChangeHandler(Property.PveBonusEarnedToday,
          onPveBonusChanged);
        GlobalSingleton<ClientController>.Instance.UnregisterPropertyChangeHandler(Property.PvpBonusEarnedToday,
          onPvpBonusChanged);
        GlobalSingleton<ClientController>.Instance.UnregisterPropertyChangeHandler(Property.PersistentBonus,
          onPersistentBonusChanged);
      }
    }

    /// <summary>
    /// Does nothing except a failed verification when no TopBar is in the scene; the same holds for
    /// the other static wrappers below.
    /// </summary>
    public static void Init(string titleKey, bool showCurrencyPanel, NavButtonType navButtonType,
      UnityAction onNavButtonClick, Action onEscape)
    {
      if (XDebug.Verify(IsInstantiated))
        Instance.init(titleKey, showCurrencyPanel, navButtonType, onNavButtonClick, onEscape);
    }

    public static void SetNavButton(NavButtonType navButtonType, UnityAction onNavButtonClick)
    {
      if (XDebug.Verify(IsInstantiated))
        Instance.setNavButton(navButtonType, onNavButtonClick);
    }

    public static void SetNavButtonInteractable(bool value)
    {
      if (XDebug.Verify(IsInstantiated))
        Instance.setNavButtonInteractable(value);
    }

    /// <summary>
    /// Simulates a click on the back button with null event data. It returns false when the bar is
    /// not interactable, when the settings button is active instead, or when BackButton is missing,
    /// so the caller can handle the back action itself.
    /// </summary>
    public bool TryPressBackButton()
    {
      if (Interactable && navButtonType == NavButtonType.Back && BackButton != null)
      {
        BackButton.OnPointerClick(null);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Clicks whichever nav button is current, without checking whether the bar or that button is
    /// interactable.
    /// </summary>
    public static void InvokeNavButton()
    {
      if (XDebug.Verify(IsInstantiated))
        Instance.NavButton.OnPointerClick(null);
    }

    /// <summary>
    /// Opens the store directly if the main menu is in the current scene; otherwise it pushes
    /// MainMenu2 with the Store argument and loads it. Nothing happens if the store menu is not
    /// enabled.
    /// </summary>
    private void openStore()
    {
      if (MainMenu2.StoreMenuValidateEnabled())
      {
        if (SceneSingleton<MainMenu2>.IsInstantiated)
          SceneSingleton<MainMenu2>.Instance.StoreMenuClick();
        else
        {
          GlobalSingleton<ClientController>.Instance.PushScene("MainMenu2", nameof(Store));
          GlobalSingleton<ClientController>.Instance.LoadLastScene();
        }
      }
    }

    /// <summary>
    /// Shows the last reward refresh time in local time, formatted as "h:mm tt" (for example 3:05
    /// PM), together with the per-day PvE and PvP bonus caps.
    /// </summary>
    public void OnClickBonusPool()
    {
      if (!GlobalSingleton<ClientController>.IsInstantiated) return;
      DateTime utc = GlobalSingleton<ClientController>.Instance.ServerTimeUtc;
      DateTime lastRefresh = GlobalSingleton<ClientController>.Instance.GameSettings
        .GetLastRewardsRefreshTime(utc);

      DateTime local = lastRefresh.ToLocalTime();

      string timeString = local.ToString("h:mm tt");
      
      GameDialog.ShowOk(
        Localization.GetFormatted("Hint_BonusPoolDetail",
          timeString,
          GlobalSingleton<ClientController>.Instance.GameSettings.PveBonusPerDay,
          GlobalSingleton<ClientController>.Instance.GameSettings.PvpBonusPerDay));
    }

    /// <summary>
    /// Goes to pack opening only when the inventory is loaded, holds at least one item, and pack
    /// opening is not the current scene. Otherwise, including when already in pack opening, it goes
    /// to the store.
    /// </summary>
    public void OnClickPacks()
    {
      if (GlobalSingleton<ClientController>.Instance.HasInventory
          && GlobalSingleton<ClientController>.Instance.Inventory.Count > 0
          && !GlobalSingleton<ClientController>.Instance.IsCurrentScene(nameof(PackOpening)))
      {
        if (MainMenu2.PacksMenuValidateEnabled())
          GlobalSingleton<ClientController>.Instance.LoadScene(nameof(PackOpening));
      }
      else
        openStore();
    }

    /// <summary>
    /// Opens the card collection unless the player is already in it or in the deck editor.
    /// </summary>
    public void OnClickEssence()
    {
      if (MainMenu2.CardsMenuValidateEnabled() &&
          !GlobalSingleton<ClientController>.Instance.IsCurrentScene(nameof(CardCollection)) &&
          !GlobalSingleton<ClientController>.Instance.IsCurrentScene(nameof(DeckEditor)))
        GlobalSingleton<ClientController>.Instance.ShowCardCollection();
    }

    public void OnClickGold()
    {
      openStore();
    }

    public void OnClickMythril()
    {
      openStore();
    }

    /// <summary>
    /// initialized is set after showCurrencyPanel so that the first call takes the subscribe or
    /// cleanup branch.
    /// </summary>
    private void init(string titleKey, bool showCurrencyPanel, NavButtonType navButtonType,
      UnityAction onNavButtonClick, Action onEscape)
    {
      gameObject.SetActive(true);
      setNavButton(navButtonType, onNavButtonClick);
      setTitle(titleKey);
      this.showCurrencyPanel(showCurrencyPanel);
      initBatteryIndicator();
      initialized = true;
      this.onEscape = onEscape;
    }

    private XButton NavButton => navButtonType == NavButtonType.Back ? BackButton : SettingsButton;

    /// <summary>
    /// Clears both click actions first so the hidden button keeps no stale callback. The shown
    /// button's action plays the UI back sound and then runs the caller's callback.
    /// </summary>
    private void setNavButton(NavButtonType navButtonType, UnityAction onNavButtonClick)
    {
      if (XDebug.Verify(SettingsButton != null && BackButton != null))
      {
        this.navButtonType = navButtonType;

        SettingsButton.SetClickAction(null);
        BackButton.SetClickAction(null);

        BackButton.gameObject.SetActive(navButtonType == NavButtonType.Back);
        SettingsButton.gameObject.SetActive(navButtonType == NavButtonType.Settings);

        NavButton.SetClickAction(() =>
        {
          GlobalSingleton<AudioData>.Instance.UiBack?.Play2D();
          onNavButtonClick();
        });
      }
    }

    private void setNavButtonInteractable(bool value)
    {
      NavButton.interactable = value;
    }

    /// <summary>
    /// A null key hides the title panel; any other key is localized into Title.
    /// </summary>
    private void setTitle(string titleKey)
    {
      if (XDebug.Verify(Title != null))
      {
        if (titleKey == null && XDebug.Verify(TitlePanel != null))
          TitlePanel.gameObject.SetActive(false);
        else
          Title.Text = Localization.Get(titleKey);
      }
    }

    /// <summary>
    /// Subscriptions change only when BoostersPanel's active state differs from value, or on the
    /// first init. For example, two Init calls with true register once, because on the second call
    /// the panel is already active.
    /// </summary>
    private void showCurrencyPanel(bool value)
    {
      if ((BoostersPanel != null && BoostersPanel.gameObject.activeSelf != value) ||
          !initialized)
      {
        if (value)
          initCurrencyValues();
        else
          CleanupHandlers();
      }

      // The bonus pool panel is always hidden here and its button is made non-interactable.
      bool showBonusPool = false;
      bool showBoosters = value;
      bool showPremium = value;
      bool showEssence = value;
      bool showGold = value;

      SetActiveIfNotNull(BonusPoolPanel, showBonusPool);
      SetActiveIfNotNull(BoostersPanel, showBoosters);
      SetActiveIfNotNull(EssencePanel, showEssence);
      SetActiveIfNotNull(GoldPanel, showGold);
      SetActiveIfNotNull(PremiumPanel, showPremium);

      bool initBonusPool = showBonusPool;
      bool initBoosters = true;
      bool initEssence = true;
      bool initGold = true;
      bool initPremium = true;

      // In the Draft scene, in a draft deck editor, or while a GameController exists, the currency
      // buttons stay visible but cannot be clicked.
      if (GlobalSingleton<ClientController>.Instance.IsCurrentScene("Draft") ||
          (DeckEditorUi.IsInstantiated && DeckEditorUi.Instance.IsDraft) ||
          GameController.IsInstantiated)
      {
        initBoosters = false;
        initEssence = false;
        initGold = false;
        initPremium = false;
      }

      // In the collection and the deck editor only the essence button is disabled, since its click
      // would lead to the scene already open.
      if (GlobalSingleton<ClientController>.Instance.IsCurrentScene("CardCollection") ||
          GlobalSingleton<ClientController>.Instance.IsCurrentScene("DeckEditor"))
      {
        initEssence = false;
      }

      SetInteractableIfNotNull(BonusPoolPanel, initBonusPool);
      SetInteractableIfNotNull(BoostersPanel, initBoosters);
      SetInteractableIfNotNull(EssencePanel, initEssence);
      SetInteractableIfNotNull(GoldPanel, initGold);
      SetInteractableIfNotNull(PremiumPanel, initPremium);
    }

    /// <summary>
    /// Acts on the first ProxyButton found in the panel's children; a panel without one is left as
    /// it is.
    /// </summary>
    private static void SetInteractableIfNotNull(GameObject gameObject, bool interactable)
    {
      if (gameObject != null)
      {
        ProxyButton button = gameObject.GetComponentInChildren<ProxyButton>();

        if (button != null)
        {
          ProxyButton.VerifySetButtonInteractable(button, interactable);
        }
      }
    }

    private static void SetActiveIfNotNull(GameObject gameObject, bool isActive)
    {
      if (gameObject != null)
        gameObject.SetActive(isActive);
    }

    private void initBatteryIndicator()
    {
      if (XDebug.Verify(BatteryIndicator != null))
        BatteryIndicator.SetActive(showBatteryIndicator);
    }

    /// <summary>
    /// Registers for inventory responses first, then uses the cached inventory or requests a new
    /// one, so a response that arrives later still reaches onInventoryRetrieved.
    /// </summary>
    private void initCurrencyValues()
    {
      if (XDebug.Verify(BoosterCounter != null))
      {
        GlobalSingleton<ClientController>.Instance.MessageHandler.Register(EMessage.GetInventory,
          onInventoryRetrieved);
        if (GlobalSingleton<ClientController>.Instance.HasInventory)
          onInventoryRetrieved(GlobalSingleton<ClientController>.Instance.Inventory);
        else
          GlobalSingleton<ClientController>.Instance.GetInventory(false);
      }

      if (XDebug.Verify(EssenceCounter != null))
      {
        GlobalSingleton<ClientController>.Instance.RegisterPropertyChangeHandler(Property.Essence,
          onEssenceChanged);
      }

      if (XDebug.Verify(GoldCounter != null))
      {
        GlobalSingleton<ClientController>.Instance.RegisterPropertyChangeHandler(Property.Gold,
          onGoldChanged);
      }

      if (XDebug.Verify(PremiumCounter != null))
      {
        GlobalSingleton<ClientController>.Instance.RegisterPropertyChangeHandler(Property.Mythril,
          onMythrilChanged);
      }

      if (XDebug.Verify(BonusPoolProgressBar != null))
      {
        GlobalSingleton<ClientController>.Instance.RegisterPropertyChangeHandler(Property.PveBonusEarnedToday,
          onPveBonusChanged);
        GlobalSingleton<ClientController>.Instance.RegisterPropertyChangeHandler(Property.PvpBonusEarnedToday,
          onPvpBonusChanged);
        GlobalSingleton<ClientController>.Instance.RegisterPropertyChangeHandler(Property.PersistentBonus,
          onPersistentBonusChanged);
      }
    }

    /// <summary>
    /// On the first value the counter's DisplayValue is set directly, so the number appears at once
    /// instead of animating from the counter's start value. Later values only move TargetValue, and
    /// the counter animates toward it.
    /// </summary>
    private bool goldInitialized;

    private void onGoldChanged(Property property, int value)
    {
      if (XDebug.Verify(GoldCounter != null))
      {
        if (!goldInitialized)
        {
          GoldCounter.DisplayValue = value;
          goldInitialized = true;
        }

        GoldCounter.TargetValue = value;
      }
    }

    private bool essenceInitialized;

    private void onEssenceChanged(Property property, int value)
    {
      if (XDebug.Verify(EssenceCounter != null))
      {
        if (!essenceInitialized)
        {
          EssenceCounter.DisplayValue = value;
          essenceInitialized = true;
        }

        EssenceCounter.TargetValue = value;
      }
    }

    private bool premiumInitialized;

    private void onMythrilChanged(Property property, int value)
    {
      if (XDebug.Verify(PremiumCounter != null))
      {
        if (!premiumInitialized)
        {
          PremiumCounter.DisplayValue = value;
          premiumInitialized = true;
        }

        PremiumCounter.TargetValue = value;
      }
    }

    private bool boostersInitialized;

    private void onInventoryRetrieved(NetMessage untypedMessage)
    {
      // Any other message type fails the cast and verification and is ignored.
      var getInventoryResponse = untypedMessage as InventoryGetResponse_FeCl;
      if (XDebug.Verify(getInventoryResponse != null))
        onInventoryRetrieved(getInventoryResponse.Inventory);
    }

    private void onInventoryRetrieved(Inventory inventory)
    {
      // Inventory responses can arrive after the bar has left the scene; those are dropped.
      if (!this.ExistsInScene())
        return;

      if (XDebug.Verify(BoosterCounter != null) && inventory != null)
      {
        // Adds up the quantities of all booster items; stacks of 3 and 2 give 5.
        int boosterCount = 0;
        foreach (Item item in inventory.Items)
        {
          if (Item.IsBooster(item.ItemTypeGuid))
            boosterCount += item.Quantity;
        }

        if (!boostersInitialized)
        {
          BoosterCounter.DisplayValue = boosterCount;
          boostersInitialized = true;
        }

        BoosterCounter.TargetValue = boosterCount;
      }
    }

    private void onPveBonusChanged(Property property, int value)
    {
      if (XDebug.Verify(BonusPoolProgressBar != null))
      {
        // The remaining PvE pool is the daily cap minus what has been earned, never below zero.
        // With a cap of 100, earning 40 leaves 60 and earning 130 leaves 0.
        int clamp = XMath.Max(GlobalSingleton<ClientController>.Instance.GameSettings.PveBonusPerDay - value, 0);
        BonusPoolProgressBar.PvePool = clamp;
      }
    }

    private void onPvpBonusChanged(Property property, int value)
    {
      if (XDebug.Verify(BonusPoolProgressBar != null))
      {
        // The same rule applies with the PvP daily cap.
        int clamp = XMath.Max(GlobalSingleton<ClientController>.Instance.GameSettings.PvpBonusPerDay - value, 0);
        BonusPoolProgressBar.PvpPool = clamp;
      }
    }

    private void onPersistentBonusChanged(Property property, int value)
    {
      // The persistent bonus goes to the bar unchanged.
      if (XDebug.Verify(BonusPoolProgressBar != null))
        BonusPoolProgressBar.PersistentPool = value;
    }

    /// <summary>
    /// Ends at once if ClockText is missing. Each pass waits in real time until the next whole
    /// minute: at 10:15:42.300 the next target is 10:16:00.000, a wait of 17.7 seconds.
    /// </summary>
    private IEnumerator updateClock()
    {
      if (ClockText != null)
      {
        while (true)
        {
          ClockText.text = XTime.ShortLocalTimeString;

          var now = DateTime.Now;
          var next = now.AddMinutes(1);
          next = next.AddSeconds(-next.Second);
          next = next.AddMilliseconds(-next.Millisecond);

          yield return new WaitForSecondsRealtime((float) (next - now).TotalSeconds);
        }
      }
    }
  }
}
