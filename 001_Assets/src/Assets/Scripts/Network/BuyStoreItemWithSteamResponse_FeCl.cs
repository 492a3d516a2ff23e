using System;

namespace BrisaTec.Ccg
{
	/// <summary>The Steam order started for a purchase, or the error.</summary>
	[Serializable]
	public class BuyStoreItemWithSteamResponse_FeCl : NetMessage
	{
		public string Error;
		public ulong OrderId;

		public BuyStoreItemWithSteamResponse_FeCl()
		{
			EMessage = EMessage.BuyStoreItemWithSteam;
		}
	}
}
