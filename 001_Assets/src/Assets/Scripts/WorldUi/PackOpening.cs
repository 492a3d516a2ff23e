using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The PackOpening scene (the top bar's packs button loads it, naming it with nameof): opens the player's packs of the
	/// inventory one at a time (ClientController.OpenPack, whose answer adds their cards to the collection), has the reveal
	/// show the cards of each, and once none is left goes back to where the player came from (the client's scene stack).
	/// </summary>
	public class PackOpening : MonoBehaviour
	{
		public PackOpenRevealCards RevealCards;

		private void Start()
		{
			openNextPack();
		}

		private void openNextPack()
		{
			ClientController client = GlobalSingleton<ClientController>.Instance;
			Item pack = client.HasInventory ? client.Inventory.Items.Find(item => Item.IsBooster(item.ItemTypeGuid)) : null;
			if (pack == null)
			{
				client.LoadLastScene();
				return;
			}
			client.OpenPack(pack.ItemTypeGuid, onPackOpened, 0f);
		}

		private void onPackOpened(List<GUID> cards, string error)
		{
			if (cards == null)
			{
				GlobalSingleton<ClientController>.Instance.LoadLastScene();
				return;
			}
			RevealCards.Show(cards, openNextPack);
		}
	}
}
