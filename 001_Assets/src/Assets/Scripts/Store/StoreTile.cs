using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A tile of the store: an item of the store database, with its description and a buy button for each of its prices,
	/// or the weekly chest with its open button. A buy is confirmed in the game's dialog, then made; the store shows what it
	/// gave or why it was refused.
	/// </summary>
	public class StoreTile : MonoBehaviour, IStoreTile
	{
		public Text Description;
		public ProxyButton GoldButton;
		public ProxyButton MythrilButton;
		public ProxyButton UsdButton;
		public ProxyButton OpenButton;

		/// <summary>The dialog that asks to confirm a buy.</summary>
		private int confirmation;

		public bool IsActiveSelf => gameObject.activeSelf;
		public MonoBehaviour MonoBehaviour => this;
		public StorePanel StorePanel { get; private set; }
		public StoreDisplayData StoreDisplayData { get; private set; }
		public bool IsZoomable => false;
		public RectTransform AnimRoot => GetComponent<RectTransform>();
		public Vector2 ZoomOffset => Vector2.zero;

		public void Initialize(StorePanel storePanel, StoreDisplayData storeDisplayData)
		{
			StorePanel = storePanel;
			StoreDisplayData = storeDisplayData;
			OpenButton.SetGameObjectActive(storeDisplayData.IsWeeklyChest);
			OpenButton.Text = Localization.Get("Store_OpenWeeklyChest");
			OpenButton.SetButtonClickHandler(openWeeklyChest);
			// the weekly chest has no price: it is opened for emblems
			StoreSkuData sku = storeDisplayData.IsWeeklyChest ? new StoreSkuData() : StoreSkuDatabase.Instance.Get(storeDisplayData.StoreItemGuid, "StoreTile");
			Description.text = storeDisplayData.IsWeeklyChest ? Localization.GetFormatted("Store_WeeklyChest", GlobalSingleton<ClientController>.Instance.GameSettings.WeeklyChestEmblemCost) : Localization.Get(sku.Description);
			setPrice(GoldButton, Currency.Gold, sku.PriceGold, "Store_PriceGold");
			setPrice(MythrilButton, Currency.Mythril, sku.PriceMythril, "Store_PriceMythril");
			setPrice(UsdButton, Currency.RealMoney, sku.PriceUsd, "Store_PriceUsd");
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		public void OnStoreOpening()
		{
			SetActive(true);
		}

		public void OnStoreOpened()
		{
		}

		public void OnStoreClosing()
		{
		}

		public void OnStoreClosed()
		{
			SetActive(false);
		}

		public void OnNotQualifiedToShow()
		{
			SetActive(false);
		}

		public void Zoom()
		{
		}

		public void Unzoom()
		{
		}

		// The button shows the price, and is shown only if the item has one in that currency.
		private void setPrice(ProxyButton button, Currency currency, decimal price, string key)
		{
			button.SetGameObjectActive(price > 0);
			button.Text = Localization.GetFormatted(key, price);
			button.SetButtonClickHandler(() => confirm(currency, button.Text));
		}

		private void confirm(Currency currency, string price)
		{
			ModalStates.Instance.Set(ModalState.StoreConfirmation, this);
			confirmation = GameDialog.Show(Localization.GetFormatted("Store_Confirm", Description.text, price), Localization.Get("OK"), tok => buy(currency), Localization.Get("Cancel"), tok => closeConfirmation());
		}

		private void closeConfirmation()
		{
			GameDialog.Hide(confirmation);
			ModalStates.Instance.Clear(ModalState.StoreConfirmation, this);
		}

		private void buy(Currency currency)
		{
			closeConfirmation();
			ModalStates.Instance.Set(ModalState.StoreConfirmationProcessing, this);
			GlobalSingleton<ClientController>.Instance.BuyStoreItem(currency, StoreDisplayData.StoreItemGuid, 1, result =>
			{
				ModalStates.Instance.Clear(ModalState.StoreConfirmationProcessing, this);
				StorePanel.ShowResult(result.Resolution == PurchaseResult.ResolutionT.Succeeded ? null : result.Error, result.Rewards);
			});
		}

		private void openWeeklyChest()
		{
			ModalStates.Instance.Set(ModalState.StoreWeeklyChest, this);
			GlobalSingleton<ClientController>.Instance.OpenWeeklyChest((rewards, error) =>
			{
				ModalStates.Instance.Clear(ModalState.StoreWeeklyChest, this);
				StorePanel.ShowResult(error, rewards);
			});
		}
	}
}
