/*
 * Shows a searchable, tabbed list of players and reports the one the user confirms through a
 * callback. Init builds one tab per requested source and stores the selector and the callback.
 * Switching tabs, typing, finishing an edit or re-enabling the dialog all go through refreshData,
 * which either defers a server search by a second or calls doRefreshData at once. doRefreshData
 * fills the list from a server search or from local social data, and updateData turns the names
 * into pooled FindPlayerEntry rows placed at a fixed spacing, while onScroll activates only the
 * rows near the viewport. A request serial shared by refreshData and the response handlers makes
 * late replies to superseded searches get dropped.
 */
using BrisaTec.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static BrisaTec.Util.XDebugExtensions;


namespace BrisaTec.Ccg {

  public class FindPlayerDialog : XPanel {

    public Toggle TabPrefab;
    public RectTransform TabContainer;
    public ScrollRect PlayerScroll;
    public float PlayerScrollEntrySpacing = 2.0f;
    public ProxyInputField SearchInputField;
    public ProxyButton SelectButton;
    public FindPlayerEntry PlayerEntryPrefab;
    public Text TitleText;
    public Text StatusText;
    /// <summary>
    /// Tab toggles created by addTab; Init destroys and clears them each time it runs.
    /// </summary>
    private List<Toggle> Tabs = new List<Toggle>();
    /// <summary>
    /// Rows currently listed, in display order; index i maps to a row placed at y = -i *
    /// entrySpacing.
    /// </summary>
    private List<PlayerDesc> playerData = new List<PlayerDesc>();
    /// <summary>
    /// Pool of row objects. It only grows, and rows past playerData.Count stay alive but are hidden
    /// by onScroll.
    /// </summary>
    private List<FindPlayerEntry> playerEntries = new List<FindPlayerEntry>();
    private PlayerSelectDelegate selectorFunc;
    private ToggleGroup tabsToggleGroup;
    private Action<NameIdPair> onSelect;
    /// <summary>
    /// Vertical step between rows, computed once in Awake.
    /// </summary>
    private float entrySpacing;
    /// <summary>
    /// Set by Init; until then OnEnable does not refresh.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Gap plus the prefab row height, e.g. 2 + 40 = 42. Without a prefab RectTransform, only the
    /// gap is used.
    /// </summary>
    private float getEntrySpacing() {
      float spacing = PlayerScrollEntrySpacing;
      if (VerifyId(PlayerEntryPrefab)) {
        var t = PlayerEntryPrefab.GetComponent<RectTransform>();
        if (VerifyId(t)) {
          spacing += t.rect.height;
        }
      }
      return spacing;
    }

    private struct PlayerDesc {
      public DBID AccountId;
      public string Name;
      public bool Interactable;
      public string Status;

      public PlayerDesc(DBID accountId, string name, bool interactable, string status) {
        AccountId = accountId;
        Name = name;
        Interactable = interactable;
        Status = status;
      }
    }

    public enum FindPlayerSource {
      All = 0,
      Online = 1,
      Followers = 2,
      Following = 3,
      Favorite = 4,
      Guild = 5,
    }

    /// <summary>
    /// Returning false drops the player from the list; the out values set the row's enabled look
    /// and its status text.
    /// </summary>
    public delegate bool PlayerSelectDelegate(NameIdPair player, out bool interactable, out string statusText);

    protected override void Awake() {
      // Computed only here, so later changes to the prefab height or to PlayerScrollEntrySpacing
      // are not picked up.
      entrySpacing = getEntrySpacing();
      ProxyInputField.VerifySetEndEditHandler(SearchInputField, onFilterTextEndEdit);
      ProxyInputField.VerifySetValueChangedHandler(SearchInputField, onFilterTextValueChanged);
      if (VerifyId(TabContainer)) {
        tabsToggleGroup = TabContainer.GetComponentInParent<ToggleGroup>();
      }
      if (VerifyId(PlayerScroll)) {
        // Each scroll movement re-evaluates which pooled rows are active.
        PlayerScroll.onValueChanged.AddListener(onScroll);
      }
    }

    private void setStatusText(string text) {
      if (VerifyId(StatusText)) {
        StatusText.text = text;
      }
    }

    private void addTab(string tabName, FindPlayerSource source) {
      var newTab = Instantiate<Toggle>(TabPrefab, TabContainer);
      Tabs.Add(newTab);
      // initialize the tab content.
      var texts = newTab.GetComponentsInChildren<Text>();
      foreach (var text in texts) {
        text.text = tabName;
      }
      // The toggle's value is ignored, so this runs when the tab turns off as well as on, each
      // time making this tab's source current.
      newTab.onValueChanged.AddListener(value => {
        onTabValueChanged(source);
      });
      // the tab needs to be in a toggle group.
      if (VerifyId(tabsToggleGroup)) {
        var tabToggle = newTab.GetComponent<Toggle>();
        if (VerifyId(tabToggle)) {
          tabToggle.group = tabsToggleGroup;
        }
      }
      // Only the first tab added is set on. When this changes its value, the listener above makes
      // this tab's source current.
      newTab.isOn = Tabs.Count == 1;
    }

    private string getTabLabel(FindPlayerSource source) {
      switch (source) {
      case FindPlayerSource.All:
        return Localization.Get("FindPlayerTabAll");
      case FindPlayerSource.Online:
        return Localization.Get("FindPlayerTabOnline");
      case FindPlayerSource.Following:
        return Localization.Get("FindPlayerTabFollowing");
      case FindPlayerSource.Followers:
        return Localization.Get("FindPlayerTabFollowers");
      case FindPlayerSource.Favorite:
        return Localization.Get("FindPlayerTabFavorite");
      case FindPlayerSource.Guild:
        return Localization.Get("FindPlayerTabGuild");
      default:
        return "---";
      }
    }

    /// <summary>Must be called before Show to initialize visuals.</summary>
    /// <param name="titleText">Title of dialog.</param>
    /// <param name="buttonText">Label of confirm button.</param>
    /// <param name="onSelect">Selection callback.</param>
    /// <param name="availableSources">List of available search tabs.</param>
    /// <param name="selector">Optional delegate to determine which entries to include in search results and how.</param>
    public void Init(string titleText, string buttonText, Action<NameIdPair> onSelect,
                      IEnumerable<FindPlayerSource> availableSources, PlayerSelectDelegate selector = null) {
      if (VerifyId(TitleText)) {
        TitleText.text = titleText;
      }
      // remove the old tabs.
      foreach (var tab in Tabs) {
        // A foreach iteration variable cannot be passed by ref, so the tab is copied into a local
        // first.
        var tab2 = tab;
        MonoBehaviourUtil.SafeDestroyGameObject(ref tab2);
      }
      Tabs.Clear();
      if (VerifyId(SelectButton)) {
        SelectButton.Text = buttonText;
      }
      selectorFunc = selector;
      this.onSelect = onSelect;
      ProxyButton.VerifySetButtonClickHandler(SelectButton, onSelectButton);
      // Stays disabled until SelectPlayer finds a matching row.
      ProxyButton.VerifySetButtonInteractable(SelectButton, false);
      setStatusText(Localization.Get("FindPlayerStatusIdle"));
      // Tabs are added in the given order. An empty sequence leaves no tabs and leaves
      // currentSource unchanged.
      foreach (var source in availableSources) {
        addTab(getTabLabel(source), source);
      }
      initialized = true;
    }

    public override void Show(bool immediate = false) {
      base.Show(immediate);
      // giving focus to the search input field is very convenient
      // since most people misplace their mouses and it's a bit tedious
      // to fiddle with an invisible mouse in the middle of ano-UI flurry.
      if (VerifyId(SearchInputField)) {
        SearchInputField.Instance.Select();
      }
    }

    protected override void OnEnable() {
      base.OnEnable();
      // repopulate list of friends since we close this dialog rather than destroying it
      // and it's an exact snapshot of server state.
      if (initialized) {
        // forceRefresh clears lastFilterText, so the same filter text is still queried again.
        refreshData(true, false);
      }
    }

    private FindPlayerSource currentSource;
    private FindPlayerEntry currentSelectedPlayer;

    /// <summary>
    /// Deselects the old row, then selects the first pooled row whose AccountId matches. The select
    /// button is enabled only if such a row is found.
    /// </summary>
    public void SelectPlayer(DBID accountId) {
      if (currentSelectedPlayer != null) {
        currentSelectedPlayer.SetSelected(false);
      }
      currentSelectedPlayer = playerEntries.Find(entry => accountId == entry.AccountId);
      if (currentSelectedPlayer != null) {
        currentSelectedPlayer.SetSelected(true);
      }
      ProxyButton.VerifySetButtonInteractable(SelectButton, currentSelectedPlayer != null);
    }

    private void onSelectButton() {
      if (VerifyId(currentSelectedPlayer)) {
        // Passes the selected row's stored id and name; nothing happens when no row is selected.
        onSelect?.Invoke(new NameIdPair(currentSelectedPlayer.AccountId, currentSelectedPlayer.Name));
      }
    }
    /// <summary>
    /// Returns the field text lowercased with the invariant culture, or an empty string when the
    /// field is missing or blank.
    /// </summary>
    private string getFilterText(ProxyInputField proxyInputField) {
      if (VerifyId(proxyInputField)) {
        if (!string.IsNullOrEmpty(proxyInputField.Text)) {
          return (proxyInputField.Text.ToLowerInvariant());
        }
      }
      return string.Empty;
    }

    private void updateData(List<NameIdPair> inData) {
      // Clears the selection before the rows are rewritten, since the pooled rows may now hold
      // other players.
      SelectPlayer(DBID.Invalid);
      // this list was populated by a delegate that allows validation.
      if (inData != null && inData.Count > 0) {
        // With a selector, only the players it accepts are kept, along with its interactable flag
        // and status. Without one, every player is kept as interactable with an empty status.
        if (selectorFunc != null) {
          playerData.Clear();
          foreach (var player in inData) {
            if (selectorFunc(player, out bool interactable, out string status)) {
              playerData.Add(new PlayerDesc(player.AccountId, player.Name, interactable, status));
            }
          }
        } else {
          playerData.Clear();
          foreach (var player in inData) {
            playerData.Add(new PlayerDesc(player.AccountId, player.Name, true, string.Empty));
          }
        }
      } else {
        // A null or empty input empties the list; callers pass null to clear the rows before a
        // search.
        playerData.Clear();
      }
      updateData(PlayerScroll, PlayerEntryPrefab, playerData, playerEntries,
        (FindPlayerEntry playerEntry, PlayerDesc playerDesc, int index) => {
          playerEntry.SetData(this, playerDesc.AccountId, playerDesc.Name, playerDesc.Interactable, playerDesc.Status);
        });
    }

    /// <summary>
    /// Reuses pooled rows in order and instantiates more when the data outnumbers them. For
    /// example, with 3 pooled rows and 5 items, rows 0-2 are rewritten and 2 are added, each at y =
    /// -index * entrySpacing, and the content height becomes 5 * 42 = 210. Surplus rows keep their
    /// old data; the final onScroll call hides them.
    /// </summary>
    private void updateData<T, U>(ScrollRect scrollRect, T entryPrefab, List<U> data, List<T> entriesCache, System.Action<T, U, int> setData)
                                     where T : MonoBehaviour { 
      if (!VerifyId(scrollRect, entryPrefab) || (data == null) || entriesCache == null || setData == null) {
        return;
      }
      int index;
      int entryIndex = 0;
      if (data.Count > 0) {
        // take the first existing entries and update them.
        for (index = 0; index < data.Count && entryIndex < entriesCache.Count; index++, entryIndex++) {
          var entry = entriesCache[entryIndex];
          setData(entry, data[index], index);
          setAnchoredPosition(entry.transform, -index * entrySpacing);
        }
        // instantiate new entries.
        for (; index < data.Count; index++, entryIndex++) {
          var entry = Instantiate<T>(entryPrefab, scrollRect.content);
          setData(entry, data[index], index);
          setAnchoredPosition(entry.transform, -index * entrySpacing);
          entriesCache.Add(entry);
        }
        // recompute the content size.
        scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, data.Count * entrySpacing);
      } else {
        scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
      }
      // Runs visibility culling at once, because a data change raises no scroll event.
      onScroll(scrollRect, entryPrefab, data, entriesCache, setData, Vector2.zero);
    }

    // http://answers.unity.com/answers/1190812/view.html
    // onscroll only toggles the visibility of the items. don't delete anything in here, since we re-use
    // the object pool anyway.
    private void onScroll(Vector2 delta) {
      onScroll(PlayerScroll, PlayerEntryPrefab, playerData, playerEntries,
        (FindPlayerEntry playerEntry, PlayerDesc playerDesc, int index) => {
          playerEntry.SetData(this, playerDesc.AccountId, playerDesc.Name, playerDesc.Interactable, playerDesc.Status);
        }, delta);
    }
    /// <summary>
    /// Activates the rows from one above the viewport top to two below its bottom and deactivates
    /// the rest. For example, top 100, viewport 300 and spacing 42 give viewStart = max(0, 2 - 1) =
    /// 1 and viewEnd = min(count - 1, 9 + 2) = 11. Because viewEnd is capped at data.Count - 1,
    /// pooled rows beyond the list stay hidden, and an empty list hides them all.
    /// </summary>
    private void onScroll<T, U>(ScrollRect scrollRect, T entryPrefab, List<U> data,
                                  List<T> entriesCache, System.Action<T, U, int> setData, Vector2 value)
                                  where T : MonoBehaviour  {
      if (!VerifyId(scrollRect, entryPrefab) || (data == null) || (entriesCache == null) || setData == null) {
        return;
      }
      float viewportHeight = scrollRect.viewport.rect.height;
      // A viewport with no height, such as one not yet laid out, leaves the rows' active states
      // unchanged.
      if (viewportHeight <= 0) {
        return;
      }
      int entryCount = data.Count;
      float top = scrollRect.content.anchoredPosition.y;
      float end = top + viewportHeight;
      // compute the number of entries that will fit.
      int viewStart = XMath.Max(0, (int)(top / entrySpacing) - 1);
      int viewEnd = XMath.Min(entryCount - 1, (int)(end / entrySpacing) + 2);
      for (int i = 0; i < entriesCache.Count; i++) {
        var entry = entriesCache[i];
        bool showEntry = !(i < viewStart || i > viewEnd);
        // Calls SetActive only on rows whose state actually differs.
        if (entry.gameObject.activeSelf != showEntry) {
          entry.gameObject.SetActive(showEntry);
        }
      }
    }

    private static void setAnchoredPosition(Transform transform, float y) {
      var t = transform.GetComponent<RectTransform>();
      if (VerifyId(t)) {
        // X is always 0; rows are stacked by y alone.
        t.anchoredPosition = new Vector2(0, y);
      }
    }

    private void onFindPlayerResponse(NetMessage untypedResponse) {
      var response = untypedResponse as SocialFindPlayerResults_FeCl;
      if (XDebug.Verify(response != null)) {
        // The results are copied and sorted by name with string.CompareTo before they are
        // displayed.
        var results = new List<NameIdPair>(response.Results);
        results.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
        updateData(results);
        setStatusText(playerData.Count > 0 ? string.Empty : Localization.Get("FindPlayerStatusNoResults"));
      }
    }

    private void doRefreshData(string filterText) {
      // Recorded before any request so that refreshData can skip a repeat of the same text. If
      // there is no social object, nothing else happens, but the text is still recorded.
      lastFilterText = filterText;
      // This captured serial is compared with the current one when a response arrives, so only the
      // newest search updates the list.
      int requestSerial = findPlayerRequestSerial;
      var social = GlobalSingleton<ClientController>.Instance.Social;
      if (social != null) {
        switch (currentSource) {
        case FindPlayerSource.All:
          // Clears the rows first. An empty filter sends no request and shows the idle status.
          updateData(null); 
          if (!string.IsNullOrEmpty(filterText)) {
            setStatusText(Localization.Get("FindPlayerStatusPending"));
            var requestId = GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
              if (requestSerial == findPlayerRequestSerial) {
                onFindPlayerResponse(untypedResponse);
              }
            });
            GlobalSingleton<ClientController>.Instance.Send(new SocialFindPlayer_ClFe(requestId, filterText, maxResults, false));
          } else {
            setStatusText(Localization.Get("FindPlayerStatusIdle"));
          }
          break;
        case FindPlayerSource.Online:
          updateData(null);
          if (!string.IsNullOrEmpty(filterText)) {
            setStatusText(Localization.Get("FindPlayerStatusPending"));
            var requestId = GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(this, (NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext) => {
              if (requestSerial == findPlayerRequestSerial) {
                onFindPlayerResponse(untypedResponse);
              }
            });
            // Same as the All case, except that the final request argument is true.
            GlobalSingleton<ClientController>.Instance.Send(new SocialFindPlayer_ClFe(requestId, filterText, maxResults, true));
          } else {
            setStatusText(Localization.Get("FindPlayerStatusIdle"));
          }
          break;
        // The follower, following and favorite tabs read local social data filtered by name and
        // sorted. They therefore update synchronously and set the no-results status right away.
        case FindPlayerSource.Followers: {
          var followerList = new List<ClientSocialFriend>();
          social.GetFollowersData(followerList,
                                  name => ClientSocial.DefaultNameFilter(name, filterText),
                                  ClientSocial.DefaultSortFriend);
          var outData = followerList.ConvertAll(entry => new NameIdPair(entry.AccountId, entry.Name));
          updateData(outData);
          setStatusText(playerData.Count > 0 ? string.Empty : Localization.Get("FindPlayerStatusNoResults"));
          break;
        }
        case FindPlayerSource.Following: {
          var followingList = new List<ClientSocialFriend>();
          social.GetFollowingData(followingList,
                                  name => ClientSocial.DefaultNameFilter(name, filterText),
                                  ClientSocial.DefaultSortFriend);
          var outData = followingList.ConvertAll(entry => new NameIdPair(entry.AccountId, entry.Name));
          updateData(outData);
          setStatusText(playerData.Count > 0 ? string.Empty : Localization.Get("FindPlayerStatusNoResults"));
          break;
        }
        case FindPlayerSource.Favorite: {
          var followingList = new List<ClientSocialFriend>();
          social.GetFollowingData(followingList,
                                  name => ClientSocial.DefaultNameFilter(name, filterText),
                                  ClientSocial.DefaultSortFriend);
          var outData = new List<NameIdPair>();
          foreach (var entry in followingList) {
            // Favorites are the following list narrowed to the entries flagged IsFavorite.
            if (entry.IsFavorite) {
              outData.Add(new NameIdPair(entry.AccountId, entry.Name));
            }
          }
          updateData(outData);
          setStatusText(playerData.Count > 0 ? string.Empty : Localization.Get("FindPlayerStatusNoResults"));
          break;
        }
        case FindPlayerSource.Guild: {
          var guildList = new List<ClientSocialFriend>();
          var outData = guildList.ConvertAll(entry => new NameIdPair(entry.AccountId, entry.Name));
          updateData(outData);
          setStatusText(playerData.Count > 0 ? string.Empty : Localization.Get("FindPlayerStatusNoResults"));
          break;
        }
        default:
          return;
        }
      }
    }

    private void onTabValueChanged(FindPlayerSource source) {
      currentSource = source;
      // While the dialog is inactive, the change is only stored; OnEnable refreshes later.
      if (isActiveAndEnabled) {
        refreshData(true, false);
      }
    }

    private string lastFilterText;

    private Coroutine delayedRequestResults;

    /// <summary>
    /// Passed with every search request.
    /// </summary>
    private const int maxResults = 20;

    /// <summary>
    /// Incremented on each refresh that is not skipped, which invalidates the handlers of any
    /// request already sent.
    /// </summary>
    private int findPlayerRequestSerial;

    /// <summary>
    /// refreshData stops this coroutine on each change, so a request goes out only after the text
    /// stays unchanged for one second. Typing "abc" quickly sends a single search for "abc".
    /// </summary>
    private IEnumerator delayedRefreshData(string filterText) {
      // let the search run a bit before actually issuing the request, so users don't end up spamming server with requests.
      yield return new WaitForSeconds(1.0f);
      doRefreshData(filterText);
    }

    private void refreshData(bool forceRefresh, bool immediate) {
      if (forceRefresh) {
        lastFilterText = null;
      }
      var filterText = getFilterText(SearchInputField);
      // don't refresh if nothing has changed.
      if (lastFilterText != null && lastFilterText.Equals(filterText)) {
        return;
      }
      // stop any pending request.
      MonoBehaviourUtil.SafeStopCoroutine(this, ref delayedRequestResults);
      findPlayerRequestSerial++;
      // don't defer search results requests for the non-search tabs.
      if (!immediate && (currentSource == FindPlayerSource.All || currentSource == FindPlayerSource.Online)) {
        // clear all entries immediately to give some user feedback.
        updateData(null);
        if (!string.IsNullOrEmpty(filterText)) {
          setStatusText(Localization.Get("FindPlayerStatusPending"));
          // Replaces any running deferred search with one for the current text.
          MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref delayedRequestResults, delayedRefreshData(filterText));
        } else {
          setStatusText(Localization.Get("FindPlayerStatusIdle"));
        }
      } else {
        // Reached by immediate calls (end of edit, tab switch, enable) and by every local tab.
        doRefreshData(filterText);
      }
    }

    private void onFilterTextEndEdit(string filterText) {
      // Ending an edit searches at once without the delay, unless the text was already searched.
      refreshData(false, true);
    }

    private void onFilterTextValueChanged(string filterText) {
      // On the search tabs, each keystroke takes the deferred path.
      refreshData(false, false);
    }
  }
}
