using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The weekly chest's view of the client's player data (emblems, when it was last opened, its seed).</summary>
	public class StoreWeeklyChestDataAccessor : IStoreWeeklyChestDataAccessor
	{
		private static PlayerData playerData
		{
			get { return GlobalSingleton<ClientController>.Instance.PlayerData; }
		}

		public int Emblems { get => playerData.Emblems; set => playerData.Emblems = value; }
		public DateTime LastOpen { get => playerData.WeeklyChestLastOpen; set => playerData.WeeklyChestLastOpen = value; }
		public DateTime EnergyTimestamp { get => playerData.WeeklyChestEnergyTimestamp; set => playerData.WeeklyChestEnergyTimestamp = value; }
		public ulong ChestSeed { get => playerData.WeeklyChestSeed; set => playerData.WeeklyChestSeed = value; }
		public GameSettings GameSettings => GlobalSingleton<ClientController>.Instance.GameSettings;
	}
}
