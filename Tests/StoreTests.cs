using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The store (job 12): the main menu's store band opens the store; the stand-alone client buys the store's items with gold
// itself (ClientController.BuyStoreItem, SStore) and keeps them in its local save. Real money goes through the payment
// handler (under the client) of the provider that the server names, or stays unpaid stand-alone. Signed in to the game
// server's stand-in (started in-process), the server buys, opens the packs and redeems the codes; the client's caller
// applies the rewards that it answers with, as the level and Ma'at claims do.
public class StoreTests : System.IDisposable
{
	private ServerHost server;

	static readonly GUID CardSku = new GUID(51001);
	static readonly GUID PackSku = new GUID(51002);
	static readonly GUID Card1006 = new GUID(1006);

	public StoreTests()
	{
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		server?.Dispose();
	}

	// A new guest signed in to the stand-in, which gives it the rewards as a game's end would.
	ClientController SignInOnline(string folder, Rewards won)
	{
		server = new ServerHost();
		var client = TestHost.SignInNewGuest(folder, server);
		server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
		TestHost.Run(() => client.Inventory.Count == won.Count(reward => reward.type == Rewards.Type.Item) && client.PlayerData.Gold == won.Where(reward => reward.type == Rewards.Type.Gold).Sum(reward => reward.value.iValue));
		return client;
	}

	// The first scene's stand-alone client (the start's) on a data folder of the test's own, on the main menu.
	static ClientController StartClient(string folder, bool keep = false)
	{
		TestHost.FreshData(folder, keep);
		return TestHost.StartStandAloneClient();
	}

	static PurchaseResult Buy(ClientController client, Currency currency)
	{
		PurchaseResult result = null;
		client.BuyStoreItem(currency, CardSku, 1, r => result = r);
		TestHost.Run(() => result != null);
		return result;
	}

	[Fact]
	public void StoreOpensFromTheMainMenuAndAGoldPurchaseSavesTheItemsCardAndTheGoldLeft()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = StartClient("StoreGold");
			var band = MainMenu2.Instance.GetComponentInChildren<StoreBandPanel>(true);
			MainMenu2.Instance.StoreMenuClick();
			Assert.True(client.PanelStack.Contains(EPanel.Store));
			Assert.True(StorePanel.Instance.IsActive() && StorePanel.Instance.transform.parent == band.Container);
			client.PlayerData.Gold = 150;
			Assert.Equal(PurchaseResult.ResolutionT.Succeeded, Buy(client, Currency.Gold).Resolution);
		}));
		// the local save, loaded again by a restarted client
		EngineLoop.Reset();
		var again = StartClient("StoreGold", keep: true);
		Assert.Equal(50, again.PlayerData.Gold);
		Assert.Equal(1u, again.Collection.GetCardCount(Card1006));
	}

	[Fact]
	public void StandAlonePurchaseWithoutEnoughGoldOrWithRealMoneyGivesNothing()
	{
		var client = StartClient("StoreRefused");
		client.PlayerData.Gold = 99;
		PurchaseResult gold = Buy(client, Currency.Gold), money = Buy(client, Currency.RealMoney);

		Assert.Equal(PurchaseResult.ResolutionT.Failed, gold.Resolution);
		Assert.Equal("NotEnoughGold", gold.Error);
		Assert.Equal(PurchaseResult.ResolutionT.Failed, money.Resolution);
		Assert.Equal("PaymentNotCompleted", money.Error);
		Assert.Equal(99, client.PlayerData.Gold);
		Assert.Equal(0u, client.Collection.GetCardCount(Card1006));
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
		Assert.False(payment.HandlePaymentConfigMessage(new PaymentConfig_FeCl { PaymentProvider = PaymentProvider.Xsolla }));
		payment.PurchaseStoreItem(CardSku, results.Add);
		// the test payment form: its Pay button asks the server, which a stand-alone client has not
		Assert.True(payment.HandlePaymentConfigMessage(new PaymentConfig_FeCl { PaymentProvider = PaymentProvider.Test }));
		payment.PurchaseStoreItem(CardSku, results.Add);
		var form = client.GetComponentInChildren<TestPaymentHandler>();
		Assert.True(form.PaymentCanvas.gameObject.activeSelf);
		form.OnPressPaySuccess();
		BoardTests.Step(10, () => results.Count == 3);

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
		client.PlayerData.Gold = 49990;
		var answers = new List<bool>();

		CoinLimitWarning.ShowIfNeeded(10, parent, answers.Add);
		Assert.Equal(new[] { true }, answers);
		CoinLimitWarning.ShowIfNeeded(11, parent, answers.Add);
		var warning = parent.GetComponentInChildren<CoinLimitWarning>();
		Assert.Single(answers);
		warning.HideForDaysToggle.isOn = true;
		warning.CancelButton.Instance.onClick.Invoke();
		Assert.Equal(new[] { true, false }, answers);
		Assert.False(warning.gameObject.activeSelf);
		CoinLimitWarning.ShowIfNeeded(11, parent, answers.Add);
		Assert.Equal(new[] { true, false, true }, answers);
		Assert.Single(parent.GetComponentsInChildren<CoinLimitWarning>(true));
	}

	[Fact]
	public void SignedInAGoldPurchaseIsPaidByTheServerItsCardComesAndOneWithoutEnoughGoldIsRefused()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var won = new Rewards();
			won.AddGold(150);
			var client = SignInOnline("StoreOnline", won);
			PurchaseResult bought = Buy(client, Currency.Gold);
			Assert.Equal(PurchaseResult.ResolutionT.Succeeded, bought.Resolution);
			Assert.Equal(50, client.PlayerData.Gold);
			client.ApplyRewards(bought.Rewards, BrisaTec.Ccg.MatchType.None, true);
			Assert.Equal(1u, client.Collection.GetCardCount(Card1006));

			PurchaseResult refused = Buy(client, Currency.Gold);
			Assert.Equal("NotEnoughGold", refused.Error);
			Assert.Equal(50, client.PlayerData.Gold);
			Assert.Equal(1u, client.Collection.GetCardCount(Card1006));
		}));
	}

	[Fact]
	public void SignedInAPackOfTheInventoryIsOpenedIntoTheCollectionAndUsedUp()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var won = new Rewards();
			won.AddItems(Item.CoreBoosterPack, 1);
			var client = SignInOnline("PackOnline", won);
			Assert.Equal(1, client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack));
			uint before = client.Collection.Count;
			List<GUID> cards = null;
			client.OpenPack(Item.CoreBoosterPack, (opened, error) => cards = opened, 0f);
			TestHost.Run(() => cards != null && client.Inventory.Count == 0);

			Assert.Equal(3, cards.Count);
			Assert.Equal(before + 3, client.Collection.Count);
			Assert.Equal(0, client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack));
		}));
	}

	// Signed in, with two packs bought in the store, the top bar's packs button loads the PackOpening scene: it opens each
	// pack, its reveal names the cards that the collection gains by, and after the last it goes back to the main menu,
	// whose packs button then leads to the store.
	[Fact]
	public void SignedInThePacksButtonOpensEachPackBoughtShowsItsCardsAndGoesBackToTheMainMenuThenToTheStore()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var won = new Rewards();
			won.AddGold(200);
			var client = SignInOnline("PacksOnline", won);
			for (int bought = 1; bought <= 2; ++bought)
			{
				PurchaseResult result = null;
				client.BuyStoreItem(Currency.Gold, PackSku, 1, r => result = r);
				TestHost.Run(() => result != null && client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack) == bought);
				Assert.Equal(PurchaseResult.ResolutionT.Succeeded, result.Resolution);
			}
			System.Func<Dictionary<string, long>> owned = () => CardDatabase.Instance.byguid.Values.GroupBy(card => card.name)
				.ToDictionary(cards => cards.Key, cards => cards.Sum(card => (long)client.Collection.GetCardCount(card.guid)));
			var before = owned();

			TestHost.Click(TopBar.Instance.BoostersPanel.GetComponentInChildren<ProxyButton>());
			TestHost.Run(() => SceneManager.GetActiveScene().name == "PackOpening" && Object.FindObjectOfType<PackOpening>() != null);
			PackOpenRevealCards reveal = Object.FindObjectOfType<PackOpening>().RevealCards;
			for (int pack = 1; pack <= 2; ++pack)
			{
				TestHost.Run(() => reveal.gameObject.activeSelf);
				var now = owned();
				var gained = now.Where(card => card.Value > before[card.Key]).ToDictionary(card => card.Key, card => card.Value - before[card.Key]);
				var shown = reveal.CardNames.text.Split('\n').GroupBy(name => name).ToDictionary(names => names.Key, names => (long)names.Count());
				Assert.Equal(3, shown.Values.Sum());
				Assert.Equal(gained.OrderBy(card => card.Key), shown.OrderBy(card => card.Key));
				before = now;
				reveal.GetComponentInChildren<Button>().onClick.Invoke();
			}
			TestHost.Run(() => SceneManager.GetActiveScene().name == "MainMenu2" && MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu));
			Assert.Equal(("MainMenu2", 0), (SceneManager.GetActiveScene().name, client.Inventory.Count));

			TestHost.Click(TopBar.Instance.BoostersPanel.GetComponentInChildren<ProxyButton>());
			Assert.True(client.PanelStack.Contains(EPanel.Store));
		}));
	}

	[Fact]
	public void SignedInACodeGivesItsLootOnceThenIsRefusedAsUsedAndAnUnknownOneAsInvalid()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = SignInOnline("CodeOnline", new Rewards());
			var answers = new List<(string, Rewards)>();
			foreach (string code in new[] { "welcome", "WELCOME", "NOSUCHCODE" })
			{
				int asked = answers.Count;
				client.RedeemCode(code, (error, rewards) => answers.Add((error, rewards)));
				TestHost.Run(() => answers.Count > asked);
			}

			Assert.Equal(new[] { null, SRedemptionCode.KeyAlreadyRedeemed, SRedemptionCode.KeyCodeInvalid }, answers.Select(answer => answer.Item1));
			Assert.Equal(new[] { Rewards.Type.Gold, Rewards.Type.Item }, answers[0].Item2.Select(reward => reward.type));
			Assert.Equal(100, client.PlayerData.Gold);
			Assert.Equal(1, client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack));
		}));
	}

	[Fact]
	public void SignedInTheWeeklyChestOpensForItsEmblemsOnceAWeek()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var won = new Rewards();
			won.AddEmblems(5);
			var client = SignInOnline("ChestOnline", won);
			TestHost.Run(() => client.PlayerData.Emblems == 5);
			var answers = new List<(Rewards, string)>();
			for (int open = 1; open <= 2; ++open)
			{
				client.OpenWeeklyChest((rewards, error) => answers.Add((rewards, error)));
				TestHost.Run(() => answers.Count == open);
			}

			Assert.Null(answers[0].Item2);
			Assert.Equal(Rewards.Type.Gold, answers[0].Item1[0].type);
			Assert.Equal(100, client.PlayerData.Gold);
			Assert.Equal("ErrorWeeklyChestNotReady", answers[1].Item2);
		}));
	}
}
