/*
 * Shows a tooltip that lists card modifiers as text lines. Each line after the first is a clone of
 * the template label, placed one row lower. In full zoom, clicking a line that carries a card GUID
 * renders that card under the list. Init lays out the labels and hides both card images and the
 * footer. A click renders the card through a shared coroutine, and its completion callback shows
 * the image, grows the layout height and asks the collection to resize. onClose restores the
 * height last given by SetPositionAndHeight, and the extra bottom margin comes from
 * CalculateHeight.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using BrisaTec.Util;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	public class CardTooltipModifiers : MonoBehaviour, ICardTooltip
	{
		public TMP_Text Title;
		public TMP_Text Text;
		public LayoutElement LayoutElement;
		public RawImage Card;
		public RawImage RelicCard;
		public Button Footer;

		private CardTooltipCollection tooltipCollection;
		/// <summary>
		/// Each pair is markup text plus the GUID of the card it refers to; GUID.Invalid leaves the
		/// line unclickable.
		/// </summary>
		private List<STuple<string, GUID>> modifiers;
		/// <summary>
		/// GUID of the card last sent to render; the completion callback and onClose look it up
		/// again to know which image is in use.
		/// </summary>
		private GUID curguid;
		private BaseCard curcard;
		private BaseCard curreliccard;
		private Coroutine renderCardCoroutine;
		/// <summary>
		/// Set only by CalculateHeight, so before that call the expanded height adds no margin.
		/// </summary>
		private float bottomMargin;
		/// <summary>
		/// Height given by SetPositionAndHeight, restored when the card is closed.
		/// </summary>
		private float closedHeight;

		public static Color orange = new Color32(242, 128, 0, 255);
		public static Color blue = new Color32(0, 137, 215, 255);
		/// <summary>
		/// Palette handed to the markup conversion in setText.
		/// </summary>
		public Color[] colors = new[] { Color.black, orange, blue };

		#region Init / Construct
		public void Init(CardTooltipCollection tooltipCollection, string title, List<STuple<string, GUID>> modifiers)
		{
			this.tooltipCollection = tooltipCollection;
			if (!string.IsNullOrEmpty(title) && XDebug.Verify(Title != null))
			{
				Title.text = title;
			}
			this.modifiers = modifiers;
			if (XDebug.Verify(Text != null))
			{
				if (modifiers == null || modifiers.Count == 0)
				{
					Text.text = "";
				}
				else
				{
					setText(tooltipCollection, Text, modifiers[0]);
					var rt = Text.GetComponent<RectTransform>();
					var ypos = rt.anchoredPosition.y;
					var height = rt.rect.height;
					// Each extra modifier gets a clone one label height lower. With the template
					// at y=-40, height 30 and three modifiers, clones sit at -70 and -100 and the
					// card images at -130.
					for (int i = 1; i < modifiers.Count; ++i)
					{
						ypos -= height;
						var clone = Instantiate(Text, Text.transform.parent);
						setText(tooltipCollection, clone, modifiers[i]);
						rt = clone.GetComponent<RectTransform>();
						if (XDebug.Verify(rt != null))
						{
							rt.anchoredPosition = new Vector2(0, ypos);
						}
					}
					if (XDebug.Verify(Card != null))
					{
						rt = Card.GetComponent<RectTransform>();
						rt.anchoredPosition = new Vector2(0, ypos - height);
					}
					if (XDebug.Verify(RelicCard != null))
					{
						rt = RelicCard.GetComponent<RectTransform>();
						rt.anchoredPosition = new Vector2(0, ypos - height);
					}
				}
			}
			// Both card images start hidden until a modifier is clicked.
			if (XDebug.Verify(Card != null))
			{
				MonoBehaviourUtil.SetGameObjectActive(Card, false);
			}
			if (XDebug.Verify(RelicCard != null))
			{
				MonoBehaviourUtil.SetGameObjectActive(RelicCard, false);
			}
			if (XDebug.Verify(Footer != null))
			{
				MonoBehaviourUtil.SetGameObjectActive(Footer, false);
				// Listeners are cleared first so calling Init again does not add a second onClose.
				Footer.onClick.RemoveAllListeners();
				Footer.onClick.AddListener(onClose);
			}
		}
		#endregion

		#region Local
		private void setText(CardTooltipCollection tooltipCollection, TMP_Text label, STuple<string, GUID> item)
		{
			if (!XDebug.Verify(tooltipCollection != null && label != null && item.Item1 != null))
			{
				return;
			}
			label.text = Localization.ConvertTypogenicMarkupToTextMeshProMarkup(item.Item1, colors);
			// Lines that cannot open a card let clicks pass through.
			label.raycastTarget = false;

			// A line is clickable only with a valid GUID and while the collection is in full zoom.
			if (item.Item2 != GUID.Invalid && tooltipCollection.IsFullZoom)
			{
				label.raycastTarget = true;

				var handler = label.transform.GetComponent<XUIEventHandler>();
				if (XDebug.Verify(handler != null))
				{
					var guid = item.Item2;
					handler.OnClick = () =>
					{
						onClickModifier(guid);
					};
				}
			}
		}

		private void onClickModifier(GUID guid)
		{
			var carddata = CardDatabase.Instance.GetCardData(guid);
			if (!XDebug.Verify(carddata != null))
			{
				return;
			}

			var isRelicCard = carddata.UsePathCard;
			if (isRelicCard)
			{
				// The relic and normal images exclude each other: opening one hides the other.
				if (Card.gameObject.activeSelf)
				{
					MonoBehaviourUtil.SetGameObjectActive(Card, false);
				}

				var wasActive = RelicCard.gameObject.activeSelf;
				// Clicking the card that is already shown does nothing.
				if (curreliccard != null && wasActive && curreliccard.CardData.guid == guid)
				{
					return;
				}
				// One card instance per kind is created once, then reinitialised with the new card
				// data on later clicks.
				if (curreliccard == null)
				{
					curreliccard = CardTooltip.instantiateCard(carddata);
				}
				CardTooltip.initCard(transform, curreliccard, carddata);
				curguid = guid;
				// Both branches start their render through the same renderCardCoroutine handle.
				MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref renderCardCoroutine, CardTooltip.renderCard(RelicCard,
					curreliccard, renderCompleteCallback));
			}
			else
			{
				if (RelicCard.gameObject.activeSelf)
				{
					MonoBehaviourUtil.SetGameObjectActive(RelicCard, false);
				}

				var wasActive = Card.gameObject.activeSelf;
				if (curcard != null && wasActive && curcard.CardData.guid == guid)
				{
					return;
				}
				if (curcard == null)
				{
					curcard = CardTooltip.instantiateCard(carddata);
				}
				CardTooltip.initCard(transform, curcard, carddata);
				curguid = guid;
				MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref renderCardCoroutine, CardTooltip.renderCard(Card,
					curcard, renderCompleteCallback));
			}
		}

		private void renderCompleteCallback()
		{
			var carddata = CardDatabase.Instance.GetCardData(curguid);
			if (!XDebug.Verify(carddata != null))
			{
				return;
			}

			bool wasActive;
			if (carddata.UsePathCard)
			{
				if (!XDebug.Verify(RelicCard != null))
				{
					return;
				}
				// wasActive is read before activation, so the collection resizes only when an
				// image newly appears, not when one shown card is swapped for another.
				wasActive = RelicCard.gameObject.activeSelf;
				MonoBehaviourUtil.SetGameObjectActive(RelicCard, true);

				if (XDebug.Verify(LayoutElement != null))
				{
					var rt = RelicCard.GetComponent<RectTransform>();
					// Height runs from the top to the image bottom plus margin. An image at y=-130
					// with height 200 and margin 10 gives 340.
					var height = XMath.Abs(rt.anchoredPosition.y) + rt.rect.height + this.bottomMargin;
					this.LayoutElement.preferredHeight = this.LayoutElement.minHeight = height;
				}
			}
			else
			{
				if (!XDebug.Verify(Card != null))
				{
					return;
				}
				wasActive = Card.gameObject.activeSelf;
				MonoBehaviourUtil.SetGameObjectActive(Card, true);

				if (XDebug.Verify(LayoutElement != null))
				{
					var rt = Card.GetComponent<RectTransform>();
					var height = XMath.Abs(rt.anchoredPosition.y) + rt.rect.height + this.bottomMargin;
					this.LayoutElement.preferredHeight = this.LayoutElement.minHeight = height;
				}
			}

			if (XDebug.Verify(Footer != null))
			{
				MonoBehaviourUtil.SetGameObjectActive(Footer, true);
			}

			if (XDebug.Verify(tooltipCollection != null) && !wasActive)
			{
				tooltipCollection.Resize();
			}
		}

		private void onClose()
		{
			var carddata = CardDatabase.Instance.GetCardData(curguid);
			if (!XDebug.Verify(carddata != null))
			{
				return;
			}

			if (carddata.UsePathCard)
			{
				if (!XDebug.Verify(RelicCard != null))
				{
					return;
				}

				if (XDebug.Verify(LayoutElement != null))
				{
					var rt = RelicCard.GetComponent<RectTransform>();
					this.LayoutElement.preferredHeight = this.LayoutElement.minHeight = this.closedHeight;
				}
				MonoBehaviourUtil.SetGameObjectActive(RelicCard, false);
			}
			else
			{
				if (!XDebug.Verify(Card != null))
				{
					return;
				}

				if (XDebug.Verify(LayoutElement != null))
				{
					var rt = Card.GetComponent<RectTransform>();
					this.LayoutElement.preferredHeight = this.LayoutElement.minHeight = this.closedHeight;
				}
				MonoBehaviourUtil.SetGameObjectActive(Card, false);
			}

			if (XDebug.Verify(Footer != null))
			{
				MonoBehaviourUtil.SetGameObjectActive(Footer, false);
			}
			// Closing always asks the collection to resize, since the height shrinks back.
			if (XDebug.Verify(tooltipCollection != null))
			{
				tooltipCollection.Resize();
			}
		}
		#endregion

		#region ICardTooltip
		/// <summary>
		/// Returns the text's top offset plus margin plus one row per modifier beyond the first.
		/// For a label at y=-40, offsetMax.y=-10, height 30 and three modifiers: 40+10+60=110. With
		/// no modifiers it returns 50, and with no Text label it returns 0.
		/// </summary>
		public float CalculateHeight(float width)
		{
			float sumHeight = 0;
			if (Text != null)
			{
				var rthis = this.GetComponent<RectTransform>();
				var thisHeight = rthis.rect.height;

				var rt = Text.GetComponent<RectTransform>();
				this.bottomMargin = XMath.Abs(rt.offsetMax.y);
				var textYPos = XMath.Abs(rt.anchoredPosition.y) + this.bottomMargin;
				var xMargins = XMath.Abs(rt.offsetMin.x) + XMath.Abs(rt.offsetMax.x);
				sumHeight += textYPos;
				width = XMath.Max(width - xMargins, 100);
				var singleModifierHeight = rt.rect.height;
				sumHeight += (XMath.Max(0, (modifiers?.Count ?? 0) - 1) * singleModifierHeight);
			}
			return sumHeight;
		}

		/// <summary>
		/// ypos counts downward and is negated for the local position. The height becomes both the
		/// layout height and the height onClose returns to.
		/// </summary>
		public void SetPositionAndHeight(float ypos, float height)
		{
			if (XDebug.Verify(this.LayoutElement != null))
			{
				this.LayoutElement.preferredHeight = this.LayoutElement.minHeight = height;
			}
			this.closedHeight = height;
			var rt = this.GetComponent<RectTransform>();
			if (XDebug.Verify(rt != null))
			{
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
				this.transform.localPosition = new Vector2(this.transform.localPosition.x, -ypos);
			}
		}

		/// <summary>
		/// Removes the whole tooltip game object, not just this component.
		/// </summary>
		public void Destroy()
		{
			Destroy(gameObject);
		}
		#endregion
	}
}
