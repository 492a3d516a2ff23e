/*
 * Base for main menu band panels that list a row of buttons cloned from ItemPrefab under
 * ItemContainer. AddItem clones the prefab, records it in items and wires its click handler; the
 * other overload also sets the label, the art and an optional second line sized by Tooltip2Size.
 * ClearItems destroys every recorded item and empties the list. Paging left and right moves the
 * highlight through the items with wrap-around.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class MainMenuBuffetPanel<T> : XBandPanel<T>
		where T : MainMenuBuffetPanel<T>
	{
		/// <summary>
		/// Font size handed to UpdateItem for the second tooltip line in the labelled AddItem
		/// overload.
		/// </summary>
		public int Tooltip2Size = 18;

		/// <summary>
		/// Prefab to use for items
		/// </summary>
		public GameObject ItemPrefab;

		/// <summary>
		/// Container to add new items to
		/// </summary>
		public RectTransform ItemContainer;

		protected override void Awake()
		{
			base.Awake();
		}

		public override void Show(bool immediate = false, object param = null)
		{
            base.Show(immediate, param);
		}

		private void selectItem(int itemIndex)
		{
			if (XDebug.Verify(itemIndex >= 0 && itemIndex < items.Count))
			{
				UiNavigation.SetCurrent(items[itemIndex].GetComponentInChildren<ProxyButton>().Instance);
			}
		}

        private void onPageLeft()
		{
			if (items.Count == 0)
			{
				return;
			}

			int selectedIndex = items.FindIndex(gameObject => gameObject.GetComponentInChildren<MainMenuProxyButton>().Instance.CurrentSelectionState == XButton.EState.Highlighted);
			if (selectedIndex == -1)
			{
				// If no items are selected, go to last item
				selectItem(items.Count - 1);
			}
			else
			{
				// Wraps backwards: with 4 items, index 0 goes to (0 - 1 + 4) % 4 = 3.
				selectItem((selectedIndex - 1 + items.Count) % items.Count);
			}
		}

        private void onPageRight()
		{
			if (items.Count == 0)
			{
				return;
			}

			int selectedIndex = items.FindIndex(gameObject => gameObject.GetComponentInChildren<ProxyButton>().Instance.CurrentSelectionState == XButton.EState.Highlighted);
			if (selectedIndex == -1)
			{
				// If no items are selected, go to first item
				selectItem(0);
			}
			else
			{
				// Wraps forwards: with 4 items, index 3 goes to (3 + 1) % 4 = 0.
				selectItem((selectedIndex + 1) % items.Count);
			}
		}

		/// <summary>
		/// Destroys objects belonging to the current items.
		/// </summary>
		public void ClearItems()
		{
			foreach (GameObject itemGameObject in items)
			{
				UnityEngine.Object.Destroy(itemGameObject);
			}
			// Clearing the list drops the references, so items added afterwards start again from
			// index 0.
			items.Clear();
		}

		public MainMenuProxyButton AddItem(UnityAction onClick)
		{
			var item = UnityEngine.Object.Instantiate(ItemPrefab, ItemContainer);
			if (XDebug.Verify(item != null))
			{
				items.Add(item);
				var button = item.GetComponentInChildren<MainMenuProxyButton>();
				ProxyButton.VerifySetButtonClickHandler(button, onClick);
				return button;
			}
			return null;
		}

		public MainMenuProxyButton AddItem(UnityAction onClick, string label, Texture2D artTexture, Texture2D highlightTexture, string tooltip2 = "", Color tooltip2Color = default(Color))
		{
			var button = AddItem(onClick);
			button.UpdateItem(label, artTexture, highlightTexture, tooltip2, tooltip2Color, Tooltip2Size);
			return button;
		}

		/// <summary>
		/// Only items made through AddItem are tracked here; other children of ItemContainer are
		/// neither cleared nor paged through.
		/// </summary>
		private List<GameObject> items = new List<GameObject>();
	}
}
