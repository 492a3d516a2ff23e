using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The panel of tooltips shown beside a card (its abilities, keywords and modifiers), stacked top-down. Full zoom
	/// makes the tooltips clickable. Every shown collection is known, so all of them can be hidden at once.
	/// </summary>
	public class CardTooltipCollection : MonoBehaviour
	{
		public CanvasGroup CanvasGroup;

		private static readonly List<CardTooltipCollection> shown = new List<CardTooltipCollection>();

		/// <summary>The card object the collection is shown for; null when hidden.</summary>
		public GameObject Owner { get; private set; }

		public bool IsFullZoom { get; private set; }

		public void Show(GameObject owner, bool fullZoom)
		{
			Owner = owner;
			IsFullZoom = fullZoom;
			gameObject.SetActive(true);
			if (XDebug.Verify(CanvasGroup != null))
			{
				CanvasGroup.alpha = 1f;
				CanvasGroup.blocksRaycasts = fullZoom;
				CanvasGroup.interactable = fullZoom;
			}
			if (!shown.Contains(this))
				shown.Add(this);
			Resize();
		}

		public void Hide()
		{
			shown.Remove(this);
			Owner = null;
			IsFullZoom = false;
			if (CanvasGroup != null)
			{
				CanvasGroup.alpha = 0f;
				CanvasGroup.blocksRaycasts = false;
				CanvasGroup.interactable = false;
			}
		}

		/// <summary>Stacks the active tooltips top-down at their preferred heights and fits the panel around them.</summary>
		public void Resize()
		{
			float ypos = 0f;
			foreach (Transform child in transform)
			{
				var childRect = child as RectTransform;
				if (childRect == null || !child.gameObject.activeSelf)
					continue;

				var layout = child.GetComponent<LayoutElement>();
				var height = layout != null && layout.preferredHeight >= 0f ? layout.preferredHeight : childRect.rect.height;
				childRect.anchoredPosition = new Vector2(childRect.anchoredPosition.x, -ypos);
				ypos += height;
			}

			var rt = GetComponent<RectTransform>();
			if (rt != null)
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ypos);
		}

		public static void HideAll()
		{
			for (int i = shown.Count - 1; i >= 0; --i)
			{
				if (shown[i] != null)
					shown[i].Hide();
				else
					shown.RemoveAt(i);
			}
		}

		public static bool IsTooltipVisible(GameObject cardObject)
		{
			foreach (var collection in shown)
			{
				if (collection != null && collection.Owner == cardObject)
					return true;
			}
			return false;
		}

		/// <summary>An ability made only to show its tooltip (a keyword or an ability named by another), with the given values.</summary>
		public static SCardAbility CreateDummyAbility(CardAbilityData data, string[] values)
		{
			var abilityValues = new AbilityValue[4];
			for (int v = 0; v < abilityValues.Length; v++)
				abilityValues[v] = new AbilityValue { Value = values != null && v < values.Length ? values[v] : null };
			return new SCardAbility(data, GUID.Invalid, SCardAbility.Flags.None, abilityValues, 0);
		}
	}
}
