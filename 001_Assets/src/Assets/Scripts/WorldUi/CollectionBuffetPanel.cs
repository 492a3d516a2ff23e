using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The main menu's collection band: the player's decks and card collection, each with its cue of new cards.</summary>
	public class CollectionBuffetPanel : MainMenuBuffetPanel<CollectionBuffetPanel>
	{
		public Texture2D DecksArt;
		public Texture2D DecksHighlightArt;
		public Texture2D CollectionArt;
		public Texture2D CollectionHighlightArt;

		public override void Show(bool immediate = false, object param = null)
		{
			base.Show(immediate, param);
			Refresh();
		}

		/// <summary>Makes the items again from the client's state of now (locked when the player has no collection yet).</summary>
		public void Refresh()
		{
			ClearItems();
			MainMenu2 menu = MainMenu2.Instance;
			if (menu == null || ItemPrefab == null)
			{
				return;
			}
			bool enabled = menu.CollectionMenuValidateEnabled();

			MainMenuProxyButton decks = AddItem(menu.DeckClick, "Menu_Decks", DecksArt, DecksHighlightArt);
			if (decks != null)
			{
				decks.SetLocked(!enabled);
				decks.SetCueEnabled(menu.DecksHasCue());
			}

			MainMenuProxyButton collection = AddItem(() => BrisaTec.Util.GlobalSingleton<ClientController>.Instance.ShowCardCollection(), "Menu_Collection", CollectionArt, CollectionHighlightArt);
			if (collection != null)
			{
				collection.SetLocked(!enabled);
				collection.SetCueEnabled(menu.CollectionsHasCue());
			}
		}
	}
}
