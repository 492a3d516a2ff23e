using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	/// <summary>
	/// A panel listing items made from ListItemPrefab under Content, each with a label and a value; a click on an item
	/// goes to OnClick. ScrollIntoView scrolls the list's ScrollRect until an item shows.
	/// </summary>
	public class XScrollList : XPanel, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
	{
		public XScrollListItem ListItemPrefab;
		public RectTransform Content;
		/// <summary>The panel under the list (a context menu makes it non-interactable while it shows).</summary>
		public XPanel ParentPanel;
		public Action<XScrollListItem> OnClick;

		private readonly List<XScrollListItem> items = new List<XScrollListItem>();
		private bool interactable = true;
		private Coroutine scrollCoroutine;

		public List<XScrollListItem> Items
		{
			get { return items; }
		}

		public override bool Interactable
		{
			get { return interactable; }
			set
			{
				interactable = value;
				foreach (var item in items)
				{
					item.Interactable = value;
				}
			}
		}

		// The list takes the pointer's events, so that they do not reach what is under it.
		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public void Reserve(int count)
		{
			if (items.Capacity < count)
			{
				items.Capacity = count;
			}
		}

		public void ClearItems()
		{
			foreach (var item in items)
			{
				if (item != null)
				{
					item.gameObject.SetActive(false);
					Destroy(item.gameObject);
				}
			}
			items.Clear();
		}

		/// <summary>Adds an item made from ListItemPrefab at the end of the list and returns it.</summary>
		public XScrollListItem AddItem(string text, int value, bool itemInteractable = true)
		{
			if (!XDebug.Verify(ListItemPrefab != null, "XScrollList {0}: no ListItemPrefab", name))
			{
				return null;
			}
			XScrollListItem item = Instantiate(ListItemPrefab, Content != null ? Content : transform, false);
			item.gameObject.SetActive(true);
			item.Init(this, text, value);
			item.Interactable = itemInteractable && interactable;
			items.Add(item);
			return item;
		}

		public XScrollListItem GetItem(int index)
		{
			return index >= 0 && index < items.Count ? items[index] : null;
		}

		/// <summary>Sizes Content to hold its items, one under the other.</summary>
		public void Fit()
		{
			RectTransform content = Content != null ? Content : GetComponent<RectTransform>();
			if (content == null)
			{
				return;
			}
			float height = 0f;
			foreach (var item in items)
			{
				var rect = item.GetComponent<RectTransform>();
				if (rect != null)
				{
					height += rect.sizeDelta.y;
				}
			}
			content.sizeDelta = new Vector2(content.sizeDelta.x, height);
		}

		/// <summary>
		/// Scrolls until the item shows: at velocity (of the whole list a second) or over duration seconds (at once
		/// when both are 0), then calls action.
		/// </summary>
		public void ScrollIntoView(XScrollListItem item, float velocity = 0f, float duration = 0f, Action action = null)
		{
			int index = items.IndexOf(item);
			ScrollRect scrollRect = GetComponentInChildren<ScrollRect>(true);
			if (!XDebug.Verify(index >= 0, "XScrollList.ScrollIntoView: the item is not in the list") || scrollRect == null || !gameObject.activeInHierarchy)
			{
				if (action != null)
				{
					action();
				}
				return;
			}
			// The first item shows at the top (vertical 1) or left (horizontal 0).
			float along = items.Count > 1 ? (float)index / (items.Count - 1) : 0f;
			Vector2 target = new Vector2(along, 1f - along);
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref scrollCoroutine, scrollTo(scrollRect, target, velocity, duration, action));
		}

		private IEnumerator scrollTo(ScrollRect scrollRect, Vector2 target, float velocity, float duration, Action action)
		{
			Vector2 start = scrollRect.normalizedPosition;
			float distance = (target - start).magnitude;
			float seconds = duration > 0f ? duration : (velocity > 0f ? distance / velocity : 0f);
			for (float t = 0f; t < seconds; t += Time.deltaTime)
			{
				scrollRect.normalizedPosition = Vector2.Lerp(start, target, t / seconds);
				yield return null;
			}
			scrollRect.normalizedPosition = target;
			scrollCoroutine = null;
			if (action != null)
			{
				action();
			}
		}
	}
}
