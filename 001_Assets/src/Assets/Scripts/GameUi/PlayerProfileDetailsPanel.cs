/*
 * Shows one player's or mob's profile: stats, collection progress, and a horizontally paged middle
 * area whose pages depend on whether the profile is a mob and whether it belongs to the signed-in
 * account. A single static instance is created through Instantiate or InstantiateAndShow, and
 * every display then runs through show and UpdateProfileData. Those fill the fields, pick the
 * visible pages and buttons, rebuild the pip bar, and either render cached match history or ask
 * the server for it. Update animates paging from scrollSource to scrollTarget after a drag, a pip
 * click or ScrollPage, while three vertical lists reuse a small pool of entry objects as they
 * scroll. A static history of visited profiles lets the user browse to other players from match
 * history and step back, and a static link code feeds the browser-based account linking buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
  /// <summary>
  /// Singleton panel reached through Instance. Its Show override throws, so it is shown only
  /// through the static InstantiateAndShow path, which calls the private show method.
  /// </summary>
  public class PlayerProfileDetailsPanel : XPanel
  {
    // Components
    [SerializeField] public Text NameField = null;
    [SerializeField] public Text AccountIdText = null;
    [SerializeField] public Text LevelValue = null;
    [SerializeField] public Text CurrentRankValue = null;
    [SerializeField] public Text HighestRankValue = null;
    [SerializeField] public Text CareerWinsValue = null;
    [SerializeField] public Text SeasonWinsValue = null;
    [SerializeField] public Text LadderWinsValue = null;
    [SerializeField] public Text RenownValue = null;
    [SerializeField] public Text MaatValue = null;
    [SerializeField] public Text FavoriteCardValue = null;

    /// <summary>
    /// One widget per rarity. UpdateProfileData gives them entries 0 to 3 of the completion array,
    /// in the order these fields appear.
    /// </summary>
    [SerializeField] public PlayerProfilePanelCollectionRarityProgress CollectionProgressCommon = null;
    [SerializeField] public PlayerProfilePanelCollectionRarityProgress CollectionProgressUncommon = null;
    [SerializeField] public PlayerProfilePanelCollectionRarityProgress CollectionProgressRare = null;
    [SerializeField] public PlayerProfilePanelCollectionRarityProgress CollectionProgressMythic = null;

    /// <summary>
    /// AccountPanel is visible only for the viewer's own profile, inside the main menu, while
    /// logged in. show also hides it when it is given a null profile.
    /// </summary>
    [SerializeField] public RectTransform AccountPanel = null;
    [SerializeField] public RectTransform SettingsPanel = null;
    [SerializeField] public RectTransform StatusPanel = null;
    [SerializeField] public Text OnlineStatus = null;

    [SerializeField] public ProxyButton BackButton = null;
    [SerializeField] public ProgressBar ExperienceBar = null;
    [SerializeField] public ProxyButton LinkToGoogleButton = null;
    [SerializeField] public ProxyButton LinkToFacebookButton = null;
    [SerializeField] public ProxyButton LinkToObvaBexButton = null;
    [SerializeField] public ProxyButton LogoutButton = null;
    [SerializeField] public ProxyButton EditNameButton = null;
    [SerializeField] public ProxyButton NotificationsButton = null;
    [SerializeField] public ProxyButton LanguageButton = null;
    [SerializeField] public PortraitSelectionUi PortraitSelectionUiPrefab = null;

    /// <summary>
    /// initialize disables this component, so UpdateProfileData only uses its portraitImage as a
    /// target for Portrait.SetupArt.
    /// </summary>
    [SerializeField] public Portrait _Portrait = null;
    [SerializeField] public XButton PortraitButton = null;

    [SerializeField] public PlayerProfileDetailsPanelMiddleScroll MiddlePanelScroll = null;
    [SerializeField] public Text LoreText = null;

    /// <summary>
    /// A drag released within this many seconds, with at least FastSwipeDistanceThreshold pixels of
    /// horizontal travel, moves one page past the nearest page in OnEndDrag.
    /// </summary>
    [SerializeField] public float FastSwipeTimeThreshold = 0.4f;  // Seconds
    [SerializeField] public float FastSwipeDistanceThreshold = 10f;  // Pixels (half the minimum length of scroll viewport)
    /// <summary>
    /// Used in OnEndDrag and onClickPip to turn the pixel distance between scroll positions into an
    /// animation time. A value of zero or below falls back to 1000.
    /// </summary>
    [SerializeField] public float ScrollSpeed = 500f;  // pixels/second

    /// <summary>
    /// initialize checks for exactly five entries in a fixed name order: CollectionPanel,
    /// MatchHistoryPanel, LorePanel, PlayerLevelPanel, MaatPanel. isMiddlePanelActive matches pages
    /// by these names.
    /// </summary>
    [SerializeField]
    public RectTransform[] MiddlePanels = null;

    [SerializeField]
    public MatchHistoryContextMenu ContextMenu = null;

    /// <summary>
    /// The first Pip found under Pipbar serves as the template when setupMiddlePanels needs more
    /// pips. Its HorizontalLayoutGroup spacing is used to size the bar.
    /// </summary>
    [SerializeField]
    public RectTransform Pipbar = null;

    /// <summary>
    /// Row height in this list is the entry prefab's rect height plus MatchHistorySpacing. Padding
    /// top and bottom are added to the total content height.
    /// </summary>
    [SerializeField]
    public NestedScrollRect MatchHistoryScroll = null;

    [SerializeField]
    public RectOffset MatchHistoryPadding = new RectOffset();

    [SerializeField]
    public float MatchHistorySpacing = 0;

    [SerializeField]
    public MatchHistoryEntry MatchHistoryEntryPrefab = null;

    /// <summary>
    /// Same virtualised layout as match history, with one row per player level that carries
    /// rewards. Only filled for the viewer's own profile.
    /// </summary>
    [SerializeField]
    public NestedScrollRect PlayerLevelScroll = null;

    [SerializeField]
    public RectOffset PlayerLevelPadding = new RectOffset();

    [SerializeField]
    public float PlayerLevelSpacing = 0;

    [SerializeField]
    public PlayerLevelSlug PlayerLevelSlugPrefab = null;

    /// <summary>
    /// Same virtualised layout, with one row per maat index that carries rewards. Only filled for
    /// the viewer's own profile.
    /// </summary>
    [SerializeField]
    public NestedScrollRect MaatRewardsScroll = null;

    [SerializeField]
    public RectOffset MaatRewardPadding = new RectOffset();

    [SerializeField]
    public float MaatRewardSpacing = 0;

    [SerializeField]
    public MaatRewardSlug MaatRewardSlugPrefab = null;


    // Colors
    [SerializeField] public Color GrayText = Color.gray;
    [SerializeField] public Color TieTextColor = Color.gray;
    [SerializeField] public Color LoseTextColor = Color.red;
    [SerializeField] public Color WinTextColor = Color.green;
    [SerializeField] public Color OnlineTextColor = Color.blue;
    [SerializeField] public Color OfflineTextColor = Color.gray;

    [SerializeField] public float ShortNameWidth = 110f;
    [SerializeField] public float LongNameWidth = 156f;

    [SerializeField] public Color MatchHistoryNameColor = new Color32(255, 255, 152, 255);
    [SerializeField] public Color MatchHistoryNameHighlightColor = new Color32(255, 255, 228, 255);

    [SerializeField] public Color PlayerLevelSlugBackground0 = new Color32(  0,   4,  18, 255);
    [SerializeField] public Color PlayerLevelSlugBackground1 = new Color32( 42,  42,  42, 255);
    [SerializeField] public Color PlayerLevelSlugRewardSocket0 = new Color32( 42,  42,  42, 255);
    [SerializeField] public Color PlayerLevelSlugRewardSocket1 = new Color32(  0,   4,  18, 255);

    [SerializeField] public Color MaatRewardSlugBackground0 = new Color32(  0,   4,  18, 255);
    [SerializeField] public Color MaatRewardSlugBackground1 = new Color32( 42,  42,  42, 255);
    [SerializeField] public Color MaatRewardSlugRewardSocket0 = new Color32( 42,  42,  42, 255);
    [SerializeField] public Color MaatRewardSlugRewardSocket1 = new Color32(  0,   4,  18, 255);

    [SerializeField] public Sprite RewardCoin;
    [SerializeField] public Sprite RewardPack;
    [SerializeField] public Sprite RewardEssence;
    [SerializeField] public Sprite RewardCardback;

    [SerializeField] public float RewardWidthCount = 70f;
    [SerializeField] public float RewardWidthNoCount = 30f;

    [SerializeField] public RectTransform TooltipParent;
    [SerializeField] public UITooltip prefabRewardCoinTooltip;
    [SerializeField] public UITooltip prefabRewardEssenceTooltip;
    [SerializeField] public RewardTooltip prefabRewardPackTooltip;
    [SerializeField] public RewardTooltip prefabRewardWildTooltip;
    [SerializeField] public RewardTooltip prefabRewardRelicTooltip;
    [SerializeField] public RewardTooltipRaw prefabRewardPortraitTooltip;
    [SerializeField] public RewardTooltipRaw prefabRewardCardbackTooltip;


    /// <summary>
    /// Null until Instantiate creates the panel. OnDestroy sets it back to null, so the next
    /// InstantiateAndShow builds a fresh one.
    /// </summary>
    public static PlayerProfileDetailsPanel Instance
    {
      get { return instance; }
    }

    public static bool IsInstantiated
    {
      get { return null != instance; }
    }

    public EPanel Panel
    {
      get { return panel; }
    }

    /// <summary>
    /// True only when a profile is shown and its Id equals the signed-in AccountId. With no profile
    /// it is false.
    /// </summary>
    public bool IsMe
    {
      get { return null != profile && profile.Id == ClientController.Instance.AccountId; }
    } 

    public bool IsMob
    {
      get { return null != profile && profile.IsMob; }
    }

    /// <summary>
    /// Returns 0 when no profile has been shown yet.
    /// </summary>
    public int Level
    {
      get { return (null == profile ? 0 : profile.Level); }
    }

    /// <summary>
    /// Snapshot used to reopen the panel in the same state. It falls back to the viewer's own
    /// account id when nothing is shown, and to a match history position of 1 (the top of a
    /// vertical ScrollRect) when that scroll is missing.
    /// </summary>
    public ShowPlayerProfileParams GetPanelParams()
    {
      DBID id = (null != profile ? profile.Id : ClientController.Instance.AccountId);
      var normalizedScrollPos = MatchHistoryScroll != null ? MatchHistoryScroll.verticalNormalizedPosition : 1.0f;
      return new ShowPlayerProfileParams(id, false, curPageName, normalizedScrollPos, profile);
    }


    // Unity
    protected override void Start()
    {
      if (Verify.IsNotNull(MiddlePanelScroll))
      {
        InputNormalizer.Normalize(MiddlePanelScroll, 1f);
      }

      base.Start();
      // InstantiateAndShow cannot call show on a panel created this frame, so it leaves the call
      // in onStart for this point.
      if (null != onStart)
      {
        // The field is cleared before the call, so the deferred show runs at most once even if the
        // callback leads back into this path.
        var cache = onStart;
        onStart = null;
        cache();
      }
    }

    protected override void OnDestroy()
    {
      // Undoes the two registrations made in initialize, but only while ClientController still
      // exists, since it may already be gone during teardown.
      if (ClientController.IsInstantiated)
      {
        ClientController.Instance.MessageHandler.Unregister(EMessage.LinkOAuthProviderBrowserLinked, onAccountLinked);
        ClientController.Instance.MessageHandler.Unregister(EMessage.GetMatchHistory, onRetrieveMatchHistory);
      }
      base.OnDestroy();
      // Releases the singleton slot so IsInstantiated turns false and a later InstantiateAndShow
      // creates a new panel.
      instance = null;
    }


    private void Update()
    {
      // Ctrl+C is checked every frame, even while no page animation is running.
      updateKeyboardInput();

      if (false == refreshScrollPosition || null == MiddlePanelScroll)
      {
        return;
      }

      // u is the fraction of the page animation that has elapsed. For example, begin 2.0 s, end
      // 3.0 s and now 2.25 s give u = 0.25. When end is not after begin (zero distance, or the
      // initial zeros set after initialize), u is 1 and the scroll jumps straight to scrollTarget.
      float u = (scrollEndTime > scrollBeginTime ? XMath.Clamp((Time.time - scrollBeginTime) / (scrollEndTime - scrollBeginTime), 0.0f, 1.0f) : 1.0f);
      MiddlePanelScroll.horizontalNormalizedPosition = Mathf.Lerp(scrollSource, scrollTarget, u);
      if (u >= 1.0f)
      {
        refreshScrollPosition = false;
        // updatePips returns true only when the nearest page changed, so the sound plays once per
        // page change and not on every settle.
        if (updatePips())
        {
          AudioData.Instance.UiPanelTransitionMinor?.Play2D();
        }

        if (null != profile)
        {
          // Stores the settled page on the panel stack so returning to this panel restores it. The
          // match history position is passed as 0 here.
          ClientController.Instance.PanelStack.SetValue(panel, new ShowPlayerProfileParams(profile.Id, false, curPageName, 0f, profile));
        }
      }
    }

    /// <summary>
    /// Compares by GameObject name against the page nearest the current scroll position, using the
    /// same names as MiddlePanels.
    /// </summary>
    bool isCurrentPanel(string name)
    {
      int curPage = getCurPage();
      return (curPage >= 0 && curPage < activePanels.Length && 0 == string.Compare(activePanels[curPage].gameObject.name, name));
    }


    void updateKeyboardInput()
    {
      // selectedMatchHistoryId is set while the pointer hovers a match history entry
      // (OnPointerEnter/OnPointerExit). Ctrl+C then copies that match's formatted id to the system
      // clipboard and logs it.
      if (InputController.IsControlC && DBID.Invalid != selectedMatchHistoryId)
      {
        string idstr = Localization.GetFormatted("MatchId", selectedMatchHistoryId.GetHostAndIncrementor());
        XDebug.Log(idstr);
        GUIUtility.systemCopyBuffer = idstr;
        AudioData.Instance.UiOptionsClose?.Play2D();
      }
    }


    // Singleton
    public void initialize()
    {
      // Idempotent: show calls this on every display, but handlers and pages are wired only the
      // first time.
      if (false == initialized)
      {
        ProxyButton.VerifySetButtonClickHandler(LogoutButton, onLogoutButtonClicked);
        ProxyButton.VerifySetButtonClickHandler(LinkToObvaBexButton, onLinkToObvaBexButtonClicked);
        // The URL is passed as a lambda, so GetOAuthLinkUrl runs each time the delegate is invoked
        // and reads whatever LinkCode holds then, not the value at initialize time.
        ProxyButton.VerifySetOpenUrl(LinkToGoogleButton, () => GetOAuthLinkUrl(OAuthProvider.Google));
        ProxyButton.VerifySetOpenUrl(LinkToFacebookButton, () => GetOAuthLinkUrl(OAuthProvider.Facebook));

        XButton.VerifySetClickAction(PortraitButton, onProfilePortraitButtonClicked);
        ProxyButton.VerifySetButtonClickHandler(EditNameButton, onEditNameButtonClicked);
        if (Verify.IsNotNull(_Portrait))
        {
          _Portrait.enabled = false;
        }

        ProxyButton.VerifySetButtonClickHandler(BackButton, onBackButtonClicked);

        if (Verify.IsNotNull(MiddlePanelScroll) && Verify.IsNotNull(MiddlePanelScroll.viewport) && Verify.IsNotNull(MiddlePanelScroll.content) && Verify.That(null != MiddlePanels && MiddlePanels.Length > 0))
        {
          // Only logs through Verify when the layout differs. Setup below still continues with
          // whatever pages are present.
          Verify.That(MiddlePanels.Length == 5, "PlayerProfileDetailsPanel: Unexpected MiddlePanels length");
          Verify.That(null != MiddlePanels[0] && 0 == string.Compare(MiddlePanels[0].gameObject.name, "CollectionPanel"), "PlayerProfileDetailsPanel: Expected panel 0 to be 'CollectionPanel'");
          Verify.That(null != MiddlePanels[1] && 0 == string.Compare(MiddlePanels[1].gameObject.name, "MatchHistoryPanel"), "PlayerProfileDetailsPanel: Expected panel 0 to be 'MatchHistoryPanel'");
          Verify.That(null != MiddlePanels[2] && 0 == string.Compare(MiddlePanels[2].gameObject.name, "LorePanel"), "PlayerProfileDetailsPanel: Expected panel 0 to be 'LorePanel'");
          Verify.That(null != MiddlePanels[3] && 0 == string.Compare(MiddlePanels[3].gameObject.name, "PlayerLevelPanel"), "PlayerProfileDetailsPanel: Expected panel 0 to be 'PlayerLevelPanel'");
          Verify.That(null != MiddlePanels[4] && 0 == string.Compare(MiddlePanels[4].gameObject.name, "MaatPanel"), "PlayerProfileDetailsPanel: Expected panel 0 to be 'MaatPanel'");

          // With refreshScrollPosition true and scrollSource, scrollTarget, scrollBeginTime and
          // scrollEndTime all still 0, the next Update computes u = 1 and snaps the pager to
          // position 0, the first page.
          MiddlePanelScroll.Init(this);
          refreshScrollPosition = true;

          // Removes any entries left in the prefab's match history content before the first
          // render.
          clearMatchHistory();
          targetMatchHistoryScrollPos = 1.0f;

          // Match history replies are routed to onRetrieveMatchHistory for the panel's lifetime.
          // That method ignores replies for accounts other than the one shown.
          ClientController.Instance.MessageHandler.Register(EMessage.GetMatchHistory, onRetrieveMatchHistory);
        }

          // Registered even when the middle pager checks fail, so account linking still works
          // without the pager.
          ClientController.Instance.MessageHandler.Register(EMessage.LinkOAuthProviderBrowserLinked, onAccountLinked);

        initialized = true;
      }
    }


    /// <summary>
    /// Page rules: a mob sees only the lore page; any other player shows collection and match
    /// history; the viewer's own profile adds the level and maat reward pages. An unknown name logs
    /// an error and the page stays hidden.
    /// </summary>
    static bool isMiddlePanelActive(string name, bool isMob, bool isMe)
    {
      switch (name)
      {
        case "CollectionPanel":     return false == isMob;
        case "MatchHistoryPanel":   return false == isMob;
        case "LorePanel":           return isMob;
        case "PlayerLevelPanel":    return isMe && false == isMob;
        case "MaatPanel":           return isMe && false == isMob;
        default: break;
      }
      XDebug.LogError("Unexpected middle panel");
      return false;
    }

    void setupMiddlePanels(bool isMob, bool isMe)
    {
      // The same guards as in initialize. Without them, activePanels and pips stay unset and the
      // later paging code has nothing to work on.
      if (Verify.IsNotNull(MiddlePanelScroll) && Verify.IsNotNull(MiddlePanelScroll.viewport) && Verify.IsNotNull(MiddlePanelScroll.content) && Verify.That(null != MiddlePanels && MiddlePanels.Length > 0))
      {
        panelCount = 0;
        float panelsWidth = 0.0f;
        for (int i = 0; i < MiddlePanels.Length; i++)
        {
          RectTransform p = MiddlePanels[i];
          p.gameObject.SetActive(isMiddlePanelActive(p.gameObject.name, isMob, isMe));
          // Every page, visible or not, is placed at the running width, so a hidden page overlaps
          // the next visible one and only visible widths add up. With 800-wide pages for another
          // player, collection sits at 0 and match history at 800, giving a 1600 content width.
          p.anchoredPosition = new Vector2(panelsWidth, 0.0f);
          if (p.gameObject.activeSelf)
          {
            panelsWidth += p.rect.width;
            ++panelCount;
          }
        }

        // activePanels keeps the visible pages in their original order. Its index is the page
        // number shared by pips, getCurPage, getScrollTarget and ScrollPage.
        activePanels = new RectTransform[panelCount];
        for (int i = 0, k = 0; i < MiddlePanels.Length; i++)
        {
          if (MiddlePanels[i].gameObject.activeSelf)
          {
            activePanels[k++] = MiddlePanels[i];
          }
        }

        MiddlePanelScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, panelsWidth);
        // A single visible page, such as a mob's lore page, turns horizontal dragging off
        // entirely.
        MiddlePanelScroll.horizontal = (panelCount > 1);

        // Pipbars
        if (Verify.That(null != Pipbar && panelCount > 0))
        {
          var layoutGroup = Pipbar.GetComponent<HorizontalLayoutGroup>();
          var pipPrefab = Pipbar.GetComponentInChildren<Pip>();

          if (Verify.That(null != layoutGroup && null != pipPrefab))
          {
            // A fresh array is made on every setup. Existing pip children are first copied into
            // it, then the bar is grown or trimmed to match.
            pips = new Pip[panelCount];

            for (int i = 0; i < XMath.Min(Pipbar.childCount, panelCount); ++i)
            {
              Verify.IsNotNull(pips[i] = Pipbar.GetChild(i).GetComponent<Pip>());
            }

            // The condition tests childCount, not i, because each Instantiate under Pipbar adds a
            // child. With 2 existing pips and 4 pages, this fills slots 2 and 3 and stops.
            for (int i = Pipbar.childCount; Pipbar.childCount < panelCount; ++i)
            {
              pips[i] = Instantiate(pipPrefab, Pipbar);
              pips[i].IsOn = false;
            }

            // Extra pips are removed from the end. SetParent(null) drops childCount at once, since
            // Destroy only takes effect at the end of the frame and the loop would otherwise never
            // finish.
            while (Pipbar.childCount > panelCount)
            {
              Transform child = Pipbar.GetChild(Pipbar.childCount - 1);
              child.SetParent(null);
              Destroy(child.gameObject);
            }

            for (int i = 0; i < pips.Length; i++)
            {
              pips[i].Index = i;
              pips[i].OnClick = onClickPip;
              // Only the first pip starts on. updatePips and doScrollToPage correct this once the
              // real position is known.
              pips[i].IsOn = (0 == i);
            }

            var pipWidth = pipPrefab.Rect.width;
            // Sizes the bar to the pips plus the gaps between them. For example, 3 pips 20 wide
            // with spacing 10 give 3*20 + 10*2 = 80.
            Pipbar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pipWidth * panelCount + layoutGroup.spacing * (panelCount - 1));
          }
        }
      }
    }

    string GetOAuthLinkUrl(OAuthProvider oauthProvider)
    {
      // Reads the static LinkCode, which onLinkOAuthBrowserLinkCodeReceived fills and
      // onAccountLinked clears.
      return GetOAuthLinkUrl(oauthProvider, LinkCode);
    }

    public string GetOAuthLinkUrl(OAuthProvider oauthProvider, string linkCode)
    {
      // Has a side effect: building the URL also opens the "log in with browser" dialog, which
      // stays up until the account is linked or the user cancels.
      onLinkToOAuthProviderClicked(oauthProvider);

      string websiteUrl = HttpUtil.PrefixWithHttpOrHttpsIfMissing(SiteConfig.Instance.GetWebsiteUrl("/Account/ExternalAccountLink?"));
      var builder = new StringBuilder();
      HttpUtil.AppendUrlKeyValue(builder, "LinkCode", linkCode);
      HttpUtil.AppendUrlKeyValue(builder, "OAuthProvider", oauthProvider.ToString());

      // The query pairs are appended after the site path, which already ends in '?', so the result
      // is the base URL followed by LinkCode and OAuthProvider parameters.
      return websiteUrl + builder;
    }

    public void UpdateLinkedOAuthProviders()
    {
      // Called whenever the link code or the linked providers may have changed: on show, after a
      // link code arrives, and after a link completes.
      updateLinkedOAuthProviderButton(OAuthProvider.Google, LinkToGoogleButton, "LinkedToGoogle");
      updateLinkedOAuthProviderButton(OAuthProvider.Facebook, LinkToFacebookButton, "LinkedToFacebook");
      updateLinkedOAuthProviderButton(OAuthProvider.Rhino, LinkToObvaBexButton, "LinkedToObvaBex");
    }

    private void updateLinkedOAuthProviderButton(OAuthProvider oauthProvider, ProxyButton button, string linkedTextKey)
    {
      if (Verify.IsNotNull(button))
      {
        var linkedOAuthProviders = ClientController.Instance.PlayerData.LinkedOAuthProviders;
        bool isLinked = (linkedOAuthProviders != null && linkedOAuthProviders.Contains(oauthProvider));

        // The label changes only when a provider is linked. An unlinked button keeps whatever text
        // it already has.
        if (isLinked)
          button.Text = linkedTextKey;

        // A button can be used only when its provider is not yet linked and a link code exists,
        // because the link URL embeds that code.
        button.Instance.Interactable = !isLinked && LinkCode != null;
      }
    }

    /// <summary>
    /// Does nothing and returns true when an instance already exists. A new instance starts hidden
    /// with no profile and keeps onStart for Start to run. It returns false only when the prefab or
    /// parent is null.
    /// </summary>
    public static bool Instantiate(PlayerProfileDetailsPanel prefab, Transform parent, EPanel panel, ModalState modalState, Action onStart = null)
    {
      if (null == instance)
      {
        if (!(Verify.That(null != prefab) && Verify.That(null != parent)))
        {
          return false;
        }

        instance = UnityEngine.Object.Instantiate<PlayerProfileDetailsPanel>(prefab, parent.transform);
        instance.panel = panel;
        instance.modalState = modalState;
        instance.onStart = onStart;
        instance.profile = null;
        instance.Hide(true);
      }
      if (!Verify.That(null != instance))
      {
        return false;
      }

      return true;
    }

    public static bool InstantiateAndShow(PlayerProfileDetailsPanel prefab, Transform parent, EPanel panel, ModalState modalState, bool clearHistory, PlayerProfileData profile, bool pushed = false, bool immediate = false, string page = null, float scrollPos = 1.0f)
    {
      if (clearHistory)
      {
        // Dropping history here means the back button on the next display only closes the panel
        // instead of returning to an earlier profile.
        history.Clear();
      }

      if (IsInstantiated)
      {
        // An existing instance can be shown straight away. Its modal state is registered with a
        // callback that hides the panel when that state is removed.
        ClientController.SetModalStateForPanel(panel, modalState, instance, pushed, () => HideIfVisible(true));

        Instance.panel = panel;
        Instance.modalState = modalState;
        Instance.show(profile, page, scrollPos, immediate);
        return true;
      }

      // A new instance defers show to onStart, since Start has not run yet.
      if (false == Instantiate(prefab, parent, panel, modalState, () =>
      {
        Instance.show(profile, page, scrollPos, immediate);
      }))
      {
        return false;
      }

      // Activation is what lets Unity call Start, which then runs the deferred show.
      Instance.gameObject.SetActive(true);

      ClientController.SetModalStateForPanel(panel, modalState, instance, pushed, () => HideIfVisible(true));
      return true;
    }

    public static void HideIfVisible(bool popped)
    {
      if (null != instance)
      {
        // The modal state is cleared or suppressed even when the panel is already inactive. The
        // popped flag decides which, and it also decides whether hide clears history.
        ClientController.ClearOrSuppressModalStateForPanel(instance.modalState, instance, popped);

        if (instance.IsActive())
          instance.hide(popped);
      }
    }


    // XPanel Implementation
    public override void Show(bool immediate = false)
    {
      // Throws deliberately, so showing always goes through InstantiateAndShow and show(profile,
      // ...) with a profile.
      throw new NotSupportedException();
    }


    // Implementation
    void hide(bool popped)
    {
      AudioData.Instance.UiPanelTransition?.Play2D();

      // A popped panel ends the browsing session, so saved profiles are dropped. A panel hidden
      // without popping keeps them for when it reappears.
      if (popped)
      {
        history.Clear();
      }

      base.Hide(false);
    }


    void show(PlayerProfileData profile, string page = null, float scrollPos = 1.0f, bool immediate = false)
    {
      initialize();

      base.Show(immediate);

      // With no profile, the panel is still shown but only the account section is hidden. Other
      // fields keep whatever they showed before.
      if (!Verify.That(profile != null))
      {
        if (Verify.IsNotNull(AccountPanel))
        {
          AccountPanel.gameObject.SetActive(false);
        }
        return;
      }

      UpdateProfileData(profile, page, scrollPos);

      if (Verify.IsNotNull(ContextMenu))
      {
        ContextMenu.Hide(true);
      }
    }

    public void UpdateProfileData(PlayerProfileData profile, string page, float scrollPos = 1.0f)
    {
      // Worked out before this.profile is replaced. When the same profile is shown again on an
      // active panel, the reward lists keep their scroll position instead of jumping back to the
      // first unclaimed reward.
      bool isCurrentProfile = (IsActive() && this.profile != null && this.profile.Id == profile.Id);
      this.profile = profile;

      // Showing one's own profile resets the browse history, so the back button then only closes
      // the panel.
      if (IsMe)
        history.Clear();

      // The hex numbers only tag the warning logged when a field is not assigned.
      verifySetText(NameField, profile.Name, 0x03D9D7E8);

      // verifySetActive returns the visibility it applied, so the id text is filled only when it
      // is actually shown, that is, not for mobs.
      if (verifySetActive(AccountIdText, !IsMob, 0x03D9D7E9))
      {
        AccountIdText.text = Localization.GetFormatted("AccountId", profile.Id.value);
      }

      verifySetText(LevelValue, profile.Level.ToString(), 0x03D9D7EA);
      verifySetText(CurrentRankValue, getCurrentRank(), 0x03D9D7EB);
      verifySetText(HighestRankValue, getHighestRank(), 0x03D9D7EC);
      verifySetText(CareerWinsValue, profile.Wins.ToString(), 0x03D9D7ED);
      // Season wins come from the ranking entry for the current season. Ladder wins add up W over
      // every ranking entry.
      verifySetText(SeasonWinsValue, getCurrentSeasonWins().ToString(), 0x03D9D7EE);
      verifySetText(LadderWinsValue, getLadderWins().ToString(), 0x03D9D7EF);
      // Renown shows the ranking MMR, or 0 when the profile has no ranking.
      verifySetText(RenownValue, (profile.Ranking?.MMR ?? 0).ToString(), 0x03D9D7F0);
      verifySetText(MaatValue, profile.Maat.ToString(), 0x03D9D7F1);

      if (null != FavoriteCardValue)
      {
        CardData favoriteCardData = null;

        const ulong DEFAULT_GUID_COMMON_FIREBALL = 0x00FCCC3B63CB8E46;

        // An invalid GUID skips the lookup, so favoriteCardData stays null and falls through to
        // the default below.
        if (GUID.Invalid != profile.FavoriteCard)
        {
          favoriteCardData = MTSingleton<CardDatabase>.Instance.GetCardData(profile.FavoriteCard);
        }

        // Covers both an unset favourite and a GUID that the card database no longer resolves.
        if (null == favoriteCardData)
        {
          favoriteCardData = MTSingleton<CardDatabase>.Instance.GetCardData(new GUID(DEFAULT_GUID_COMMON_FIREBALL));
        }

        if (Verify.That(favoriteCardData != null))
        {
          FavoriteCardValue.text = Localization.Get(favoriteCardData.name);
        }
      }

      if (Verify.That(ExperienceBar != null))
      {
        if (false == IsMob)
        {
          ExperienceBar.gameObject.SetActive(true);
          int curExperience, maxExperience;
          // WorldDatabase turns level and total XP into progress within the current level, which
          // sets the bar's value and maximum.
          MTSingleton<WorldDatabase>.Instance.GetPlayerLevelProgress(profile.Level, profile.XP, out curExperience, out maxExperience);
          ExperienceBar.CurrentValue = curExperience;
          ExperienceBar.MaximumValue = maxExperience;
        }
        else
        {
          ExperienceBar.gameObject.SetActive(false);
        }
      }

      if (Verify.That(_Portrait != null))
      {
        Portrait.SetupArt(_Portrait.portraitImage, profile.Pic);
      }

      // Choosing a portrait opens a main menu panel, so the button only works on one's own profile
      // while MainMenu2 exists.
      XButton.VerifySetButtonInteractable(PortraitButton, IsMe && SceneSingleton<MainMenu2>.IsInstantiated);

      if (Verify.That(EditNameButton != null))
      {
        // The edit-name button is always hidden and disabled here, whatever profile is shown.
        ProxyButton.VerifySetButtonActive(EditNameButton, false);
        ProxyButton.VerifySetButtonInteractable(EditNameButton, false);
      }

      // Completion fractions for the Core set, one per rarity, in the same order as the four
      // progress widgets.
      float[] result = PlayerProfileData.GetCollectionCompletionPercent(CardSet.Core, profile.Cards);
      if (Verify.That(result != null))
      {
        verifySetCompletionProportion(CollectionProgressCommon, result[0], 0x03D9FF00);
        verifySetCompletionProportion(CollectionProgressUncommon, result[1], 0x03D9FF01);
        verifySetCompletionProportion(CollectionProgressRare, result[2], 0x03D9FF02);
        verifySetCompletionProportion(CollectionProgressMythic, result[3], 0x03D9FF03);
      }

      if (Verify.That(SettingsPanel != null))
      {
        // Settings appear only on one's own profile, and the status panel only on others.
        SettingsPanel.gameObject.SetActive(IsMe);
      }

      if (Verify.That(StatusPanel != null))
      {
        StatusPanel.gameObject.SetActive(false == IsMe);
      }

      // Online status is shown only for other human players. Mobs and the viewer's own profile
      // hide it.
      if (verifySetActive(OnlineStatus, false == IsMe && false == IsMob, 0x03D9FF04))
      {
        OnlineStatus.text = Localization.Get(profile.Online ? "Online" : "Offline");
        OnlineStatus.color = profile.Online ? OnlineTextColor : OfflineTextColor;
      }

      // Back is offered while there is a profile to return to, or when viewing someone else. On
      // one's own profile with empty history it is hidden.
      bool isBackButtonActive = (history.Count > 0 || false == IsMe);
      ProxyButton.VerifySetButtonActive(BackButton, isBackButtonActive);

      bool isAccountPanelActive = (IsMe && SceneSingleton<MainMenu2>.IsInstantiated && ClientController.Instance.IsLoggedIn);
      if (Verify.That(AccountPanel != null))
      {
        AccountPanel.gameObject.SetActive(isAccountPanelActive);
      }

      if (false == ClientController.Instance.IsStandAlone)
      {
        if (IsMe && SceneSingleton<MainMenu2>.IsInstantiated)
        {
          UpdateLinkedOAuthProviders();

          // A code is fetched again when none is held or the current one is 30 minutes old or
          // more. A code fetched 20 minutes ago is reused; one fetched 31 minutes ago is replaced.
          // The reply arrives through onLinkOAuthBrowserLinkCodeReceived.
          bool shouldUpdateLinkCode = (LinkCode == null || DateTime.UtcNow >= LinkCodeTime + TimeSpan.FromMinutes(30.0));
          if (shouldUpdateLinkCode)
          {
            ClientController.Instance.LinkOAuthBrowser(onLinkOAuthBrowserLinkCodeReceived);
          }
        }
      }

      // The notifications button is always hidden here, whatever profile is shown.
      verifySetActive(NotificationsButton, false, 0x03D9FF06);

      // The language button is shown on one's own profile but is never interactable.
      if (verifySetActive(LanguageButton, IsMe, 0x03D9FF07))
      {
        ProxyButton.VerifySetButtonInteractable(LanguageButton, false);
      }

      bool isLogoutButtonActive = IsMe && SceneSingleton<MainMenu2>.IsInstantiated && ClientController.Instance.IsLoggedIn;
      if (verifySetActive(LogoutButton, isLogoutButtonActive, 0x03D9FF08))
      {
        ProxyButton.VerifySetButtonInteractable(LogoutButton, isLogoutButtonActive);
      }

      // Both reward lists are rebuilt before the pager is laid out. They are filled only for one's
      // own profile; for others, the previous data stays but those pages are hidden by
      // setupMiddlePanels.
      initPlayerLevelPanel(IsMe, !isCurrentProfile);
      initMaatPanel(IsMe, !isCurrentProfile);
      setupMiddlePanels(profile.IsMob, IsMe);
      updatePips();

      // Lore comes from the mob's world data. A missing mob or empty lore shows an empty string.
      if (profile.IsMob && profile.MobGuid != GUID.Invalid)
      {
        if (Verify.IsNotNull(LoreText))
        {
          string lore = null;
          var mob = MTSingleton<WorldDatabase>.Instance.TryGetMob(profile.MobGuid);
          if (mob != null)
            lore = mob.Lore;
          LoreText.text = String.IsNullOrEmpty(lore) ? "" : Localization.TryGet(lore);
        }
      }

      // Must be set before onRetrieveMatchHistory runs, because that method applies this value to
      // the match history scroll.
      targetMatchHistoryScrollPos = scrollPos;
      // Cached history, or any mob, renders at once. Mobs go through the same path with null
      // history, which simply clears the list.
      if (null != profile.MatchHistory || IsMob)
      {
        onRetrieveMatchHistory(null);
      }
      else
      {
        if (Verify.That(ClientController.Instance.IsLoggedIn))
        {
          // The reply arrives later through the GetMatchHistory handler registered in initialize.
          ClientController.Instance.Send(new GetMatchHistoryMessage_ClFe(profile.Id));
        }
      }

      if (Verify.IsNotNull(MiddlePanelScroll) && null != page)
      {
        // The jump to a named page is delayed one frame by doScrollToPage.
        // SafeStartSingleCoroutine holds it in scrollPageCoroutine.
        this.SafeStartSingleCoroutine(ref scrollPageCoroutine, doScrollToPage(page));
      }

      AudioData.Instance.UiPanelTransition?.Play2D();
    }

    /// <summary>
    /// Label keys follow the current sign-up flag, and the click handler is reattached on every
    /// refresh.
    /// </summary>
    private void UpdateNotificationsButton()
    {
      if (Verify.IsNotNull(NotificationsButton))
      {
        NotificationsButton.LocalizeText = true;
        NotificationsButton.Text =
          ClientController.Instance.PlayerData.IsSignedUpForMobileNotifications ? "NotificationsOn" : "NotificationsOff";
        NotificationsButton.SetButtonClickHandler(OnNotificationsButtonClicked);
      }
    }
    private void OnNotificationsButtonClicked()
    {
      if (Verify.IsNotNull(NotificationsButton))
      {
        // The button stays disabled until the server callback runs, which blocks a second toggle
        // while one is pending. The callback re-reads the flag rather than assuming the toggle
        // worked, and clears local notifications when sign-up ended up off.
        NotificationsButton.Interactable = false;
        ClientController.Instance.SetIsSignedUpForMobileNotifications(!ClientController.Instance.PlayerData.IsSignedUpForMobileNotifications,
          error =>
          {
            if (!ClientController.Instance.PlayerData.IsSignedUpForMobileNotifications)
            {
              LocalNotificationController.Instance.ClearNotifications();
            }
            UpdateNotificationsButton();
            NotificationsButton.Interactable = true;
          });
      }
    }

    IEnumerator doScrollToPage(string page)
    {
      // Waits one frame before reading widths for the scroll target, then jumps without animation.
      // A page name that is not visible is logged by getPageIndex and leaves the position
      // unchanged.
      yield return null;

      int pageIndex = getPageIndex(page);
      if (pageIndex >= 0)
      {
        MiddlePanelScroll.horizontalNormalizedPosition = getScrollTarget(pageIndex);
        updatePips();
      }
    }

    IEnumerator doScrollVert(ScrollRect scroll, float position)
    {
      // Waits one frame, then sets the vertical position of the given list.
      yield return null;
      scroll.verticalNormalizedPosition = position;
    }

    /// <summary>
    /// Like the other verify helpers, a missing widget only logs the tag and is otherwise skipped.
    /// </summary>
    void verifySetCompletionProportion(PlayerProfilePanelCollectionRarityProgress collectionProgress, float proportionComplete, int verifyId)
    {
      if (collectionProgress != null)
      {
        collectionProgress.ProportionComplete = proportionComplete;
      }
      else
      {
        XDebug.LogWarning("collectionProgress is null. VerifyID: {0}", verifyId);
      }
    }

    string getCurrentRank()
    {
      // Unranked unless the newest ranking entry belongs to the current season. A rank from an
      // earlier season is therefore not shown as the current rank.
      string rank = Localization.Get("unranked");
      if (profile == null || profile.Ranking == null)
      {
        return rank;
      }

      int season;
      DBID deckid;
      int rp;
      profile.Ranking.GetLatestInfo(out season, out deckid, out rp);
      if (season == ClientController.Instance.CurrentSeason)
      {
        rank = Ranking.GetRankCode(Ranking.GetRankTierFromRP(rp), Ranking.GetRankLevelFromRP(rp));
      }
      return rank;
    }

    string getHighestRank()
    {
      string rank = Localization.Get("unranked");
      if (profile.Ranking != null && profile.Ranking.Data != null && profile.Ranking.Data.Count > 0)
      {
        // The highest RP across all ranking entries, starting from 0. Entries with 1200 and 1850
        // highest RP give the rank code for 1850.
        int maxrp = 0;
        foreach (Ranking.Node n in profile.Ranking.Data)
        {
          maxrp = Math.Max(maxrp, n.HighestRP);
        }

        rank = Ranking.GetRankCode(Ranking.GetRankTierFromRP(maxrp), Ranking.GetRankLevelFromRP(maxrp));
      }
      return rank;
    }

    int getCurrentSeasonWins()
    {
      int wins = 0;
      if (profile.Ranking != null && profile.Ranking.Data != null && profile.Ranking.Data.Count > 0)
      {
        // Takes the wins of the first entry whose season matches the current one, and 0 when none
        // matches.
        foreach (Ranking.Node n in profile.Ranking.Data)
        {
          if (n.Season == ClientController.Instance.CurrentSeason)
          {
            wins = n.W;
            break;
          }
        }
      }
      return wins;
    }

    int getLadderWins()
    {
      int wins = 0;
      if (profile.Ranking != null && profile.Ranking.Data != null && profile.Ranking.Data.Count > 0)
      {
        // Sums wins over every season entry: entries with W 5 and 7 give 12.
        foreach (Ranking.Node n in profile.Ranking.Data)
        {
          wins += n.W;
        }
      }
      return wins;
    }

    /// <summary>
    /// Returns the applied visibility so callers can fill a widget only when it is shown. A null
    /// component logs its tag and returns false.
    /// </summary>
    bool verifySetActive(MonoBehaviour component, bool value, int verifyId)
    {
      if (component != null)
      {
        component.gameObject.SetActive(value);
        return value;
      }
      else
      {
        XDebug.LogWarning("Component is null. VerifyID: {0}", verifyId);
        return false;
      }
    }

    /// <summary>
    /// Also activates the text object, so a field hidden for an earlier profile becomes visible
    /// again once it is filled.
    /// </summary>
    void verifySetText(Text textUi, string text, int verifyId)
    {
      if (textUi != null)
      {
        textUi.gameObject.SetActive(true);
        textUi.text = text;
      }
      else
      {
        XDebug.LogWarning("Text element is null. VerifyID: {0}", verifyId);
      }
    }

    void verifySetTextColor(Text textUi, Color color, int verifyId)
    {
      if (textUi != null)
      {
        textUi.color = color;
      }
      else
      {
        XDebug.LogWarning("Text element is null. VerifyID: {0}", verifyId);
      }
    }

    void onEditNameButtonClicked()
    {
      // Only for one's own profile. Input is capped at 15 characters and filtered per character by
      // playerNameValidateChar before the server-side style checks below.
      if (Verify.That(IsMe))
      {
        TextInputDialogConfig config = new TextInputDialogConfig
        {
          Prompt = Localization.Get("InputPlayerName"),

          InputInitialValue = profile.Name,
          InputCharacterLimit = 15,
          InputCharValidate = playerNameValidateChar,
        };

        config.ButtonConfigs.Add(new ButtonConfig { ButtonText = Localization.Get("OK"), OnClick = () =>
          {
            // Validate
            string playerName = TextInputDialog.Instance.Input.Instance.text;
            // Server-shared name rules run locally with the chat filter. Every error key is
            // localized and joined into one dialog, and the input dialog stays open so the name
            // can be corrected.
            var validationErrors = AccountDataShared.ValidatePlayerName(ClientController.Instance.ChatFilter, playerName);
            var result = new List<string>();
            foreach (string error in validationErrors)
            {
              result.Add(Localization.Get(error));
            }

            if (result.Count > 0)
            {
              GameDialog.ShowOk(string.Join("\n", result.ToArray()));
            }
            else
            {
              // The input dialog closes before the request is sent. A progress dialog, tracked by
              // its token, stays up until the reply arrives.
              TextInputDialog.Hide(config.Token);
              int changingNameToken = GameDialog.Show(Localization.Get("ChangingName"), 0.0f, -1.0f);
              ClientController.Instance.ChangePlayerName(playerName, (NetMessage untypedResponse) =>
              {
                GameDialog.Hide(changingNameToken);
                // On success only the visible name field changes. ErrorMessage replies get no
                // dialog in this callback, and any other reply type is logged and reported as an
                // internal error.
                if (untypedResponse is SuccessMessage)
                {
                  NameField.text = playerName;
                }
                else if (!(untypedResponse is ErrorMessage))
                {
                  XDebug.LogWarning("Unhandled response: {0}", untypedResponse);
                  GameDialog.ShowOk(Localization.Get("InternalError"));
                }
              });
            }
          }});

        config.AddCancelButton();

        TextInputDialog.Show(config);
      }
    }

    char playerNameValidateChar(string text, int charIndex, char ch)
    {
      // Returning '\0' tells the input to reject the typed character. Anything outside this fixed
      // set of letters, digits, space and listed symbols is dropped.
      const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789 !@#$%^&*()-_+<>?";
      if (chars.IndexOf(ch) < 0)
        return '\0';

      return ch;
    }

    void onProfilePortraitButtonClicked()
    {
      // Portrait selection is a MainMenu2 panel, so the click does nothing outside the main menu.
      if (Verify.That(IsMe))
      {
        if (SceneSingleton<MainMenu2>.IsInstantiated)
        {
          SceneSingleton<MainMenu2>.Instance.ShowPanel(EPanel.PortraitSelect);
        }
      }
    }

    void onLinkToObvaBexButtonClicked()
    {
      SceneSingleton<MainMenu2>.Instance.ShowPanel(EPanel.LinkRegisterRhinoAccountPanel);
    }


    // oauth linking
    void onLinkToOAuthProviderClicked(OAuthProvider oauthProvider)
    {
      // Stores the dialog token so hideLoginWithBrowserDialog can close this exact dialog, whether
      // from its cancel button or from onAccountLinked.
      if (Verify.That(IsMe))
      {
        string message = Localization.Get("OAuthLoginWithBrowser");
        string cancelText = Localization.Get("Cancel");
        LoginWithBrowserDialogToken = GameDialog.Show(message, cancelText, onLoginWithBrowserCancel);
      }
    }

    void onLoginWithBrowserCancel(int dialogToken)
    {
      hideLoginWithBrowserDialog();
    }

    void onLinkOAuthBrowserLinkCodeReceived(XResult<string> linkCodeXResult)
    {
      // On failure LinkCode is cleared, which disables the link buttons in
      // UpdateLinkedOAuthProviders. On success the fetch time starts the 30-minute reuse window
      // checked in UpdateProfileData.
      if (linkCodeXResult.IsFaulted)
      {
        XDebug.LogWarning("Failed to get oauth link code: {0}", linkCodeXResult.Error);
        LinkCode = null;
      }
      else
      {
        LinkCode = linkCodeXResult.Result;
        LinkCodeTime = DateTime.UtcNow;
      }

      UpdateLinkedOAuthProviders();
    }

    void hideLoginWithBrowserDialog()
    {
      // Resets the token to 0 after hiding, marking that no login dialog is tracked.
      GameDialog.Hide(LoginWithBrowserDialogToken);
      LoginWithBrowserDialogToken = 0;
    }

    void onAccountLinked(NetMessage untypedMessage)
    {
      // Fires when the server reports that a browser link finished. Clearing LinkCode makes the
      // next display of one's own profile fetch a new code.
      if (Verify.That(untypedMessage is LinkOAuthProviderBrowserLinked_FeCl))
      {
        hideLoginWithBrowserDialog();
        LinkCode = null;
        UpdateLinkedOAuthProviders();
      }
    }

    void onLoggedInWithGoogleLocally(LoginWithGoogleResult result)
    {
      // Handles a local sign-in result. Only Success goes on to link the account on the server;
      // every other code shows a localized error dialog.
      switch (result.ErrorCode)
      {
        case LoginWithGoogleResultErrorCode.Success:
          {
            var cancel = new CancellationTokenSource();

            // Show a cancel button
            if (SceneSingleton<MainMenu2>.IsInstantiated)
            {
              SceneSingleton<MainMenu2>.Instance.ShowCancelModalPanel(Localization.Get("MainMenu_AccountLinking"), showSpinner: true);
              EventHandler<CancelModalPanelClosedEventArgs> onClosed = null;
              // The handler removes itself on first close, so closing the cancel panel cancels
              // this link request exactly once and leaves no handler on the shared panel.
              onClosed = (sender, args) =>
              {
                CancelModalPanel.Instance.Closed -= onClosed;
                cancel.Cancel();
              };
              CancelModalPanel.Instance.Closed += onClosed;
            }

            OAuthProvider provider = OAuthProvider.Google;
            // The token lets the cancel panel abort the request. onOAuthLinked receives the result
            // either way.
            ClientController.Instance.LinkOAuth(provider, result.Code, cancel.Token, onOAuthLinked);
          }
          break;

        case LoginWithGoogleResultErrorCode.NetworkError:
          GameDialog.ShowOk(Localization.Get("MainMenu_OAuthLinkError_NetworkError"));
          break;

        case LoginWithGoogleResultErrorCode.Timeout:
          GameDialog.ShowOk(Localization.Get("MainMenu_OAuthLinkError_Timeout"));
          break;

        case LoginWithGoogleResultErrorCode.SignInCancelled:
          GameDialog.ShowOk(Localization.Get("MainMenu_OAuthLinkError_Cancelled"));
          break;

        case LoginWithGoogleResultErrorCode.SignInFailed:
          GameDialog.ShowOk(Localization.Get("MainMenu_OAuthLinkError_SignInFailed"));
          break;

        case LoginWithGoogleResultErrorCode.InternalError:
        case LoginWithGoogleResultErrorCode.CcgInternalError:
          GameDialog.ShowOk(Localization.Get("InternalError"));
          break;

        default:
          XDebug.LogWarning("Unhandled login result: {0}", result.ErrorCode);
          GameDialog.ShowOk(Localization.Get("InternalError"));
          break;
      }
    }

    void onOAuthLinked(XResult result)
    {
      // Hide the cancel button
      if (SceneSingleton<MainMenu2>.IsInstantiated)
      {
        // Closes the cancel panel opened in onLoggedInWithGoogleLocally, then refreshes the
        // buttons before reporting the outcome.
        SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.CancelModalPanel);
      }

      UpdateLinkedOAuthProviders();

      string message;
      if (result.IsFaulted)
      {
        message = Localization.Get(result.Error.ErrorMsg);
      }
      else
      {
        message = Localization.Get("MainMenu_AccountLinked");
      }

      GameDialog.ShowOk(message);
    }


    void onLogoutButtonClicked()
    {
      if (Verify.That(IsMe))
      {
        // The whole panel is disabled while the logout flow runs.
        // onModalStatesChangedDuringLogoutPanel turns it back on when a game dialog modal state is
        // cleared, for example when the logout prompt is dismissed.
        Interactable = false;
        ModalStates.Instance.Changed += onModalStatesChangedDuringLogoutPanel;
        SceneSingleton<MainMenu2>.Instance.OnClickLogoutButton();
      }
    }

    private void onModalStatesChangedDuringLogoutPanel(object sender, ModalStateChangedArgs args)
    {
      // Only the clearing of a GameDialog modal state re-enables the panel. Setting that state, or
      // changes to other states, leave it disabled.
      if (args.State == ModalState.GameDialog && !args.Set)
        Interactable = true;
    }

    /// <summary>
    /// Switches on the pip of the nearest page and off the rest. The return value is true only when
    /// that pip was off before, that is, when the visible page just changed.
    /// </summary>
    bool updatePips()
    {
      bool ret = false;

      if (null != pips)
      {
        if (Verify.That(null != activePanels))
        {
          int curPage = getCurPage();
          ret = (curPage < panelCount ? false == pips[curPage].IsOn : false);

          for (int i = 0; i < panelCount; i++)
          {
            if (Verify.That(null != activePanels[i] && null != pips[i]))
            {
              pips[i].IsOn = (i == curPage);
            }
          }
        }
      }

      return ret;
    }


    // IBeginDragHandler Implementation
    public void OnBeginDrag(PointerEventData eventData)
    {
      // Stops any page animation so the drag controls the scroll. The start time and position feed
      // the fast-swipe test in OnEndDrag.
      refreshScrollPosition = false;
      beginDragTime = Time.time;
      beginDragPos = eventData.position;
    }


    // Accessors
    int getCurPage()
    {
      // Falls back to page 0 when the pager or its page list is missing.
      if (!Verify.That(MiddlePanelScroll && null != activePanels && activePanels.Length > 0))
      {
        return 0;
      }

      // Normalized horizontal position maps to pixels as offset / (content width - viewport
      // width). With three 800-wide pages and an 800 viewport the difference is 1600, so pages sit
      // at 0, 0.5 and 1. A position of 0.6 is nearest 0.5, which is page 1. The floor of 1 avoids
      // division by zero when everything fits.
      float sizeDifference = XMath.Max(1.0f, MiddlePanelScroll.content.rect.width - MiddlePanelScroll.viewport.rect.width);
      int closestIndex = -1;
      float closestDistance = float.MaxValue;
      float accumulatedWidth = 0.0f;

      for (int i = 0; i < activePanels.Length; ++i)
      {
        float distance = XMath.Abs(accumulatedWidth / sizeDifference - MiddlePanelScroll.horizontalNormalizedPosition);
        if (distance < closestDistance)
        {
          closestDistance = distance;
          closestIndex = i;
        }

        accumulatedWidth += activePanels[i].rect.width;
      }

      return XMath.Max(0, closestIndex);
    }

    string curPageName
    {
      get
      {
        int curPage = getCurPage();
        // Null when the page index is out of range or no pages are set up, so saved state then
        // carries no page name.
        return Verify.That(curPage >= 0 && curPage < activePanels.Length) ? activePanels[curPage].gameObject.name : null;
      }
    }

    /// <summary>
    /// Matches by GameObject name among the visible pages only. A hidden page logs an error and
    /// gives -1.
    /// </summary>
    int getPageIndex(string name)
    {
      if (!Verify.That(null != activePanels, "PlayerProfileDetailsPanel: activePanels is null"))
      {
        return -1;
      }

      for (int i = 0; i < activePanels.Length; i++)
      {
        if (0 == string.Compare(activePanels[i].gameObject.name, name))
        {
          return i;
        }
      }

      XDebug.LogError("PlayerProfileDetailsPanel: Failed to find page:" + name);

      return -1;
    }

    /// <summary>
    /// The inverse of getCurPage: the left edge of the page divided by the scrollable width,
    /// clamped to 0..1. With two 800-wide pages and an 800 viewport, page 1 gives 800 / 800 = 1. A
    /// negative or unknown page gives 0.
    /// </summary>
    float getScrollTarget(int page)
    {
      if (page < 0)
      {
        return 0.0f;
      }

      float sizeDifference = XMath.Max(1.0f, MiddlePanelScroll.content.rect.width - MiddlePanelScroll.viewport.rect.width);
      float accumulatedWidth = 0.0f;
      for (int i = 0; i < activePanels.Length; ++i)
      {
        if (activePanels[i].gameObject.activeSelf)
        {
          if (i == page)
          {
            return XMath.Clamp(accumulatedWidth / sizeDifference, 0.0f, 1.0f);
          }
          accumulatedWidth += activePanels[i].rect.width;
        }
      }

      return 0.0f;
    }


    // Public interface
    public bool ScrollPage(int delta)
    {
      if (!Verify.That(null != activePanels))
      {
        return false;
      }

      int curPage = getCurPage();
      int newPage = XMath.Clamp(curPage + delta, 0, activePanels.Length - 1);
      if (newPage == curPage)
      {
        return false;
      }

      onClickPip(newPage);
      return true;
    }


    // IEndDragHandler Implementation
    public void OnEndDrag(PointerEventData eventData)
    {
      // By default the scroll settles on the nearest page. A quick, long enough swipe moves one
      // page beyond it instead.
      refreshScrollPosition = true;

      int tryPage = 0;
      if (Time.time - beginDragTime <= FastSwipeTimeThreshold)
      {
        // Positive dx means the pointer moved right, which brings the previous page into view, so
        // tryPage is -1. A move left gives +1. The result is clamped to the valid pages below.
        float dx = eventData.position.x - beginDragPos.x;
        if (XMath.Abs(dx) >= FastSwipeDistanceThreshold)
        {
          // Swipe left means right page!
          tryPage = (dx > 0.0f ? -1 : 1);
        }
      }

      scrollSource = MiddlePanelScroll.horizontalNormalizedPosition;
      scrollTarget = getScrollTarget(XMath.Clamp(getCurPage() + tryPage, 0, activePanels.Length - 1));
      float sizeDifference = XMath.Max(1.0f, MiddlePanelScroll.content.rect.width - MiddlePanelScroll.viewport.rect.width);
      // Duration is proportional to the pixel distance. From 0.2 to 0.5 with a 1600 scrollable
      // width, the distance is 480 px, which takes 480 / 500 = 0.96 s at the default speed.
      float distance = XMath.Abs(scrollTarget - scrollSource) * sizeDifference;
      scrollBeginTime = Time.time;
      scrollEndTime = scrollBeginTime + distance / (ScrollSpeed > 0.0f ? ScrollSpeed : 1000.0f);
    }


    // IDragHandler Implementation
    public void OnDrag(PointerEventData eventData)
    {
      // While dragging, the pip highlight follows the nearest page live and the sound plays once
      // at each page change.
      if (updatePips())
      {
        AudioData.Instance.UiPanelTransitionMinor?.Play2D();
      }
    }


    // Pip events
    void onClickPip(int index)
    {
      // Same animation setup as OnEndDrag, but aimed straight at the clicked page. The sound plays
      // at once instead of when the animation settles.
      refreshScrollPosition = true;
      scrollSource = MiddlePanelScroll.horizontalNormalizedPosition;
      scrollTarget = getScrollTarget(XMath.Clamp(index, 0, activePanels.Length - 1));
      float sizeDifference = XMath.Max(1.0f, MiddlePanelScroll.content.rect.width - MiddlePanelScroll.viewport.rect.width);
      float distance = XMath.Abs(scrollTarget - scrollSource) * sizeDifference;
      scrollBeginTime = Time.time;
      scrollEndTime = scrollBeginTime + distance / (ScrollSpeed > 0.0f ? ScrollSpeed : 1000.0f);
      AudioData.Instance.UiPanelTransitionMinor?.Play2D();
    }

    void initPlayerLevelPanel(bool isMe, bool setvpos=true)
    {
      // Skipped entirely for other players. Their reward list keeps its old rows but the page is
      // hidden by setupMiddlePanels.
      if (Verify.That(PlayerLevelScroll != null && PlayerLevelScroll.viewport != null && PlayerLevelScroll.content != null && PlayerLevelSlugPrefab != null))
      {
        if (isMe)
        {
          rewardLevels = new List<PlayerLevelData>();
          int firstUnclaimedIndex = -1;
          // Walks levels 1 to MaxPlayerLevel - 1 and keeps only levels that carry rewards.
          // firstUnclaimedIndex indexes into this filtered list, not into level numbers.
          for (int i = 1; i < MTSingleton<WorldDatabase>.Instance.MaxPlayerLevel; ++i)
          {
            var levelData = MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(i);
            if (Verify.That(levelData != null) && levelData.Rewards != null && levelData.Rewards.Count > 0)
            {
              rewardLevels.Add(levelData);
              if (firstUnclaimedIndex < 0)
              {
                // With no claimed-rewards data, the first rewarded level counts as unclaimed.
                if (ClientController.Instance.ClaimedLevelRewards == null || !ClientController.Instance.ClaimedLevelRewards.Get(levelData.Level))
                {
                  firstUnclaimedIndex = rewardLevels.Count - 1;
                }
              }
            }
          }

          // Total height is padding plus one row per reward, each row being the entry's height
          // plus spacing. Padding 10/10 with 12 rewards of 80 + 4 gives 20 + 12 * 84 = 1028. It is
          // never less than the viewport height.
          float contentHeight = PlayerLevelPadding.top + PlayerLevelPadding.bottom + rewardLevels.Count * (getSlugHeight(PlayerLevelScroll, playerLevelSlugs, PlayerLevelSlugPrefab) + PlayerLevelSpacing);
          PlayerLevelScroll.ScrollHandler = onPlayerLevelScroll;
          contentHeight = XMath.Max(PlayerLevelScroll.viewport.rect.height, contentHeight);
          PlayerLevelScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);

          // Forced refresh so every visible row takes this profile's data, even if a row already
          // holds the same index.
          RefreshPlayerLevelScroll();

          if (setvpos)
          {
            if (Verify.That(rewardLevels.Count > 1))
            {
              firstUnclaimedIndex = XMath.Clamp(firstUnclaimedIndex, 0, rewardLevels.Count-1);
              // A vertical position of 1 is the top, where index 0 sits, and 0 is the bottom. With
              // 11 rewards and the first unclaimed at index 3, the target is (11 - 3) / 10 = 0.8.
              // Index 0 gives 1.1, which is clamped to 1.
              targetPlayerLevelScrollPos = (float) (rewardLevels.Count - firstUnclaimedIndex) / (float) (rewardLevels.Count - 1);
              this.SafeStartSingleCoroutine(ref scrollVertCoroutine, doScrollVert(PlayerLevelScroll, XMath.Clamp(targetPlayerLevelScrollPos, 0f, 1f)));
            }
          }
        }
      }
    }

    /// <summary>
    /// Reads the height from any entry already under the content. When there is none, it creates
    /// one from the prefab and adds it to the pool, so later refreshes reuse it instead of building
    /// another.
    /// </summary>
    float getSlugHeight(NestedScrollRect scrollrect, List<BaseRewardSlug> slugs, BaseRewardSlug prefab)
    {
      var slug = scrollrect.content.GetComponentInChildren<BaseRewardSlug>();
      if (slug == null)
      {
        // none exist; create one for reference
        if (!Verify.That(slugs != null))
          return 0.0f;

        if (slugs.Count == 0)
        {
          slug = Instantiate(prefab, scrollrect.content);
          slugs.Add(slug);
        }
        else
        {
          slug = slugs[0];
        }
      }

      if (!Verify.That(slug != null))
        return 0.0f;

      var slugRectTrans = slug.GetComponent<RectTransform>();
      if (!Verify.That(slugRectTrans != null))
        return 0.0f;

      return slugRectTrans.rect.height;
    }

    static void setAnchoredPosition(Transform transform, float y)
    {
      var rectTrans = transform.GetComponent<RectTransform>();
      if (Verify.That(rectTrans != null))
      {
        // X is always reset to 0, so rows line up horizontally whatever position the prefab had.
        rectTrans.anchoredPosition = new Vector2(0, y);
      }
    }

    public void RefreshPlayerLevelScroll()
    {
      // Forced refresh: every visible row is rebound to current data. The scroll handler below
      // rebinds only rows whose index changed.
      refreshRewardScroll(PlayerLevelScroll, PlayerLevelSlugPrefab, playerLevelSlugs, PlayerLevelPadding, PlayerLevelSpacing, rewardLevels?.Count ?? 0, true, (ss, ii) =>
      {
        var slug = ss as PlayerLevelSlug;
        if (Verify.That(slug != null))
        {
          slug.SetData(this, ii, rewardLevels[ii]);
        }
      });
    }

    public void RefreshMaatRewardScroll()
    {
      refreshRewardScroll(MaatRewardsScroll, MaatRewardSlugPrefab, maatRewardSlugs, MaatRewardPadding, MaatRewardSpacing, maatRewards?.Count ?? 0, true, (ss, ii) =>
      {
        var slug = ss as MaatRewardSlug;
        if (Verify.That(slug != null))
        {
          slug.SetData(this, ii, maatRewards[ii]);
        }
      });
    }

    void onPlayerLevelScroll(Vector2 value)
    {
      // Runs on every scroll event of the level list. Rows are repositioned, but data is set only
      // on rows that now show a different index.
      refreshRewardScroll(PlayerLevelScroll, PlayerLevelSlugPrefab, playerLevelSlugs, PlayerLevelPadding, PlayerLevelSpacing, rewardLevels?.Count ?? 0, false, (ss, ii) =>
      {
        var slug = ss as PlayerLevelSlug;
        if (Verify.That(slug != null))
        {
          slug.SetData(this, ii, rewardLevels[ii]);
        }
      });
    }

    void onMaatRewardScroll(Vector2 value)
    {
      refreshRewardScroll(MaatRewardsScroll, MaatRewardSlugPrefab, maatRewardSlugs, MaatRewardPadding, MaatRewardSpacing, maatRewards?.Count ?? 0, false, (ss, ii) =>
      {
        var slug = ss as MaatRewardSlug;
        if (Verify.That(slug != null))
        {
          slug.SetData(this, ii, maatRewards[ii]);
        }
      });
    }

    /// <summary>
    /// Shared list virtualisation: only rows near the viewport exist, and they are taken from a
    /// pool that grows as needed and is never shrunk. Rows past the needed range are deactivated
    /// and kept for reuse. It does nothing while the panel is inactive or the list is empty.
    /// </summary>
    void refreshRewardScroll(NestedScrollRect scrollrect, BaseRewardSlug prefab, List<BaseRewardSlug> slugs, RectOffset padding, float spacing, int itemCount, bool forceRefresh, Action<BaseRewardSlug, int> setData)
    {
      if (!Verify.That(scrollrect != null && prefab != null && slugs != null))
        return;

      if (!isActiveAndEnabled)
        return;

      if (!Verify.That(itemCount > 0))
        return;

      float scrollPos = scrollrect.content.anchoredPosition.y;
      float contentHeight = scrollrect.viewport.rect.height;
      float scrollBottom = scrollPos + contentHeight;
      float slugHeight = getSlugHeight(scrollrect, slugs, prefab) + spacing;
      // The range covers one row above the viewport and two below it. With 100-pixel rows, no
      // padding, 350 scrolled and a 400 viewport, first = 3 - 1 = 2 and last = 7 + 2 = 9, both
      // clamped to the item range.
      int firstIndex = XMath.Clamp((int) ((scrollPos - padding.top) / slugHeight) - 1, 0, itemCount-1);
      int lastIndex = XMath.Clamp((int) ((scrollBottom + padding.bottom) / slugHeight) + 2, 0, itemCount-1);
      int slugIndex = 0;

      int i = firstIndex;
      for (; i <= lastIndex && slugIndex < slugs.Count; ++i)
      {
        var serverInstance = slugs[slugIndex];
        if (!serverInstance.gameObject.activeSelf)
          serverInstance.gameObject.SetActive(true);
        // The row's stored Index avoids rebinding unchanged rows on scroll. forceRefresh overrides
        // this when the data behind the same index has changed.
        if (serverInstance.Index != i || forceRefresh)
        {
          setData(serverInstance, i);
        }

        // The offset counts down from itemCount, so index 0 gets the largest offset and the last
        // item the smallest. With 10 items of 100 px and no padding, item 0 sits at 950 and item 9
        // at 50.
        setAnchoredPosition(serverInstance.transform, padding.bottom + ((itemCount - i) - 0.5f) * slugHeight);
        ++slugIndex;
      }

      // Runs only when the pool ran out before lastIndex. New rows are appended to the pool in the
      // same order as the indices they show.
      for (; i <= lastIndex; ++i)
      {
        var serverInstance = UnityEngine.Object.Instantiate(prefab, scrollrect.content);
        if (!serverInstance.gameObject.activeSelf)
          serverInstance.gameObject.SetActive(true);
        if (serverInstance.Index != i || forceRefresh)
        {
          setData(serverInstance, i);
        }

        setAnchoredPosition(serverInstance.transform, padding.bottom + ((itemCount - i) - 0.5f) * slugHeight);
        slugs.Add(serverInstance);
        ++slugIndex;
      }

      // Rows past the needed range are only hidden, not destroyed, so scrolling back reuses them.
      while (slugIndex < slugs.Count)
      {
        var serverInstance = slugs[slugIndex];
        if (serverInstance.gameObject.activeSelf)
          serverInstance.gameObject.SetActive(false);

          ++slugIndex;
      }
    }

    void initMaatPanel(bool isMe, bool setvpos=true)
    {
      if (Verify.That(MaatRewardsScroll != null && MaatRewardsScroll.viewport != null && MaatRewardsScroll.content != null && MaatRewardSlugPrefab != null))
      {
        if (isMe)
        {
          maatRewards = new List<PlayerMaatData>();
          int firstUnclaimedIndex = -1;
          // Keeps only maat entries with rewards, from index 1 to MaxMaatIndex - 1.
          for (int i = 1; i < MTSingleton<WorldDatabase>.Instance.MaxMaatIndex; ++i)
          {
            var maatData = MTSingleton<WorldDatabase>.Instance.GetPlayerMaatData(i);
            if (Verify.That(maatData != null) && maatData.Rewards != null && maatData.Rewards.Count > 0)
            {
              maatRewards.Add(maatData);
            }
          }

          float contentHeight = MaatRewardPadding.top + MaatRewardPadding.bottom + maatRewards.Count * (getSlugHeight(MaatRewardsScroll, maatRewardSlugs, MaatRewardSlugPrefab) + MaatRewardSpacing);
          MaatRewardsScroll.ScrollHandler = onMaatRewardScroll;
          contentHeight = XMath.Max(MaatRewardsScroll.viewport.rect.height, contentHeight);
          MaatRewardsScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);

          RefreshMaatRewardScroll();

          if (setvpos)
          {
            if (Verify.That(maatRewards.Count > 1))
            {
              firstUnclaimedIndex = XMath.Clamp(firstUnclaimedIndex, 0, maatRewards.Count - 1);
              // firstUnclaimedIndex is never updated in this method, so it is clamped from -1 to
              // 0. The target is then count / (count - 1), over 1, and clamped to 1: the top of
              // the list.
              targetMaatRewardScrollPos = (float) (maatRewards.Count - firstUnclaimedIndex) / (float) (maatRewards.Count - 1);
              this.SafeStartSingleCoroutine(ref scrollVertCoroutine, doScrollVert(MaatRewardsScroll, XMath.Clamp(targetMaatRewardScrollPos, 0f, 1f)));
            }
          }
        }
      }
    }

    /// <summary>
    /// Destroys every row under the content, resizes the content to the viewport height and empties
    /// the pool. SetParent(null) drops childCount at once, so the loop ends even though Destroy is
    /// deferred.
    /// </summary>
    void clearMatchHistory()
    {
      if (Verify.That(MatchHistoryScroll != null && MatchHistoryScroll.viewport != null && MatchHistoryScroll.content != null))
      {
        while (MatchHistoryScroll.content.childCount > 0)
        {
          Transform child = MatchHistoryScroll.content.GetChild(0);
          child.SetParent(null);
          Destroy(child.gameObject);
        }
        float height = MatchHistoryScroll.viewport.rect.height;
        MatchHistoryScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
      }
      matchHistorySlugs.Clear();
    }

    void onRetrieveMatchHistory(NetMessage untypedMessage)
    {
      // refresh match history data on this profile in the instance
      if (untypedMessage != null)
      {
        var message = untypedMessage as GetMatchHistoryMessage_FeCl;
        // A reply for another account, for example from an earlier profile, is ignored but still
        // triggers a redraw of the current profile's cached history.
        if (Verify.That(message != null) && message.Account == profile.Id)
        {
          if (Verify.That(message.MatchHistory != null))
          {
            profile.MatchHistory = message.MatchHistory;
          }
        }
      }

      var matchHistory = profile.MatchHistory;
      if (matchHistory == null)
      {
        clearMatchHistory();
        return;
      }

      if (!Verify.That(MatchHistoryScroll != null && MatchHistoryScroll.viewport != null && MatchHistoryScroll.content != null && MatchHistoryEntryPrefab != null))
        return;

      // Rows are the entry height plus spacing. 20 matches of 60 + 4 with padding 10/10 give 20 +
      // 20 * 64 = 1300, raised to the viewport height when shorter.
      float contentHeight = MatchHistoryPadding.top + MatchHistoryPadding.bottom + matchHistory.Count * (getMatchHistorySlugHeight() + MatchHistorySpacing);
      contentHeight = XMath.Max(MatchHistoryScroll.viewport.rect.height, contentHeight);
      MatchHistoryScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);

      MatchHistoryScroll.ScrollHandler = onMatchHistoryScroll;
      // Applies the position chosen by the caller, where 1 is the top, clamped into 0..1.
      MatchHistoryScroll.verticalNormalizedPosition = XMath.Clamp(targetMatchHistoryScrollPos, 0f, 1f);

      refreshMatchHistoryScroll(true);
    }

    float getMatchHistorySlugHeight()
    {
      var slug = MatchHistoryScroll.content.GetComponentInChildren<MatchHistoryEntry>();
      if (slug == null)
      {
        // none exist; create one for reference
        if (!Verify.That(matchHistorySlugs != null))
          return 0.0f;

        if (matchHistorySlugs.Count == 0)
        {
          slug = Instantiate(MatchHistoryEntryPrefab, MatchHistoryScroll.content);
          matchHistorySlugs.Add(slug);
        }
        else
        {
          slug = matchHistorySlugs[0];
        }
      }

      if (!Verify.That(slug != null))
        return 0.0f;

      var slugRectTrans = slug.GetComponent<RectTransform>();
      if (!Verify.That(slugRectTrans != null))
        return 0.0f;

      return slugRectTrans.rect.height;
    }

    void onMatchHistoryScroll(Vector2 value)
    {
      refreshMatchHistoryScroll(false);
    }

    /// <summary>
    /// Same virtualisation as refreshRewardScroll, with match entries bound to the shown profile
    /// and sorted by time. Names in the entries are clickable only inside the main menu.
    /// </summary>
    void refreshMatchHistoryScroll(bool forceRefresh)
    {
      if (!Verify.That(profile != null))
        return;

      var matchHistory = profile.MatchHistory;
      if (matchHistory == null)
        return;

      var matches = matchHistory.GetSortedByTime();
      int matchCount = matches.Count;
      if (matchCount <= 0)
        return;

      bool slugNamesClickable = SceneSingleton<MainMenu2>.IsInstantiated;

      float scrollPos = MatchHistoryScroll.content.anchoredPosition.y;
      float contentHeight = MatchHistoryScroll.viewport.rect.height;
      float scrollBottom = scrollPos + contentHeight;
      float slugHeight = getMatchHistorySlugHeight() + MatchHistorySpacing;
      int firstIndex = XMath.Clamp((int) ((scrollPos - MatchHistoryPadding.top) / slugHeight) - 1, 0, matchCount-1);
      int lastIndex = XMath.Clamp((int) ((scrollBottom + MatchHistoryPadding.bottom) / slugHeight) + 2, 0, matchCount-1);

      int slugIndex = 0;

      // pad the content, if not enough matches to fill the content
      float paddingBottom = MatchHistoryPadding.bottom;
      float contentSize = MatchHistoryScroll.viewport.rect.height;
      float matchHistorySize = MatchHistoryPadding.top + MatchHistoryPadding.bottom + matches.Count * (getMatchHistorySlugHeight() + MatchHistorySpacing);
      if (matchHistorySize < contentSize)
        paddingBottom += contentSize - matchHistorySize;

      int i = firstIndex;
      for (; i <= lastIndex && slugIndex < matchHistorySlugs.Count; ++i)
      {
        var serverInstance = matchHistorySlugs[slugIndex];
        if (!serverInstance.gameObject.activeSelf)
          serverInstance.gameObject.SetActive(true);
        if (serverInstance.Index != i || forceRefresh)
        {
          serverInstance.SetData(this, i, profile.Id, matches[i], slugNamesClickable);
        }

        setAnchoredPosition(serverInstance.transform, paddingBottom + ((matchCount - i) - 0.5f) * slugHeight);
        ++slugIndex;
      }

      for (; i <= lastIndex; ++i)
      {
        var serverInstance = UnityEngine.Object.Instantiate(MatchHistoryEntryPrefab, MatchHistoryScroll.content);
        if (!serverInstance.gameObject.activeSelf)
          serverInstance.gameObject.SetActive(true);
        if (serverInstance.Index != i || forceRefresh)
        {
          serverInstance.SetData(this, i, profile.Id, matches[i], slugNamesClickable);
        }

        setAnchoredPosition(serverInstance.transform, paddingBottom + ((matchCount - i) - 0.5f) * slugHeight);
        matchHistorySlugs.Add(serverInstance);
        ++slugIndex;
      }

      while (slugIndex < matchHistorySlugs.Count)
      {
        var serverInstance = matchHistorySlugs[slugIndex];
        if (serverInstance.gameObject.activeSelf)
          serverInstance.gameObject.SetActive(false);

        ++slugIndex;
      }
    }

    /// <summary>
    /// Hovering an entry selects its game id for the Ctrl+C copy in updateKeyboardInput.
    /// </summary>
    public void OnPointerEnter(MatchHistoryEntry matchHistoryEntry, PointerEventData eventData)
    {
      selectedMatchHistoryId = matchHistoryEntry.GameId;
    }

    public void OnPointerExit(MatchHistoryEntry matchHistoryEntry, PointerEventData eventData)
    {
      // Only clears the selection if it still belongs to this entry, so entering a new entry
      // before leaving the old one keeps the new selection.
      if (selectedMatchHistoryId == matchHistoryEntry.GameId)
        selectedMatchHistoryId = DBID.Invalid;
    }

    /// <summary>
    /// Opens another player's profile from this one and pushes the current profile, page and match
    /// history position onto history so Back can return.
    /// </summary>
    public void BrowsePlayerProfile(PlayerEntryContext playerEntry)
    {
      if (!Verify.That(playerEntry != null))
      {
        return;
      }

      // Clicking the player already shown does nothing and adds no history entry.
      if (profile.Id == playerEntry.Id)
      {
        return;
      }

      // save current panel in the history
      string currentPage = curPageName;
      history.Add(new HistoryNode(profile, currentPage, MatchHistoryScroll.verticalNormalizedPosition));

      // lookup locally
      int i = history.FindIndex(ii => ii.Profile.Id == playerEntry.Id);
      if (i >= 0 && XTime.Milliseconds - history[i].Profile.Time < RefreshTime)
      {
        UpdateProfileData(history[i].Profile, currentPage, history[i].ScrollPos);
      }
      else if (SceneSingleton<MainMenu2>.IsInstantiated)
      {
        // Otherwise the main menu reopens the panel with the player entry, which loads the profile
        // again. Outside the main menu nothing changes apart from the history entry just pushed.
        SceneSingleton<MainMenu2>.Instance.ShowPanel(panel, false, new ShowPlayerProfileParams(playerEntry, currentPage));
      }
    }

    void onBackButtonClicked()
    {
      // With nothing to go back to, clearing the modal state closes the panel.
      if (history.Count == 0)
      {
        ModalStates.Instance.Clear(modalState, instance);
        return;
      }

      // The last saved profile is popped first, so going back repeatedly walks the history from
      // newest to oldest.
      HistoryNode sender = history[history.Count - 1];
      history.RemoveAt(history.Count - 1);

      // A recent copy is redrawn in place on its saved page and scroll position. An older one is
      // reopened through the main menu with the same page, position and cached profile.
      if (XTime.Milliseconds - sender.Profile.Time < RefreshTime)
      {
        UpdateProfileData(sender.Profile, sender.Page, sender.ScrollPos);
      }
      else if (SceneSingleton<MainMenu2>.IsInstantiated)
      {
        SceneSingleton<MainMenu2>.Instance.ShowPanel(panel, false, new ShowPlayerProfileParams(sender.Profile.Id, false, sender.Page, sender.ScrollPos, sender.Profile));
      }
    }

    public void OnClickMatchHistoryPlayer(PlayerEntryContext playerEntry, RectTransform clickedTransform, PointerEventData data)
    {
      // Builds the context menu for a name clicked in match history. Each entry is a label key,
      // the action to run, and whether the entry is enabled.
      if (!Verify.That(playerEntry != null && clickedTransform != null && ContextMenu != null))
      {
        return;
      }

      DBID accountId = playerEntry.Id;

      bool hasGameId = (playerEntry.GameId != DBID.Invalid);
      bool isInMainMenu = SceneSingleton<MainMenu2>.IsInstantiated;

      // Profile is always an option, regardless of game mode status
      bool viewProfile = true;

      // Social entries are offered only when a social service exists and the target is another
      // human player, not a mob and not oneself.
      bool isLoggedIn = (ClientController.Instance.Social != null && !(playerEntry.IsMob || accountId == ClientController.Instance.AccountId));

      // Is challenge allowed?
      bool allowChallenge     = isLoggedIn && ClientSocialManager.Instance.CanChallenge(accountId);

      bool allowBlock         = isLoggedIn && !ClientController.Instance.Social.IsBlocking(accountId);
      bool alreadyBlocked     = isLoggedIn &&  ClientController.Instance.Social.IsBlocking(accountId);
      // Follow requires the player not to be blocked. Unfollow and Unblock appear only when that
      // relation already exists.
      bool allowFollow        = isLoggedIn &&  allowBlock &&  !ClientController.Instance.Social.IsFollowing(accountId);
      bool alreadyFollowed    = isLoggedIn &&  ClientController.Instance.Social.IsFollowing(accountId);

      // Wire up the condition
      var matchHistoryActions = new List<STuple<string, Action<MatchEntryContext>, bool>>();

      // Player Actions
      matchHistoryActions.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Watch", e => onClickContextWatch(e, accountId), hasGameId && isInMainMenu));
      // Watch is listed for everyone but enabled only when the entry has a game id and the main
      // menu exists. Profile is always enabled and goes to BrowsePlayerProfile.
      matchHistoryActions.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Profile", onClickContextProfile, viewProfile));

      // Social Actions
      if (allowChallenge)
      {
#pragma warning disable 0162
        matchHistoryActions.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Challenge", (ctx) =>
        {
          // The challenge goes through a confirmation, which passes the chosen social action on to
          // onClickContextSocialAction.
          ClientSocialManager.Instance.ConfirmChallenge(accountId, act => onClickContextSocialAction(ctx, act));
        }, true));
#pragma warning restore 0162
      }

      if (allowFollow)
      {
        matchHistoryActions.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Follow", 
                                                                                    (ctx) => onClickContextSocialAction( ctx, SocialAction.Follow), true));
      }

      if (alreadyFollowed)
      {
        matchHistoryActions.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Unfollow",
                                                                                    (ctx) => onClickContextSocialAction(ctx, SocialAction.Unfollow), true));
      }

      if (allowBlock)
      {
#pragma warning disable 0162
        matchHistoryActions.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Block", (ctx) =>
        {
          // Blocking also asks for confirmation first. Block is sent only when it is confirmed.
          ClientSocialManager.Instance.ConfirmBlock(accountId, () => onClickContextSocialAction(ctx, SocialAction.Block));
        }, true));
#pragma warning restore 0162
      }

      if (alreadyBlocked)
      {
        matchHistoryActions.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Unblock",
                                                                                    (ctx) => onClickContextSocialAction(ctx, SocialAction.Unblock), true));
      }

      // The menu opens at the clicked name's world position with the player entry as context for
      // whichever action is picked.
      ContextMenu.Show(clickedTransform.position, playerEntry, matchHistoryActions);
    }

    private void onClickContextWatch(MatchEntryContext matchEntry, DBID pov)
    {
      OnClickContextWatch(matchEntry, pov);
    }

    public void OnClickContextWatch(MatchEntryContext matchEntry, DBID pov)
    {
      // A match with no game id cannot be replayed, so nothing is sent.
      if (!Verify.That(matchEntry != null && matchEntry.GameId != DBID.Invalid))
      {
        return;
      }

      if (Verify.That(ClientController.Instance.IsLoggedIn))
      {
        // The handler is registered first and keyed by the returned sequence number, which goes in
        // the request so the reply reaches this callback. A Replay reply is passed on with pov as
        // the account whose view to use; errors and other types only fail a Verify.
        ulong sequenceNumber = ClientController.Instance.RegisterMessageHandler(this, (untypedResponse, callbackContext) =>
        {
          switch (untypedResponse.EMessage)
          {
            case EMessage.Error:
              {
                ErrorMessage errorResponse = untypedResponse as ErrorMessage;
                string error = errorResponse == null ? "Cast error" : errorResponse.Error;
                Verify.That(false, "Error={0}", error);
                break;
              }

            case EMessage.Replay:
              {
                ClientController.Instance.HandleReplayMessage(untypedResponse as Replay_FeCl, pov);
                break;
              }

            default:
              Verify.That(false, "Unexpected response");
              break;
          }
        });

        ClientController.Instance.Send(new Replay_ClFe(sequenceNumber, matchEntry.GameId));
      }
    }

    private void onClickContextProfile(MatchEntryContext entry)
    {
      BrowsePlayerProfile(entry as PlayerEntryContext);
    }

    private void onClickContextSocialAction(MatchEntryContext entry, SocialAction action)
    {
      // Social actions need the online services, so they are refused in standalone mode.
      if (!Verify.That(false == ClientController.Instance.IsStandAlone))
      {
        return;
      }

      PlayerEntryContext team = entry as PlayerEntryContext;
      if (!Verify.That(team != null))
      {
        return;
      }

      ClientSocialManager.Instance.PerformSocialAction(action, team.Name, team.Id, team.Pic, DateTime.UtcNow);
    }

    /// <summary>
    /// Builds a display-only profile for a mob from a match history entry, with zero maat and wins
    /// and no ranking, so the ranking-based fields show unranked and zero.
    /// </summary>
    public static PlayerProfileData GenerateMobProfileData(PlayerEntryContext playerEntry)
    {
      if (!Verify.That(playerEntry != null && playerEntry.IsMob))
      {
        return null;
      }

      PlayerProfileData playerProfile = new PlayerProfileData
      {
        Id = playerEntry.Id,
        Name = playerEntry.LocalizedName,
        Pic = playerEntry.Portrait,
        MobGuid = playerEntry.MobGuid,
      };

      // Level
      int level = 1, xp = 0;

      // The level comes from the mob data looked up by Pic. Without it, a negative RP carries the
      // level, so RP -7 gives level 7. Otherwise the level stays 1.
      var mobData = MTSingleton<WorldDatabase>.Instance.TryGetMob(playerEntry.Pic);
      if (mobData != null)
      {
        level = mobData.Level;
      }
      else if (playerEntry.RP < 0)
      {
        level = -playerEntry.RP;
      }

      // XP is set to the level's Experience value, or 0 when the level has no data.
      var levelData = MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(level);
      if (levelData != null)
      {
        xp = levelData.Experience;
      }

      playerProfile.Level = level;
      playerProfile.XP = xp;

      playerProfile.Maat = 0;

      // Wins
      playerProfile.Wins = 0;

      // Ranking
      playerProfile.Ranking = null;

      return playerProfile;
    }

    public static PlayerProfileData GenerateMobProfileData(Player player)
    {
      if (!Verify.That(player != null && player.IsMob && player.SetupData != null))
      {
        return null;
      }

      // Same as the entry-based version, but built from in-game player setup data. The Id is left
      // invalid, so IsMe is false unless the signed-in AccountId is also invalid.
      PlayerProfileData playerProfile = new PlayerProfileData();

      // Id, Name, Picture
      playerProfile.Id = DBID.Invalid;
      playerProfile.Name = player.Name;
      playerProfile.Pic = player.SetupData.portrait;
      playerProfile.MobGuid = player.SetupData.mobGuid;

      // Level
      playerProfile.Level = player.SetupData.Level;

      int xp = 0;
      var levelData = MTSingleton<WorldDatabase>.Instance.GetPlayerLevelData(playerProfile.Level);
      if (levelData != null)
      {
        xp = levelData.Experience;
      }

      playerProfile.XP = xp;
      playerProfile.Maat = 0;

      // Wins
      playerProfile.Wins = 0;

      // Ranking
      playerProfile.Ranking = null;

      return playerProfile;
    }


    // static
    static PlayerProfileDetailsPanel instance = null;
    /// <summary>
    /// Static, so the browsing trail outlives a destroyed panel. It is cleared by hide when popped,
    /// by InstantiateAndShow with clearHistory, and whenever one's own profile is shown.
    /// </summary>
    static List<HistoryNode> history = new List<HistoryNode>();
    /// <summary>
    /// Static, so a fetched code and its time survive across panel instances. Both are read by the
    /// 30-minute check in UpdateProfileData.
    /// </summary>
    static string LinkCode = null;
    static DateTime LinkCodeTime = DateTime.MinValue;
    /// <summary>
    /// Defaults that InstantiateAndShow overwrites on every display.
    /// </summary>
    EPanel panel = EPanel.PlayerProfileDetails;
    ModalState modalState = ModalState.MainMenuLoadInPanel;
    /// <summary>
    /// Maximum age in milliseconds, compared with XTime.Milliseconds minus the profile's Time, for
    /// reusing a profile from history instead of reloading it.
    /// </summary>
    const long RefreshTime = 90000L;  // 1.5 minutes

    /// <summary>
    /// One step back: the profile as it was shown, the page name and the match history vertical
    /// position to restore.
    /// </summary>
    struct HistoryNode
    {
      public PlayerProfileData Profile;
      public string Page;
      public float ScrollPos;

      public HistoryNode(PlayerProfileData profile, string page, float scrollpos)
      {
        this.Profile = profile;
        this.Page = page;
        this.ScrollPos = scrollpos;
      }
    }

    PlayerProfileData profile;
    bool initialized;
    int LoginWithBrowserDialogToken;
    /// <summary>
    /// While true, Update animates the pager from scrollSource to scrollTarget between
    /// scrollBeginTime and scrollEndTime. It is set false when the animation finishes and when a
    /// drag begins.
    /// </summary>
    bool refreshScrollPosition;
    float beginDragTime;
    /// <summary>
    /// Normalized horizontal positions in 0..1, as used by the pager's ScrollRect.
    /// </summary>
    float scrollSource;
    float scrollTarget;
    float scrollBeginTime;
    float scrollEndTime;
    float targetMatchHistoryScrollPos;
    float targetPlayerLevelScrollPos;
    float targetMaatRewardScrollPos;
    /// <summary>
    /// Visible pages in display order. pips holds one pip per entry at the same index, and
    /// panelCount is the length of both.
    /// </summary>
    RectTransform[] activePanels;
    Pip[] pips;
    /// <summary>
    /// DBID.Invalid when no match history entry is hovered.
    /// </summary>
    DBID selectedMatchHistoryId;
    /// <summary>
    /// The deferred show from InstantiateAndShow. Start runs it once, then clears it.
    /// </summary>
    Action onStart;

    int panelCount;
#pragma warning disable 0414
    Vector2 beginDragPos = Vector2.zero;

    /// <summary>
    /// rewardLevels and maatRewards are the filtered data lists. The slug lists are pools of row
    /// objects reused by the virtualised scrolls, and they only grow.
    /// </summary>
    List<PlayerLevelData> rewardLevels;
    List<MatchHistoryEntry> matchHistorySlugs = new List<MatchHistoryEntry>();
    List<BaseRewardSlug> playerLevelSlugs = new List<BaseRewardSlug>();
    List<PlayerMaatData> maatRewards;
    List<BaseRewardSlug> maatRewardSlugs = new List<BaseRewardSlug>();

#pragma warning restore 0414
    /// <summary>
    /// Handles kept for SafeStartSingleCoroutine. The level and maat panels share
    /// scrollVertCoroutine.
    /// </summary>
    Coroutine scrollPageCoroutine;
    Coroutine scrollVertCoroutine;
  }
}
