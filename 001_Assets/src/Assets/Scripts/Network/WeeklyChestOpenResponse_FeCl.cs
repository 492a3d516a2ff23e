using System;

namespace BrisaTec.Ccg
{
	/// <summary>The weekly chest opened: the rewards it gave and the chest's new times, or the error's string table key.</summary>
	[Serializable]
	public class WeeklyChestOpenResponse_FeCl : NetMessage
	{
		public Rewards Rewards;
		public string Error;
		public DateTime LastOpen;
		public DateTime EnergyTimestamp;

		public WeeklyChestOpenResponse_FeCl()
		{
			EMessage = EMessage.OpenWeeklyChest;
		}
	}
}
