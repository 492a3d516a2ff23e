using System;

namespace BrisaTec.Ccg
{
	/// <summary>The Steam order finished, or the error.</summary>
	[Serializable]
	public class SteamFinalizePurchaseResponse_FeCl : NetMessage
	{
		public string Error;

		public SteamFinalizePurchaseResponse_FeCl()
		{
			EMessage = EMessage.SteamFinalizePurchase;
		}
	}
}
