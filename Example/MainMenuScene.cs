// The host's part for the main menu's panels and prefabs beyond its play, sign-in and game panels (what Unity reads from
// the main menu's scene and its prefab files), and for the tutorial menu's scene.
using System.Linq;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Program
{
	// The main menu's other panels and prefabs: the ranked panel's layout, the player's bar and the portrait selection,
	// the profile details prefab, the two-versus-two panel with the find-player dialog on the overlay camera's canvas, the
	// rewards prefab, the escape menu, the top bar with its currencies, the store band with the store's prefab; the deck
	// manager, the collection band (its Decks and Collection items), the daily missions panel and the cancel panel that
	// waiting code shows, each hidden until shown; the website's accounts' panels.
	private static void BuildMainMenuPanels(GameObject menu)
	{
		Transform prefabs = Node("Prefabs", null).transform;
		RankedPanelLayout(menu.GetComponentInChildren<RankedPanel>(true), prefabs);
		PlayerProfileBar(menu.transform, prefabs);
		ProfileDetailsPrefab(prefabs);
		var overlay = new GameObject("OverlayCamera");
		overlay.AddComponent<OverlayCamera>().Canvas = Filled<Canvas>(overlay.transform);
		// the UI tooltips (the profile's reward tooltips, made from its own prefabs) seen by the overlay camera
		Tooltips(menu.transform, prefabs, overlay.AddComponent<Camera>());
		TwoVersusTwoPanel(menu.transform, prefabs);
		// the rewards panel that a run's end shows on the overlay camera's canvas
		GameDatabase.Instance.prefabs.RewardsController = RewardsPrefab(prefabs);
		BuildEscapeMenu(menu.transform);
		// the top bar: its currency panels, its title panel (hidden: the main menu has no title) and battery indicator
		var topBar = Filled<TopBar>(menu.transform);
		TopBarCurrencies(topBar);
		topBar.TitlePanel = Node("TitlePanel", topBar.transform);
		topBar.BatteryIndicator = Node("BatteryIndicator", topBar.transform);
		// the store band, and the store (a prefab) that it holds
		Panel<StoreBandPanel>(menu);
		GameDatabase.Instance.prefabs.StorePanel = StorePrefab(prefabs);
		DeckManagerPanel(menu.transform, prefabs);
		Panel<CollectionBuffetPanel>(menu, panel => panel.ItemPrefab = MenuItemPrefab());
		Panel<DailyMissionsPanel>(menu);
		Panel<CancelModalPanel>(menu);
		AccountPanels(menu, prefabs);
	}

	// The accounts of the website: the sign-in panel's buttons labelled (Log in, Register, Continue as guest), the register
	// panel (GameDatabase's prefab: its fields, each field's error text and its Register button) and the panel that the
	// profile's ObvaBex button opens (email, password, Link).
	private static void AccountPanels(GameObject menu, Transform prefabs)
	{
		var signIn = menu.GetComponentInChildren<LoginOrContinueAsGuest>(true);
		var register = GameDatabase.Instance.prefabs.RegisterInGamePanel = Filled<RegisterInGamePanel>(prefabs);
		var link = Panel<LinkRegisterRhinoAccountPanel>(menu);
		foreach (var (button, word) in new[] { (signIn.LoginButton, "Log in"), (signIn.RegisterButton, "Register"), (signIn.ContinueAsGuestButton, "Continue as guest"), (register.RegisterButton, "Register"), (link.LinkButton, "Link") })
		{
			Labelled(button, word);
		}
	}

	// The store (a prefab): its Redeem code button, labelled, and its tile (a prefab) with the description and the labels
	// of its price and open buttons.
	private static StorePanel StorePrefab(Transform prefabs)
	{
		var store = Filled<StorePanel>(prefabs);
		Labelled(store.RedeemCodeButton, "Redeem code");
		StoreTile tile = store.TilePrefab = Filled<StoreTile>(prefabs);
		System.Array.ForEach(new[] { tile.GoldButton, tile.MythrilButton, tile.UsdButton, tile.OpenButton }, button => Labelled(button));
		return store;
	}

	// The top bar's currency panels, each a button (wired as the prefab wires it: the packs open the packs or the store,
	// gold and mythril the store, essence the card collection) with its counter and the counter's text; the bonus pool's
	// panel is not built (the bar keeps it hidden).
	private static void TopBarCurrencies(TopBar topBar)
	{
		topBar.BoostersPanel = CurrencyPanel(topBar, "BoostersPanel", topBar.BoosterCounter, topBar.OnClickPacks);
		topBar.GoldPanel = CurrencyPanel(topBar, "GoldPanel", topBar.GoldCounter, topBar.OnClickGold);
		topBar.EssencePanel = CurrencyPanel(topBar, "EssencePanel", topBar.EssenceCounter, topBar.OnClickEssence);
		topBar.PremiumPanel = CurrencyPanel(topBar, "PremiumPanel", topBar.PremiumCounter, topBar.OnClickMythril);
	}

	// One currency panel: its button calls the click handler; the counter (the top bar's, filled) is moved under it.
	private static GameObject CurrencyPanel(TopBar topBar, string name, AnimatedNumberCounter counter, UnityEngine.Events.UnityAction onClick)
	{
		GameObject panel = Node(name, topBar.transform);
		Filled<ProxyButton>(panel.transform).Instance.onClick.AddListener(onClick);
		counter.transform.SetParent(panel.transform, false);
		Filled<Text>(counter.transform);
		return panel;
	}

	// The ranked panel's layout beyond its fields: its tabs' images and labels, its dropdowns' captions, its scrolls'
	// content, the match panel's loading tips (a prefab), the context menu over the panel, the movement sprites and the
	// ladder entry's name.
	private static void RankedPanelLayout(RankedPanel ranked, Transform prefabs)
	{
		foreach (XButton tab in new[] { ranked.OverviewButton, ranked.LaddersButton, ranked.ActionButton })
		{
			Filled<Image>(tab.transform);
			Filled<Text>(tab.transform);
		}
		foreach (Dropdown dropdown in new[] { ranked.LaddersTiers, ranked.LaddersLeagues, ranked.ActionTiers, ranked.ActionLeagues })
		{
			dropdown.captionText = Filled<Text>(dropdown.transform);
		}
		foreach (ScrollRect scroll in new[] { ranked.LaddersScroll, ranked.ActionScroll, ranked.MedalsScroll })
		{
			scroll.content = Filled<RectTransform>(scroll.transform, "Content");
			scroll.viewport = Filled<RectTransform>(scroll.transform, "Viewport");
			scroll.viewport.sizeDelta = new Vector2(400, 300);
		}
		ranked.MatchPanelInstance.LoadingTipsProxy.Prefab = Filled<LoadingTipsController>(prefabs).gameObject;
		ranked.gameObject.AddComponent<CanvasGroup>();
		ranked.ContextMenu.ParentPanel = ranked;
		ranked.MovementEven = ranked.MovementUp = Resources.Load<Sprite>("Art/Movement");
		ranked.LadderEntryPrefab.Name = Filled<NestedScrollText>(ranked.LadderEntryPrefab.transform, "Name");
	}

	// A scroll view's scroll rect with its content and its page up and down buttons.
	private static void ScrollParts(BaseScrollView view)
	{
		view.ScrollRect = Filled<ScrollRect>(view.transform);
		view.ScrollRect.content = view.ScrollRect.viewport = Filled<RectTransform>(view.ScrollRect.transform);
		view.ScrollUpButtonLerpToggle = Filled<Button>(view.transform).gameObject.AddComponent<LerpToggleCanvasGroup>();
		view.ScrollDownButtonLerpToggle = Filled<Button>(view.transform).gameObject.AddComponent<LerpToggleCanvasGroup>();
	}

	// The player's bar (its menu buttons animated, with their art anchors; experience and rank bars; deck art materials)
	// and the portrait selection that its portrait opens, with its slug prefab.
	private static void PlayerProfileBar(Transform menu, Transform prefabs)
	{
		var bar = Filled<PlayerProfilePanel>(menu);
		foreach (var button in bar.GetComponentsInChildren<ProxyButton>(true))
		{
			button.gameObject.AddComponent<Animator>();
			var anchor = Filled<RectTransform>(button.transform, "Anchor");
			foreach (string graphic in new[] { "ArtDisabled", "Art", "ArtHighlight", "BorderGlow", "BorderGlowHover", "Border", "TagIcon" })
			{
				Filled<Image>(anchor, graphic);
			}
		}
		bar.ExperienceFrame = Filled<XPanel>(bar.transform);
		bar.ExperienceBar = Filled<XPanel>(bar.ExperienceFrame.transform);
		bar.RankPanel = Filled<XPanel>(bar.transform);
		bar.RankPointsPanel = Filled<XPanel>(bar.transform);
		bar.RankPointsBar = Filled<XPanel>(bar.transform);
		bar.LegalDeckArtMaterial = bar.InvalidDeckArtMaterial = new Material((Shader)null);
		// the Deck button's label: the equipped deck's name
		Labelled(bar.DeckButton);
		var portraits = Filled<PortraitSelectionUi>(menu);
		ScrollParts(portraits.PortraitScrollView);
		portraits.PortraitSlugPrefab = Filled<PortraitSlug>(prefabs);
		portraits.gameObject.SetActive(false);
	}

	// GameDatabase's profile details prefab with its five middle pages, pip bar, scrolls, texts, buttons' words, reward
	// tooltip prefabs and slug prefabs (the match history entry's panels, Watch label and clickable names, one on the 1v1
	// row and three on the 2v2 row, among them).
	private static void ProfileDetailsPrefab(Transform prefabs)
	{
		var details = Filled<PlayerProfileDetailsPanel>(prefabs);
		foreach (var scroll in details.GetComponentsInChildren<ScrollRect>(true))
		{
			scroll.viewport = Filled<RectTransform>(scroll.transform, "Viewport");
			scroll.content = Filled<RectTransform>(scroll.viewport, "Content");
		}
		details.MiddlePanels = new[] { "CollectionPanel", "MatchHistoryPanel", "LorePanel", "PlayerLevelPanel", "MaatPanel" }
			.Select(page => Filled<RectTransform>(details.MiddlePanelScroll.content, page)).ToArray();
		details.Pipbar.gameObject.AddComponent<HorizontalLayoutGroup>();
		var pip = Filled<Pip>(details.Pipbar);
		pip.Graphic = pip.gameObject.AddComponent<Image>();
		details.ContextMenu = Filled<MatchHistoryContextMenu>(details.transform);
		details.ContextMenu.ParentPanel = details;
		details.gameObject.AddComponent<CanvasGroup>();
		KeyLabelled(details.LinkToGoogleButton, details.LinkToFacebookButton, details.LinkToObvaBexButton);
		// the link buttons' labels hold their words until an account is linked, as do those of the buttons whose text
		// the panel never sets; the experience bar's and collection progress's texts; the reward tooltips' (hidden) texts
		// and fades
		foreach (var (button, word) in new[] { (details.LinkToGoogleButton, "Link to Google"), (details.LinkToFacebookButton, "Link to Facebook"), (details.LinkToObvaBexButton, "Link to ObvaBex") })
		{
			button.GetComponentInChildren<Text>(true).text = word;
		}
		foreach (var (button, word) in new[] { (details.BackButton, "Back"), (details.LanguageButton, "Language"), (details.LogoutButton, "Log out") })
		{
			Labelled(button, word);
		}
		foreach (Component part in new Component[] { details.ExperienceBar, details.CollectionProgressCommon, details.CollectionProgressUncommon, details.CollectionProgressRare, details.CollectionProgressMythic })
		{
			Fill(part, 1);
		}
		foreach (UITooltip tooltip in new UITooltip[] { details.prefabRewardCoinTooltip, details.prefabRewardEssenceTooltip, details.prefabRewardPackTooltip,
			details.prefabRewardWildTooltip, details.prefabRewardRelicTooltip, details.prefabRewardPortraitTooltip, details.prefabRewardCardbackTooltip })
		{
			Fill(tooltip, 1);
			tooltip.gameObject.SetActive(false);
		}
		details._Portrait.portraitImage = Filled<RawImage>(details._Portrait.transform);
		details.RewardCoin = Resources.Load<Sprite>("Art/Coin");
		details.MatchHistoryEntryPrefab = Filled<MatchHistoryEntry>(prefabs);
		Labelled(details.MatchHistoryEntryPrefab.Watch, "Watch");
		details.MatchHistoryEntryPrefab.OnePanel = Filled<RectTransform>(details.MatchHistoryEntryPrefab.transform, "OnePanel").gameObject;
		details.MatchHistoryEntryPrefab.TwoPanel = Filled<RectTransform>(details.MatchHistoryEntryPrefab.transform, "TwoPanel").gameObject;
		details.MatchHistoryEntryPrefab.Player = Filled<NestedScrollText>(details.MatchHistoryEntryPrefab.OnePanel.transform, "Player");
		// the two-a-side (2v2) row's clickable names: the ally's and the two opponents'
		details.MatchHistoryEntryPrefab.PlayerP = Filled<NestedScrollText>(details.MatchHistoryEntryPrefab.TwoPanel.transform, "PlayerP");
		details.MatchHistoryEntryPrefab.PlayerE1 = Filled<NestedScrollText>(details.MatchHistoryEntryPrefab.TwoPanel.transform, "PlayerE1");
		details.MatchHistoryEntryPrefab.PlayerE2 = Filled<NestedScrollText>(details.MatchHistoryEntryPrefab.TwoPanel.transform, "PlayerE2");
		details.PlayerLevelSlugPrefab = RewardSlug(Filled<PlayerLevelSlug>(prefabs));
		details.MaatRewardSlugPrefab = RewardSlug(Filled<MaatRewardSlug>(prefabs));
		GameDatabase.Instance.prefabs.PlayerProfileDetailsPanel = details;
	}

	// A reward slug prefab: its panels (the labelled claim button in its claim panel, the claimed text in its complete
	// panel), its progress bar's text and a reward socket with its icon and count.
	private static T RewardSlug<T>(T slug) where T : BaseRewardSlug
	{
		slug.RewardsPanel = Filled<RectTransform>(slug.transform, "RewardsPanel").gameObject;
		slug.ClaimPanel = Filled<RectTransform>(slug.transform, "ClaimPanel").gameObject;
		slug.ClaimButton.transform.SetParent(slug.ClaimPanel.transform, false);
		Labelled(slug.ClaimButton, "Claim");
		slug.CompletePanel = Filled<RectTransform>(slug.transform, "CompletePanel").gameObject;
		slug.ClaimedText.transform.SetParent(slug.CompletePanel.transform, false);
		slug.ClaimedText.text = "Claimed";
		Fill(slug.ProgressBar, 1);
		slug.Rewards = new[] { Filled<PlayerLevelSlugReward>(slug.RewardsPanel.transform) };
		slug.Rewards[0].gameObject.AddComponent<LayoutElement>();
		return slug;
	}

	// A context menu (in a canvas) over its panel, with its item prefab.
	private static T ContextMenuOver<T>(XPanel panel, Transform prefabs) where T : XScrollList
	{
		panel.gameObject.AddComponent<CanvasGroup>();
		var menu = Filled<T>(Filled<Canvas>(panel.transform).transform);
		menu.ParentPanel = panel;
		menu.ListItemPrefab = Filled<XScrollListItem>(prefabs);
		Filled<Text>(menu.ListItemPrefab.Label.transform);
		return menu;
	}

	// The main menu's community band (a prefab): the community panel, its friend entry prefab with a favourite icon and
	// its context menu; the social log with its entry prefabs.
	private static CommunityBandPanel CommunityBandPrefab()
	{
		Transform prefabs = Node("Prefabs", null).transform;
		var band = Filled<CommunityBandPanel>(prefabs);
		var community = band.CommunityPanelPrefab = Filled<CommunityPanel>(prefabs);
		community.FriendEntryPrefab = Filled<CommunityFriendEntry>(prefabs);
		community.FriendEntryPrefab.Favorite.image = community.FriendEntryPrefab.Favorite.gameObject.AddComponent<Image>();
		community.FavoriteOn = Resources.Load<Sprite>("Art/FavoriteOn");
		community.FavoriteOff = Resources.Load<Sprite>("Art/FavoriteOff");
		community.ContextMenu = ContextMenuOver<SocialContextMenu>(community, prefabs);
		var log = band.SocialLogPrefab = Filled<SocialLogPanel>(prefabs);
		log.CanvasGroupLerpToggle = log.gameObject.AddComponent<LerpToggleCanvasGroup>();
		log.ActionPrefab = log.LoginPrefab = log.LogoutPrefab = log.ChallengePrefab = Filled<SocialLogEntry>(prefabs);
		return band;
	}

	// The two-versus-two panel, hidden until shown, with its four players' places, each finding a player in the
	// find-player dialog (a prefab: its tabs, search and player entry prefab).
	private static void TwoVersusTwoPanel(Transform menu, Transform prefabs)
	{
		var dialog = Filled<FindPlayerDialog>(prefabs);
		dialog.TabContainer.gameObject.AddComponent<ToggleGroup>();
		dialog.TabPrefab = Node("TabPrefab", dialog.transform).AddComponent<Toggle>();
		Filled<Text>(dialog.TabPrefab.transform);
		dialog.PlayerScroll.content = dialog.PlayerScroll.viewport = Filled<RectTransform>(dialog.PlayerScroll.transform);
		dialog.PlayerEntryPrefab = Filled<FindPlayerEntry>(prefabs);
		var panel = Filled<Casual2v2Panel>(menu);
		KeyLabelled(panel.OkButton, panel.CancelButton);
		panel.PlayerSlots = Enumerable.Range(0, 4).Select(i => Filled<MatchPlayerSlot>(panel.transform)).ToArray();
		System.Array.ForEach(panel.PlayerSlots, slot => slot.FindPlayerDialogPrefab = dialog);
		panel.gameObject.SetActive(false);
	}

	// The deck manager (the player's bar's Deck button): its deck list (a slug scroll view), canvas group, buttons (Select,
	// New, Copy, Edit, Delete, Practice and Sort, each labelled: Edit's and Sort's text set by their code, the others' words
	// their prefab's), deck stats text and button, the deck art materials, the deck slug prefab (name and art) and the deck
	// stats dialog prefab (its panel, deck slug, record and date texts, clear and close buttons with their words). It has no
	// editor of its own: New, Copy and Edit load the DeckEditor scene.
	private static void DeckManagerPanel(Transform menu, Transform prefabs)
	{
		var decks = Ui<DeckManager>(menu);
		decks.DeckManagerScrollView = SlugScroll<DeckManagerScrollView>(decks.transform);
		decks.CanvasGroup = decks.gameObject.AddComponent<CanvasGroup>();
		decks.SelectButton = Ui<ProxyButton>(decks.transform, "Select");
		Labelled(decks.SelectButton, "Select");
		decks.NewButton = Ui<ProxyButton>(decks.transform, "New");
		Labelled(decks.NewButton, "New");
		decks.CopyButton = Ui<ProxyButton>(decks.transform, "Copy");
		Labelled(decks.CopyButton, "Copy");
		decks.EditButton = Ui<ProxyButton>(decks.transform, "Edit");
		Labelled(decks.EditButton);
		decks.DeleteButton = Ui<ProxyButton>(decks.transform, "Delete");
		Labelled(decks.DeleteButton, "Delete");
		decks.PracticeButton = Ui<ProxyButton>(decks.transform, "Practice");
		Labelled(decks.PracticeButton, "Practice");
		decks.SortButton = Ui<XButton>(decks.transform, "Sort");
		Labelled(decks.SortButton);
		decks.DeckStats = Ui<Text>(decks.transform, "DeckStats");
		decks.DeckStatsButton = Ui<Button>(decks.transform, "DeckStatsButton");
		decks.LegalDeckArtMaterial = decks.InvalidDeckArtMaterial = new Material((Shader)null);
		decks.DeckSlugPrefab = decks.FeaturedDeckSlugPrefab = Filled<DeckSlug>(prefabs);
		decks.DeckSlugPrefab.NameText = Ui<TextMeshProUGUI>(decks.DeckSlugPrefab.transform, "Name");
		var stats = decks.DeckStatsDialogPrefab = Filled<DeckStatsDialog>(prefabs);
		stats.Panel = stats.gameObject.AddComponent<XPanel>();
		stats.DeckSlugContainer = Filled<DeckSlug>(stats.transform, "DeckSlugContainer").gameObject;
		stats.DeckSlugContainer.GetComponent<DeckSlug>().NameText = Ui<TextMeshProUGUI>(stats.DeckSlugContainer.transform, "Name");
		Labelled(stats.ClearButton, "Clear");
		Labelled(stats.CloseButton, "Close");
		stats.LegalDeckArtMaterial = stats.InvalidDeckArtMaterial = decks.LegalDeckArtMaterial;
		decks.gameObject.SetActive(false);
	}

	// A daily mission's display (GameDatabase's prefab, kept with the dialog: the missions panel and the rewards panel make
	// theirs from it): its instructions, progress bar (fill and text), reward text, glow border, reroll and claim buttons
	// and its lerp in and out.
	private static DailyMission DailyMissionPrefab(Transform prefabs)
	{
		var mission = Filled<DailyMission>(prefabs);
		Fill(mission.ProgressBar, 1);
		mission.GlowBorder = Node("GlowBorder", mission.transform);
		return mission;
	}

	// The TutorialMenu scene's roots: TutorialMenuController with each lesson's carousel (its slide fading in turn) and
	// completion mark (shown for the lessons done), and its Play button (wired as the scene wires it).
	private static TutorialMenuController BuildTutorialMenuScene()
	{
		var menu = Node("TutorialMenu", null).AddComponent<TutorialMenuController>();
		menu.CarouselSeconds = 4f;
		menu.LessonCarousels = Enumerable.Range(1, 4).Select(lesson => Node("Lesson" + lesson, menu.transform)).ToList();
		menu.LessonCarousels.ForEach(carousel => Filled<LerpToggle>(carousel.transform, "Slide"));
		menu.CompletionMarks = Enumerable.Range(1, 4).Select(lesson => Filled<Image>(menu.transform, "Done" + lesson).gameObject).ToList();
		menu.CompletionMarks.ForEach(mark => mark.SetActive(false));
		Filled<Button>(menu.transform, "PlayButton").onClick.AddListener(menu.OnPlayClicked);
		menu.gameObject.SetActive(true);
		return menu;
	}
}
