using System;

namespace BrisaTec.Ccg
{
	/// <summary>Starts buying a store item through Steam for the Steam user.</summary>
	[Serializable]
	public class BuyStoreItemWithSteam_ClFe : NetMessage
	{
		public GUID StoreItemGuid;
		public ulong SteamId;
		public string Language;

		public BuyStoreItemWithSteam_ClFe()
		{
			EMessage = EMessage.BuyStoreItemWithSteam;
		}

		public BuyStoreItemWithSteam_ClFe(ulong token, GUID storeItemGuid, ulong steamId, string language) : this()
		{
			Token = token;
			StoreItemGuid = storeItemGuid;
			SteamId = steamId;
			Language = language;
		}
	}
}
