/*
 * Shows the ranked-play screen as a set of tabs: a season overview, a league ladder, a list of
 * league matches, and a promotion tab that only code can open. Show subscribes to client events
 * and picks the starting tab. update() fills the overview and rebuilds the tier dropdowns; a tier
 * change rebuilds the league dropdown, and a league change requests league data or redraws the
 * lists. The ladder and match lists are virtualized: only rows near the viewport exist, and they
 * are reused from pools as the view scrolls. The fields currentTab, currentTier, currentLeague and
 * currentScroll are shared by all of these steps, and Awake must register the tabs before Show
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;
using Moona;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// A single-instance panel reached through the static instance of XBandPanel. Most referenced
    /// scene objects are checked with XDebug.Verify before use, so a missing reference skips that
    /// piece of work instead of stopping the whole refresh.
    /// </summary>
    public class RankedPanel : XBandPanel<RankedPanel>
    {
        /// <summary>
        /// Height of one row in the match list. The content height is the row count times this
        /// value, and row i sits at y = -i × spacing. For example, 40 matches × 25 gives 1000 units
        /// of scrollable content.
        /// </summary>
        public float ActionEntrySpacing = 25f;
        public XButton     OverviewButton;
        public XButton     LaddersButton;
        public XButton     ActionButton;
        public Transform   PanelParent;
        public XPanel      OverviewPanel;
        public Text        SeasonName;
        public Text        SeasonStart;
        public Text        SeasonEnd;
        public Text        SeasonWelcome;
        public Text        LeagueName;
        public Text        Rank;
        public Text        RankPoints;
        public Text        Record;
        public ScrollRect  MedalsScroll;
        public XPanel      LaddersPanel;
        public Dropdown    LaddersTiers;
        public Dropdown    LaddersLeagues;
        public ScrollRect  LaddersScroll;
        public RankedLadderEntry LadderEntryPrefab;
        /// <summary>
        /// Row height for the ladder list. It is used the same way as ActionEntrySpacing for
        /// content height, row placement and the visible-range maths in onLaddersScroll.
        /// </summary>
        public float LadderEntrySpacing = 25f;
        public XPanel      ActionPanel;
        public Dropdown    ActionTiers;
        public Dropdown    ActionLeagues;
        public ScrollRect  ActionScroll;
        public RankedMatchEntry MatchEntryPrefab;
        public MatchPanel  MatchPanelInstance;
        /// <summary>
        /// Enabled colors mark the current tab at rest, Disabled colors mark the other tabs, and
        /// Selected colors are applied while the pointer hovers over a tab button.
        /// </summary>
        public Color       EnabledTabColor = new Color32(255, 143, 0, 255);
        public Color       DisabledTabColor = new Color32(143, 80, 0, 255);
        public Color       SelectedTabColor = Color.white;
        public Color       EnabledTabTextColor = new Color32(67, 253, 255, 255);
        public Color       DisabledTabTextColor = new Color32(49, 184, 186, 255);
        public Color       SelectedTabTextColor = new Color32(20, 255, 255, 255);
        public Color       ColorEven = new Color32(128, 128, 128, 255);
        public Color       ColorUp = new Color32(63, 255, 61, 255);
        public Color       ColorDown = new Color32(255, 0, 0, 255);
        public Sprite      MovementEven;
        public Sprite      MovementUp;
        public Color       BackgroundNormal = new Color32(49, 47, 49, 255);
        public Color       BackgroundYou = new Color32(32, 77, 136, 255);
        public Color       GrayText = new Color32(179, 179, 179, 255);

        public XPanel      PromotionPanel;
        public TypogenicText PromotionText;
        public TypogenicText PromotionStatusText;

        public MatchHistoryContextMenu ContextMenu;

        public Text ErrorText;

        /// <summary>
        /// MatchIntro is the localization key given to MatchPanel.ShowIntro when not queued.
        /// UpdateInterval sets the pace of the deck-text refresh in Update, the dot animation and
        /// the league polling during promotion.
        /// </summary>
        const string MatchIntro = "RankedMenu_Intro";
        const float UpdateInterval = 0.25f;

        /// <summary>
        /// Panel of the visible tab. It is compared by reference throughout to decide whether
        /// ladder or match data may be rebuilt.
        /// </summary>
        XPanel currentTab;
        /// <summary>
        /// Tier being browsed. Ladder and match refreshes run only when it lies strictly between
        /// RankTier.Unranked and RankTier.Unspecified.
        /// </summary>
        RankTier currentTier;
        /// <summary>
        /// League being browsed. DBID.Invalid means no league has been chosen yet, and the list
        /// refreshes do nothing in that state.
        /// </summary>
        DBID currentLeague = DBID.Invalid;
        /// <summary>
        /// Pending scroll restore. A value of zero or more is applied once by updateLadderData or
        /// updateActionData and then reset to -1. A negative value means scroll to the default
        /// position instead.
        /// </summary>
        float currentScroll;
        /// <summary>
        /// Response token for the current matchmaking request. Zero means no queue handler is
        /// registered, which stops reregisterMatchHandler from re-adding one.
        /// </summary>
        ulong matchToken;
        float nextUpdate;
        /// <summary>
        /// Handles of the two promotion coroutines. They are passed by ref to
        /// SafeStartSingleCoroutine, and each coroutine sets its own handle back to null when it
        /// finishes.
        /// </summary>
        Coroutine promotionTextUpdate;
        Coroutine promotionMessageUpdate;
        /// <summary>
        /// Latest promotion status string. updatePromotionText animates it only while it ends in
        /// "...".
        /// </summary>
        string lookingText;
        /// <summary>
        /// Cycles 0, 1, 2 and sets how many extra dots replaceDots draws.
        /// </summary>
        int dotCount;
        /// <summary>
        /// Restore state stored by InstantiateAndShow. Show reads its tab index, and update() reads
        /// its tier, league and scroll once and then clears it.
        /// </summary>
        RankedPanelParams panelParams;
        /// <summary>
        /// Both flags must be true before getAndShowLadderData will request or draw anything. They
        /// are set at the end of the dropdown initializers and are shared by the ladder and match
        /// tabs.
        /// </summary>
        bool initializedLeaguesDropdown;
        bool initializedTiersDropdown;
        /// <summary>
        /// Game id of the match row under the pointer, kept so that Ctrl+C can copy it.
        /// DBID.Invalid means no row is hovered.
        /// </summary>
        DBID selectedRankedMatchEntryId;

        MatchType matchType = MatchType.Ranked;
        /// <summary>
        /// Pools of row objects. Rows are reused in order and deactivated when not needed; this
        /// class never destroys them.
        /// </summary>
        List<RankedLadderEntry> ladderEntries = new List<RankedLadderEntry>();
        List<RankedMatchEntry> matchEntries = new List<RankedMatchEntry>();

        /// <summary>
        /// One tab: its button (null for a tab reachable only from code), its panel, an optional
        /// scroll view whose position is saved in the panel params, and a callback run when the
        /// panel becomes visible.
        /// </summary>
        class TabData
        {
            public XButton Button;
            public XPanel Panel;
            public ScrollRect Scroll;
            public Action OnShow;
        }

        /// <summary>
        /// Tier entry in a dropdown. LeagueId remembers the league last picked under this tier, so
        /// that league sorts first when the tier's league list is rebuilt.
        /// </summary>
        class TierOption : Dropdown.OptionData
        {
            public RankTier Tier;
            public DBID LeagueId;

            /// <summary>
            /// Every new option starts with no remembered league; getAndShowLadderData fills
            /// LeagueId once a league is picked.
            /// </summary>
            public TierOption(RankTier tier)
            {
                Tier = tier;
                LeagueId = DBID.Invalid;
                text = Ranking.GetTierName(tier);
            }
        }

        /// <summary>
        /// League entry carrying both its tier and its id, so a selection identifies the league
        /// without a further lookup. A null name is shown as "???".
        /// </summary>
        class LeagueOption : Dropdown.OptionData
        {
            public RankTier Tier;
            public DBID LeagueId;
            public LeagueOption(SeasonInfo seasonInfo, RankTier tier, DBID id, string name)
            {
                Tier = tier;
                LeagueId = id;
                text = name == null ? "???" : name;
            }
        }

        /// <summary>
        /// Tab order matters: a tab's index is the Tab number saved in RankedPanelParams. Awake
        /// registers overview as 0, ladders as 1, match list as 2 and promotion as 3.
        /// </summary>
        List<TabData> tabs = new List<TabData>();

        /// <summary>
        /// True only when the client controller exists and its active queue is for this panel's
        /// match type, Ranked.
        /// </summary>
        public bool IsMatchmaking
        {
            get { return ClientController.IsInstantiated && ClientController.Instance.MatchQueueMatchType == matchType; }
        }
        /// <summary>
        /// Both flags are constant true and are passed straight into MatchPanel.Init.
        /// </summary>
        public bool AllowAiMatch
        {
            get { return true; }
        }
        public bool AllowExpandedWindow
        {
            get { return true; }
        }
        
        /// <summary>
        /// Captures a state that can later restore this panel: the tab index, tier, league and
        /// scroll position. Scroll is 0 for a tab without a scroll view. When the player profile
        /// details panel is open, its own params are included so update() can reopen it after a
        /// return.
        /// </summary>
        public RankedPanelParams GetPanelParams() {
            float scroll = 0.0f;

            TabData tab = getTabData(currentTab);
            if (tab != null && tab.Scroll != null) {
                scroll = tab.Scroll.verticalNormalizedPosition;
            }
            
            ShowPlayerProfileParams profileParams = null;
            if (PlayerProfileDetailsPanel.IsInstantiated && PlayerProfileDetailsPanel.Instance.IsActive()) {
                profileParams = PlayerProfileDetailsPanel.Instance.GetPanelParams();
            }
            
            return new RankedPanelParams(tabIndex, currentTier, currentLeague, scroll, profileParams);
        }

        /// <summary>
        /// Returns null when no tab matches. A null button matches the promotion tab, because that
        /// tab is registered with no button.
        /// </summary>
        TabData getTabData(XButton button)
        {
            return tabs.Find(ii => ii.Button == button);
        }

        TabData getTabData(XPanel panel)
        {
            return tabs.Find(ii => ii.Panel == panel);
        }

        /// <summary>
        /// Falls back to 0, the overview tab, when currentTab is not a registered panel, for
        /// example before the first setTab.
        /// </summary>
        int tabIndex
        {
            get
            {
                int index = tabs.FindIndex(ii => ii.Panel == currentTab);
                return index >= 0 ? index : 0;
            }
        }

        /// <summary>
        /// Wires the button so a click switches tabs and hovering recolors it, then hides the panel
        /// at once so that only setTab can reveal it. If the verify fails, nothing is added and the
        /// index of every later tab shifts down by one.
        /// </summary>
        void addTab(XButton button, XPanel panel, ScrollRect scroll, Action onShow = null)
        {
            if (XDebug.Verify(button != null && panel != null)) {
                TabData tabData = new TabData();
                tabData.Button = button;
                tabData.Panel = panel;
                tabData.Scroll = scroll;
                tabData.OnShow = onShow;

                tabs.Add(tabData);

                button.SetClickAction(()=>{ onTabClicked(button); });
                button.SetPointerEnterAction((p)=>{ onTabPointerEnter(button); });
                button.SetPointerExitAction((p)=>{ onTabPointerExit(button); });
                
                panel.Hide(true);
            }
        }

        /// <summary>
        /// Registers a tab with no button, used for promotion; it can only be shown through setTab
        /// from code.
        /// </summary>
        void addTab(XPanel panel, Action onShow = null)
        {
            if (XDebug.Verify(panel != null)) {
                TabData tabData = new TabData();
                tabData.Button = null;
                tabData.Panel = panel;
                tabData.OnShow = onShow;

                tabs.Add(tabData);
                
                panel.Hide(true);
            }
        }

        /// <summary>
        /// Replaces any existing scroll listeners with the row-virtualization handlers, so dragging
        /// the ladder or match list rebuilds its visible rows. The tabs are then registered in the
        /// fixed order that tab indices depend on.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (XDebug.Verify(LaddersScroll != null)) {
                InputNormalizer.Normalize(LaddersScroll, 1f);
                LaddersScroll.onValueChanged.RemoveAllListeners();
                LaddersScroll.onValueChanged.AddListener(onLaddersScroll);
            }
            
            if (XDebug.Verify(ActionScroll != null)) {
                InputNormalizer.Normalize(ActionScroll, 1f);
                ActionScroll.onValueChanged.RemoveAllListeners();
                ActionScroll.onValueChanged.AddListener(onActionScroll);
            }

            addTab(OverviewButton, OverviewPanel, null);
            addTab(LaddersButton, LaddersPanel, LaddersScroll, onShowLaddersPanel);
            addTab(ActionButton, ActionPanel, ActionScroll, onShowActionPanel);
            addTab(PromotionPanel);
        }

        /// <summary>
        /// Unsubscribes from client events before the object goes away, so the controller keeps no
        /// reference to a destroyed panel.
        /// </summary>
        protected override void OnDestroy()
        {
            cleanup();
            base.OnDestroy();
        }

        /// <summary>
        /// Stores the restore params on the singleton for Show and update() to consume. An existing
        /// instance gets them before showing; a new instance only exists after the base call
        /// succeeds, so it gets them afterwards. The method returns false when that base call
        /// fails.
        /// </summary>
        public static bool InstantiateAndShow(RankedPanel prefab, Transform parent, object rankedParams, bool pushed, bool immediate = false)
        {
            if (instance != null) {
                instance.panelParams = rankedParams as RankedPanelParams;
                return InstantiateAndShow(EPanel.Ranked, prefab, parent, pushed, immediate);
            }
            else if (InstantiateAndShow(EPanel.Ranked, prefab, parent, pushed, immediate)) {
                instance.panelParams = rankedParams as RankedPanelParams;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Each subscription is removed before it is added, so showing the panel repeatedly never
        /// leaves duplicate handlers. A pending promotion wins over the saved tab.
        /// </summary>
        public override void Show(bool immediate = false, object param = null)
        {
            base.Show(immediate, param);

            ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
            ClientController.Instance.OnMatchMakingDataChanged += onMatchMakingDataChanged;

            ClientController.Instance.RankingUpdated -= onRankingUpdated;
            ClientController.Instance.RankingUpdated += onRankingUpdated;

            if (!tryInitiatePromotion()) {
                // The saved tab index is clamped to the registered tabs. For example, Tab 7 with
                // four tabs opens tab 3, and missing params open tab 0.
                int index = XMath.Clamp(panelParams != null ? panelParams.Tab : 0, 0, tabs.Count - 1);
                setTab(tabs[index], true);
            }

            // Hide the context menu
            if (XDebug.Verify(ContextMenu != null))
            {
                ContextMenu.Hide(true);
            }

            // In standalone mode the data is already local, so the panel is filled at once.
            // Online, the panel starts the match UI and requests ranked info; the refresh then
            // happens when OnReceiveSeasonData is called.
            if (ClientController.Instance.IsStandAlone)
            {
                update();
            }
            else
            {
                // The enter-queue callback is null here, so queueing stays unavailable until
                // updateOverview confirms the level and deck requirements.
                MatchPanelInstance.Init(matchType, null, onBackClicked, cancelMatch, AllowAiMatch, AllowExpandedWindow);
                MatchPanelInstance.Show(true);
                if (IsMatchmaking) {
                    onMatchMakingDataChanged(ClientController.MatchMakingEvent.StatusUpdate, matchType);
                }
                else {
                    MatchPanelInstance.ShowIntro(MatchIntro);
                }

                if (ClientController.Instance.IsLoggedIn)
                {
                    ClientController.Instance.Send(new GetRankedInfo_ClFe(0, ClientController.Instance.SeasonInfoSequenceId, DBID.Invalid));
                }
            }
        }

        /// <summary>
        /// Any ranking change may mean the player now needs a league in a new tier, so the
        /// promotion check runs again.
        /// </summary>
        void onRankingUpdated(object sender, EventArgs args) {
            tryInitiatePromotion();
        }

        /// <summary>
        /// A promotion is pending when the player has a ranking this season but its rank tier
        /// differs from the tier of its league. In that case the promotion tab opens and its
        /// coroutines start. Returns whether that happened.
        /// </summary>
        bool tryInitiatePromotion() {
            int currSeason = ClientController.Instance.CurrentSeason;
            
            bool rankingValid = Ranking.HasRanking(ClientController.Instance.Ranking, currSeason);
            RankTier rankTier = Ranking.GetRankTier(ClientController.Instance.Ranking, currSeason);
            RankTier leagueTier = Ranking.GetLeagueTier(ClientController.Instance.Ranking, currSeason);
            if (rankingValid && rankTier != leagueTier) {
                setTab(getTabData(PromotionPanel), true);
                initPromotion();
                return true;
            }
            
            return false;
        }

        public override void Hide(bool immediate = false)
        {
            cleanup();
            base.Hide(immediate);
        }
        /// <summary>
        /// Each unsubscribe checks IsInstantiated because this can run during teardown, after the
        /// client controller is already gone.
        /// </summary>
        void cleanup()
        {
            if (ClientController.IsInstantiated) {
                ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
            }

            if (ClientController.IsInstantiated) {
                ClientController.Instance.RankingUpdated -= onRankingUpdated;
            }
        }

        /// <summary>
        /// Both tabs use the same path; getAndShowLadderData picks the dropdowns that belong to
        /// currentTab.
        /// </summary>
        void onShowLaddersPanel()
        {
            getAndShowLadderData();
        }

        void onShowActionPanel()
        {
            getAndShowLadderData();
        }

        /// <summary>
        /// Returns null for a missing dropdown, an empty option list, an out-of-range value, or an
        /// option that is not a TierOption.
        /// </summary>
        TierOption getCurrentTierOption(Dropdown dropdown)
        {
            if (!XDebug.Verify(dropdown != null)) {
                return null;
            }
            if (dropdown.options == null || dropdown.options.Count == 0 || !XDebug.Verify(dropdown.value < dropdown.options.Count)) {
                return null;
            }
            TierOption tierOption = dropdown.options[dropdown.value] as TierOption;
            if (!XDebug.Verify(tierOption != null)) {
                return null;
            }

            return tierOption;
        }

        LeagueOption getCurrentLeagueOption(Dropdown dropdown)
        {
            if (!XDebug.Verify(dropdown != null)) {
                return null;
            }
            if (dropdown.options == null || dropdown.options.Count == 0 || !XDebug.Verify(dropdown.value < dropdown.options.Count)) {
                return null;
            }
            LeagueOption leagueOption = dropdown.options[dropdown.value] as LeagueOption;
            if (!XDebug.Verify(leagueOption != null)) {
                return null;
            }

            return leagueOption;
        }

        /// <summary>
        /// Acts only on the ladder or match tab, and only once both dropdowns are built. It takes
        /// the tier and league from the selected league option, stores the league as currentLeague,
        /// and records it on the selected tier option. Standalone mode redraws from local data; a
        /// logged-in client requests the league instead, and the redraw follows through
        /// OnReceiveLeagueData.
        /// </summary>
        private void getAndShowLadderData()
        {
            Dropdown tierDropdown;
            Dropdown leagueDropdown;
            if (currentTab == LaddersPanel) {
                tierDropdown = LaddersTiers;
                leagueDropdown = LaddersLeagues;
            }
            else if (currentTab == ActionPanel) {
                tierDropdown = ActionTiers;
                leagueDropdown = ActionLeagues;
            }
            else {
                return;
            }
            
            if (!initializedLeaguesDropdown || !initializedTiersDropdown) {
                return;
            }

            LeagueOption currentLeagueOption = getCurrentLeagueOption(leagueDropdown);
            if (!XDebug.Verify(currentLeagueOption != null)) {
                return;
            }
            // This local hides the currentTier field, which this method leaves unchanged.
            RankTier currentTier = currentLeagueOption.Tier;
            // The chained assignment updates both the field and the local, so later scroll
            // handlers read the same league that is requested here.
            DBID currentLeagueId = currentLeague = currentLeagueOption.LeagueId;

            TierOption tierOption = getCurrentTierOption(tierDropdown);
            if (tierOption != null) {
                tierOption.LeagueId = currentLeagueId;
            }

            if (ClientController.Instance.IsStandAlone) {
                updateLadderOrActionData();
            }
            else if (ClientController.Instance.IsLoggedIn) {
                // The league's sequence id is sent with the request alongside the season sequence
                // id, tier and league.
                uint seqId = ClientController.Instance.GetLeagueSequenceId(currentLeagueId);
                ClientController.Instance.Send(new GetRankedInfo_ClFe(0, ClientController.Instance.SeasonInfoSequenceId, seqId, currentTier, currentLeagueId));
            }
        }

        void updateLadderOrActionData()
        {
            if (currentTab == LaddersPanel) {
                updateLadderData();
            }
            else if (currentTab == ActionPanel) {
                updateActionData();
            }
        }

        /// <summary>
        /// Keyboard input is checked every frame. The deck text is refreshed at most every
        /// UpdateInterval seconds, and only while the panel is active.
        /// </summary>
        void Update() 
        {
            updateKeyboardInput();
            if (IsActive() && Time.time > nextUpdate)
            {
                updateSelectedDeck();
                nextUpdate = Time.time + UpdateInterval;
            }
        }
        
        /// <summary>
        /// Ctrl+C copies the hovered match id, formatted through the "MatchId" localization key, to
        /// the system clipboard and plays a confirmation sound.
        /// </summary>
        void updateKeyboardInput()
        {
            if (InputController.IsControlC && selectedRankedMatchEntryId != DBID.Invalid)
            {
                string copyText = Localization.GetFormatted("MatchId", selectedRankedMatchEntryId.GetHostAndIncrementor());

                XDebug.Log(copyText);
                GUIUtility.systemCopyBuffer = (copyText);

                MSound click = AudioData.Instance.UiOptionsClose;
                if (click != null)
                {
                    click.Play2D();
                }
            }
        }

        public void OnReceiveSeasonData()
        {
            update();
        }

        public void OnReceiveLeagueData()
        {
            updateLadderOrActionData();
        }

        /// <summary>
        /// Saved params take priority and are cleared after one use, so later refreshes follow the
        /// live ranking. Without params, the tier and league come from the player's ranking and
        /// scroll is set to -1, which means scroll the ladder to the player. With neither, the
        /// previous values remain. The overview is filled first, then both tier dropdowns are
        /// rebuilt, and that rebuild cascades into the league lists.
        /// </summary>
        void update()
        {
            ModalStates.Instance.Clear(ModalState.ContextMenu);
            
            if (panelParams != null) {
                currentTier = panelParams.Tier;
                currentLeague = panelParams.League;
                currentScroll = panelParams.ScrollPos;

                if (panelParams.PlayerProfilePanelParams != null) {
                    ShowPlayerProfileParams capturePlayerProfilePanelParams = panelParams.PlayerProfilePanelParams;
                    // The profile panel is reopened one frame later. This panel's current params
                    // are saved on the panel stack first, so going back from the profile returns
                    // here in the same state.
                    DoNextFrame(() => {
                        ClientController.Instance.PanelStack.SetValue(EPanel.Ranked, GetPanelParams());
                        SceneSingleton<MainMenu2>.Instance.ShowPanel(EPanel.PlayerProfileDetails, false, capturePlayerProfilePanelParams);
                    });
                }

                panelParams = null;
            }
            else if (ClientController.Instance.Ranking != null) {
                currentTier = ClientController.Instance.Ranking.GetRankTier(ClientController.Instance.CurrentSeason);
                currentLeague = ClientController.Instance.Ranking.GetLeague(ClientController.Instance.CurrentSeason);
                currentScroll = -1f;
            }

            updateOverview();
            updateLadders();
            updateAction();
		}

        /// <summary>
        /// Does nothing until season info exists. Each label is filled only if it is present and
        /// its source value is set; an open-ended season end, DateTime.MaxValue, shows the "TBD"
        /// text.
        /// </summary>
        void updateOverview()
        {
            SeasonInfo seasonInfo = ClientController.Instance.SeasonInfo;
            if (seasonInfo == null) {
                return;
            }
            
            // Name
            if (XDebug.Verify(SeasonName != null && seasonInfo.Name != null)) {
                SeasonName.text = seasonInfo.Name;
            }
            // Start
            if (XDebug.Verify(SeasonStart != null && seasonInfo.Start != DateTime.MinValue)) {
                SeasonStart.text = seasonInfo.Start.ToString(Localization.Get("SeasonDateFmt"));
            }
            // End
            if (XDebug.Verify(SeasonEnd != null && seasonInfo.End != DateTime.MinValue)) {
                SeasonEnd.text = seasonInfo.End != DateTime.MaxValue ? seasonInfo.End.ToString(Localization.Get("SeasonDateFmt")) : Localization.Get("TBD");
            }
            // Welcome
            if (XDebug.Verify(!string.IsNullOrEmpty(seasonInfo.Welcome))) {
                updateRulesText(seasonInfo.Welcome);
            }

            int season = ClientController.Instance.CurrentSeason;
            Ranking ranking = ClientController.Instance.Ranking;
            bool rankingValid = Ranking.HasRanking(ranking, season);
            // Players without a ranking this season are treated as Unranked, which keeps the tier
            // color checks below from applying.
            RankTier currentRankTier = rankingValid ? ranking.GetRankTier(season) : RankTier.Unranked;

            if (XDebug.Verify(LeagueName != null)) {
                string leagueName = Localization.Get("unassigned");
                if (rankingValid) {
                    leagueName = ranking.GetLeagueName(ClientController.Instance.SeasonInfo, season);
                    // Tier colors are applied only for real tiers, strictly between Unranked and
                    // Unspecified; otherwise the label keeps whatever color it already had.
                    if (currentRankTier > RankTier.Unranked && currentRankTier < RankTier.Unspecified) {
                        LeagueName.color = Ranking.GetRankColor(currentRankTier);
                    }
                }
                LeagueName.text = leagueName;
            }

            if (XDebug.Verify(Rank != null))
            {
                Rank.text = rankingValid ? ranking.GetRankCode(season) : Localization.Get("unranked");
                if (currentRankTier > RankTier.Unranked && currentRankTier < RankTier.Unspecified) {
                    Rank.color = Ranking.GetRankColor(currentRankTier);
                }
            }

            if (XDebug.Verify(RankPoints != null))
            {
                RankPoints.text = Ranking.GetRankPointsShort(ranking, season);
                if (currentRankTier > RankTier.Unranked && currentRankTier < RankTier.Unspecified) {
                    RankPoints.color = Ranking.GetRankColor(currentRankTier);
                }
            }

            if (XDebug.Verify(Record != null))
            {
                Record.text = Ranking.GetRecordText(ranking, season);
                if (currentRankTier > RankTier.Unranked && currentRankTier < RankTier.Unspecified) {
                    Record.color = Ranking.GetRankColor(currentRankTier);
                }
            }

            // The queue checks are skipped while promotion is running. Queueing needs player level
            // 5 or more and a usable equipped deck, and the level message wins when both fail. For
            // example, a level-3 player with a valid deck sees the Ranked_InvalidLevel message and
            // gets no enter-queue callback.
            if (currentTab != PromotionPanel) {
                bool hasValidLevel = ClientController.Instance.PlayerLevel >= 5;
                bool hasValidDeck = ClientController.Instance.IsEquippedDeckUsable;
                
                if (!hasValidLevel || !hasValidDeck) {
                    if (XDebug.Verify(ErrorText != null)) {
                        if (!hasValidLevel) {
                            ErrorText.gameObject.SetActive(true);
                            ErrorText.text = Localization.GetFormatted("Ranked_InvalidLevel", 5);
                        }
                        else if (!hasValidDeck) {
                            ErrorText.gameObject.SetActive(true);
                            ErrorText.text = Localization.Get("Ranked_InvalidDeck");
                        }
                        else {
                            ErrorText.gameObject.SetActive(false);
                        }
                    }

                    MatchPanelInstance.Init(matchType, null, onBackClicked, cancelMatch, AllowAiMatch, AllowExpandedWindow);
                    MatchPanelInstance.ShowIntro(MatchIntro);
                }
                else {
                    if (XDebug.Verify(ErrorText != null)) {
                        ErrorText.gameObject.SetActive(false);
                    }

                    // Both requirements pass, so the queue callback is supplied. If a ranked queue
                    // is already running, its current status is replayed instead of the intro.
                    MatchPanelInstance.Init(matchType, clickEnterQueue, onBackClicked, cancelMatch, AllowAiMatch, AllowExpandedWindow);
                    if (IsMatchmaking) {
                        onMatchMakingDataChanged(ClientController.MatchMakingEvent.StatusUpdate, matchType);
                    }
                    else {
                        MatchPanelInstance.ShowIntro(MatchIntro);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the season welcome text from a localized format string. The rewards preview is
        /// computed twice, first with true and then with false, and each result is colored by
        /// whether the player is still eligible. The format arguments are positional: {0}–{2} are
        /// score, ro and color for the first preview, {3}–{5} the same for the second, {6}/{7} its
        /// star and card texts, and {8}/{9} those of the second.
        /// </summary>
        void updateRulesText(string formatStr)
        {
            if (XDebug.Verify(SeasonWelcome != null && formatStr != null)) {
                GameSettings gameSettings = MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings.GameSettings;
                GameDatabase.UIData uiData = GameDatabase.UiData;

                // win text
                int ro1, score;
                bool eligible1;
                int stars, cards;
                BaseGameMode.GetRewardsPreview(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, MatchType.Ranked,
                    ClientController.Instance.PlayerData, true, out ro1, out eligible1, out score, out stars, out cards);
                Color32 winColor = eligible1 ? uiData.UiCostHighlightColor : uiData.UiCostLowlightColor;
                // Star text is empty when no stars are offered. Card text appears for any count of
                // zero or more, so a negative count hides it.
                string starText = stars > 0 ? Localization.GetFormatted("RulesEmblem18", stars) : "";
                string cardText = cards >= 0 ? Localization.GetFormatted("RulesSingleCard18", cards, gameSettings.DailyWinRewards) : "";

                // draw text
                int ro2, score2;
                bool eligible2;
                int stars2, cards2;
                BaseGameMode.GetRewardsPreview(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, MatchType.Ranked,
                    ClientController.Instance.PlayerData, false, out ro2, out eligible2, out score2, out stars2, out cards2);
                Color32 tieColor = eligible2 ? uiData.UiCostHighlightColor : uiData.UiCostLowlightColor;
                string starText2 = stars2 > 0 ? Localization.GetFormatted("RulesEmblem18", stars2) : "";
                string cardText2 = cards2 >= 0 ? Localization.GetFormatted("RulesSingleCard18", cards2, gameSettings.DailyWinRewards) : "";

                SeasonWelcome.text = Localization.Format(formatStr, score, ro1, winColor.ToHtmlColorString(), score2, ro2, tieColor.ToHtmlColorString(), starText, cardText, starText2, cardText2);
            }
        }

        /// <summary>
        /// Sorts tiers in ascending enum order. Both arguments must be TierOptions, because the
        /// casts are not null-checked.
        /// </summary>
        int compareTierOption(Dropdown.OptionData a, Dropdown.OptionData b)
        {
            TierOption ao = a as TierOption;
            TierOption bo = b as TierOption;

            return ao.Tier < bo.Tier ? -1 : (ao.Tier > bo.Tier ? 1 : 0);
        }

        /// <summary>
        /// Rebuilds the tier dropdown from the season's tiers, sorted, and replaces its listener.
        /// Setting dropdown.value to the index it already has would not raise onValueChanged, so in
        /// that case the handler is called directly; otherwise the new value raises it. An invalid
        /// currentTier falls back to the first tier. The handler runs before
        /// initializedTiersDropdown is set, so on the very first build the data request at the end
        /// of that cascade is skipped; showing the ladder or match tab requests it later.
        /// </summary>
        void initializeTiersDropdown(SeasonInfo seasonInfo, Dropdown dropdown, UnityAction<int> onValueChange)
        {
            if (XDebug.Verify(dropdown != null && seasonInfo.Tiers != null && seasonInfo.Tiers.Count > 0)) {
                // Options
                List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
                foreach (var tier in seasonInfo.Tiers) {
                    options.Add(new TierOption(tier.Key));
                }
                options.Sort(compareTierOption);

                if (XDebug.Verify(options != null && options.Count > 0)) {
                    // Reset tier options
                    dropdown.ClearOptions();
                    dropdown.AddOptions(options);
                    dropdown.onValueChanged.RemoveAllListeners();
                    dropdown.onValueChanged.AddListener(onValueChange);

                    // Update Tier
                    if (currentTier <= RankTier.Unranked || currentTier >= RankTier.Unspecified) {
                        currentTier = (options[0] as TierOption).Tier;
                        onValueChange(0);
                    }
                    else {
                        int tierIndex = options.FindIndex(ii => (ii as TierOption).Tier == currentTier);
                        if (tierIndex == dropdown.value) {
                            onValueChange(tierIndex);
                        }
                        else {
                            dropdown.value = tierIndex;
                        }
                    }
                }

                initializedTiersDropdown = true;
            }
        }

        /// <summary>
        /// Puts the remembered league first and orders the rest by display name. For example, names
        /// Zeta, Alpha and Mu with Zeta remembered sort as Zeta, Alpha, Mu.
        /// </summary>
        int compareLeagueOption(Dropdown.OptionData a, Dropdown.OptionData b, DBID current)
        {
            LeagueOption ao = a as LeagueOption;
            LeagueOption bo = b as LeagueOption;

            if (ao.LeagueId == current) {
                return -1;
            }
            if (bo.LeagueId == current) {
                return 1;
            }

            return String.Compare(ao.text, bo.text);
        }

        /// <summary>
        /// Rebuilds the league dropdown for the tier selected in tiersDropdown, with that tier's
        /// remembered league listed first. It then selects currentLeague if one is set, or index 0
        /// if not. As with tiers, an unchanged value is handled by calling the handler directly,
        /// because onValueChanged would not fire.
        /// </summary>
        void initializeLeaguesDropdown(SeasonInfo seasonInfo, Dropdown tiersDropdown, Dropdown dropdown, UnityAction<int> onValueChange)
        {
            TierOption currentTierOption = getCurrentTierOption(tiersDropdown);
            if (!XDebug.Verify(currentTierOption != null)) {
                return;
            }
            RankTier currentTier = currentTierOption.Tier;
            DBID currentLeagueId = currentTierOption.LeagueId;

            SeasonInfo.TierInfo tierInfo = seasonInfo.GetTier(currentTier);
            if (!XDebug.Verify(tierInfo != null && tierInfo.Leagues != null && tierInfo.Leagues.Count > 0)) {
                return;
            }

            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            foreach (var league in tierInfo.Leagues)
            {
                options.Add(new LeagueOption(seasonInfo, currentTier, league.Key, league.Value.Name));
            }
            options.Sort((a,b)=> compareLeagueOption(a, b, currentLeagueId));


            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.onValueChanged.RemoveAllListeners();
            dropdown.onValueChanged.AddListener(onValueChange);

            int leagueIndex = 0;
            if (currentLeague != DBID.Invalid) {
                leagueIndex = options.FindIndex(a=> (a as LeagueOption).LeagueId == currentLeague);
            }
            if (dropdown.value == leagueIndex) {
                onValueChange(leagueIndex);
            }
            else {
                dropdown.value = leagueIndex;
            }

            initializedLeaguesDropdown = true;
        }

        /// <summary>
        /// Needs season info. The ladder's tier list drives its league list through
        /// changeLadderTier.
        /// </summary>
        void updateLadders()
        {
            SeasonInfo seasonInfo = ClientController.Instance.SeasonInfo;
            if (seasonInfo == null) {
                return;
            }

            initializeTiersDropdown(seasonInfo, LaddersTiers, changeLadderTier);
        }

        /// <summary>
        /// A viewport height of zero or less means there is no laid-out area to fill yet, so
        /// nothing is done. The content is sized for the whole ladder. A pending saved scroll is
        /// applied once; otherwise the view jumps to the player's row. The explicit onLaddersScroll
        /// call fills the rows even when the scroll position did not change.
        /// </summary>
        void updateLadderData()
        {            
            if (!XDebug.Verify(LaddersScroll != null && LadderEntryPrefab != null)) {
                return;
            }
            if (LaddersScroll.viewport.rect.height <= 0) {
                return;
            }
            if (currentTab != LaddersPanel) {
                return;
            }
            if (currentTier <= RankTier.Unranked || currentTier >= RankTier.Unspecified) {
                return;
            }
            if (currentLeague == DBID.Invalid) {
                return;
            }

            LeagueInfo leagueInfo = ClientController.Instance.GetLeagueData(currentLeague);

            int leagueCount = leagueInfo == null || leagueInfo.Ladder == null ? 0 : leagueInfo.Ladder.Count;
            LaddersScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, leagueCount * LadderEntrySpacing);

            if (currentScroll >= 0.0f) {
                LaddersScroll.verticalNormalizedPosition = currentScroll;
                currentScroll = -1.0f;
            }
            else {
                scrollLadderToMe(leagueInfo);
            }
            onLaddersScroll(Vector2.zero);
        }

        /// <summary>
        /// Normalized position 1 is the top of the list. For example, index 25 in a 100-player
        /// ladder gives 1 - 25/100 = 0.75. If the player is not on the ladder, the position is left
        /// as it is.
        /// </summary>
        void scrollLadderToMe(LeagueInfo league)
        {
            if (league == null || league.Ladder == null) {
                return;
            }

            LeagueInfo.LadderEntry myEntry = league.FindLadderEntry(ClientController.Instance.AccountId);
            if (myEntry == null) {
                return;
            }

            int myRank = league.Ladder.IndexOf(myEntry);
            if (myRank < 0) {
                myRank = 0;
            }

            if (XDebug.Verify(LaddersScroll != null)) {
                LaddersScroll.verticalNormalizedPosition = 1.0f - (float)myRank / (float)league.Ladder.Count;
            }
        }

        /// <summary>
        /// Places a row at the given vertical offset inside the content, with x fixed to 0.
        /// </summary>
        static void setAnchoredPosition(Transform transform, float y)
        {
            RectTransform rt = transform.GetComponent<RectTransform>();
            if (XDebug.Verify(rt != null)) {
                rt.anchoredPosition = new Vector2(0f, y);
            }
        }

        /// <summary>
        /// Creates or updates only the rows near the viewport. With spacing 25, content offset 260
        /// and viewport height 300, the visible span is 260–560, which gives begin = 10 - 1 = 9 and
        /// end = min(count - 1, 22 + 2 = 24), so rows 9 to 24 are drawn. Pooled rows are reused in
        /// order and new ones are instantiated only when the pool runs out. An empty or unloaded
        /// ladder makes end -1, so no rows are drawn.
        /// </summary>
        void onLaddersScroll(Vector2 value)
        {
            if (!XDebug.Verify(LaddersScroll != null && LadderEntryPrefab != null)) {
                return;
            }
            if (LaddersScroll.viewport.rect.height <= 0) {
                return;
            }
            if (currentTab != LaddersPanel) {
                return;
            }
            if (currentTier <= RankTier.Unranked || currentTier >= RankTier.Unspecified) {
                return;
            }
            if (currentLeague == DBID.Invalid) {
                return;
            }

            LeagueInfo leagueInfo = ClientController.Instance.GetLeagueData(currentLeague);

            int leagueCount = leagueInfo == null || leagueInfo.Ladder == null ? 0 : leagueInfo.Ladder.Count;
            RankTier leagueTier = leagueInfo == null ? currentTier : leagueInfo.Tier;

            float top = LaddersScroll.content.anchoredPosition.y;
            float bottom = top + LaddersScroll.viewport.rect.height;

            int begin = XMath.Max(0, (int)(top / LadderEntrySpacing) - 1);
            int end = XMath.Min(leagueCount - 1, (int)(bottom / LadderEntrySpacing) + 2);

            int entryIdx = 0;
            for (; begin <= end; ++begin) {
                if (entryIdx < ladderEntries.Count) {
                    RankedLadderEntry entry = ladderEntries[entryIdx];
                    entry.gameObject.SetActive(true);
                    entry.SetData(this, begin, leagueTier, leagueInfo.Ladder[begin]);
                    setAnchoredPosition(entry.transform, -begin * LadderEntrySpacing);
                    ++entryIdx;
                }
                else {
                    RankedLadderEntry newEntry = Instantiate(LadderEntryPrefab, LaddersScroll.content);
                    newEntry.SetData(this, begin, leagueTier, leagueInfo.Ladder[begin]);
                    setAnchoredPosition(newEntry.transform, -begin * LadderEntrySpacing);
                    ladderEntries.Add(newEntry);
                    newEntry.gameObject.SetActive(true);
                    ++entryIdx;
                }
            }

            // Any pooled rows beyond the visible range are deactivated rather than destroyed.
            for (int end2 = ladderEntries.Count; entryIdx < end2; ++entryIdx) {
                ladderEntries[entryIdx].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same flow as updateLadderData, except that with no saved scroll the match list always
        /// starts at the top.
        /// </summary>
        void updateActionData()
        {
            if (!XDebug.Verify(ActionScroll != null && MatchEntryPrefab != null)) {
                return;
            }
            if (ActionScroll.viewport.rect.height <= 0) {
                return;
            }
            if (currentTab != ActionPanel) {
                return;
            }
            if (currentTier <= RankTier.Unranked || currentTier >= RankTier.Unspecified) {
                return;
            }
            if (currentLeague == DBID.Invalid) {
                return;
            }

            LeagueInfo leagueInfo = ClientController.Instance.GetLeagueData(currentLeague);

            int playCount = leagueInfo == null || leagueInfo.Matches == null ? 0 : leagueInfo.Matches.Count;
            ActionScroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, playCount * ActionEntrySpacing);

            if (currentScroll >= 0.0f) {
                ActionScroll.verticalNormalizedPosition = currentScroll;
                currentScroll = -1.0f;
            }
            else {
                // set scroll 
                ActionScroll.verticalNormalizedPosition = 1.0f;
                currentScroll = -1.0f;
            }
            onActionScroll(Vector2.zero);
        }

        /// <summary>
        /// Finds the most recent match, by Time, that includes the player, and scrolls to it. For
        /// example, if the player's matches are at indexes 2 and 7 and index 7 is later, 20 matches
        /// give a position of 1 - 7/20 = 0.65. With no such match, the list stays at the top.
        /// </summary>
        void scrollActionToMe(LeagueInfo league)
        {
            if (league == null || league.Matches == null) {
                return;
            }

            int lastIndex = -1;
            for (int ii = 0; ii < league.Matches.Count; ++ii)
            {
                RnkMatchEntry match = league.Matches[ii];

                for (int jj = 0; jj < match.Players.Length; ++jj)
                {
                    if (match.Players[jj].Id == ClientController.Instance.AccountId) {
                        if (lastIndex == -1 || match.Time > league.Matches[lastIndex].Time) {
                            lastIndex = ii;
                            break;
                        }
                    }
                }
            }

            if (lastIndex < 0) {
                lastIndex = 0;
            }

            // Scrolling down is relative to the top
            if (XDebug.Verify(ActionScroll != null)) {
                ActionScroll.verticalNormalizedPosition = 1.0f - (float)lastIndex / (float)league.Matches.Count;
            }
        }

        /// <summary>
        /// Draws the match rows with the same windowing and pooling as onLaddersScroll, padding the
        /// visible range by one row above and two below.
        /// </summary>
        void onActionScroll(Vector2 value)
        {
            if (!XDebug.Verify(ActionScroll != null && MatchEntryPrefab != null)) {
                return;
            }
            if (ActionScroll.viewport.rect.height <= 0) {
                return;
            }
            if (currentTab != ActionPanel) {
                return;
            }
            if (currentTier <= RankTier.Unranked || currentTier >= RankTier.Unspecified) {
                return;
            }
            if (currentLeague == DBID.Invalid) {
                return;
            }

            LeagueInfo leagueInfo = ClientController.Instance.GetLeagueData(currentLeague);

            RankTier leagueTier = leagueInfo == null ? currentTier : leagueInfo.Tier;
            int matchCount = leagueInfo == null || leagueInfo.Matches == null ? 0 : leagueInfo.Matches.Count;
            float top = ActionScroll.content.anchoredPosition.y;
            float bottom = top + ActionScroll.viewport.rect.height;

            int start = XMath.Max(0, (int)(top / ActionEntrySpacing) - 1);
            int end = XMath.Min(matchCount - 1, (int)(bottom / ActionEntrySpacing) + 2);

            int i = 0;
            for (; start <= end; ++start) {
                if (i < matchEntries.Count) {
                    RankedMatchEntry entry = matchEntries[i];
                    entry.gameObject.SetActive(true);
                    entry.SetData(this, start, leagueTier, leagueInfo.Matches[start]);
                    setAnchoredPosition(entry.transform, -start * ActionEntrySpacing);
                    ++i;
                }
                else {
                    RankedMatchEntry newEntry = Instantiate(MatchEntryPrefab, ActionScroll.content);
                    newEntry.SetData(this, start, leagueTier, leagueInfo.Matches[start]);
                    setAnchoredPosition(newEntry.transform, -start * ActionEntrySpacing);
                    matchEntries.Add(newEntry);
                    newEntry.gameObject.SetActive(true);
                    ++i;
                }
            }

            for (; i < matchEntries.Count; ++i) {
                matchEntries[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Remembers the hovered match for Ctrl+C. The exit handler clears it only if it still
        /// refers to that row, so entering a new row before the old row's exit event arrives keeps
        /// the new selection.
        /// </summary>
        public void OnPointerEnter(RankedMatchEntry rankedMatchEntry, PointerEventData eventData)
        {
            selectedRankedMatchEntryId = rankedMatchEntry.GameId;
        }

        public void OnPointerExit(RankedMatchEntry rankedMatchEntry, PointerEventData eventData)
        {
            if (selectedRankedMatchEntryId == rankedMatchEntry.GameId)
            {
                selectedRankedMatchEntryId = DBID.Invalid;
            }
        }

        /// <summary>
        /// The selection is read back through getCurrentTierOption. A real tier becomes currentTier
        /// and tints both captions; then the league list is rebuilt, which leads on to a data
        /// request.
        /// </summary>
        void changeTierDropdown(int arg, Dropdown tierDropdown, Dropdown leagueDropdown, UnityAction<int> onChange)
        {
            SeasonInfo seasonInfo = ClientController.Instance.SeasonInfo;
            if (seasonInfo == null) {
                return;
            }
            
            TierOption currentTierOption = getCurrentTierOption(tierDropdown);
            if (currentTierOption != null && currentTierOption.Tier > RankTier.Unranked && currentTierOption.Tier < RankTier.Unspecified) {
                currentTier = currentTierOption.Tier;
                tierDropdown.captionText.color = Ranking.GetRankColor(currentTier);
                leagueDropdown.captionText.color = Ranking.GetRankColor(currentTier);
            }

            initializeLeaguesDropdown(seasonInfo, tierDropdown, leagueDropdown, onChange);
        }

        private void changeLadderTier(int arg)
        {
            changeTierDropdown(arg, LaddersTiers, LaddersLeagues, changeLadderLeague);
        }

        private void changeActionTier(int arg)
        {
            changeTierDropdown(arg, ActionTiers, ActionLeagues, changeActionLeague);
        }

        private void changeLadderLeague(int arg)
        {
            getAndShowLadderData();
        }

        private void updateAction()
        {
            SeasonInfo seasonInfo = ClientController.Instance.SeasonInfo;
            if (seasonInfo == null) {
                return;
            }

            initializeTiersDropdown(seasonInfo, ActionTiers, changeActionTier);
        }

        private void changeActionLeague(int arg)
        {
            getAndShowLadderData();
        }

        /// <summary>
        /// The handler is registered under the token before the request is sent, so the reply
        /// always finds it.
        /// </summary>
        void sendJoinLeague()
        {
            ulong token = ClientController.Instance.GetResponseToken();
            ClientController.Instance.RegisterMessageHandler(this, token, (NetMessage r, ResponseTable.CallbackContext i)=> { handleJoinLeagueResponse(token, r); });
            ClientController.Instance.Send(new JoinLeague_ClFe(token));
        }
        
        /// <summary>
        /// A reply that assigns a league refreshes the whole panel. A reply without one, while the
        /// promotion tab is still open, registers the same handler again so a later reply for this
        /// token is still handled. Any other message type marks the promotion as failed and drops
        /// the handler.
        /// </summary>
        void handleJoinLeagueResponse(ulong token, NetMessage untypedResponse)
        {
            XDebug.Log("Received join league response:{0}", untypedResponse);

            switch (untypedResponse.EMessage) {
                case EMessage.JoinRanked:
                    JoinLeague_FeCl response = untypedResponse as JoinLeague_FeCl;
                    if (XDebug.Verify(response != null)) {
                        if (response.League != DBID.Invalid) {
                            update();
                        }
                        else if (currentTab == PromotionPanel) {
                            ClientController.Instance.RegisterMessageHandler(this, token, (NetMessage r, ResponseTable.CallbackContext i) => { handleJoinLeagueResponse(token, r); });
                        }
                    }
                    break;
                default:
                    XDebug.Verify(false, "Unexpected response");
                    PromotionStatusText.Text = Localization.Get("Failed!");
                    ClientController.Instance.UnregisterMessageHandler(token);
                    break;
            }
        }
        
        /// <summary>
        /// Shows the new tier's name and starts the dot animation and the join sequence, each
        /// through its own coroutine handle.
        /// </summary>
        void initPromotion()
        {
            if (XDebug.Verify(PromotionText != null)) {
                RankTier rankTier = Ranking.GetRankTier(ClientController.Instance.Ranking, ClientController.Instance.CurrentSeason);
                PromotionText.Text = Localization.GetFormatted("PromotionText", Ranking.GetTierName(rankTier));
            }

            if (XDebug.Verify(PromotionStatusText != null)) {
                MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref promotionTextUpdate, updatePromotionText());
                MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref promotionMessageUpdate, updatePromotionMessages());
            }
        }
        
        /// <summary>
        /// True when the string ends in three dots; strings shorter than three characters return
        /// false.
        /// </summary>
        bool endsWithEllipses(string str)
        {
            return str.Length >= 3 && String.Compare(str, str.Length - 3, "...", 0, 3) == 0;
        }
        
        /// <summary>
        /// Replaces the last two characters with 0–2 dots plus padding spaces, so the length never
        /// changes. From "Looking...", successive calls give "Looking.. ", "Looking..." and then
        /// "Looking.  ", because the text is always rebuilt from lookingText.
        /// </summary>
        string replaceDots(string str)
        {
            dotCount = (dotCount + 1) % 3;
            return str.Substring(0, str.Length - 2) + "..".Substring(0, dotCount) + "  ".Substring(0, 2 - dotCount);
        }

        /// <summary>
        /// Runs only while the promotion tab is current, so switching tabs ends it, and the handle
        /// is cleared once it stops.
        /// </summary>
        IEnumerator updatePromotionText()
        {
            while (currentTab == PromotionPanel) {
                if (lookingText != null && endsWithEllipses(lookingText)) {
                    PromotionStatusText.Text = replaceDots(lookingText);
                }
                yield return new WaitForSeconds(UpdateInterval);
            }

            promotionTextUpdate = null;
        }

        /// <summary>
        /// A false result clears the deck text by passing null.
        /// </summary>
        private void updateSelectedDeck()
        {
            string str;
            if (MatchPanel.GetSelectedDeckText(IsMatchmaking, out str))
            {
                MatchPanelInstance.SetSelectedDeckText(str);
            }
            else
            {
                MatchPanelInstance.SetSelectedDeckText(null);
            }
        }

        /// <summary>
        /// The reverse of the promotion test: the ranking exists and the league tier has caught up
        /// with the rank tier.
        /// </summary>
        bool hasValidLeague() {
            int season = ClientController.Instance.CurrentSeason;
            Ranking rankingInfo = ClientController.Instance.Ranking;
            bool hasRanking = Ranking.HasRanking(rankingInfo, season);
            RankTier rankTier = Ranking.GetRankTier(rankingInfo, season);
            RankTier leagueTier = Ranking.GetLeagueTier(rankingInfo, season);
            
            return hasRanking && rankTier == leagueTier;
        }

        /// <summary>
        /// A timed sequence. It shows the looking text, waits 1 s, sends the join request, waits 1
        /// s, then polls every UpdateInterval until the league matches the rank tier. It then names
        /// the league, waits 1 s, shows the joined text, waits 0.5 s, refreshes, and returns to the
        /// overview. That tab switch also ends updatePromotionText.
        /// </summary>
        IEnumerator updatePromotionMessages()
        {
            PromotionStatusText.Text = lookingText = Localization.Get("PromotionLooking");

            yield return new WaitForSeconds(1.0f);

            sendJoinLeague();

            yield return new WaitForSeconds(1.0f);
            while (!hasValidLeague()) {
                yield return new WaitForSeconds(UpdateInterval);
            }

            PromotionStatusText.Text = lookingText = Localization.GetFormatted("PromotionJoining", ClientController.Instance.Ranking.GetLeagueName(ClientController.Instance.SeasonInfo, ClientController.Instance.CurrentSeason));
            yield return new WaitForSeconds(1.0f);
            PromotionStatusText.Text = lookingText = Localization.Get("PromotionJoined");

            yield return new WaitForSeconds(0.5f);

            update();
            setTab(getTabData(OverviewPanel), true);

            promotionMessageUpdate = null;
        }

        void onBackClicked()
        {
            ModalStates.Instance.Clear(ModalState.MainMenuLoadInPanel, instance);
        }
        
        /// <summary>
        /// Queueing starts only if the panel is active and the coin-limit warning lets the player
        /// continue. A fresh token is registered before joining, so the first queue reply reaches
        /// matchResponseFromServer.
        /// </summary>
        void clickEnterQueue()
        {
            if (IsActive()) {
                ShowCoinLimitWarningIfNeeded(MatchType.Ranked, SceneSingleton<MainMenu2>.Instance.LoadInPanelParent,
                    (continueAnyway) => {
                        if (continueAnyway) {
                            matchToken = ClientController.Instance.GetResponseToken();
                            ClientController.Instance.RegisterMessageHandler(this, matchToken, (NetMessage u, ResponseTable.CallbackContext i) => { matchResponseFromServer(u, i); });
                            ClientController.Instance.JoinMatchmakingQueue(MatchType.Ranked, matchToken, null, DBID.Invalid);
                        }
                    });
            }
        }

        /// <summary>
        /// Previews the rewards with true and with false and passes the larger ro value to the coin
        /// warning. For example, 30 and 10 check against 30.
        /// </summary>
        public static void ShowCoinLimitWarningIfNeeded(MatchType matchType, Transform parent, Action<bool> callback) {
            int ro1, score;
            bool eligible1;
            int stars, cards;
            BaseGameMode.GetRewardsPreview(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, matchType,
                ClientController.Instance.PlayerData, true, out ro1, out eligible1, out score, out stars, out cards);

            int ro2, score2;
            bool eligible2;
            int stars2, cards2;
            BaseGameMode.GetRewardsPreview(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, matchType,
                ClientController.Instance.PlayerData, false, out ro2, out eligible2, out score2, out stars2, out cards2);
            
            CoinLimitWarning.ShowIfNeeded(Mathf.Max(ro1, ro2), parent, callback);
        }

        /// <summary>
        /// Adds the handler back under the current token after each reply so later queue updates
        /// keep arriving; once matchToken is 0 nothing is registered.
        /// </summary>
        void reregisterMatchHandler()
        {
            if (matchToken != 0)
            {
                ClientController.Instance.RegisterMessageHandler(this, matchToken, (NetMessage u, ResponseTable.CallbackContext i) => { matchResponseFromServer(u, i); });
            }
        }

        /// <summary>
        /// Leaves the queue only if a ranked queue is active, then drops the handler and resets the
        /// token to 0.
        /// </summary>
        void cancelMatch()
        {
            if (IsMatchmaking) {
                ClientController.Instance.CancelMatchQueue();
            }

            if (matchToken != 0) {
                ClientController.Instance.UnregisterMessageHandler(matchToken);
                matchToken = 0;
            }
        }

        /// <summary>
        /// Events for other match types are ignored. The deck text is refreshed before MatchPanel
        /// receives the event.
        /// </summary>
        void onMatchMakingDataChanged(ClientController.MatchMakingEvent matchMakingEvent, MatchType eventMatchType)
        {
            if (eventMatchType != matchType) return;

            string str;
            if (MatchPanel.GetSelectedDeckText(IsMatchmaking, out str))
            {
                MatchPanelInstance.SetSelectedDeckText(str);
            }
            else
            {
                MatchPanelInstance.SetSelectedDeckText(null);
            }

            MatchPanelInstance.OnMatchMakingDataChanged(matchMakingEvent, IsMatchmaking);
        }

        /// <summary>
        /// A JoinRanked reply shows any status text with a Cancel action, refreshes the panel if a
        /// league was assigned, and re-registers for the next reply. An Error cancels the queue.
        /// Other message types are ignored and the handler is not re-added.
        /// </summary>
        void matchResponseFromServer(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
        {
            switch (untypedResponse.EMessage)
            {
                case EMessage.JoinRanked:
                    if (XDebug.Verify(MatchPanelInstance != null)) {
                        JoinLeague_FeCl response = untypedResponse as JoinLeague_FeCl;
                        if (XDebug.Verify(response != null)) {
                            if (response.Status != null) {
                                MatchPanelInstance.SetMessageText(response.Status, 0.5f, false, false, "Cancel", cancelMatch);
                            }

                            if (response.League != DBID.Invalid) {
                                update();
                            }
                        }

                        reregisterMatchHandler();
                    }
                    break;
                case EMessage.Error:
                    cancelMatch();
                    break;
            }
        }
        
        /// <summary>
        /// A tab without a button is skipped. Only the first Image and the first Text found under
        /// the button are recolored.
        /// </summary>
        void setTabButtonColors(XButton button, Color imageColor, Color textColor)
        {
            if (button == null) {
                return;
            }
            Image image = button.transform.GetComponentInChildren<Image>();
            if (XDebug.Verify(image != null)) {
                image.color = imageColor;
            }
            Text text = button.transform.GetComponentInChildren<Text>();
            if (XDebug.Verify(text != null)) {
                text.color = textColor;
            }
        }

        void onTabPointerEnter(XButton button)
        {
            setTabButtonColors(button, SelectedTabColor, SelectedTabTextColor);
        }

        /// <summary>
        /// On pointer exit the button returns to the enabled colors if it belongs to the current
        /// tab, and to the disabled colors otherwise.
        /// </summary>
        void onTabPointerExit(XButton button)
        {
            TabData tab = getTabData(button);
            bool selected = tab != null && tab.Panel == currentTab;
                
            Color tabColor = selected ? EnabledTabColor : DisabledTabColor;
            Color textColor = selected ? EnabledTabTextColor : DisabledTabTextColor;
            setTabButtonColors(button, tabColor, textColor);
        }

        /// <summary>
        /// OnShow runs only when the panel goes from hidden to shown, so clicking the tab that is
        /// already visible does not request the data again.
        /// </summary>
        void showTab(TabData tabData, bool immediate)
        {
            // set button color
            setTabButtonColors(tabData.Button, EnabledTabColor, EnabledTabTextColor);

            // show tab
            if (tabData.Panel && !tabData.Panel.IsActive()) {
                tabData.Panel.Show(immediate);

                if (tabData.OnShow != null) {
                    tabData.OnShow();
                }
            }
        }

        void hideTab(TabData tabData, bool immediate)
        {
            // set button color
            setTabButtonColors(tabData.Button, DisabledTabColor, DisabledTabTextColor);

            // hide tab
            if (tabData.Panel.IsActive()) {
                tabData.Panel.Hide(immediate);
            }
        }

        /// <summary>
        /// Exactly the matching tab is shown and all the others are hidden. currentTab is set
        /// before showTab, because OnShow reads currentTab to choose the dropdowns. A null tab
        /// hides every tab and leaves currentTab unchanged.
        /// </summary>
        void setTab(TabData tab, bool immediate)
        {
            foreach (TabData cur in tabs)
            {
                if (cur == tab) {
                    currentTab = cur.Panel;
                    showTab(cur, immediate);
                }
                else {
                    hideTab(cur, immediate);
                }
            }
        }

        void onTabClicked(XButton button, bool immediate = false)
        {
            TabData tabData = getTabData(button);
            if (tabData != null) {
                setTab(tabData, immediate);
            }
        }

        /// <summary>
        /// Turns a UTC time into a localized age using 365-day years and 30-day months. For
        /// example, 800 days gives 800/365 = 2 years, 400 days gives the single-year text, and 75
        /// days gives 2 months. DateTime.MinValue returns null, or the localized current key if one
        /// is given. Anything under two minutes, including future times, gives the single-minute
        /// text.
        /// </summary>
        internal static string getAgeString(DateTime last, string current = null)
        {
            if (last == DateTime.MinValue) {
                return current == null ? null : Localization.Get(current);
            }
            
            TimeSpan delta = DateTime.UtcNow - last;
            if (delta.TotalDays >= 2 * 365) {
                int years = (int)delta.TotalDays / 365;
                return Localization.GetFormatted("ageinyears", years);
            }
            if (delta.TotalDays >= 1 * 365) {
                return Localization.Get("ageinyear");
            }
            if (delta.TotalDays >= 2 * 30) {
                int months = (int)delta.TotalDays / 30;
                return Localization.GetFormatted("ageinmonths", months);
            }
            if (delta.TotalDays >= 1 * 30) {
                return Localization.Get("ageinmonth");
            }
            if (delta.TotalDays >= 2) {
                int days = (int)delta.TotalDays;
                return Localization.GetFormatted("ageindays", days);
            }
            if (delta.TotalDays >= 1) {
                return Localization.Get("ageinday");
            }
            if (delta.TotalHours >= 2) {
                int hours = (int)delta.TotalHours;
                return Localization.GetFormatted("ageinhours", hours);
            }
            if (delta.TotalHours >= 1) {
                return Localization.Get("ageinhour");
            }
            if (delta.TotalMinutes >= 2) {
                int minutes = XMath.Max(1, (int)delta.TotalMinutes);
                return Localization.GetFormatted("ageinminutes", minutes);
            }
            return Localization.Get("ageinminute");
        }
        
        /// <summary>
        /// Builds the player context menu. Each entry holds a localization key, an action and an
        /// enabled flag, and entries are added in display order. Watch needs a game id, Profile is
        /// always offered, and the social entries need another player who is not a mob while social
        /// data exists. Follow is hidden once the player is blocked.
        /// </summary>
        public void OnClickPlayer(PlayerEntryContext playerEntry, RectTransform clickedTransform, PointerEventData data) {
            if (!XDebug.Verify(playerEntry != null && clickedTransform != null && ContextMenu != null)) {
                return;
            }

            DBID accountId = playerEntry.Id;
            bool replayAvailable = playerEntry.GameId != DBID.Invalid;
            bool profileAvailable = true;
            
            bool socialAvailable = accountId != ClientController.Instance.AccountId && !playerEntry.IsMob && ClientController.Instance.Social != null;
            bool canChallenge = socialAvailable && ClientSocialManager.Instance.CanChallenge(accountId);

            // block / unblock
            bool canBlock = socialAvailable && !ClientController.Instance.Social.IsBlocking(accountId);
            bool blocked = socialAvailable && ClientController.Instance.Social.IsBlocking(accountId);

            // follow / unfollow, but don't follow / unfollow if we've blocked them
            bool canFollow = socialAvailable && canBlock && !ClientController.Instance.Social.IsFollowing(accountId);
            bool following = socialAvailable && ClientController.Instance.Social.IsFollowing(accountId);

            List<STuple<string, Action<MatchEntryContext>, bool>> options = new List<STuple<string, Action<MatchEntryContext>, bool>>();

            if (replayAvailable)
            {
                options.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Watch",    (e) => onClickContextWatch(e, accountId), replayAvailable));
            }
            options.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Profile", onClickContextProfile, profileAvailable));
            if (canChallenge)
            {
                options.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Challenge",     ctx => ClientSocialManager.Instance.ConfirmChallenge(accountId, act => onClickContextSocialAction(ctx, act)), true));
            }
            if (canFollow)
            {
                options.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Follow",   ctx => onClickContextSocialAction(ctx, SocialAction.Follow), true));
            }
            if (following)
            {
                options.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Unfollow", ctx => onClickContextSocialAction(ctx, SocialAction.Unfollow), true));
            }
            if (canBlock)
            {
                options.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Block",    ctx => ClientSocialManager.Instance.ConfirmBlock(accountId, () => onClickContextSocialAction(ctx, SocialAction.Block)), true));
            }
            if (blocked)
            {
                options.Add(new STuple<string, Action<MatchEntryContext>, bool>("ContextMenu_Unblock",  ctx => onClickContextSocialAction(ctx, SocialAction.Unblock), true));
            }
            ContextMenu.Show(clickedTransform.position, playerEntry, options);
        }
        
        void onClickContextWatch(MatchEntryContext entry, DBID pov)
        {
            WatchMatch(entry, pov);
        }

        /// <summary>
        /// Replays are requested only online and when logged in. The returned token goes into the
        /// request with the game id. A Replay reply is handed to the client together with pov;
        /// errors and other replies are only logged through XDebug.Verify.
        /// </summary>
        internal void WatchMatch(MatchEntryContext entry, DBID pov)
        {
            if (!ClientController.Instance.IsStandAlone && ClientController.Instance.IsLoggedIn)
            {
                if (XDebug.Verify(entry != null))
                {
                    ulong token = ClientController.Instance.RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) =>
                    {
                        switch (untypedResponse.EMessage)
                        {
                            case EMessage.Error:
                                ErrorMessage errorMessage = untypedResponse as ErrorMessage;
                                string errorText = errorMessage == null ? "Cast error" : errorMessage.Error;
                                XDebug.Verify(false, "Error={0}", errorText);
                                break;
                            case EMessage.Replay:
                                ClientController.Instance.HandleReplayMessage(untypedResponse as Replay_FeCl, pov);
                                break;
                            default:
                                XDebug.Verify(false, "Unexpected response");
                                break;
                        }
                    });

                    ClientController.Instance.Send(new Replay_ClFe(token, entry.GameId));
                }
            }
        }

        /// <summary>
        /// Saves this panel's state on the panel stack before opening the profile, so returning
        /// restores the tab, tier, league and scroll.
        /// </summary>
        void onClickContextProfile(MatchEntryContext entry)
        {
            PlayerEntryContext playerEntry = entry as PlayerEntryContext;
            if (XDebug.Verify(playerEntry != null)) {
                // Give this panel's param off, which the profile will get...
                ClientController.Instance.PanelStack.SetValue(EPanel.Ranked, GetPanelParams());
                SceneSingleton<MainMenu2>.Instance.ShowPanel(EPanel.PlayerProfileDetails, false, new ShowPlayerProfileParams(playerEntry, "MatchHistoryPanel", true));
            }
        }

        /// <summary>
        /// Not available in standalone mode. The action is sent with the player's name, id and
        /// picture and the current UTC time.
        /// </summary>
        void onClickContextSocialAction(MatchEntryContext entry, SocialAction action)
        {
            if (!XDebug.Verify(!ClientController.Instance.IsStandAlone)) {
                return;
            }

            PlayerEntryContext playerEntry = entry as PlayerEntryContext;
            if (!XDebug.Verify(playerEntry != null)) {
                return;
            }
            
            ClientSocialManager.Instance.PerformSocialAction(action, playerEntry.Name, playerEntry.Id, playerEntry.Pic, DateTime.UtcNow);
        }
    }
}
