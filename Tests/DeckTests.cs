using System.Collections.Generic;
using System.Linq;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

// The deck editor: the stand-alone client opens the editor on a new deck as the deck manager does,
// the start builds the DeckEditor scene's roots (Program.BuildDeckEditorScene), and the editor's own handlers build, name, save, export and import it.
// Signed in to the game server's stand-in (started in-process), the server saves the deck and crafts the cards that the
// crafting panel of a zoomed card makes and unmakes, in the card collection (Program.BuildCardCollectionScene) and the
// editor.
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

	// The stand-alone client (new saved data) opens the editor on a new deck as the deck manager's New button does: a new
	// deck from the client, edited with the default settings. The first time, the editor's tutorial is shown; each click
	// on the screen moves it on.
	internal static ClientController OpenEditorOnNewDeck(ClientController client = null)
	{
		// Instance is read only once IsInstantiated holds.
		System.Func<DeckEditorUi> editor = () => DeckEditorUi.IsInstantiated ? DeckEditorUi.Instance : null;
		// With no client given, a fresh data folder and a stand-alone start; a signed-in client is
		// used as it is.
		if (client == null)
		{
			TestHost.FreshData("Deck");
			client = TestHost.StartStandAloneClient();
		}
		var settings = new EditorSettings();
		// The defaults are set first, then the deck, so the new deck is the one edited.
		settings.ResetToDefault();
		settings.Deck = client.CreateDeck("New Deck");
		client.ShowEditor(settings);
		// The tests pick cards from the collection, so the wait lasts until the collection holds
		// some.
		TestHost.Run(() => editor() != null && editor().CollectionUi != null && editor().CollectionUi.Cards.Count > 0);
		// At most ten clicks, so a tutorial that never closes fails the assert below instead of
		// looping forever.
		for (int click = 0; click < 10 && ModalStates.Instance.IsActive(ModalState.DeckEditorTutorial); ++click)
		{
			FullScreenOverlay.Instance.Click();
		}
		Assert.False(ModalStates.Instance.IsActive(ModalState.DeckEditorTutorial));
		return client;
	}

	/// <summary>
	/// A right click moves a card between the collection and the deck.
	/// </summary>
	internal static readonly PointerEventData RightClick = new PointerEventData(null) { button = PointerEventData.InputButton.Right };

	// The top bar's Back of the editor on a changed deck, then the button of the back panel that reads these words.
	internal static void BackPanelClick(string words)
	{
		TopBar.Instance.BackButton.onClick.Invoke();
		// Single throws unless exactly one button reads these words.
		TestHost.Click(DeckEditorUi.Instance.BackPanel.GetComponentsInChildren<ProxyButton>().Single(button => button.GetComponentInChildren<UnityEngine.UI.Text>().text == words));
	}

	[Fact]
	public void NewDeckIsFilteredFromTheCollectionBuiltNamedExportedImportedAndSavedInTheDeckEditorWithoutAFault()
	{
		var faults = TestHost.Faults(() =>
		{
			ClientController client = OpenEditorOnNewDeck();
			DeckEditorUi editor = DeckEditorUi.Instance;
			var collection = editor.CollectionUi;
			// Counted before filtering; the wait below ends when the filter has cut it.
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
			// The mana bars cover costs 1 to 5: a cost of 0 counts on the first bar (index 0), a
			// cost of 3 on index 2, and a cost of 7 on the last (index 4).
			Assert.Equal(1, editor.Histogram.ManaBars[Mathf.Clamp(whelp.ConvertedManaCost, 1, 5) - 1].Count);
			// named on its naming screen (with the deck's art and card back): the name field, then OK
			TestHost.Click(editor.EditNameButton);
			editor.ArtSelectorUi.NameField.Instance.text = "Embers";
			editor.ArtSelectorUi.OKButton.Instance.onClick.Invoke();
			Assert.Equal("Embers", editor.Deck.Name);
			// exported as text; taken out of the deck, then imported back from the text
			TestHost.Click(editor.ExportButton);
			// Export writes the deck to the system clipboard; the import below reads the same text
			// back.
			string text = GUIUtility.systemCopyBuffer;
			Assert.Contains("name: Embers", text);
			// Closes the export's dialog with its first button.
			Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
			var inDeck = editor.DeckUi.Cards.OfType<EditorCard>().Single(card => card.Guid == whelp.guid);
			editor.OnPointerClick(RightClick, inDeck);
			TestHost.Run(() => editor.Deck.Count == 0);
			Assert.Equal(0, editor.Histogram.CreatureBar.Count);
			// The deck is empty here, so the import asks nothing before replacing it.
			TestHost.Click(editor.ImportButton);
			Assert.Equal(1u, editor.Deck.GetCardCount(whelp.guid));
			Assert.Equal(1, editor.Histogram.CreatureBar.Count);
			// the creature bar's tooltip shows its cost curve
			editor.Histogram.CreatureBar.OnPointerEnter(new PointerEventData(null));
			// The condition never holds, so the steps are run out before the tooltip is looked up.
			BoardTests.Step(60, () => false);
			var curve = Object.FindObjectOfType<CardHistogramCostCurve>();
			// Clamped to the curve's own bar count, which can differ from the histogram's five
			// bars.
			Assert.Equal(1, curve.Bars[Mathf.Clamp(whelp.ConvertedManaCost, 1, curve.Bars.Length) - 1].Count);
			editor.Histogram.CreatureBar.OnPointerExit(new PointerEventData(null));
			// the spell bar's tooltip is named after its kind
			editor.Histogram.SpellBar.OnPointerEnter(new PointerEventData(null));
			BoardTests.Step(60, () => false);
			Assert.Contains(Object.FindObjectsOfType<CardHistogramTooltipType>(), tooltip => tooltip.Text.text == editor.Histogram.SpellBar.TooltipLabel);
			editor.Histogram.SpellBar.OnPointerExit(new PointerEventData(null));
			// saved through the back panel's Save and exit to the stand-alone player's data; a deck under the minimum size is
			// asked about first, and Yes saves it
			BackPanelClick("Save and exit");
			// The first button is Yes, which saves the undersized deck.
			Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
			// Read back from the data saved under the player's name, not from the editor.
			Deck saved = PlayerSaveData.Load(client.PlayerName).decks.Single(deck => deck.Name == "Embers");
			Assert.Equal(1u, saved.GetCardCount(whelp.guid));
			Assert.Contains(client.DeckDigests, digest => digest.Dbid == saved.Dbid);
			// Up to 600 steps for the scene change back to the main menu.
			BoardTests.Step(600, () => SceneManager.GetActiveScene().name != "DeckEditor");
			Assert.Equal("MainMenu2", SceneManager.GetActiveScene().name);
		});
		Assert.Empty(faults);
	}

	// The rules the editor's job rests on: a card goes into the deck no more often than the player owns it, and an import
	// that names no known card is reported and leaves the deck as it was.
	[Fact]
	public void EditorRefusesMoreCopiesThanOwnedAndReportsAnImportOfUnknownCards()
	{
		ClientController client = OpenEditorOnNewDeck();
		DeckEditorUi editor = DeckEditorUi.Instance;
		var creature = editor.CollectionUi.Cards.OfType<EditorCard>().First(card => card.CardData.type == CardType.Creature);
		GUID guid = creature.Guid;
		uint owned = client.Collection.GetCardCount(guid);
		// Owned must stay under the rarity's limit, so the refusal below comes from ownership and
		// not from that limit.
		Assert.True(owned < GameDatabase.GetMaxCountInDeckByRarity(creature.CardData.rarity));
		// Clicks owned + 1 times, so the last click must be refused; with 2 owned, three clicks
		// leave 2 in the deck.
		for (uint click = 0; click <= owned; ++click)
		{
			// the card found anew: the editor's second filter as it opens shows its cards on other objects
			editor.OnPointerClick(RightClick, editor.CollectionUi.FindCard(guid));
			// Every click but the last waits for the count to grow; the last one waits for
			// nothing.
			TestHost.Run(() => editor.Deck.GetCardCount(guid) > click || click == owned);
		}
		BoardTests.Step(60, () => false);  // a card wrongly let through would land by now
		Assert.Equal(owned, editor.Deck.GetCardCount(guid));
		Assert.Equal("All your copies of this card are in the deck.", editor.Marquee.Text.text);

		// the deck holds cards, so the editor asks before it imports; OK
		GUIUtility.systemCopyBuffer = "name: Ghosts\r\n2 No Such Card\r\n";
		TestHost.Click(editor.ImportButton);
		// Confirms the question; the dialog read next is the import's error.
		Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
		Assert.Equal("The clipboard does not hold a deck.", Object.FindObjectOfType<GameDialog>().Text.text);
		// Still the old name, not the one in the clipboard, so the failed import changed nothing.
		Assert.Equal("New Deck", editor.Deck.Name);
		Assert.Equal(owned, editor.Deck.GetCardCount(guid));
	}

	[Fact]
	public void SignedInADeckSavedInTheEditorIsKeptByTheServerAndListed()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			ClientController client = OpenEditorOnNewDeck(TestHost.SignInNewGuest("DeckOnline", server));
			DeckEditorUi editor = DeckEditorUi.Instance;
			// Counted before the save; the save must add exactly one digest.
			int decks = client.DeckDigests.Count;
			var creature = editor.CollectionUi.Cards.OfType<EditorCard>().First(card => card.CardData.type == CardType.Creature);
			GUID guid = creature.Guid;
			editor.OnPointerClick(RightClick, creature);
			TestHost.Run(() => editor.Deck.Count > 0);
			// saved (the back panel's Save and exit) under the minimum size: Yes
			BackPanelClick("Save and exit");
			Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
			TestHost.Run(() => SceneManager.GetActiveScene().name == "MainMenu2");

			Assert.Equal(decks + 1, client.DeckDigests.Count);
			Deck saved = client.GetDeck(client.LastEditedDeck);
			Assert.Equal("New Deck", saved.Name);
			Assert.Equal(1u, saved.GetCardCount(guid));
		}));
		// and kept over a new sign-in
		EngineLoop.Reset();
		ClientController again = TestHost.SignInAgain("DeckOnline", server);
		TestHost.Run(() => again.DeckDigests.Any(digest => digest.Name == "New Deck"));
		Assert.Contains(again.DeckDigests, digest => digest.Name == "New Deck");
	}

	private static readonly PointerEventData LeftClick = new PointerEventData(null) { button = PointerEventData.InputButton.Left };

	// A double click on a card zooms it.
	internal static void DoubleClick(BaseEditorCard card)
	{
		// Two clicks in the same frame make the double click.
		card.OnPointerClick(LeftClick);
		card.OnPointerClick(LeftClick);
		TestHost.Run(() => card.Zoomed);
	}

	// A click on the screen beside a zoomed card unzooms it.
	internal static void Unzoom(BaseEditorCard card)
	{
		FullScreenOverlay.Instance.Click();
		TestHost.Run(() => card.IsIdle);
	}

	/// <summary>
	/// One active pip per copy shown, so the epic card's three copies show three pips.
	/// </summary>
	private static int PipsShown(EditorCard card) => card.Pips.Count(pip => pip.activeSelf);

	// Signed in, the card collection (the main menu's Collection item) shows how many copies of each card the player owns,
	// and the cards not owned with its Unowned toggle; a double-clicked card shows its info and crafting panel with its
	// costs, which unmakes it for the server's essence and makes another card with it; a card that the essence left does
	// not pay for is refused, by the panel and by the server.
	[Fact]
	public void SignedInTheCollectionsZoomedCardIsUnmadeAndAnotherMadeWithTheServersEssenceAndOneIsRefusedForWantOfIt()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("CraftOnline", server);
			GUID epic = new GUID(1005), rare = new GUID(1091);
			client.ShowCardCollection();
			TestHost.Run(() => CardCollectionUi.IsInstantiated && CardCollectionUi.Instance.FindCard(epic) != null);
			var ui = CardCollectionUi.Instance;
			Assert.Equal(3, PipsShown((EditorCard)ui.FindCard(epic)));
			// Cards not owned stay hidden until the Unowned toggle is on.
			Assert.Null(ui.FindCard(rare));
			// (the filter shows the cards anew)
			ui.filters.filterUnownedCards.isOn = true;
			TestHost.Run(() => ui.FindCard(rare) != null);
			var colossus = (EditorCard)ui.FindCard(epic);
			var phoenix = (EditorCard)ui.FindCard(rare);
			Assert.True(phoenix.LockPlate.activeSelf);
			Assert.Equal(0, PipsShown(phoenix));

			// the epic card zoomed, with its count, set and rarity, and what making and unmaking it cost and give; too dear
			DoubleClick(colossus);
			var panel = ui.CraftingPanel;
			Assert.True(ui.CardInfoPanel.gameObject.activeSelf && panel.gameObject.activeSelf);
			Assert.Equal("Core - Epic", ui.CardInfoPanel.SetAndRarityText.text);
			Assert.Equal("", ui.CardInfoPanel.IllustratorText.text);  // its blank art has no artist
			Assert.Equal("x3", colossus.CountText.text);
			// The epic card costs 1600 to make and gives 400 when unmade; the new guest has no
			// essence, so Make is disabled.
			Assert.Matches("^Make\n.*>-1600<", MenusTests.Label(panel.MakeButton));
			Assert.Matches("^Unmake\n.*>\\+400<", MenusTests.Label(panel.UnmakeButton));
			Assert.False(panel.MakeButton.Instance.Interactable);
			// its three copies are all in the starter deck: the panel asks first
			TestHost.Click(panel.UnmakeButton);
			TestHost.Run(() => Object.FindObjectOfType<GameDialog>() != null);
			var dialog = Object.FindObjectOfType<GameDialog>();
			Assert.Equal(new[] { "Unmake", "Keep" }, dialog.Buttons.Where(button => button.gameObject.activeSelf).Select(MenusTests.Label));
			dialog.Buttons[0].Instance.onClick.Invoke();
			// Unmaking one copy leaves 0 + 400 = 400 essence; the panel is waited on until it is
			// interactable again before the next click.
			TestHost.Run(() => client.Essence == 400 && panel.Interactable);
			Assert.Equal(2u, client.Collection.GetCardCount(epic));
			Assert.Equal("x2", colossus.CountText.text);
			Unzoom(colossus);
			Assert.Equal(2, PipsShown(colossus));

			DoubleClick(phoenix);
			// Making the rare card costs 400, which spends the 400 essence down to 0.
			Assert.Matches("^Make\n.*>-400<", MenusTests.Label(panel.MakeButton));
			TestHost.Click(panel.MakeButton);
			TestHost.Run(() => client.Collection.GetCardCount(rare) == 1 && panel.Interactable);
			Assert.Equal(0, client.Essence);
			Assert.Equal("x1", phoenix.CountText.text);
			Assert.False(phoenix.LockPlate.activeSelf);
			Assert.False(panel.MakeButton.Instance.Interactable);
			Unzoom(phoenix);
			Assert.Equal(1, PipsShown(phoenix));

			// the server refuses it too, with its message
			string error = null;
			// Called on the client directly, past the disabled button, so the server's own refusal
			// is tested; false pays with essence, not a wild card.
			client.MakeCard(rare, false, e => error = e);
			TestHost.Run(() => error != null);
			// The server sends a localization key, and Localization.Get turns it into the message.
			Assert.Equal("You don't have enough essence.", Localization.Get(error));
			Assert.Equal(1u, client.Collection.GetCardCount(rare));
		}));
	}

	// Signed in, the deck editor's cards show how many copies the player owns (the deck's cards how many it holds); a
	// double-clicked card of the editor's collection shows its info and crafting panel, whose unmaking and making change
	// the card's counts in the editor.
	[Fact]
	public void SignedInTheDeckEditorsZoomedCardIsUnmadeAndAnotherMadeAndTheirCountsFollow()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			ClientController client = OpenEditorOnNewDeck(TestHost.SignInNewGuest("CraftEditor", server));
			DeckEditorUi editor = DeckEditorUi.Instance;
			GUID epic = new GUID(1005), common = new GUID(1001), rare = new GUID(1091);
			// the cards not owned too (the filter shows the cards anew), locked
			editor.CollectionUi.Filters.filterUnownedCards.isOn = true;
			TestHost.Run(() => editor.CollectionUi.FindCard(rare) != null);
			Assert.True(((EditorCard)editor.CollectionUi.FindCard(rare)).LockPlate.activeSelf);
			var colossus = (EditorCard)editor.CollectionUi.FindCard(epic);
			Assert.Equal(3, PipsShown(colossus));
			Assert.False(colossus.LockPlate.activeSelf);
			// The deck's copy shows one pip (the count in the deck), while the collection card
			// keeps three.
			editor.OnPointerClick(RightClick, colossus);
			TestHost.Run(() => editor.DeckUi.FindCard(epic) != null);
			Assert.Equal(1, PipsShown((EditorCard)editor.DeckUi.FindCard(epic)));

			DoubleClick(colossus);
			var panel = editor.CraftingPanel;
			Assert.True(editor.CardInfoPanel.gameObject.activeSelf && panel.gameObject.activeSelf);
			Assert.Equal("x3", colossus.CountText.text);
			TestHost.Click(panel.UnmakeButton);
			TestHost.Run(() => Object.FindObjectOfType<GameDialog>() != null);
			Object.FindObjectOfType<GameDialog>().Buttons[0].Instance.onClick.Invoke();
			TestHost.Run(() => client.Essence == 400 && panel.Interactable);
			Assert.Equal("x2", colossus.CountText.text);
			Unzoom(colossus);
			Assert.Equal(2, PipsShown(colossus));

			var whelp = (EditorCard)editor.CollectionUi.FindCard(common);
			DoubleClick(whelp);
			// A common card costs 40, so 400 - 40 = 360 essence is left.
			Assert.Matches("^Make\n.*>-40<", panel.MakeButton.Text);
			TestHost.Click(panel.MakeButton);
			TestHost.Run(() => client.Collection.GetCardCount(common) == 4 && panel.Interactable);
			Assert.Equal(360, client.Essence);
			Assert.Equal("x4", whelp.CountText.text);
			Assert.False(panel.MakeButton.Instance.Interactable);  // a deck holds no more
			Unzoom(whelp);
			Assert.Equal(4, PipsShown(whelp));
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
			// The cards are given on the server's side; the client learns of them only when it
			// asks for its collection.
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
			// The collection is refreshed before the wild card count is read.
			TestHost.Ask(client, token => new GetCollectionMessage(token));
			Assert.Equal(1u, client.GetApplicableWildCardCount(CardDatabase.Instance.GetCardData(rare)));

			// Starts as "none" because a null error means success, so waiting for a non-null error
			// would never end.
			string error = "none";
			client.MakeCard(rare, true, e => error = e);
			TestHost.Run(() => error != "none");
			Assert.Null(error);
			Assert.Equal(1u, client.Collection.GetCardCount(rare));
			Assert.Equal(0u, client.Collection.GetCardCount(wild));
			Assert.Equal(0, client.Essence);

			// sendInfoOnly reports what would be unmade without unmaking it: 2 copies of the
			// common card for 10 essence.
			var info = Assert.IsType<AutoUnmake_FeCl>(TestHost.Ask(client, token => new AutoUnmake_ClFe(token, sendInfoOnly: true)));
			Assert.Equal((2, 10), (info.Count, info.Essence));
			var unmade = Assert.IsType<AutoUnmake_FeCl>(TestHost.Ask(client, token => new AutoUnmake_ClFe(token)));
			Assert.Equal((0, 10), (unmade.Essence, Assert.Single(unmade.Cards).essence));
			// With 3 copies owned and 3 given, there are 6; unmaking 2 leaves 4.
			Assert.Equal(4u, Assert.IsType<CollectionDataMessage>(TestHost.Ask(client, token => new GetCollectionMessage(token))).Collection.GetCardCount(common));
		}));
	}
}
