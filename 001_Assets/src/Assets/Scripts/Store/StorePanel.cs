using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The store, shown inside the store band panel; one instance at a time. It holds a tile for each item of the store
	/// database and one for the weekly chest, which hear it open and close, and its Redeem code button.
	/// </summary>
	public class StorePanel : XPanel
	{
		/// <summary>The tile (a prefab) made under Tiles for each item.</summary>
		public StoreTile TilePrefab;
		public Transform Tiles;
		public ProxyButton RedeemCodeButton;

		private static StorePanel instance;
		private readonly List<IStoreTile> tiles = new List<IStoreTile>();

		/// <summary>The value the store was last shown with (the page or item to open at).</summary>
		public object PanelParams { get; private set; }

		public static StorePanel Instance
		{
			get { return instance; }
		}

		public static bool IsInstantiated
		{
			get { return instance != null; }
		}

		/// <summary>Makes the store under parent if there is none yet, and shows it.</summary>
		public static bool InstantiateAndShow(Transform parent, bool immediate, object panelParams)
		{
			if (!IsInstantiated)
			{
				if (!XDebug.Verify(parent != null))
				{
					return false;
				}
				instance = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.StorePanel, parent, false);
				instance.makeTiles();
			}
			instance.PanelParams = panelParams;
			instance.gameObject.SetActive(true);
			instance.tiles.ForEach(tile => tile.OnStoreOpening());
			instance.Show(immediate);
			instance.tiles.ForEach(tile => tile.OnStoreOpened());
			return true;
		}

		public void Close(bool immediate)
		{
			tiles.ForEach(tile => tile.OnStoreClosing());
			Hide(immediate);
			tiles.ForEach(tile => tile.OnStoreClosed());
		}

		/// <summary>What a buy, the weekly chest or a code gave, or why it was refused, in the game's dialog.</summary>
		public void ShowResult(string error, Rewards rewards)
		{
			GameDialog.ShowOk(error != null ? Localization.Get(error) : Localization.GetFormatted("Store_Got", string.Join(", ", rewards.Select(describe))));
		}

		// A reward as the player reads it: its amount, and a card's name.
		private static string describe(Rewards.Reward reward)
		{
			CardData card = reward.type == Rewards.Type.Cards ? CardDatabase.Instance.GetCardData(new GUID(reward.value.ulValue)) : null;
			return Localization.GetFormatted("Store_Reward" + reward.type, reward.value.iValue, card != null ? Localization.Get(card.name) : null);
		}

		private void makeTiles()
		{
			foreach (StoreDisplayData item in StoreSkuDatabase.Instance.data.Select(sku => new StoreDisplayData { StoreItemGuid = sku.Guid }).Append(new StoreDisplayData { IsWeeklyChest = true }))
			{
				StoreTile tile = Instantiate(TilePrefab, Tiles, false);
				tile.Initialize(this, item);
				tiles.Add(tile);
			}
			RedeemCodeButton.SetButtonClickHandler(redeemCode);
		}

		// The code asked for in the text input dialog, then redeemed.
		private void redeemCode()
		{
			var config = new TextInputDialogConfig { Prompt = Localization.Get("Store_RedeemCodePrompt") };
			config.ButtonConfigs.Add(new ButtonConfig
			{
				ButtonText = Localization.Get("OK"),
				OnClick = () =>
				{
					string code = TextInputDialog.Instance.Input.Instance.text;
					TextInputDialog.Hide(config.Token);
					GlobalSingleton<ClientController>.Instance.RedeemCode(code, ShowResult);
				}
			});
			config.AddCancelButton();
			TextInputDialog.Show(config);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
