using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The store's weekly chest: once a week the player may open it for GameSettings.WeeklyChestEmblemCost emblems, and
	/// gets the loot of the chest's loot table, rolled from the chest's seed. Shared by the server and stand-alone play.
	/// </summary>
	public class SStoreWeeklyChest
	{
		private static readonly TimeSpan Cooldown = TimeSpan.FromDays(7);

		private readonly IStoreWeeklyChestDataAccessor data;

		public SStoreWeeklyChest(IStoreWeeklyChestDataAccessor data)
		{
			this.data = data;
		}

		/// <summary>Opens the chest for the player now; the response holds the error when it cannot be opened.</summary>
		public WeeklyChestOpenResponse_FeCl OpenChest(IServerSettings serverSettings, IPlayerData playerData)
		{
			var response = new WeeklyChestOpenResponse_FeCl { LastOpen = data.LastOpen, EnergyTimestamp = data.EnergyTimestamp };
			GameSettings gameSettings = serverSettings.GameSettings;
			if (!XDebug.Verify(gameSettings != null))
			{
				response.Error = "InternalError";
				return response;
			}

			DateTime now = DateTime.UtcNow;
			if (now < data.LastOpen + Cooldown)
			{
				response.Error = "ErrorWeeklyChestNotReady";
				return response;
			}
			if (data.Emblems < gameSettings.WeeklyChestEmblemCost)
			{
				response.Error = "ErrorNotEnoughEmblems";
				return response;
			}

			LootTable lootTable = MTSingleton<LootTableDatabase>.Instance.Get(gameSettings.WeeklyChestLootTable);
			if (!XDebug.Verify(lootTable != null))
			{
				response.Error = "InternalError";
				return response;
			}

			var rng = new Rng();
			rng.SetSeed(data.ChestSeed);
			var items = new List<Item>();
			var rewards = new Rewards();
			if (lootTable.GenerateItems(items, serverSettings, playerData, rng, new HashSet<GUID>()) != LootTableResult.Success
				|| !rewards.AddLootTableResults(items, true))
			{
				response.Error = "InternalError";
				return response;
			}

			data.Emblems -= gameSettings.WeeklyChestEmblemCost;
			data.LastOpen = now;
			data.EnergyTimestamp = now;
			data.ChestSeed = rng.seed;

			response.Rewards = rewards;
			response.LastOpen = now;
			response.EnergyTimestamp = now;
			return response;
		}
	}
}
