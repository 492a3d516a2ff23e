/*
 * Asks the server to open one inventory pack of PackType; OpenPackResponse_FeCl returns its cards
 * or an error.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Opens a pack of the inventory.</summary>
	[Serializable]
	public class OpenPack_ClFe : NetMessage
	{
		public GUID PackType;

		public OpenPack_ClFe()
		{
			EMessage = EMessage.OpenPack;
		}

		public OpenPack_ClFe(ulong token, GUID packType) : this()
		{
			Token = token;
			PackType = packType;
		}
	}
}
