using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks the server to finish a Steam order the player authorized.</summary>
	[Serializable]
	public class SteamFinalizePurchase_ClFe : NetMessage
	{
		public ulong OrderId;

		public SteamFinalizePurchase_ClFe()
		{
			EMessage = EMessage.SteamFinalizePurchase;
		}

		public SteamFinalizePurchase_ClFe(ulong token, ulong orderId) : this()
		{
			Token = token;
			OrderId = orderId;
		}
	}
}
