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

// The deck editor (job 9, area deck): the stand-alone client opens the editor on a new deck as the deck manager does,
// the start builds the DeckEditor scene's roots (Program.BuildDeckEditorScene), and the editor's own handlers build, name, save, export and import it.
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

	// The stand-alone client (new saved data) opens the editor on a new deck as the deck manager's New button does: a new
	// deck from the client, edited with the default settings. The first time, the editor's tutorial is shown; each click
	// on the screen moves it on.
	internal static ClientController OpenEditorOnNewDeck(ClientController client = null)
	{
		System.Func<DeckEditorUi> editor = () => DeckEditorUi.IsInstantiated ? DeckEditorUi.Instance : null;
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
		var faults = TestHost.Faults(() =>
		{
			ClientController client = OpenEditorOnNewDeck();
			DeckEditorUi editor = DeckEditorUi.Instance;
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

	[Fact]
	public void SignedInADeckSavedInTheEditorIsKeptByTheServerAndListed()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			ClientController client = OpenEditorOnNewDeck(TestHost.SignInNewGuest("DeckOnline", server));
			DeckEditorUi editor = DeckEditorUi.Instance;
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

	[Fact]
	public void SignedInTheCraftingPanelUnmakesAndMakesACardWithTheServersEssenceAndOneIsRefusedForWantOfIt()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("CraftOnline", server);
			GUID epic = new GUID(1005), rare = new GUID(1091);
			// the main menu's crafting panel (with its top bar and the crafting effects' prefab)
			var panel = MainMenu2.Instance.GetComponentInChildren<CraftingPanel>(true);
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
