using System.Collections.Generic;
using System.Linq;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;

// The deck editor (job 9, area deck): the stand-alone client opens the editor on a new deck as the deck manager does,
// the host builds the DeckEditor scene's roots, and the editor's own handlers build, name, save, export and import it.
// Signed in to the game server's stand-in (started in-process), the server saves the deck and crafts the cards (job 10).
public class DeckTests : System.IDisposable
{
	private ServerHost server;

	public DeckTests()
	{
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		server?.Dispose();
	}

	private static GameObject Node(string name, Transform parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go;
	}

	private static T Add<T>(Transform parent, string name = null) where T : Component
	{
		return Node(name ?? typeof(T).Name, parent).AddComponent<T>();
	}

	private static ScrollRect Scroll(Transform parent)
	{
		var scroll = Add<ScrollRect>(parent);
		scroll.viewport = Add<RectTransform>(scroll.transform, "Viewport");
		scroll.content = Add<RectTransform>(scroll.viewport, "Content");
		return scroll;
	}

	// A slug scroll view with its scroll rect and page buttons.
	private static T SlugScroll<T>(Transform parent) where T : BaseScrollView
	{
		var view = Add<T>(parent);
		view.ScrollRect = Scroll(view.transform);
		view.ScrollUpButtonLerpToggle = Add<LerpToggleCanvasGroup>(view.transform, "Up");
		view.ScrollDownButtonLerpToggle = Add<LerpToggleCanvasGroup>(view.transform, "Down");
		view.ScrollUpButtonLerpToggle.gameObject.AddComponent<Button>();
		view.ScrollDownButtonLerpToggle.gameObject.AddComponent<Button>();
		return view;
	}

	// A scene's top bar: its back and settings buttons, title, canvas group and battery indicator.
	internal static TopBar BuildTopBar(Transform parent)
	{
		var topBar = Add<TopBar>(parent);
		topBar.BackButton = Add<XButton>(topBar.transform, "BackButton");
		topBar.SettingsButton = Add<XButton>(topBar.transform, "SettingsButton");
		topBar.Title = Add<TypogenicText>(topBar.transform, "Title");
		topBar.CanvasGroup = topBar.gameObject.AddComponent<CanvasGroup>();
		topBar.BatteryIndicator = Node("BatteryIndicator", topBar.transform);
		return topBar;
	}

	// A card histogram: its bars (mana costs, kinds, totals), the kind bars' tooltip and its toggles.
	internal static CardHistogram BuildHistogram(Transform parent)
	{
		var histogram = Add<CardHistogram>(parent);
		histogram.RectTransform = histogram.GetComponent<RectTransform>();
		histogram.Background = Add<RectTransform>(histogram.transform, "Background");
		histogram.LayoutElement = histogram.gameObject.AddComponent<LayoutElement>();
		var bars = new List<CardHistogramBar>();
		foreach (string bar in new[] { "Mana1", "Mana2", "Mana3", "Mana4", "Mana5", "Creature", "Spell", "Enchantment", "Artifact", "Totals" })
		{
			var histogramBar = Add<CardHistogramBar>(histogram.transform, bar);
			histogramBar.CardHistogram = histogram;
			histogramBar.CountText = Add<Text>(histogramBar.transform, "Count");
			bars.Add(histogramBar);
		}
		histogram.ManaBars = bars.GetRange(0, 5).ToArray();
		histogram.CreatureBar = bars[5];
		histogram.SpellBar = bars[6];
		histogram.EnchantmentBar = bars[7];
		histogram.ArtifactBar = bars[8];
		histogram.TotalsBar = bars[9];
		// the kind bars' tooltip: the gem pie and the cost curve of the bar's cards
		var tooltip = Add<CardHistogramTooltipType>(Node("Prefabs", histogram.transform).transform);
		histogram.CreatureBar.TooltipPrefab = tooltip;
		tooltip.transform.parent.gameObject.SetActive(false);
		tooltip.Text = Add<Text>(tooltip.transform);
		tooltip.LerpToggle = tooltip.gameObject.AddComponent<LerpToggleCanvasGroup>();
		tooltip.GemsPie = Add<CardHistogramPieGems>(tooltip.transform);
		var wedge = tooltip.GemsPie.WedgePrefab = Add<CardHistogramPieWedgeGems>(Node("Prefabs", tooltip.transform).transform);
		wedge.transform.parent.gameObject.SetActive(false);
		wedge.Wedge = Add<Image>(wedge.transform, "Wedge");
		wedge.InnerWedge = Add<Image>(wedge.transform, "InnerWedge");
		wedge.Label = Add<RectTransform>(wedge.transform, "Label");
		wedge.Text = Add<Text>(wedge.Label);
		wedge.Gems = new[] { Add<Image>(wedge.transform, "Gem0"), Add<Image>(wedge.transform, "Gem1"), Add<Image>(wedge.transform, "Gem2") };
		tooltip.CostCurve = Add<CardHistogramCostCurve>(tooltip.transform);
		for (int cost = 0; cost < tooltip.CostCurve.Bars.Length; ++cost)
		{
			var costBar = tooltip.CostCurve.Bars[cost] = Add<CardHistogramCostCurveBar>(tooltip.CostCurve.transform);
			costBar.Background = costBar.GetComponent<RectTransform>();
			costBar.CountText = Add<Text>(costBar.transform);
		}
		histogram.ToggleH = Add<SpriteToggle>(histogram.transform, "ToggleH");
		histogram.ToggleV = Add<SpriteToggle>(histogram.transform, "ToggleV");
		histogram.ToggleH.TargetGraphic = histogram.ToggleH.gameObject.AddComponent<Image>();
		histogram.ToggleV.TargetGraphic = histogram.ToggleV.gameObject.AddComponent<Image>();
		return histogram;
	}

	// The DeckEditor scene's roots: DeckEditorUi with its horizontal layout (collection with its filters, deck, histogram
	// with its bars, toggle and tooltip, tutorials), the vertical layout, the top bar, the gallery, the editor's buttons,
	// the naming screen (ArtSelectorUi), the tooltip canvases and the dialog prefab.
	internal static DeckEditorUi BuildDeckEditorScene()
	{
		// the dispatcher that the collection's filter thread hands its results to
		new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
		GameObject root = new GameObject("DeckEditor", typeof(RectTransform), typeof(Canvas));
		root.SetActive(false);
		BuildTopBar(root.transform);
		var gallery = Add<GalleryController>(root.transform);
		gallery.GalleryArt = Add<MeshRenderer>(gallery.transform, "GalleryArt");
		gallery.GalleryArt.gameObject.AddComponent<LerpToggle>();
		gallery.GalleryFrame = Add<LerpToggle>(gallery.transform, "GalleryFrame");
		gallery.overlayCamera = Add<Camera>(gallery.transform);
		var editor = root.AddComponent<DeckEditorUi>();
		var layout = editor.HorizontalEditorLayout = Node("HorizontalEditorLayout", root.transform);
		editor.VerticalEditorLayout = Node("VerticalEditorLayout", root.transform);

		var collection = Add<DeckEditorCollectionUi>(layout.transform);
		collection.DeckEditor = editor;
		collection.scrollrect = Scroll(collection.transform);
		collection.Panel = editor.collectionPanelH = editor.collectionPanelV = Node("CollectionPanel", collection.transform);
		collection.Panel.AddComponent<CanvasGroup>();
		collection.filters = Add<CardFilters>(collection.transform);
		collection.filters.SearchField = Add<InputField>(collection.filters.transform, "Search");
		collection.filters.FlagToggles = new[] { Add<Toggle>(collection.filters.transform, "Creatures") };
		collection.filters.filterUnownedCards = Add<Toggle>(collection.filters.transform, "Unowned");
		collection.filters.FlagToggleFlags = new[] { EditorFilterFlags.ShowCreatures };

		var deck = Add<DeckEditorDeckUi>(layout.transform);
		deck.DeckEditor = editor;
		deck.scrollrect = Scroll(deck.transform);
		deck.Panel = editor.deckPanelH = editor.deckPanelV = Node("DeckPanel", deck.transform);
		deck.Panel.AddComponent<CanvasGroup>();
		deck.NameLabel = Add<Text>(deck.transform, "Name");
		deck.DeckCount = Add<Text>(deck.transform, "Count");
		deck.DeckCount.gameObject.AddComponent<EventTrigger>();
		deck.FilterPanel = Add<RectTransform>(deck.transform, "FilterPanel");
		deck.ScrollPrevButton = Add<Button>(deck.transform, "Prev");
		deck.ScrollNextButton = Add<Button>(deck.transform, "Next");
		deck.ScrollPrevButton.gameObject.AddComponent<LerpToggleCanvasGroup>();
		deck.ScrollNextButton.gameObject.AddComponent<LerpToggleCanvasGroup>();

		BuildHistogram(layout.transform);
		Add<DraftPicksContainerResizer>(layout.transform).RectTransform = layout.GetComponent<RectTransform>();
		editor.tutorialsH = editor.tutorialsV = Node("Tutorials", layout.transform).transform;
		foreach (string tutorial in new[] { "TopPanelTutorial", "BottomPanelTutorial", "FilterPanelTutorial", "RenameDeckTutorial", "HistogramTutorial", "PageTutorial" })
		{
			Add<LerpToggleCanvasGroup>(editor.tutorialsH, tutorial);
		}

		editor.TopBarOverlay = Node("TopBarOverlay", root.transform);
		editor.BackPanel = Add<Canvas>(root.transform, "BackPanel");
		editor.BackPanel.gameObject.AddComponent<CanvasGroup>();
		editor.NameButton = Add<XButton>(root.transform, "NameButton");
		editor.EditNameButton = Add<ProxyButton>((editor.EditNameButtonObject = Node("EditName", root.transform)).transform);
		editor.ExportButton = Add<ProxyButton>((editor.ExportButtonObject = Node("Export", root.transform)).transform);
		editor.ImportButton = Add<ProxyButton>((editor.ImportButtonObject = Node("Import", root.transform)).transform);
		editor.SnapshotButton = Add<ProxyButton>((editor.SnapshotButtonObject = Node("Snapshot", root.transform)).transform);
		editor.PurchaseEssenceButton = Add<ProxyButton>((editor.PurchaseEssenceObject = Node("PurchaseEssence", root.transform)).transform);
		editor.HelpButton = Add<XButton>(root.transform, "Help");
		editor.Marquee = Add<Marquee>(root.transform);
		var names = editor.ArtSelectorUi = Add<ArtSelectorUi>(root.transform);
		names.DeckEditorUi = editor;
		names.NamePanel = Node("NamePanel", names.transform);
		names.NameField = Add<ProxyInputField>(names.NamePanel.transform, "NameField");
		names.TopBarOverlay = Node("TopBarOverlay", names.transform);
		names.ScrollView = SlugScroll<DeckManagerScrollView>(names.transform);
		names.DeckSlugPrefab = Add<DeckSlug>(Node("Prefabs", names.transform).transform);
		names.DeckSlugPrefab.transform.parent.gameObject.SetActive(false);
		names.OKButton = Add<ProxyButton>(names.transform, "OK");
		names.CancelButton = Add<ProxyButton>(names.transform, "Cancel");
		names.SelectDeckArtButton = Add<ProxyToggle>(names.transform, "DeckArt");
		names.SelectCardBackButton = Add<ProxyToggle>(names.transform, "CardBack");
		names.SelectCardTrimButton = Add<ProxyToggle>(names.transform, "CardTrim");
		names.DeckArtPreview = Add<RawImage>(names.transform, "Preview");
		names.LayoutParent = Node("Layout", names.transform);
		names.CardbackSelection = Add<CardbackSelectionUi>(names.transform);
		names.CardbackSelection.ScrollView = SlugScroll<CardbackScrollView>(names.CardbackSelection.transform);
		names.CardbackSelection.PreviewSlug = Add<CardbackSlug>(names.CardbackSelection.transform, "Preview");
		names.CardbackSelection.PreviewSlug.Art = names.CardbackSelection.PreviewSlug.gameObject.AddComponent<MeshRenderer>();
		names.CardbackSelection.PreviewSlug.Art.sharedMaterial = new Material((Shader)null);
		names.CardbackSelection.FavoriteCanvasToggle = Add<LerpToggleCanvasGroup>(names.CardbackSelection.transform, "Favorite");
		// the tooltip canvases
		var tooltips = Add<TooltipManager<UITooltip>>(root.transform);
		var camera = Add<Camera>(tooltips.transform);
		tooltips.DefaultCanvas = Add<Canvas>(tooltips.transform, "Tooltips");
		tooltips.AboveOverlayCanvas = Add<Canvas>(tooltips.transform, "AboveOverlay");
		tooltips.DefaultCanvas.worldCamera = tooltips.AboveOverlayCanvas.worldCamera = camera;
		tooltips.DefaultCanvasContent = Add<RectTransform>(tooltips.DefaultCanvas.transform, "Content");
		tooltips.AboveOverlayCanvasContent = Add<RectTransform>(tooltips.AboveOverlayCanvas.transform, "Content");
		// the game's dialog prefab (export, import and save ask or tell through it)
		var dialog = Add<GameDialog>(Node("Prefabs", root.transform).transform);
		dialog.transform.parent.gameObject.SetActive(false);
		dialog.Panel = Add<XPanel>(dialog.transform);
		dialog.Text = Add<Text>(dialog.transform);
		dialog.Buttons = new[] { Add<ProxyButton>(dialog.transform, "Button0"), Add<ProxyButton>(dialog.transform, "Button1") };
		GameDatabase.Instance.prefabs.GameDialog = dialog;
		root.SetActive(true);
		return editor;
	}

	// The stand-alone client (new saved data) opens the editor on a new deck as the deck manager's New button does: a new
	// deck from the client, edited with the default settings. The first time, the editor's tutorial is shown; each click
	// on the screen moves it on.
	private static ClientController OpenEditorOnNewDeck(System.Func<DeckEditorUi> editor, ClientController client = null)
	{
		if (client == null)
		{
			TestHost.FreshData("Deck");
			client = TestHost.StartStandAloneClient();
		}
		var settings = new EditorSettings();
		settings.ResetToDefault();
		settings.Deck = client.CreateDeck("New Deck");
		client.ShowEditor(settings);
		TestHost.Run(() => editor() != null && editor().CollectionUi != null && editor().CollectionUi.Cards.Count > 0);
		for (int click = 0; click < 10 && ModalStates.Instance.IsActive(ModalState.DeckEditorTutorial); ++click)
		{
			FullScreenOverlay.Instance.Click();
		}
		Assert.False(ModalStates.Instance.IsActive(ModalState.DeckEditorTutorial));
		return client;
	}

	private static readonly PointerEventData RightClick = new PointerEventData(null) { button = PointerEventData.InputButton.Right };

	[Fact]
	public void NewDeckIsFilteredFromTheCollectionBuiltNamedExportedImportedAndSavedInTheDeckEditorWithoutAFault()
	{
		DeckEditorUi editor = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => editor = scene.name == "DeckEditor" ? BuildDeckEditorScene() : editor;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			var faults = TestHost.Faults(() =>
			{
				ClientController client = OpenEditorOnNewDeck(() => editor);
				var collection = editor.CollectionUi;
				int all = collection.Cards.Count;
				// the creature filter shows only the collection's creatures (and the paths and powers a deck takes)
				collection.Filters.FlagToggles[0].isOn = true;
				TestHost.Run(() => collection.Cards.Count < all);
				Assert.All(collection.Cards, card => Assert.Contains(card.CardData.type, new[] { CardType.Creature, CardType.Path, CardType.Power }));
				// a right click on a collection card puts a copy in the deck; the histogram counts it by kind and cost
				var creature = collection.Cards.OfType<EditorCard>().First(card => card.CardData.type == CardType.Creature);
				CardData whelp = creature.CardData;
				editor.OnPointerClick(RightClick, creature);
				TestHost.Run(() => editor.Deck.Count > 0);
				Assert.Equal(1u, editor.Deck.GetCardCount(whelp.guid));
				Assert.Equal(1, editor.Histogram.CreatureBar.Count);
				Assert.Equal(1, editor.Histogram.ManaBars[Mathf.Clamp(whelp.ConvertedManaCost, 1, 5) - 1].Count);
				// named on its naming screen (with the deck's art and card back): the name field, then OK
				editor.OnSettingsNameButtonClicked();
				editor.ArtSelectorUi.NameField.Instance.text = "Embers";
				editor.ArtSelectorUi.OKButton.Instance.onClick.Invoke();
				Assert.Equal("Embers", editor.Deck.Name);
				// exported as text; taken out of the deck, then imported back from the text
				editor.OnExportButtonClicked();
				string text = GUIUtility.systemCopyBuffer;
				Assert.Contains("name: Embers", text);
				Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
				var inDeck = editor.DeckUi.Cards.OfType<EditorCard>().Single(card => card.Guid == whelp.guid);
				editor.OnPointerClick(RightClick, inDeck);
				TestHost.Run(() => editor.Deck.Count == 0);
				Assert.Equal(0, editor.Histogram.CreatureBar.Count);
				editor.OnImportButtonClicked();
				Assert.Equal(1u, editor.Deck.GetCardCount(whelp.guid));
				Assert.Equal(1, editor.Histogram.CreatureBar.Count);
				// the creature bar's tooltip shows its cost curve
				editor.Histogram.CreatureBar.OnPointerEnter(new PointerEventData(null));
				BoardTests.Step(60, () => false);
				var curve = Object.FindObjectOfType<CardHistogramCostCurve>();
				Assert.Equal(1, curve.Bars[Mathf.Clamp(whelp.ConvertedManaCost, 1, curve.Bars.Length) - 1].Count);
				editor.Histogram.CreatureBar.OnPointerExit(new PointerEventData(null));
				// saved through the game's save path to the stand-alone player's data; a deck under the minimum size is asked
				// about first, and Yes saves it
				editor.OnSettingsSaveAndExitButtonClicked();
				Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
				Deck saved = PlayerSaveData.Load(client.PlayerName).decks.Single(deck => deck.Name == "Embers");
				Assert.Equal(1u, saved.GetCardCount(whelp.guid));
				Assert.Contains(client.DeckDigests, digest => digest.Dbid == saved.Dbid);
				BoardTests.Step(600, () => SceneManager.GetActiveScene().name != "DeckEditor");
				Assert.Equal("MainMenu2", SceneManager.GetActiveScene().name);
			});
			Assert.Empty(faults);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	// The rules the editor's job rests on: a card goes into the deck no more often than the player owns it, and an import
	// that names no known card is reported and leaves the deck as it was.
	[Fact]
	public void EditorRefusesMoreCopiesThanOwnedAndReportsAnImportOfUnknownCards()
	{
		DeckEditorUi editor = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => editor = scene.name == "DeckEditor" ? BuildDeckEditorScene() : editor;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			ClientController client = OpenEditorOnNewDeck(() => editor);
			var creature = editor.CollectionUi.Cards.OfType<EditorCard>().First(card => card.CardData.type == CardType.Creature);
			GUID guid = creature.Guid;
			uint owned = client.Collection.GetCardCount(guid);
			Assert.True(owned < GameDatabase.GetMaxCountInDeckByRarity(creature.CardData.rarity));
			for (uint click = 0; click <= owned; ++click)
			{
				editor.OnPointerClick(RightClick, creature);
				TestHost.Run(() => editor.Deck.GetCardCount(guid) > click || click == owned);
			}
			BoardTests.Step(60, () => false);  // a card wrongly let through would land by now
			Assert.Equal(owned, editor.Deck.GetCardCount(guid));

			// the deck holds cards, so the editor asks before it imports; OK
			GUIUtility.systemCopyBuffer = "name: Ghosts\r\n2 No Such Card\r\n";
			editor.OnImportButtonClicked();
			Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
			Assert.Equal("The clipboard does not hold a deck.", Object.FindObjectOfType<GameDialog>().Text.text);
			Assert.Equal("New Deck", editor.Deck.Name);
			Assert.Equal(owned, editor.Deck.GetCardCount(guid));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	[Fact]
	public void SignedInADeckSavedInTheEditorIsKeptByTheServerAndListed()
	{
		server = new ServerHost();
		DeckEditorUi editor = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => editor = scene.name == "DeckEditor" ? BuildDeckEditorScene() : editor;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			Assert.Empty(TestHost.Faults(() =>
			{
				ClientController client = OpenEditorOnNewDeck(() => editor, TestHost.SignInNewGuest("DeckOnline", server));
				int decks = client.DeckDigests.Count;
				var creature = editor.CollectionUi.Cards.OfType<EditorCard>().First(card => card.CardData.type == CardType.Creature);
				GUID guid = creature.Guid;
				editor.OnPointerClick(RightClick, creature);
				TestHost.Run(() => editor.Deck.Count > 0);
				// saved under the minimum size: Yes
				editor.OnSettingsSaveAndExitButtonClicked();
				Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
				TestHost.Run(() => SceneManager.GetActiveScene().name == "MainMenu2");

				Assert.Equal(decks + 1, client.DeckDigests.Count);
				Deck saved = client.GetDeck(client.LastEditedDeck);
				Assert.Equal("New Deck", saved.Name);
				Assert.Equal(1u, saved.GetCardCount(guid));
			}));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	[Fact]
	public void SignedInTheCraftingPanelUnmakesAndMakesACardWithTheServersEssenceAndOneIsRefusedForWantOfIt()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("CraftOnline", server);
			GUID epic = new GUID(1005), rare = new GUID(1091);
			// the collection scene's top bar, the crafting effects' prefab and the card info's crafting panel
			TestHost.Add<TopBar>(MainMenu2.Instance.transform);
			GameDatabase.Instance.prefabs.MakeFx = GameDatabase.Instance.prefabs.UnmakeFx = TestHost.Add<FxRoot>(null);
			var panel = TestHost.Add<CraftingPanel>(null);
			panel.gameObject.AddComponent<CanvasGroup>();
			panel.MakeButtonPanel = panel.MakeButton.gameObject;
			panel.gameObject.SetActive(true);
			EngineLoop.Step(1f / 60f);
			void Show(GUID guid)
			{
				var card = new GameObject("Card").AddComponent<EditorCard>();
				card.info = CardCollectionUi.getEditorCardInfo(client.Collection, guid);
				panel.Init(null, card, null);
			}

			// the epic card's three copies are all in the starter deck: the panel asks first
			Show(epic);
			panel.UnmakeButton.Instance.onClick.Invoke();
			TestHost.Run(() => Object.FindObjectOfType<GameDialog>() != null);
			Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
			TestHost.Run(() => client.Essence == 400 && panel.Interactable);
			Assert.Equal(2u, client.Collection.GetCardCount(epic));
			Show(rare);
			Assert.Matches("^Make\n.*>-400<", panel.MakeButton.Text);
			panel.MakeButton.Instance.onClick.Invoke();
			TestHost.Run(() => client.Collection.GetCardCount(rare) == 1 && panel.Interactable);
			Assert.Equal(0, client.Essence);
			Assert.False(panel.MakeButton.Instance.Interactable);

			// the server refuses it too
			string error = null;
			client.MakeCard(rare, false, e => error = e);
			TestHost.Run(() => error != null);
			Assert.Equal("NotEnoughEssence", error);
			Assert.Equal(1u, client.Collection.GetCardCount(rare));
		}));
	}

	// The rules that crafting rests on: a wild card of the card's set, rarity and colour makes it instead of essence; the
	// copies beyond what a deck holds are counted, then unmade, at the unmaking price.
	[Fact]
	public void SignedInAWildCardMakesACardAndAutoUnmakeUnmakesTheCopiesBeyondTheDeckMaximum()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("WildOnline", server);
			GUID wild = new GUID(8003), rare = new GUID(1091), common = new GUID(1001);
			var won = new Rewards();
			won.AddCards(wild, 1, false);
			won.AddCards(common, 3, false);
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
			TestHost.Ask(client, token => new GetCollectionMessage(token));
			Assert.Equal(1u, client.GetApplicableWildCardCount(CardDatabase.Instance.GetCardData(rare)));

			string error = "none";
			client.MakeCard(rare, true, e => error = e);
			TestHost.Run(() => error != "none");
			Assert.Null(error);
			Assert.Equal(1u, client.Collection.GetCardCount(rare));
			Assert.Equal(0u, client.Collection.GetCardCount(wild));
			Assert.Equal(0, client.Essence);

			var info = Assert.IsType<AutoUnmake_FeCl>(TestHost.Ask(client, token => new AutoUnmake_ClFe(token, sendInfoOnly: true)));
			Assert.Equal((2, 10), (info.Count, info.Essence));
			var unmade = Assert.IsType<AutoUnmake_FeCl>(TestHost.Ask(client, token => new AutoUnmake_ClFe(token)));
			Assert.Equal((0, 10), (unmade.Essence, Assert.Single(unmade.Cards).essence));
			Assert.Equal(4u, Assert.IsType<CollectionDataMessage>(TestHost.Ask(client, token => new GetCollectionMessage(token))).Collection.GetCardCount(common));
		}));
	}
}
