// The host's part for the DeckEditor scene (what Unity reads from its scene file): the editor, its collection, deck,
// histogram, top bar and naming screen; the top bar and the histogram that the Draft scene holds too; the CardCollection
// scene; the card info and crafting panels of both; the editor's card prefabs.
using System.Collections.Generic;
using System.Linq;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Program
{
	// A UI object (with a RectTransform) under the parent, with the component.
	private static T Ui<T>(Transform parent, string name = null) where T : Component
	{
		// Without a name the object takes the component's type name, so unnamed siblings of one
		// type share a name (two Text children, say).
		return Node(name ?? typeof(T).Name, parent).AddComponent<T>();
	}

	// A scroll rect with its viewport and content.
	private static ScrollRect Scroll(Transform parent)
	{
		var scroll = Ui<ScrollRect>(parent);
		// The viewport is set before the content because the content is made under it.
		scroll.viewport = Ui<RectTransform>(scroll.transform, "Viewport");
		scroll.content = Ui<RectTransform>(scroll.viewport, "Content");
		return scroll;
	}

	// A slug scroll view with its scroll rect and page buttons.
	private static T SlugScroll<T>(Transform parent) where T : BaseScrollView
	{
		var view = Ui<T>(parent);
		view.ScrollRect = Scroll(view.transform);
		// Each page button is a LerpToggleCanvasGroup object that also carries a Button, so its
		// fade and its click share one object.
		view.ScrollUpButtonLerpToggle = Ui<LerpToggleCanvasGroup>(view.transform, "Up");
		view.ScrollDownButtonLerpToggle = Ui<LerpToggleCanvasGroup>(view.transform, "Down");
		view.ScrollUpButtonLerpToggle.gameObject.AddComponent<Button>();
		view.ScrollDownButtonLerpToggle.gameObject.AddComponent<Button>();
		return view;
	}

	// A scene's top bar: its back and settings buttons, title, canvas group, battery indicator and clock.
	private static TopBar BuildTopBar(Transform parent)
	{
		var topBar = Ui<TopBar>(parent);
		topBar.BackButton = Ui<XButton>(topBar.transform, "BackButton");
		topBar.SettingsButton = Ui<XButton>(topBar.transform, "SettingsButton");
		topBar.Title = Ui<TypogenicText>(topBar.transform, "Title");
		topBar.CanvasGroup = topBar.gameObject.AddComponent<CanvasGroup>();
		topBar.BatteryIndicator = Node("BatteryIndicator", topBar.transform);
		topBar.ClockText = Ui<Text>(topBar.transform, "ClockText");
		return topBar;
	}

	// A button of the deck editor's back panel: its label shows the words of its key; it calls the handler.
	private static void BackPanelButton(DeckEditorUi editor, string key, UnityEngine.Events.UnityAction onClick)
	{
		// The object is named after the key, and the handler given is the only listener this adds.
		var button = Ui<ProxyButton>(editor.BackPanel.transform, key);
		KeyLabelled(button);
		button.Text = key;
		button.Instance.onClick.AddListener(onClick);
	}

	// A card histogram: its bars (mana costs, kinds, totals), the kind bars' tooltip and its toggles.
	private static CardHistogram BuildHistogram(Transform parent)
	{
		var histogram = Ui<CardHistogram>(parent);
		histogram.RectTransform = histogram.GetComponent<RectTransform>();
		histogram.Background = Ui<RectTransform>(histogram.transform, "Background");
		histogram.LayoutElement = histogram.gameObject.AddComponent<LayoutElement>();
		var bars = new List<CardHistogramBar>();
		// The order of these names is the one the indices below read: 0 to 4 are the mana bars, 5
		// to 8 creature, spell, enchantment and artifact, 9 the totals. Adding or moving a name
		// shifts them all.
		foreach (string bar in new[] { "Mana1", "Mana2", "Mana3", "Mana4", "Mana5", "Creature", "Spell", "Enchantment", "Artifact", "Totals" })
		{
			var histogramBar = Ui<CardHistogramBar>(histogram.transform, bar);
			histogramBar.CardHistogram = histogram;
			histogramBar.CountText = Ui<Text>(histogramBar.transform, "Count");
			bars.Add(histogramBar);
		}
		histogram.ManaBars = bars.GetRange(0, 5).ToArray();
		histogram.CreatureBar = bars[5];
		histogram.SpellBar = bars[6];
		histogram.EnchantmentBar = bars[7];
		histogram.ArtifactBar = bars[8];
		histogram.TotalsBar = bars[9];
		// the kind bars' tooltip: the gem pie and the cost curve of the bar's cards
		var tooltip = Ui<CardHistogramTooltipType>(Node("Prefabs", histogram.transform).transform);
		// One tooltip prefab serves the four kind bars; the mana and totals bars get none.
		histogram.CreatureBar.TooltipPrefab = histogram.SpellBar.TooltipPrefab = histogram.EnchantmentBar.TooltipPrefab = histogram.ArtifactBar.TooltipPrefab = tooltip;
		// The holder is made inactive, not the tooltip, so the prefab keeps its own active flag
		// and a copy made under an active parent shows at once.
		tooltip.transform.parent.gameObject.SetActive(false);
		tooltip.Text = Ui<Text>(tooltip.transform);
		tooltip.LerpToggle = tooltip.gameObject.AddComponent<LerpToggleCanvasGroup>();
		tooltip.GemsPie = Ui<CardHistogramPieGems>(tooltip.transform);
		var wedge = tooltip.GemsPie.WedgePrefab = Ui<CardHistogramPieWedgeGems>(Node("Prefabs", tooltip.transform).transform);
		// The wedge follows the same pattern: its holder is the inactive object, not the wedge.
		wedge.transform.parent.gameObject.SetActive(false);
		wedge.Wedge = Ui<Image>(wedge.transform, "Wedge");
		wedge.InnerWedge = Ui<Image>(wedge.transform, "InnerWedge");
		wedge.Label = Ui<RectTransform>(wedge.transform, "Label");
		wedge.Text = Ui<Text>(wedge.Label);
		wedge.Gems = new[] { Ui<Image>(wedge.transform, "Gem0"), Ui<Image>(wedge.transform, "Gem1"), Ui<Image>(wedge.transform, "Gem2") };
		tooltip.CostCurve = Ui<CardHistogramCostCurve>(tooltip.transform);
		// The loop takes its length from the Bars array that CardHistogramCostCurve already holds;
		// it fills those slots and adds none.
		for (int cost = 0; cost < tooltip.CostCurve.Bars.Length; ++cost)
		{
			var costBar = tooltip.CostCurve.Bars[cost] = Ui<CardHistogramCostCurveBar>(tooltip.CostCurve.transform);
			// The bar's own RectTransform serves as its background.
			costBar.Background = costBar.GetComponent<RectTransform>();
			costBar.CountText = Ui<Text>(costBar.transform);
		}
		histogram.ToggleH = Ui<SpriteToggle>(histogram.transform, "ToggleH");
		histogram.ToggleV = Ui<SpriteToggle>(histogram.transform, "ToggleV");
		// Each toggle's target graphic is an Image on the toggle's own object.
		histogram.ToggleH.TargetGraphic = histogram.ToggleH.gameObject.AddComponent<Image>();
		histogram.ToggleV.TargetGraphic = histogram.ToggleV.gameObject.AddComponent<Image>();
		return histogram;
	}

	// The card info panel that a zoomed card shows beside it (its set and rarity, lore, illustrator and favourite button, on
	// a canvas of its own with the canvas's camera) and the crafting panel under it (the make and unmake buttons on their
	// panels, labelled with their costs, the essence and wild card toggles with their counters (each with its text) and
	// icons, the tooltips button's panel with its key-labelled button), both hidden until a card is zoomed; the crafting
	// effects' prefab (GameDatabase's MakeFx, MakeWildFx and UnmakeFx) under the scene's inactive prefabs holder.
	private static CardInfoPanel CardInfoAndCraftingPanels(Transform root, out CraftingPanel crafting)
	{
		var canvas = Ui<Canvas>(root, "CardInfoCanvas");
		canvas.worldCamera = Ui<Camera>(canvas.transform);
		var group = Node("CardInfoPanel", canvas.transform).AddComponent<CanvasGroup>();
		var info = group.gameObject.AddComponent<CardInfoPanel>();
		info.CanvasGroup = group;
		info.Canvas = canvas;
		info.LerpToggle = info.gameObject.AddComponent<LerpToggleBase>();
		info.SetAndRarityText = Ui<Text>(info.transform, "SetAndRarity");
		info.SetAndRarityIcon = Ui<Image>(info.transform, "SetAndRarityIcon");
		info.LoreText = Ui<Text>(info.transform, "Lore");
		info.IllustratorText = Ui<Text>(info.transform, "Illustrator");
		info.FavoriteButton = Ui<Button>(info.transform, "Favorite");
		// Hidden only after every field is set; it stays hidden until a card is zoomed.
		info.gameObject.SetActive(false);
		// group is reused: from here on it is the crafting panel's canvas group, while info keeps
		// the first one.
		group = Node("CraftingPanel", canvas.transform).AddComponent<CanvasGroup>();
		crafting = group.gameObject.AddComponent<CraftingPanel>();
		crafting.CanvasGroup = group;
		crafting.LerpToggle = crafting.gameObject.AddComponent<LerpToggleBase>();
		// The assignment inside the call stores the panel before its transform parents the button.
		crafting.MakeButton = Ui<ProxyButton>((crafting.MakeButtonPanel = Node("MakeButtonPanel", crafting.transform)).transform, "MakeButton");
		Labelled(crafting.MakeButton);
		crafting.UnmakeButton = Ui<ProxyButton>((crafting.UnmakeButtonPanel = Node("UnmakeButtonPanel", crafting.transform)).transform, "UnmakeButton");
		Labelled(crafting.UnmakeButton);
		crafting.EssenceButton = Ui<XToggle>(crafting.transform, "EssenceButton");
		crafting.EssenceNumberCounter = Ui<AnimatedNumberCounter>(crafting.EssenceButton.transform);
		// This text is held by no field; it exists only as the counter's child.
		Ui<Text>(crafting.EssenceNumberCounter.transform);
		crafting.EssenceIcon = Ui<Image>(crafting.EssenceButton.transform, "EssenceIcon");
		crafting.WildButton = Ui<XToggle>(crafting.transform, "WildButton");
		crafting.WildCounter = Ui<AnimatedNumberCounter>(crafting.WildButton.transform);
		Ui<Text>(crafting.WildCounter.transform);
		crafting.WildIcon = Ui<Image>(crafting.WildButton.transform, "WildIcon");
		// This panel is a child of the canvas, not of the crafting panel, so hiding the crafting
		// panel leaves it as it is; it is hidden on its own below.
		crafting.CraftingTooltipsButtonPanel = Ui<XPanel>(canvas.transform, "CraftingTooltipsButtonPanel");
		crafting.CraftingTooltipsToggleButton = Ui<ProxyButton>(crafting.CraftingTooltipsButtonPanel.transform, "CraftingTooltipsToggleButton");
		KeyLabelled(crafting.CraftingTooltipsToggleButton);
		crafting.CraftingTooltipsButtonPanel.gameObject.SetActive(false);
		crafting.gameObject.SetActive(false);
		Transform prefabs = Node("Prefabs", root).transform;
		// The holder goes inactive before the effect is added, so FxRoot's Awake and OnEnable
		// never run on the prefab itself.
		prefabs.gameObject.SetActive(false);
		// One FxRoot serves all three effects. Each call replaces GameDatabase's three fields, and
		// the CardCollection scene calls this too, so the scene built last owns them.
		GameDatabase.Instance.prefabs.MakeFx = GameDatabase.Instance.prefabs.MakeWildFx = GameDatabase.Instance.prefabs.UnmakeFx = Ui<FxRoot>(prefabs);
		return info;
	}

	// The editor's card (GameDatabase's EditorCard and EditorCardEx prefabs, kept over scene loads under the holder given):
	// its art, collider and lock plate (shown on a card not owned), its count plate with the count text (shown on a zoomed
	// or dragged card) and its pips and phantom pips, one for each copy that a deck may hold.
	private static T EditorCardPrefab<T>(Transform prefabs) where T : EditorCard
	{
		var card = Ui<T>(prefabs);
		card.artMesh = Ui<MeshRenderer>(card.transform, "Art");
		card.Collider = card.gameObject.AddComponent<BoxCollider>();
		card.LockPlate = Node("LockPlate", card.transform);
		card.CountPlate = Node("CountPlate", card.transform);
		card.CountText = Ui<TextMeshPro>(card.CountPlate.transform, "CountText");
		card.CountPlate.SetActive(false);
		// The pip count is the largest per-rarity limit: with limits 3, 2, 2 and 1, each card gets
		// Pip0 to Pip2 and PhantomPip0 to PhantomPip2. An empty limit list makes Max throw.
		int copies = (int)GameDatabase.Instance.gameData.MaxCountInDeckByRarity.Max();
		card.Pips = Enumerable.Range(0, copies).Select(pip => Node("Pip" + pip, card.transform)).ToArray();
		card.PhantomPips = Enumerable.Range(0, copies).Select(pip => Node("PhantomPip" + pip, card.transform)).ToArray();
		// Every pip starts hidden.
		foreach (GameObject pip in card.Pips.Concat(card.PhantomPips))
		{
			pip.SetActive(false);
		}
		return card;
	}

	// The DeckEditor scene's roots: DeckEditorUi with its horizontal layout (collection with its filters and completion
	// text, deck, histogram with its bars, toggle and tooltip, tutorials), the vertical layout, the top bar (with the
	// essence counter that crafting reads), the gallery, the card zoom targets, the card info and crafting panels, the
	// back panel (save and exit, exit without saving, cancel), the editor's buttons (Name, Export and Import with their
	// words), its marquee's text, the naming screen (ArtSelectorUi, with its deck slug prefab's name, the card back
	// selection and its slug prefab) and the tooltip canvases (the game's dialog is the first scene's).
	private static DeckEditorUi BuildDeckEditorScene()
	{
		GameObject root = new GameObject("DeckEditor", typeof(RectTransform), typeof(Canvas));
		// The root stays inactive while it is filled, so no component's Awake or OnEnable runs
		// until SetActive(true) at the end, with every field below set.
		root.SetActive(false);
		var topBar = BuildTopBar(root.transform);
		topBar.EssenceCounter = Ui<AnimatedNumberCounter>(topBar.transform, "EssenceCounter");
		var gallery = Ui<GalleryController>(root.transform);
		gallery.GalleryArt = Ui<MeshRenderer>(gallery.transform, "GalleryArt");
		gallery.GalleryArt.gameObject.AddComponent<LerpToggle>();
		gallery.GalleryFrame = Ui<LerpToggle>(gallery.transform, "GalleryFrame");
		gallery.overlayCamera = Ui<Camera>(gallery.transform);
		var editor = root.AddComponent<DeckEditorUi>();
		// Collection, deck, histogram, resizer and tutorials all go under the horizontal layout;
		// the vertical one is left empty.
		var layout = editor.HorizontalEditorLayout = Node("HorizontalEditorLayout", root.transform);
		editor.VerticalEditorLayout = Node("VerticalEditorLayout", root.transform);

		var collection = Ui<DeckEditorCollectionUi>(layout.transform);
		collection.DeckEditor = editor;
		collection.scrollrect = Scroll(collection.transform);
		// Both the H and V fields name this one panel object.
		collection.Panel = editor.collectionPanelH = editor.collectionPanelV = Node("CollectionPanel", collection.transform);
		collection.Panel.AddComponent<CanvasGroup>();
		collection.filters = Ui<CardFilters>(collection.transform);
		collection.filters.SearchField = Ui<InputField>(collection.filters.transform, "Search");
		// FlagToggles and FlagToggleFlags are paired by index (toggle i filters flag i), so the
		// two arrays must keep one length.
		collection.filters.FlagToggles = new[] { Ui<Toggle>(collection.filters.transform, "Creatures") };
		collection.filters.filterUnownedCards = Ui<Toggle>(collection.filters.transform, "Unowned");
		collection.filters.filterCrafting = Ui<Toggle>(collection.filters.transform, "Crafting");
		collection.filters.FlagToggleFlags = new[] { EditorFilterFlags.ShowCreatures };
		collection.filters.CompletionText = Ui<Text>(collection.filters.transform, "Completion");

		var deck = Ui<DeckEditorDeckUi>(layout.transform);
		deck.DeckEditor = editor;
		deck.scrollrect = Scroll(deck.transform);
		deck.Panel = editor.deckPanelH = editor.deckPanelV = Node("DeckPanel", deck.transform);
		deck.Panel.AddComponent<CanvasGroup>();
		deck.NameLabel = Ui<Text>(deck.transform, "Name");
		deck.DeckCount = Ui<Text>(deck.transform, "Count");
		deck.DeckCount.gameObject.AddComponent<EventTrigger>();
		deck.FilterPanel = Ui<RectTransform>(deck.transform, "FilterPanel");
		deck.ScrollPrevButton = Ui<Button>(deck.transform, "Prev");
		deck.ScrollNextButton = Ui<Button>(deck.transform, "Next");
		deck.ScrollPrevButton.gameObject.AddComponent<LerpToggleCanvasGroup>();
		deck.ScrollNextButton.gameObject.AddComponent<LerpToggleCanvasGroup>();

		// The histogram returned here is not stored in any of the editor's fields.
		BuildHistogram(layout.transform);
		// The resizer's RectTransform field is given the horizontal layout's, not its own.
		Ui<DraftPicksContainerResizer>(layout.transform).RectTransform = layout.GetComponent<RectTransform>();
		// One Tutorials object serves both layouts' fields; the six tutorials below are made under
		// it.
		editor.tutorialsH = editor.tutorialsV = Node("Tutorials", layout.transform).transform;
		foreach (string tutorial in new[] { "TopPanelTutorial", "BottomPanelTutorial", "FilterPanelTutorial", "RenameDeckTutorial", "HistogramTutorial", "PageTutorial" })
		{
			Ui<LerpToggleCanvasGroup>(editor.tutorialsH, tutorial);
		}

		editor.cardZoomTarget = Node("CardZoomTarget", root.transform).transform;
		editor.cardZoomTargetPath = Node("CardZoomTargetPath", root.transform).transform;
		// The crafting panel is written straight into the editor's field through out.
		editor.CardInfoPanel = CardInfoAndCraftingPanels(root.transform, out editor.CraftingPanel);
		editor.TopBarOverlay = Node("TopBarOverlay", root.transform);
		editor.BackPanel = Ui<Canvas>(root.transform, "BackPanel");
		editor.BackPanel.gameObject.AddComponent<CanvasGroup>();
		// the back panel, hidden until a changed deck's Back shows it: its buttons, labelled, wired as the prefab wires them
		BackPanelButton(editor, "DeckEditor_SaveAndExit", editor.OnSettingsSaveAndExitButtonClicked);
		BackPanelButton(editor, "DeckEditor_ExitWithoutSaving", editor.OnSettingsExitWithoutSavingButtonClicked);
		BackPanelButton(editor, "Cancel", editor.OnSettingsCancelButtonClicked);
		editor.BackPanel.gameObject.SetActive(false);
		editor.NameButton = Ui<XButton>(root.transform, "NameButton");
		// Each ProxyButton sits on an object of its own, and both are held by fields. Snapshot and
		// PurchaseEssence get no label.
		editor.EditNameButton = Ui<ProxyButton>((editor.EditNameButtonObject = Node("EditName", root.transform)).transform);
		Labelled(editor.EditNameButton, "Name");
		editor.ExportButton = Ui<ProxyButton>((editor.ExportButtonObject = Node("Export", root.transform)).transform);
		Labelled(editor.ExportButton, "Export");
		editor.ImportButton = Ui<ProxyButton>((editor.ImportButtonObject = Node("Import", root.transform)).transform);
		Labelled(editor.ImportButton, "Import");
		editor.SnapshotButton = Ui<ProxyButton>((editor.SnapshotButtonObject = Node("Snapshot", root.transform)).transform);
		editor.PurchaseEssenceButton = Ui<ProxyButton>((editor.PurchaseEssenceObject = Node("PurchaseEssence", root.transform)).transform);
		editor.HelpButton = Ui<XButton>(root.transform, "Help");
		editor.Marquee = Ui<Marquee>(root.transform);
		editor.Marquee.Text = Ui<Text>(editor.Marquee.transform);
		var names = editor.ArtSelectorUi = Ui<ArtSelectorUi>(root.transform);
		names.DeckEditorUi = editor;
		names.NamePanel = Node("NamePanel", names.transform);
		names.NameField = Ui<ProxyInputField>(names.NamePanel.transform, "NameField");
		names.TopBarOverlay = Node("TopBarOverlay", names.transform);
		names.ScrollView = SlugScroll<DeckManagerScrollView>(names.transform);
		// The slug prefab's holder is made inactive below, not the prefab.
		names.DeckSlugPrefab = Ui<DeckSlug>(Node("Prefabs", names.transform).transform);
		names.DeckSlugPrefab.NameText = Ui<TextMeshProUGUI>(names.DeckSlugPrefab.transform, "Name");
		names.DeckSlugPrefab.transform.parent.gameObject.SetActive(false);
		names.OKButton = Ui<ProxyButton>(names.transform, "OK");
		names.CancelButton = Ui<ProxyButton>(names.transform, "Cancel");
		names.SelectDeckArtButton = Ui<ProxyToggle>(names.transform, "DeckArt");
		names.SelectCardBackButton = Ui<ProxyToggle>(names.transform, "CardBack");
		names.SelectCardTrimButton = Ui<ProxyToggle>(names.transform, "CardTrim");
		names.DeckArtPreview = Ui<RawImage>(names.transform, "Preview");
		names.LayoutParent = Node("Layout", names.transform);
		names.CardbackSelection = Ui<CardbackSelectionUi>(names.transform);
		names.CardbackSelection.ScrollView = SlugScroll<CardbackScrollView>(names.CardbackSelection.transform);
		names.CardbackSelection.PreviewSlug = Ui<CardbackSlug>(names.CardbackSelection.transform, "Preview");
		// The card-back slug prefab shares the deck slug prefab's inactive holder.
		names.CardbackSelection.CardbackSlugPrefab = Ui<CardbackSlug>(names.DeckSlugPrefab.transform.parent);
		names.CardbackSelection.CardbackSlugPrefab.Lock = Node("Lock", names.CardbackSelection.CardbackSlugPrefab.transform);
		foreach (var slug in new[] { names.CardbackSelection.CardbackSlugPrefab, names.CardbackSelection.PreviewSlug })
		{
			slug.Art = slug.gameObject.AddComponent<MeshRenderer>();
			// Each slug gets a material of its own, so a change to one slug's material leaves the
			// other's as it is.
			slug.Art.sharedMaterial = new Material(Shader.Find("Cardback"));
		}
		names.CardbackSelection.FavoriteToggle = Ui<XToggle>(names.CardbackSelection.transform, "FavoriteToggle");
		names.CardbackSelection.FavoriteText = Ui<Text>(names.CardbackSelection.transform, "FavoriteText");
		names.CardbackSelection.FavoriteCanvasToggle = Ui<LerpToggleCanvasGroup>(names.CardbackSelection.transform, "Favorite");
		// the tooltip canvases
		var tooltips = Ui<TooltipManager<UITooltip>>(root.transform);
		var camera = Ui<Camera>(tooltips.transform);
		tooltips.DefaultCanvas = Ui<Canvas>(tooltips.transform, "Tooltips");
		tooltips.AboveOverlayCanvas = Ui<Canvas>(tooltips.transform, "AboveOverlay");
		// One camera under the tooltip manager serves both canvases.
		tooltips.DefaultCanvas.worldCamera = tooltips.AboveOverlayCanvas.worldCamera = camera;
		tooltips.DefaultCanvasContent = Ui<RectTransform>(tooltips.DefaultCanvas.transform, "Content");
		tooltips.AboveOverlayCanvasContent = Ui<RectTransform>(tooltips.AboveOverlayCanvas.transform, "Content");
		// Made active last: the components' Awake and OnEnable now run with their fields filled.
		root.SetActive(true);
		return editor;
	}

	// The CardCollection scene's roots: on its canvas (its canvas group made interactable once the collection is shown),
	// CardCollectionUi with its scroll (viewport and content), filters (the unowned and crafting toggles, the completion
	// text), counts, page buttons with their fades, its zoom target, the card info and crafting panels, its auto-unmake
	// button (with its words) and the auto-unmake panel that it opens, hidden until shown; the top bar with its currencies;
	// the gallery.
	private static CardCollectionUi BuildCardCollectionScene()
	{
		var root = new GameObject("CardCollection", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
		// Inactive while it is filled, for the same reason as the DeckEditor root.
		root.SetActive(false);
		var topBar = Filled<TopBar>(root.transform);
		TopBarCurrencies(topBar);
		topBar.BatteryIndicator = Node("BatteryIndicator", topBar.transform);
		Filled<GalleryController>(root.transform).GalleryArt.gameObject.AddComponent<LerpToggle>();
		var collection = Filled<CardCollectionUi>(root.transform);
		// The viewport is set before the content, because the content is parented to it.
		collection.scrollrect.viewport = Ui<RectTransform>(collection.scrollrect.transform, "Viewport");
		collection.scrollrect.content = Ui<RectTransform>(collection.scrollrect.viewport, "Content");
		collection.filters.filterCrafting = Ui<Toggle>(collection.filters.transform, "Crafting");
		collection.filters.filterUnownedCards = Ui<Toggle>(collection.filters.transform, "Unowned");
		collection.filters.CompletionText = Ui<Text>(collection.filters.transform, "Completion");
		Labelled(collection.AutoUnmakeButton, "Auto Unmake");
		// This call replaces GameDatabase's crafting effect prefabs with this scene's.
		collection.CardInfoPanel = CardInfoAndCraftingPanels(root.transform, out collection.CraftingPanel);
		var unmake = collection.AutoUnmakePanel = Filled<AutoUnmakePanel>(root.transform);
		unmake.gameObject.AddComponent<CanvasGroup>();
		unmake.gameObject.SetActive(false);
		root.SetActive(true);
		return collection;
	}
}
