/*
 * Shows the collection cards that pass the filters, as cards or as slugs, and sends their pointer
 * and drag events to the deck editor. Setup runs once, on first use. The filter buttons are tied
 * to RefreshCards, and each filter run reports back through UpdateCardCount. A drag goes either to
 * the deck editor or to the scroll rect. OnBeginDrag makes that choice and keeps it until
 * OnEndDrag. Slug events are turned into events on the slug's source card and follow the same
 * path.
 */
using System;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The collection side of the deck editor: the cards of the collection that pass the filters, as cards or slugs.
	/// Its cards' pointer and drag events go to the <see cref="DeckEditor"/>, which moves cards into the deck.
	/// </summary>
	public class DeckEditorCollectionUi : CardScrollUi, IEditorCardContainer, ISlugContainer
	{
		public DeckEditorUi DeckEditor;
		public GameObject Panel;
		public CardFilters filters;

		private CanvasGroup canvasGroup;
		/// <summary>
		/// Start, Show and Enable all call init, in any order (Show may come before Start), so this
		/// flag keeps setup to a single run.
		/// </summary>
		private bool initialized;
		/// <summary>
		/// Set when a drag begins and read by OnDrag and OnEndDrag, so the whole gesture stays with
		/// one receiver; it is also what IsDragging reports.
		/// </summary>
		private bool routeDragsToScrollRect;
		/// <summary>
		/// Kept so that UpdateCardCount(null) can recount from the last results without running the
		/// filter again.
		/// </summary>
		private CardFilterResult lastResult;
		private BaseCardSlug focusSlug;

		public CardFilters Filters { get { return filters; } }

		public override bool IsDragging { get { return routeDragsToScrollRect; } }
		public BaseEditorCard SelectedCard { get { return DeckEditor.SelectedCard; } }
		public bool IsDraggingCard { get { return DeckEditor.IsDragging; } }
		public ParticleSystem NewCardVfx { get { return null; } }

		public float GetCanvasScaleFactor() { return DeckEditor.GetCanvasScaleFactor(); }

		public void Start()
		{
			init();
		}

		private void init()
		{
			if (initialized)
			{
				return;
			}
			initialized = true;
			// A vertical deck editor lays the collection out along the horizontal axis, and any
			// other layout uses the vertical axis.
			Init(this, DeckEditor.IsVerticalDeckEditor ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical);
			canvasGroup = Panel != null ? Panel.GetComponent<CanvasGroup>() : null;
			if (XDebug.Verify(filters != null))
			{
				// Passing RefreshCards means that any change to a filter button runs the filter
				// again.
				filters.InitButtons(RefreshCards, DeckEditor.Collection, DeckEditor.Deck, false);
			}
		}

		public void Show()
		{
			init();
			if (Panel != null)
			{
				Panel.SetActive(true);
			}
			// The cards are refreshed before input is turned on for the panel.
			RefreshCards();
			Enable(true);
		}

		public void Hide()
		{
			if (Panel != null)
			{
				Panel.SetActive(false);
			}
		}

		public void Enable(bool value)
		{
			init();
			if (canvasGroup != null)
			{
				canvasGroup.interactable = value;
				canvasGroup.blocksRaycasts = value;
			}
		}

		public void ShowSlugs(bool value, bool delayRefresh = false)
		{
			showSlugs(value, delayRefresh);
		}

		/// <summary>Turns the filters off and shows the whole collection again.</summary>
		public void ResetFilter()
		{
			if (filters != null)
			{
				filters.ResetFilter();
			}
			RefreshCards();
		}

		/// <summary>Applies the filters to the collection again.</summary>
		public void RefreshCards()
		{
			if (filters == null)
			{
				return;
			}
			// getEditorCardInfo gives each card's ownership info, and UpdateCardCount gets the
			// results once the filter is done.
			ApplyFilterAsyncCancellingPrevious(getEditorCardInfo, filters.GetFilterInfo(), UpdateCardCount);
		}

		/// <summary>A card shown (a card object is reused for another card as the filter changes): its pips as the editor
		/// sets them when the deck changes, one for each copy owned.</summary>
		protected override void onCardAdded(BaseEditorCard card)
		{
			base.onCardAdded(card);
			var editorCard = card as EditorCard;
			if (editorCard != null && DeckEditor.Deck != null)
			{
				uint inDeck = DeckEditor.Deck.GetCardCount(card.Guid);
				// The casts to int stop uint underflow: with 3 owned and 1 in the deck, 1-3 gives
				// -2 and Max makes it 0 phantoms. With 3 owned and 4 in the deck, SetupPipCount(3,
				// 4, 1) lights 3 pips, and 1 of them is a phantom.
				editorCard.SetupPipCount(editorCard.Count, inDeck, (uint)Math.Max(0, (int)inDeck - (int)editorCard.Count));
			}
		}

		/// <param name="results">The last filter results; null to show the counts again</param>
		public void UpdateCardCount(CardFilterResult results)
		{
			// A null result keeps the stored results, so the counts are only shown again.
			if (results != null)
			{
				lastResult = results;
			}
			if (filters != null && lastResult != null)
			{
				filters.UpdateCounts(lastResult, getEditorCardInfo);
			}
		}

		private EditorCardInfo getEditorCardInfo(GUID cardguid)
		{
			CardList collection = DeckEditor.Collection;
			if (collection == null)
			{
				// Not the player's collection (e.g. a puzzle or mob deck): every card is usable.
				return new EditorCardInfo(cardguid, 1, true, false, false);
			}
			return CardCollectionUi.getEditorCardInfo(collection, cardguid);
		}

		public BaseEditorCard GetCardUnderPointer()
		{
			// In slug mode the test is done against the slugs with the mouse position, and the
			// first slug that holds the point gives its source card.
			if (SlugMode)
			{
				foreach (var slug in Slugs)
				{
					if (slug.ContainsPoint(Input.mousePosition))
					{
						return slug.SourceCard;
					}
				}
				return null;
			}
			var card = FramePointerData.Current.GetPointerOverObject<BaseEditorCard>();
			// Cards from other containers, such as the deck side, count as nothing under the
			// pointer.
			return card != null && card.container == (IEditorCardContainer)this ? card : null;
		}

		public override void Select(BaseEditorCard card)
		{
			// Selecting the card that is already selected changes nothing.
			if (selectedCard == card)
			{
				return;
			}
			if (selectedCard != null)
			{
				var old = selectedCard;
				selectedCard = null;
				// In slug mode the selection is shown on the slug with the same Guid. With no such
				// slug, the card itself is unselected, unfocused and put back at its grid
				// position.
				var oldSlug = SlugMode ? findSlug(old.Guid) : null;
				if (oldSlug != null)
				{
					oldSlug.Focus(false);
				}
				else
				{
					old.Unselect();
					old.Unfocus();
					old.transform.localPosition = CalcGridPosition(old);
				}
			}
			if (card != null)
			{
				SetLastSelectedCard(card);
				selectedCard = card;
				// The new selection follows the same rule: the slug is focused if there is one,
				// otherwise the card is selected, focused and placed at its grid position.
				var slug = SlugMode ? findSlug(card.Guid) : null;
				if (slug != null)
				{
					slug.Focus(true);
				}
				else
				{
					card.Select();
					card.Focus();
					card.transform.localPosition = CalcGridPosition(card);
				}
			}
		}

		public override BaseEditorCard Zoom(BaseEditorCard card, Transform zoomTarget, CardInfoPanel cardInfoPanel, Action<BaseEditorCard, bool> onZoom = null)
		{
			if (SlugMode)
			{
				// In slug mode the slug for the card's Guid is zoomed, and null is returned when
				// there is no such slug.
				var slug = findSlug(card.Guid);
				return slug != null ? base.Zoom(slug, zoomTarget, cardInfoPanel, onZoom) : null;
			}
			return base.Zoom(card, zoomTarget, cardInfoPanel, onZoom);
		}

		public override void Unzoom(BaseEditorCard card)
		{
			if (SlugMode)
			{
				var slug = findSlug(card.Guid);
				if (slug != null)
				{
					slug.Unzoom();
				}
			}
			else
			{
				base.Unzoom(card);
			}
		}

		#region IEditorCardContainer
		public void OnPointerEnter(PointerEventData eventData, BaseEditorCard card)
		{
			DeckEditor.OnPointerEnter(eventData, card);
		}

		public void OnPointerExit(PointerEventData eventData, BaseEditorCard card)
		{
			DeckEditor.OnPointerExit(eventData, card);
		}

		public void OnPointerDown(PointerEventData eventData, BaseEditorCard card)
		{
			DeckEditor.OnPointerDown(eventData, card);
		}

		public void OnPointerUp(PointerEventData eventData, BaseEditorCard card)
		{
			DeckEditor.OnPointerUp(eventData, card);
		}

		public void OnPointerClick(PointerEventData eventData, BaseEditorCard card)
		{
			DeckEditor.OnPointerClick(eventData, card);
		}

		public void OnInitializePotentialDrag(PointerEventData eventData, BaseEditorCard card)
		{
			// The receiver is not known until the drag begins, so the scroll rect always gets this
			// early event.
			scrollrect.OnInitializePotentialDrag(eventData);
		}

		/// <summary>A drag that the deck editor doesn't take (toward the deck) scrolls the view.</summary>
		public void OnBeginDrag(PointerEventData eventData, BaseEditorCard card)
		{
			// Cleared on every new drag. DeckEditor.OnBeginDrag returns false when it doesn't take
			// the drag, and only then does the view scroll.
			routeDragsToScrollRect = false;
			if (!DeckEditor.OnBeginDrag(eventData, card))
			{
				routeDragsToScrollRect = true;
				// Tooltips are hidden while the view scrolls.
				CardTooltipCollection.HideAll();
				scrollrect.OnBeginDrag(eventData);
			}
		}

		public void OnDrag(PointerEventData eventData, BaseEditorCard card)
		{
			if (routeDragsToScrollRect)
			{
				scrollrect.OnDrag(eventData);
			}
			else
			{
				DeckEditor.OnDrag(eventData, card);
			}
		}

		public void OnEndDrag(PointerEventData eventData, BaseEditorCard card)
		{
			if (routeDragsToScrollRect)
			{
				scrollrect.OnEndDrag(eventData);
				// Cleared only when the scroll drag ends, so IsDragging stays true for the whole
				// scroll.
				routeDragsToScrollRect = false;
			}
			else
			{
				DeckEditor.OnEndDrag(eventData, card);
			}
		}

		public void OnUnzoomed(BaseEditorCard card)
		{
			DeckEditor.OnUnzoomed(card);
		}
		#endregion IEditorCardContainer

		#region ISlugContainer
		public void OnInitializePotentialDrag(PointerEventData eventData, BaseCardSlug slug)
		{
			if (slug != null)
			{
				OnInitializePotentialDrag(eventData, slug.SourceCard);
			}
		}

		public void OnBeginDrag(PointerEventData eventData, BaseCardSlug slug)
		{
			if (slug != null)
			{
				// Drops the focused slug before the drag begins on its card.
				SetFocusSlug(null);
				OnBeginDrag(eventData, slug.SourceCard);
			}
		}

		public void OnDrag(PointerEventData eventData, BaseCardSlug slug)
		{
			if (slug != null)
			{
				OnDrag(eventData, slug.SourceCard);
			}
		}

		public void OnEndDrag(PointerEventData eventData, BaseCardSlug slug)
		{
			if (slug != null)
			{
				OnEndDrag(eventData, slug.SourceCard);
			}
		}

		public void SetFocusSlug(BaseCardSlug slug)
		{
			// The old slug is unfocused only if it differs from the new one and is still active
			// and enabled, so setting the same slug again keeps its focus.
			if (focusSlug != null && focusSlug != slug && focusSlug.isActiveAndEnabled)
			{
				focusSlug.Unfocus();
			}
			focusSlug = slug;
		}
		#endregion ISlugContainer
	}
}
