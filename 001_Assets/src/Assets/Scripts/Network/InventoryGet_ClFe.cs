/*
 * Requests the inventory; its answer, InventoryGetResponse_FeCl, uses the same
 * EMessage.GetInventory.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the player's inventory.</summary>
	[Serializable]
	public class InventoryGet_ClFe : NetMessage
	{
		public InventoryGet_ClFe()
		{
			EMessage = EMessage.GetInventory;
		}

		public InventoryGet_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
