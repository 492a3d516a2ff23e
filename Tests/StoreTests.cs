using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The store: the main menu's store band opens the store, a tile for each item of the store and one for the weekly
// chest, and its Redeem code button; a buy is confirmed in the game's dialog, which then shows what it gave or why it was
// refused. The stand-alone client buys the store's items with gold itself (ClientController.BuyStoreItem, SStore), opens
// its packs and weekly chest and keeps them in its local save. Real money goes through the payment handler (under the
// client) of the provider that the server names, or stays unpaid stand-alone. Signed in to the game server's stand-in
// (started in-process), the server buys, opens the packs and the chest and redeems the codes.
public class StoreTests : System.IDisposable
{
	/// <summary>
	/// Made only for the signed-in runs; it stays null stand-alone, and Dispose then has nothing to
	/// stop.
	/// </summary>
	private ServerHost server;

	static readonly GUID CardSku = new GUID(51001);
	static readonly GUID Card1006 = new GUID(1006);

	public StoreTests()
	{
		// xUnit builds a new instance for each test case, each InlineData included, so each case
		// starts on a reset engine loop.
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		server?.Dispose();
	}

	// The first scene's client on a data folder of the test's own, on the main menu: stand-alone, or a new guest signed in
	// to the stand-in.
	ClientController Start(string folder, bool standAlone)
	{
		if (standAlone)
		{
			return StartClient(folder);
		}
		server = new ServerHost();
		return TestHost.SignInNewGuest(folder, server);
	}

	// The player is given the rewards: stand-alone by its client, signed in by the stand-in as a game's end would.
	void Give(ClientController client, Rewards won)
	{
		// The totals that the player should reach are taken before the giving, since signed in the
		// rewards arrive later from the server. For example, 150 gold on 0 means waiting for 150.
		System.Func<Rewards.Type, int> sum = type => won.Where(reward => reward.type == type).Sum(reward => reward.value.iValue);
		int gold = client.PlayerData.Gold + sum(Rewards.Type.Gold), emblems = client.PlayerData.Emblems + sum(Rewards.Type.Emblem);
		int items = client.Inventory.Count + won.Count(reward => reward.type == Rewards.Type.Item);
		if (client.IsStandAlone)
		{
			client.ApplyRewards(won, BrisaTec.Ccg.MatchType.None, false);
		}
		else
		{
			// The rewards go through Call, which rewrites them as the server's own Rewards type.
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
		}
		// Run returns after twenty seconds even if the totals never match; the test's later
		// asserts then fail instead.
		TestHost.Run(() => client.Inventory.Count == items && client.PlayerData.Gold == gold && client.PlayerData.Emblems == emblems);
	}

	// The first scene's stand-alone client (the start's) on a data folder of the test's own, on the main menu.
	static ClientController StartClient(string folder, bool keep = false)
	{
		TestHost.FreshData(folder, keep);
		return TestHost.StartStandAloneClient();
	}

	// The store opened by the main menu bar's Store button: its tiles, the items' then the weekly chest's.
	static StoreTile[] OpenStore()
	{
		// The inactive children are searched too, so the panel is found even while it is hidden.
		TestHost.Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>(true).StoreButton);
		return StorePanel.Instance.GetComponentsInChildren<StoreTile>();
	}

	// The store's answer in the game's dialog, closed by its OK.
	static string Answer()
	{
		// Signed in, the answer comes from the server a few frames later, so this waits rather
		// than asserting at once.
		TestHost.Run(() => ModalStates.Instance.IsActive(ModalState.GameDialog));
		var dialog = Object.FindObjectOfType<GameDialog>();
		string text = dialog.Text.text;
		TestHost.Click(dialog.Buttons[0]);
		return text;
	}

	// A tile's price button clicked and the buy confirmed (OK) in the game's dialog: the confirmation's question and the
	// store's answer.
	internal static (string, string) Buy(ProxyButton price)
	{
		TestHost.Click(price);
		// The confirmation opens within the click's own frame, before anything is sent, so it is
		// asserted at once.
		Assert.True(ModalStates.Instance.IsActive(ModalState.StoreConfirmation));
		var dialog = Object.FindObjectOfType<GameDialog>();
		string question = dialog.Text.text;
		// Buttons[0] is the dialog's OK.
		TestHost.Click(dialog.Buttons[0]);
		return (question, Answer());
	}

	// The store's Redeem code button, the code typed in the text input dialog and its OK: the store's answer.
	static string Redeem(string code)
	{
		TestHost.Click(StorePanel.Instance.RedeemCodeButton);
		Assert.Equal("Enter your code:", TextInputDialog.Instance.Text.text);
		// The text is set on the field directly, with no typing events.
		TextInputDialog.Instance.Input.Instance.text = code;
		TestHost.Click(TextInputDialog.Instance.Buttons[0]);
		return Answer();
	}

	// The store shows each item's description and a button for each price it has, and the weekly chest; the card's gold
	// price, confirmed, adds the card and takes the gold (kept in the local save stand-alone); without enough gold the buy
	// is refused and the dollar price stays unpaid, each with its message. The bar's Play closes the store band, and the
	// tiles hear the store close.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheStoreShowsEachItemsPricesAndSellsTheCardForItsGoldOnlyWhileTheGoldLastsAndNeverForDollars(bool standAlone)
	{
		// The bool goes into the folder name ("StoreGoldTrue", "StoreGoldFalse"), so the two cases
		// never share a save.
		string folder = "StoreGold" + standAlone;
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = Start(folder, standAlone);
			var won = new Rewards();
			// 150 gold buys one 100-gold card and leaves 50, which is below the price, so the
			// second buy is refused.
			won.AddGold(150);
			Give(client, won);
			StoreTile[] tiles = OpenStore();
			Assert.True(client.PanelStack.Contains(EPanel.Store));
			// An inactive button reads as null, so each tuple shows which prices a tile has.
			System.Func<ProxyButton, string> shown = button => button.gameObject.activeSelf ? button.GetComponentInChildren<Text>().text : null;
			Assert.Equal(new (string, string, string, string, string)[] { ("One card: Wayfinder Scout", "100 gold", null, "$0.99", null), ("One core booster pack", "100 gold", null, "$0.99", null),
					("The weekly chest: open it once a week for 5 emblems.", null, null, null, "Open") },
				tiles.Select(tile => (tile.Description.text, shown(tile.GoldButton), shown(tile.MythrilButton), shown(tile.UsdButton), shown(tile.OpenButton))));

			Assert.Equal(("Buy One card: Wayfinder Scout for 100 gold?", "You got: 1 x Wayfinder Scout"), Buy(tiles[0].GoldButton));
			// 150 - 100 = 50 gold and one card; the count is a uint, hence 1u.
			Assert.Equal((50, 1u), (client.PlayerData.Gold, client.Collection.GetCardCount(Card1006)));
			Assert.Equal("You don't have enough gold.", Buy(tiles[0].GoldButton).Item2);
			// Stand-alone answers with its own text, while signed in the localized generic error
			// is shown.
			Assert.Equal(standAlone ? "The payment was not completed." : Localization.Get("PaymentGenericError"), Buy(tiles[0].UsdButton).Item2);
			Assert.Equal((50, 1u), (client.PlayerData.Gold, client.Collection.GetCardCount(Card1006)));
			// Back in the load-in panel mode, no dialog of the buys is left open.
			Assert.Equal(ModalState.MainMenuLoadInPanel, ModalStates.Instance.Mode);

			TestHost.Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>(true).PlayButton);
			Assert.False(client.PanelStack.Contains(EPanel.Store));
			Assert.All(tiles, tile => Assert.False(tile.IsActiveSelf));
		}));
		if (standAlone)
		{
			// the local save, loaded again by a restarted client
			EngineLoop.Reset();
			// keep stops FreshData from deleting the save that is to be read back.
			var again = StartClient(folder, keep: true);
			Assert.Equal((50, 1u), (again.PlayerData.Gold, again.Collection.GetCardCount(Card1006)));
		}
	}

	[Fact]
	public void EachPaymentProviderLeavesARealMoneyPurchaseUnpaid()
	{
		var client = StartClient("StorePayment");
		var payment = client.GetComponentInChildren<PaymentHandler>();
		var results = new List<PurchaseResult>();

		// Steam is not running; Xsolla has no handler in the client
		Assert.True(payment.HandlePaymentConfigMessage(new PaymentConfig_FeCl { PaymentProvider = PaymentProvider.Steam }));
		payment.PurchaseStoreItem(CardSku, results.Add);
		// Xsolla refuses the config, yet the buy is still asked for and fails with the generic
		// error key.
		Assert.False(payment.HandlePaymentConfigMessage(new PaymentConfig_FeCl { PaymentProvider = PaymentProvider.Xsolla }));
		payment.PurchaseStoreItem(CardSku, results.Add);
		// the test payment form: its Pay button asks the server, which a stand-alone client has not
		Assert.True(payment.HandlePaymentConfigMessage(new PaymentConfig_FeCl { PaymentProvider = PaymentProvider.Test }));
		payment.PurchaseStoreItem(CardSku, results.Add);
		var form = client.GetComponentInChildren<TestPaymentHandler>();
		Assert.True(form.PaymentCanvas.gameObject.activeSelf);
		form.OnPressPaySuccess();
		BoardTests.Step(10, () => results.Count == 3);

		// The results come in the order of the buys: two unlocalized keys, then the test form's
		// localized text.
		Assert.Equal(new[] { "ErrorPaymentSteamInitializing", "PaymentGenericError", Localization.Get("PaymentGenericError") }, results.Select(r => r.Error));
		Assert.All(results, r => Assert.Equal(PurchaseResult.ResolutionT.Failed, r.Resolution));
		Assert.False(form.PaymentCanvas.gameObject.activeSelf);
		Assert.Equal(0, client.PlayerData.Gold);
		Assert.Equal(0u, client.Collection.GetCardCount(Card1006));
	}

	[Fact]
	public void CoinLimitWarningAsksBeforeGoldWouldPassItsCapAndHideForDaysStopsAsking()
	{
		var client = StartClient("StoreCoinLimit");
		// the warning (the start's prefab) made where the main menu's panels show it
		var parent = MainMenu2.Instance.LoadInPanelParent;
		// 10 more gold is answered yes at once, with no warning, while 11 more waits on the
		// warning. So 49990 + 10 = 50000 stays within the cap and 50001 passes it.
		client.PlayerData.Gold = 49990;
		var answers = new List<bool>();

		CoinLimitWarning.ShowIfNeeded(10, parent, answers.Add);
		Assert.Equal(new[] { true }, answers);
		CoinLimitWarning.ShowIfNeeded(11, parent, answers.Add);
		var warning = parent.GetComponentInChildren<CoinLimitWarning>();
		// While the warning is shown, no answer is given yet.
		Assert.Single(answers);
		// Cancel with Hide for days on answers no and closes the warning; the next ask is then
		// answered yes without showing it again.
		warning.HideForDaysToggle.isOn = true;
		warning.CancelButton.Instance.onClick.Invoke();
		Assert.Equal(new[] { true, false }, answers);
		Assert.False(warning.gameObject.activeSelf);
		CoinLimitWarning.ShowIfNeeded(11, parent, answers.Add);
		Assert.Equal(new[] { true, false, true }, answers);
		// The inactive warning is reused rather than made again.
		Assert.Single(parent.GetComponentsInChildren<CoinLimitWarning>(true));
	}

	// With two packs bought in the store, the top bar's packs button loads the PackOpening scene: it opens each pack, its
	// reveal names the cards that the collection gains by, and after the last it goes back to the main menu, whose packs
	// button then leads to the store. No part of the test payment form shows on either screen.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ThePacksButtonOpensEachPackBoughtShowsItsCardsAndGoesBackToTheMainMenuThenToTheStore(bool standAlone)
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = Start("Packs" + standAlone, standAlone);
			var won = new Rewards();
			// 200 gold is exactly two 100-gold packs, leaving 0.
			won.AddGold(200);
			Give(client, won);
			StoreTile pack = OpenStore()[1];
			for (int bought = 1; bought <= 2; ++bought)
			{
				Assert.Equal("You got: 1 core booster pack(s)", Buy(pack.GoldButton).Item2);
				// Signed in, the pack reaches the inventory later, so each count is waited for
				// before the next buy.
				TestHost.Run(() => client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack) == bought);
			}
			Assert.Equal((0, 2), (client.PlayerData.Gold, client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack)));
			// The counts are summed by name, since the reveal shows names and several guids can
			// share one.
			System.Func<Dictionary<string, long>> owned = () => CardDatabase.Instance.byguid.Values.GroupBy(card => card.name)
				.ToDictionary(cards => cards.Key, cards => cards.Sum(card => (long)client.Collection.GetCardCount(card.guid)));
			var before = owned();

			TestHost.Click(TopBar.Instance.BoostersPanel.GetComponentInChildren<ProxyButton>());
			TestHost.Run(() => SceneManager.GetActiveScene().name == "PackOpening" && Object.FindObjectOfType<PackOpening>() != null);
			PackOpenRevealCards reveal = Object.FindObjectOfType<PackOpening>().RevealCards;
			Assert.Empty(TestHost.PaymentFormShown());
			for (int opened = 1; opened <= 2; ++opened)
			{
				TestHost.Run(() => reveal.gameObject.activeSelf);
				var now = owned();
				var gained = now.Where(card => card.Value > before[card.Key]).ToDictionary(card => card.Key, card => card.Value - before[card.Key]);
				// Each pack shows three names, one line each, and a name repeats once for each
				// copy gained.
				var shown = reveal.CardNames.text.Split('\n').GroupBy(name => name).ToDictionary(names => names.Key, names => (long)names.Count());
				Assert.Equal(3, shown.Values.Sum());
				Assert.Equal(gained.OrderBy(card => card.Key), shown.OrderBy(card => card.Key));
				// The baseline moves on, so each pack's gains are measured alone.
				before = now;
				reveal.GetComponentInChildren<Button>().onClick.Invoke();
			}
			TestHost.Run(() => SceneManager.GetActiveScene().name == "MainMenu2" && MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu));
			// Both packs are used up, which leaves the inventory empty.
			Assert.Equal(("MainMenu2", 0), (SceneManager.GetActiveScene().name, client.Inventory.Count));
			Assert.Empty(TestHost.PaymentFormShown());

			// With no packs left, the same button leads to the store.
			TestHost.Click(TopBar.Instance.BoostersPanel.GetComponentInChildren<ProxyButton>());
			Assert.True(client.PanelStack.Contains(EPanel.Store));
		}));
	}

	// Signed in, the store's Redeem code gives a code's loot once, then refuses it as used, and an unknown code as invalid;
	// stand-alone play has no codes.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ACodeRedeemedInTheStoreGivesItsLootOnceThenIsRefusedAsUsedAndAnUnknownOneAsInvalid(bool standAlone)
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = Start("Code" + standAlone, standAlone);
			OpenStore();
			// "WELCOME" is answered as already used, so signed in a code matches regardless of its
			// case.
			string[] answers = new[] { "welcome", "WELCOME", "NOSUCHCODE" }.Select(Redeem).ToArray();

			Assert.Equal(standAlone ? new[] { "That code is not valid.", "That code is not valid.", "That code is not valid." }
				: new[] { "You got: 100 gold, 1 core booster pack(s)", "You have already used that code.", "That code is not valid." }, answers);
			// Signed in, the pack from the code arrives later.
			TestHost.Run(() => client.Inventory.Count == (standAlone ? 0 : 1));
			Assert.Equal(standAlone ? (0, 0) : (100, 1), (client.PlayerData.Gold, client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack)));
		}));
	}

	// The weekly chest's tile: with too few emblems it is refused; with enough it opens for them and gives its loot, then is
	// not ready until a week has passed.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheWeeklyChestIsRefusedWithoutItsEmblemsOpensOnceWithThemThenIsNotReady(bool standAlone)
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = Start("Chest" + standAlone, standAlone);
			var emblems = new Rewards();
			// Four emblems is one short of the five the tile names.
			emblems.AddEmblems(4);
			Give(client, emblems);
			StoreTile chest = OpenStore()[2];
			System.Func<string> open = () =>
			{
				TestHost.Click(chest.OpenButton);
				return Answer();
			};

			Assert.Equal("You don't have enough emblems.", open());
			Assert.Equal((0, 4), (client.PlayerData.Gold, client.PlayerData.Emblems));
			emblems = new Rewards();
			emblems.AddEmblems(1);
			Give(client, emblems);
			// Only the gold part of the chest's loot is checked.
			Assert.StartsWith("You got: 100 gold, ", open());
			Assert.Equal("The weekly chest is not ready yet.", open());
			// The five emblems are spent (5 - 5 = 0), and the chest's 100 gold is added to 0.
			Assert.Equal((100, 0), (client.PlayerData.Gold, client.PlayerData.Emblems));
		}));
	}
}
