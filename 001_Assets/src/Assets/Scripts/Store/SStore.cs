using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The store's server side, which a stand-alone client runs itself: a purchase of an item of the store database is
	/// checked (the item, its price in the currency, the player's funds), paid from the player's data and gives the item's
	/// rewards. There is no payment service: a purchase with real money stays unpaid.
	/// </summary>
	public static class SStore
	{
		public static PurchaseResult ProcessPurchaseWithGold(IServerSettings serverSettings, IPlayerData playerData, GUID storeItemGuid, int count, bool isRefund, SRewardsController rewardsController, ref List<NetMessage> updateMessages)
		{
			StoreSkuData sku;
			PurchaseResult error = validate(playerData, storeItemGuid, count, out sku);
			if (error != null)
			{
				return error;
			}
			if (sku.PriceGold <= 0)
			{
				return PurchaseResult.Failed("StoreItemNotForGold", false);
			}
			long price = (long)sku.PriceGold * count;
			if (playerData.Gold < price)
			{
				return PurchaseResult.Failed("NotEnoughGold", false);
			}
			playerData.Gold -= (int)price;
			return succeeded(sku, count);
		}

		public static PurchaseResult ProcessPurchaseWithMythril(IServerSettings serverSettings, IPlayerData playerData, GUID storeItemGuid, int count, bool isRefund, SRewardsController rewardsController, ref List<NetMessage> updateMessages)
		{
			StoreSkuData sku;
			PurchaseResult error = validate(playerData, storeItemGuid, count, out sku);
			if (error != null)
			{
				return error;
			}
			if (sku.PriceMythril <= 0)
			{
				return PurchaseResult.Failed("StoreItemNotForMythril", false);
			}
			long price = (long)sku.PriceMythril * count;
			if (playerData.Premium < price)
			{
				return PurchaseResult.Failed("NotEnoughMythril", false);
			}
			playerData.Premium -= (int)price;
			return succeeded(sku, count);
		}

		/// <summary>Real money needs a payment service, which stand-alone play has not: the purchase stays unpaid.</summary>
		public static PurchaseResult ProcessPurchaseWithUsd(IServerSettings serverSettings, IPlayerData playerData, GUID storeItemGuid, int count, bool isRefund, SRewardsController rewardsController, ref List<NetMessage> updateMessages)
		{
			StoreSkuData sku;
			PurchaseResult error = validate(playerData, storeItemGuid, count, out sku);
			if (error != null)
			{
				return error;
			}
			return PurchaseResult.Failed("PaymentNotCompleted", true);
		}

		private static PurchaseResult validate(IPlayerData playerData, GUID storeItemGuid, int count, out StoreSkuData sku)
		{
			sku = null;
			if (!XDebug.Verify(playerData != null) || count <= 0)
			{
				return PurchaseResult.Failed("InternalError", false);
			}
			sku = StoreSkuDatabase.Instance.Get(storeItemGuid, "");
			if (sku == null)
			{
				return PurchaseResult.Failed("StoreItemNotFound", false);
			}
			return null;
		}

		/// <summary>The item's rewards, count times.</summary>
		private static PurchaseResult succeeded(StoreSkuData sku, int count)
		{
			var rewards = new Rewards();
			if (sku.Rewards != null)
			{
				for (int i = 0; i < count; ++i)
				{
					foreach (var reward in sku.Rewards)
					{
						rewards.Insert(rewards.Count, new Rewards.Reward(reward));
					}
				}
			}
			return new PurchaseResult(PurchaseResult.ResolutionT.Succeeded, rewards);
		}
	}
}
