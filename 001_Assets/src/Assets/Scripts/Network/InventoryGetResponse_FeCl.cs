/*
 * Carries the player's inventory under EMessage.GetInventory, the same kind as InventoryGet_ClFe;
 * one constructor takes a token to answer with.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's inventory.</summary>
	[Serializable]
	public class InventoryGetResponse_FeCl : NetMessage
	{
		public Inventory Inventory;

		public InventoryGetResponse_FeCl()
		{
			EMessage = EMessage.GetInventory;
		}

		public InventoryGetResponse_FeCl(ulong token, Inventory inventory) : this()
		{
			Token = token;
			Inventory = inventory;
		}
	}
}
