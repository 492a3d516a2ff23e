/*
 * Shows the cards of the deck being edited in a scrolling list, or as slugs when slug mode is on,
 * and keeps a deck-size label and its tooltip up to date. Show sets things up lazily through init
 * and then refilters through toggleDeckFilter. That step builds one EditorCardInfo per card with
 * getEditorCardInfo and puts the scroll back where it was once filtering completes. Pointer and
 * drag events for each card are offered to the owning DeckEditor first. When it declines a drag,
 * m_RouteDragsToScrollRect sends the rest of that drag to the scroll rect instead. UpdateCardCount
 * caches the phantom and essence totals that the deck count tooltip reads later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class DeckEditorDeckUi : CardScrollUi, IEditorCardContainer, ISlugContainer, 
		IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IBeginDragHandler, IEndDragHandler
	{
		/// <summary>
		/// Owning editor; Deck, SelectedCard, collection, relics and drag state are all read
		/// through it, so it must be assigned before Start or Show runs.
		/// </summary>
		public DeckEditorUi DeckEditor;
		public RectTransform FilterPanel;
		public GameObject Panel;

		public Text NameLabel;
		public Text DeckCount;
		public UITooltip DeckCountTooltip;
		public Vector2 DeckCountTooltipBias;

		public Button ScrollPrevButton;
		public Button ScrollNextButton;
		/// <summary>
		/// Filled in by init from the scroll buttons, so both stay null until init has run.
		/// </summary>
		public LerpToggleBase ScrollPrevButtonLerpToggle { get; private set; }
		public LerpToggleBase ScrollNextButtonLerpToggle { get; private set; }
		/// <summary>
		/// Distance in content units from either end of the list within which the matching scroll
		/// button is switched off.
		/// </summary>
		public float ScrollButtonFadeThreshold = 10.0f;

		public MObject SelectSound;

		private CanvasGroup m_CanvasGroup;
		/// <summary>
		/// Lets Start, Show and Enable each call init in any order while the setup runs once.
		/// </summary>
		private bool m_Initialized;

		public Deck Deck { get { return DeckEditor.Deck; } }

		public BaseEditorCard SelectedCard { get { return DeckEditor.SelectedCard; } }

		/// <summary>
		/// True only between a card drag that DeckEditor declined and its end, so IsDragging
		/// reports scroll-rect drags and not card drags.
		/// </summary>
		private bool m_RouteDragsToScrollRect = false;
		public override bool IsDragging { get { return m_RouteDragsToScrollRect; } }
		public bool IsCoasting
		{
			get
			{
				// Compares squared speed with the squared threshold: with a threshold of 5, a
				// velocity of (3,4) gives 25, which is not greater than 25, so the list is not
				// coasting.
				return !m_RouteDragsToScrollRect &&
					scrollrect.velocity.sqrMagnitude >
					XMath.Square(GlobalSingleton<GameDatabase>.Instance.uiData.CoastingVelocityThreshold);
			}
		}

		/// <summary>
		/// Set at drag start when neither mouse axis moved, which is taken to mean a touch; while
		/// set, hovering no longer activates the panel or cards.
		/// </summary>
		private bool m_TouchDrag = false;
		public bool IsTouchDrag { get { return m_TouchDrag; } }

		public float GetCanvasScaleFactor() { return DeckEditor.GetCanvasScaleFactor(); }

		/// <summary>
		/// Recomputed by UpdateCardCount and read later by the deck count tooltip callback.
		/// </summary>
		private uint m_PhantomCount = 0;
		private uint m_EssenceOwned = 0;
		private uint m_EssenceTotal = 0;

		public bool IsDraggingCard { get { return DeckEditor.IsDragging; } }

		public ParticleSystem NewCardVfx { get { return null; } }

		/// <summary>
		/// Holds the label's colour from the first UpdateCardCount, so the label can go back to it
		/// once no phantom cards remain.
		/// </summary>
		private Color? m_DefaultCountColor = null;

		/// <summary>
		/// Appends enter and exit entries to the EventTrigger on the deck count label so hovering
		/// it opens and closes the tooltip.
		/// </summary>
		public void Start()
		{
			if (XDebug.Verify(DeckCount != null))
			{
				var eventTrigger = DeckCount.transform.GetComponent<EventTrigger>();
				if (XDebug.Verify(eventTrigger != null))
				{
					var enter = new EventTrigger.Entry();
					enter.eventID = EventTriggerType.PointerEnter;
					enter.callback.AddListener((data) => onPointerEnterDeckCount((PointerEventData)data));
					eventTrigger.triggers.Add(enter);

					var exit = new EventTrigger.Entry();
					exit.eventID = EventTriggerType.PointerExit;
					exit.callback.AddListener((data) => onPointerExitDeckCount((PointerEventData)data));
					eventTrigger.triggers.Add(exit);
				}
			}

			init();
		}

		private void init()
		{
			if (!m_Initialized)
			{
				m_Initialized = true;
				// The list runs across the editor's layout: a vertical deck editor lays the deck
				// out along the horizontal axis, and any other layout along the vertical one.
				Init(this, DeckEditor.IsVerticalDeckEditor ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical);
				m_CanvasGroup = Panel.gameObject.GetComponent<CanvasGroup>();

				if (XDebug.Verify(ScrollPrevButton != null))
				{
					ScrollPrevButtonLerpToggle = ScrollPrevButton.GetComponent<LerpToggleBase>();
				}
				if (XDebug.Verify(ScrollNextButton != null))
				{
					ScrollNextButtonLerpToggle = ScrollNextButton.GetComponent<LerpToggleBase>();
				}
			}
		}

		public void Show()
		{
			init();

			if (XDebug.Verify(Panel != null))
			{
				Panel.SetActive(true);
			}

			// Listeners are removed before they are added, so repeated Show calls leave exactly
			// one page handler on each button.
			if (XDebug.Verify(ScrollPrevButton != null && ScrollNextButton != null))
			{
				ScrollPrevButton.onClick.RemoveAllListeners();
				ScrollPrevButton.onClick.AddListener(() => { pagePrev(); });
				ScrollNextButton.onClick.RemoveAllListeners();
				ScrollNextButton.onClick.AddListener(() => { pageNext(); });
			}

			updateScrollButtonVisibility();
			// Refiltering rebuilds the card list; the count label and the name are then refreshed
			// from the current Deck.
			toggleDeckFilter();
			UpdateCardCount();
			UpdateDeckName();
			Enable(true);

			if (XDebug.Verify(FilterPanel != null))
			{
				FilterPanel.gameObject.SetActive(true);
			}
		}

		public void Hide()
		{
			if (XDebug.Verify(Panel != null))
			{
				Panel.SetActive(false);
			}
			if (XDebug.Verify(FilterPanel != null))
			{
				FilterPanel.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Only changes interaction and raycast blocking on the panel's CanvasGroup; visibility is
		/// handled by Show and Hide.
		/// </summary>
		public void Enable(bool value)
		{
			init();

			if (XDebug.Verify(m_CanvasGroup != null))
			{
				m_CanvasGroup.interactable = value;
				m_CanvasGroup.blocksRaycasts = value;
			}
		}

		public override void OnScroll(Vector2 vec)
		{
			base.OnScroll(vec);
			updateScrollButtonVisibility();
		}

		/// <summary>
		/// Left alone while the editor is zooming. Horizontal example: content 1000 wide, viewport
		/// 400, threshold 10, x at -595: prev is on since 595 &gt; 10, and next is off since 595 is
		/// not below 590. The horizontal branch also turns both buttons off while this component is
		/// disabled.
		/// </summary>
		private void updateScrollButtonVisibility()
		{
			if (!DeckEditor.IsZooming &&
				XDebug.Verify(ScrollPrevButtonLerpToggle != null && ScrollNextButtonLerpToggle != null))
			{
				if (IsVertical)
				{
					ScrollPrevButtonLerpToggle.IsOn = -Content.localPosition.y < Content.rect.height - ScrollButtonFadeThreshold;
					ScrollNextButtonLerpToggle.IsOn = -Content.localPosition.y - ScrollRect.viewport.rect.height > ScrollButtonFadeThreshold;
				}
				else
				{
					ScrollPrevButtonLerpToggle.IsOn = (enabled && -Content.localPosition.x > ScrollButtonFadeThreshold);
					ScrollNextButtonLerpToggle.IsOn = (enabled && -Content.localPosition.x < Content.rect.width - ScrollRect.viewport.rect.width - ScrollButtonFadeThreshold);
				}
			}
		}

		/// <summary>
		/// Normalized 0–1 position along whichever axis the list uses; reads 0 and ignores writes
		/// when ScrollRect or DeckEditor is missing.
		/// </summary>
		private float scrollPosition
		{
			get
			{
				if (!XDebug.Verify(ScrollRect != null && DeckEditor != null)) return 0.0f;
				return IsVertical ? ScrollRect.verticalNormalizedPosition : ScrollRect.horizontalNormalizedPosition;
			}
			set
			{
				if (XDebug.Verify(ScrollRect != null && DeckEditor != null))
				{
					if (IsVertical)
					{
						ScrollRect.verticalNormalizedPosition = value;
					}
					else
					{
						ScrollRect.horizontalNormalizedPosition = value;
					}
				}
			}
		}

		private void setScrollRectVelocity(float velocity)
		{
			if (XDebug.Verify(ScrollRect != null))
			{
				// Clamps the position to 0.0001–0.9999 before setting the velocity, which is
				// applied to the x component only.
				scrollPosition = Mathf.Clamp(scrollPosition, 0.0001f, 0.9999f);
				ScrollRect.velocity = new Vector2(velocity, 0.0f);
			}
		}

		/// <summary>
		/// Returns null for a null deck, an unknown card, a path or power the deck doesn't hold as
		/// a player modifier, or a regular card with no copies in the deck. Paths and powers show
		/// as a single copy, phantom when a relic set exists without them. A regular card is
		/// phantom when the collection holds fewer copies than the deck: 3 in the deck and 1 owned
		/// gives Count 3 and phantom true. A null collection counts as 0 owned.
		/// </summary>
		private EditorCardInfo getEditorCardInfo(Deck deck, CardList collection, HashSet<GUID> relics, GUID cardguid)
		{
			if (deck == null)
			{
				return null;
			}

			var cardData = MTSingleton<CardDatabase>.Instance.GetCardData(cardguid);
			if (cardData == null)
			{
				return null;
			}

			if (cardData.type == CardType.Path || cardData.type == CardType.Power)
			{
				//filter for path and powers from active player modifiers
				if (!deck.HasPlayerModifier(cardguid))
				{
					return null;
				}
				return new EditorCardInfo(cardguid, 0)
				{
					Count = 1,
					isNew = false,
					isOwned = true,
					phantom = relics != null && !relics.Contains(cardguid),
					allowGallery = GlobalSingleton<ClientController>.IsInstantiated &&
						GlobalSingleton<ClientController>.Instance.AllowGallery(cardguid)
				};
			}
			else
			{
				var countInCollection = collection == null ? 0u : collection.GetCardCount(cardguid);
				var countInDeck = deck.GetCardCount(cardguid);

				// nonsparse list will fill in zero-count cards, so only display count > 0
				if (countInDeck > 0)
				{
					return new EditorCardInfo(cardguid)
					{
						Count = countInDeck,
						CountInDeck = countInDeck,
						CountInCollection = countInCollection,
						isNew = false,
						isOwned = true,
						phantom = countInCollection < countInDeck,
						allowGallery = GlobalSingleton<ClientController>.IsInstantiated &&
						GlobalSingleton<ClientController>.Instance.AllowGallery(cardguid)
					};
				}
			}

			return null;
		}

		/// <summary>
		/// The third pip value is the number of deck copies not covered by the collection, worked
		/// in int so that owning more does not wrap: deck 3 and owned 1 gives 2, while deck 2 and
		/// owned 3 gives max(0,-1) = 0.
		/// </summary>
		protected override void onCardAdded(BaseEditorCard card)
		{
			base.onCardAdded(card);
			var editorCard = card as EditorCard;
			if (editorCard != null)
			{
				uint collectionCount = DeckEditor.getCollectionCount(card.Guid);
				uint deckCount = editorCard.Count;
				editorCard.ShowPipCount(deckCount, deckCount, (uint)Math.Max(0, (int)deckCount - (int)collectionCount));
			}
		}

		private void toggleDeckFilter()
		{
			// Captured before refiltering so the completion callback can put the list back to
			// where the user had scrolled.
			var scrollPos = scrollPosition;

			var filterInfo = new FilterInfo()
			{
				//all flags, except duplicate
				FilterFlags = EditorFilterFlags.ShowMana0 | EditorFilterFlags.ShowMana1 | EditorFilterFlags.ShowMana2 |
				EditorFilterFlags.ShowMana3 | EditorFilterFlags.ShowMana4 | EditorFilterFlags.ShowMana5 |
				EditorFilterFlags.ShowCreatures | EditorFilterFlags.ShowSpells |
				EditorFilterFlags.ShowLaneEnchantments | EditorFilterFlags.ShowArtifacts |
				EditorFilterFlags.ShowCommons | EditorFilterFlags.ShowUncommons | EditorFilterFlags.ShowRares |
				EditorFilterFlags.ShowMythics | EditorFilterFlags.ShowCost1 | EditorFilterFlags.ShowCost2 |
				EditorFilterFlags.ShowCost3 | EditorFilterFlags.ShowCost4 | EditorFilterFlags.ShowCost5 |
				EditorFilterFlags.ShowCost6Plus | EditorFilterFlags.ShowPathsAndPowers,
				SearchString = null,
				dbgSearchString = "",
			};

			// Deck, collection and relics are copied into locals, so the per-card callback uses
			// the objects current when the filter starts.
			var deck = this.Deck;
			var collection = DeckEditor.Collection;
			var relics = DeckEditor.Relics;
			ApplyFilterAsyncCancellingPrevious(
				(guid) => getEditorCardInfo(deck, collection, relics, guid),
				filterInfo,
				(results) => scrollPosition = scrollPos);
		}

		public void RefreshCards() { toggleDeckFilter(); }

		#region eventhandlers
		/// <summary>
		/// In slug mode each slug is hit-tested against the mouse position and its source card is
		/// returned. Otherwise the card whose game object appears in this frame's raycast results
		/// is returned. The first match wins, and null means nothing is under the pointer.
		/// </summary>
		public BaseEditorCard GetCardUnderPointer()
		{
			if (SlugMode)
			{
				foreach (var slug in Slugs)
				{
					if (slug.ContainsPoint(Input.mousePosition))
					{
						return slug.SourceCard;
					}
				}
			}
			else
			{
				var raycast = FramePointerData.Current.GetRaycastResults();
				foreach (var card in Cards)
				{
					if (raycast.ContainsGameObject(card.gameObject))
					{
						return card;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Selecting the card that is already selected does nothing. The old card is unselected
		/// before the new one is selected. If a slug cannot be found in slug mode, the method
		/// returns at once: no card stays selected, or the new card is recorded as selected without
		/// its focus or the sound.
		/// </summary>
		public override void Select(BaseEditorCard card)
		{
			if (selectedCard == card)
			{
				return;
			}

			if (selectedCard != null)
			{
				var oldEditorCard = selectedCard;
				selectedCard = null;
				if (SlugMode)
				{
					var slug = findSlug(oldEditorCard.Guid);
					if (!XDebug.Verify(slug != null))
					{
						return;
					}

					slug.Focus(false);
				}
				else
				{
					oldEditorCard.Unselect();
					oldEditorCard.Unfocus();
					// The card's position is set back to its grid position whenever its selection
					// state changes.
					oldEditorCard.transform.localPosition = CalcGridPosition(oldEditorCard);
				}
			}

			if (card != null)
			{
				SetLastSelectedCard(card);
				selectedCard = card;
				if (SlugMode)
				{
					var slug = findSlug(card.Guid);
					if (!XDebug.Verify(slug != null))
					{
						return;
					}

					slug.Focus(true);
				}
				else
				{
					card.Select();
					card.Focus();
					card.transform.localPosition = CalcGridPosition(card);
				}

				if (SelectSound != null)
				{
					SelectSound.Play2D();
				}
			}
		}

        /// <summary>
        /// Makes this the editor's active panel on hover, except during a touch drag or while the
        /// editor has selection disabled.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
		{
			if (!m_TouchDrag && DeckEditor.IsSelectionEnabled())
			{
				DeckEditor.SetActivePanel(this);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
		}

		/// <summary>
		/// The per-card handlers below forward to DeckEditor; only hover entry is held back during
		/// a touch drag.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData, BaseEditorCard card)
		{
			if (!m_TouchDrag)
			{
				DeckEditor.OnPointerEnter(eventData, card);
			}
		}

		public void OnPointerExit(PointerEventData eventData, BaseEditorCard card)
		{
			DeckEditor.OnPointerExit(eventData, card);
		}

		/// <summary>
		/// After the base handling, pressing anywhere on the panel calls StopMovement.
		/// </summary>
		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			StopMovement();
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

		/// <summary>
		/// Every potential drag is primed on the scroll rect so it is ready to take over if
		/// DeckEditor declines the drag.
		/// </summary>
		public void OnInitializePotentialDrag(PointerEventData eventData, BaseEditorCard card)
		{
			scrollrect.OnInitializePotentialDrag(eventData);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			CardTooltipCollection.HideAll();
			// A drag that starts with both mouse axes at about zero is treated as a touch drag.
			m_TouchDrag = Mathf.Approximately(Input.GetAxis("Mouse X"), 0) && Mathf.Approximately(Input.GetAxis("Mouse Y"), 0);
		}

		/// <summary>
		/// DeckEditor gets first claim on the drag. The routing flag is cleared first so an earlier
		/// drag cannot leak into this one, and set only when DeckEditor returns false.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData, BaseEditorCard card)
		{
			m_RouteDragsToScrollRect = false;
			if (!DeckEditor.OnBeginDrag(eventData, card))
			{
				m_RouteDragsToScrollRect = true;
				CardTooltipCollection.HideAll();
				m_TouchDrag = Mathf.Approximately(Input.GetAxis("Mouse X"), 0) && Mathf.Approximately(Input.GetAxis("Mouse Y"), 0);
				scrollrect.OnBeginDrag(eventData);
			}
		}

		public void OnDrag(PointerEventData eventData, BaseEditorCard card)
		{
			if (m_RouteDragsToScrollRect)
			{
				scrollrect.OnDrag(eventData);
			}
			else
			{
				DeckEditor.OnDrag(eventData, card);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			m_TouchDrag = false;
			selectCardUnderPointer();
		}

		/// <summary>
		/// Ends whichever side took the drag and clears the routing flag. It then selects the card
		/// under the pointer at release.
		/// </summary>
		public new void OnEndDrag(PointerEventData eventData, BaseEditorCard card)
		{
			if (m_RouteDragsToScrollRect)
			{
				scrollrect.OnEndDrag(eventData);
				m_RouteDragsToScrollRect = false;
			}
			else
			{
				DeckEditor.OnEndDrag(eventData, card);
			}

			selectCardUnderPointer();
		}

		/// <summary>
		/// Only selects cards whose container is this panel, so releasing over another panel's card
		/// selects nothing here.
		/// </summary>
		protected override void selectCardUnderPointer()
		{
			var pointerObj = FramePointerData.Current.GetPointerOverObject<EditorCard>();
			if (pointerObj != null)
			{
				var card = pointerObj.GetComponent<EditorCard>();
				if (card != null && card.container == this)
				{
					DeckEditor.Select(card);
				}
			}
		}

		/// <summary>
		/// In slug mode the slug for the card's guid is zoomed instead of the card; null is
		/// returned when no slug exists.
		/// </summary>
		public override BaseEditorCard Zoom(BaseEditorCard card, Transform zoomTarget, CardInfoPanel cardInfoPanel, Action<BaseEditorCard, bool> onZoom = null)
		{
			if (SlugMode)
			{
				var slug = findSlug(card.Guid);
				if (slug == null)
				{
					return null;
				}
				return base.Zoom(slug, zoomTarget, cardInfoPanel, onZoom);
			}
			else
			{
				return base.Zoom(card, zoomTarget, cardInfoPanel, onZoom);
			}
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

		public void OnUnzoomed(BaseEditorCard card)
		{
			DeckEditor.OnUnzoomed(card);
		}

		/// <summary>
		/// Leaves the label unchanged when there is no deck.
		/// </summary>
		public void UpdateDeckName()
		{
			if (XDebug.Verify(NameLabel != null))
			{
				if (Deck != null)
					NameLabel.text = Deck.Name;
			}
		}

		/// <summary>
		/// Returns 0 when the editor or its collection is missing.
		/// </summary>
		private uint getCountInCollection(GUID cardGuid)
		{
			if (!XDebug.Verify(DeckEditor != null && DeckEditor.Collection != null))
			{
				return 0;
			}
			else
			{
				return DeckEditor.Collection.GetCardCount(cardGuid);
			}
		}

		/// <summary>
		/// Example: 3 copies of a card with a make amount of 40 and 1 owned gives a total of 3,
		/// phantom 2, essence total 120 and owned essence 40. Each player modifier missing from the
		/// relics adds one more phantom. With no collection, only the totals are counted. The label
		/// reads total/minimum and turns the phantom colour while any phantom exists.
		/// </summary>
		public void UpdateCardCount()
		{
			uint totalCount = 0;
			m_PhantomCount = 0;
			m_EssenceOwned = 0;
			m_EssenceTotal = 0;

			if (Deck != null)
			{
				foreach (var card in Deck)
				{
					totalCount += card.Value.Count;
					m_EssenceTotal += (uint)GlobalSingleton<ClientController>.Instance.GetMakeAmount(card.Value.CardData) * card.Value.Count;
					if (DeckEditor.Collection != null)
					{
						var countInCollection = DeckEditor.Collection.GetCardCount(card.Key);
						if (countInCollection < card.Value.Count)
						{
							m_PhantomCount += card.Value.Count - countInCollection;
						}
						m_EssenceOwned += (uint)GlobalSingleton<ClientController>.Instance.GetMakeAmount(card.Value.CardData) * Math.Min(card.Value.Count, countInCollection);
					}
				}

				if (DeckEditor.Relics != null && Deck.PlayerModifiers != null)
				{
					foreach (var playerModifier in Deck.PlayerModifiers)
					{
						if (!DeckEditor.Relics.Contains(playerModifier))
						{
							m_PhantomCount++;
						}
					}
				}
			}

			if (XDebug.Verify(DeckCount != null))
			{
				DeckCount.text = string.Format("{0}/{1}", totalCount, DeckEditor.MinDeckSize);
				if (!m_DefaultCountColor.HasValue)
				{
					m_DefaultCountColor = DeckCount.color;
				}
				DeckCount.color = m_PhantomCount > 0 ? GameDatabase.UiData.CardNameColorPhantom : m_DefaultCountColor.Value;
			}
		}

		/// <summary>
		/// Lowers a card's count to at most count. When that reaches 0 the card is removed and 0 is
		/// returned. A count already within the limit is returned unchanged, and a card that is not
		/// found gives 0.
		/// </summary>
		public uint SetCardMax(GUID cardguid, uint count)
		{
			var card = FindCard(cardguid) as EditorCard;
			if (card != null)
			{
				if (card.Count > count)
				{
					card.Count = count;
					card.SetupCountPlate();
					if (count > 0)
					{
						return count;
					}
					else
					{
						RemoveCard(card);
					}
				}
				return card.Count;
			}
			return 0;
		}

		public void ShowSlugs(bool value, bool delayRefresh = false)
		{
			showSlugs(value, delayRefresh);
		}

		/// <summary>
		/// Refreshes the pips and phantom flag of a card shown in the list. In slug mode the slug
		/// and its own EditorCard are updated too, so both views agree.
		/// </summary>
		public void UpdateCount(GUID cardGuid, uint numInCollection, uint numInDeck, bool phantom)
		{
			var editorCard = FindCard(cardGuid) as EditorCard;
			if (editorCard != null)
			{
				editorCard.Phantom = phantom;
				editorCard.SetupPipCount(numInDeck, numInDeck, (uint)Math.Max(0, (int)numInDeck - (int)numInCollection));
				editorCard.AllowGallery = editorCard.IsOwned;

				if (SlugMode)
				{
					var slug = findSlug(cardGuid) as CardSlug;
					if (slug != null)
					{
						slug.UpdateCount((int)numInDeck, numInDeck > numInCollection);
						var ec = slug.EditorCard;
						if (XDebug.Verify(ec != null))
						{
							ec.IsOwned = numInCollection != 0;
							ec.Phantom = numInDeck > numInCollection;
							ec.AllowGallery = ec.IsOwned;
							ec.SetupCount(numInCollection);
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the deck count from Deck itself. A zoomed card shows the collection count, and any
		/// other card shows pips.
		/// </summary>
		public void UpdateCountAfterCraft(GUID cardGuid, uint numInCollection)
		{
			var editorCard = FindCard(cardGuid) as EditorCard;
			if (editorCard == null)
			{
				return;
			}

			var numInDeck = Deck.GetCardCount(cardGuid);
			editorCard.IsOwned = numInCollection != 0;
			editorCard.Phantom = numInDeck > numInCollection;
			editorCard.AllowGallery = editorCard.IsOwned;
			if (editorCard.IsZoomed)
			{
				editorCard.SetupCount(numInCollection);
			}
			else
			{
				editorCard.SetupPipCount(numInDeck, numInDeck, (uint)Math.Max(0, (int)numInDeck - (int)numInCollection));
			}

			if (SlugMode)
			{
				var slug = findSlug(cardGuid) as CardSlug;
				if (slug != null)
				{
					slug.UpdateCount((int)numInDeck, numInDeck > numInCollection);
					var ec = slug.EditorCard;
					if (XDebug.Verify(ec != null))
					{
						ec.IsOwned = numInCollection != 0;
						ec.Phantom = numInDeck > numInCollection;
						ec.AllowGallery = ec.IsOwned;
						ec.SetupCount(numInCollection);
					}
				}
			}
		}

		private void onPointerEnterDeckCount(PointerEventData data)
		{
			if (XDebug.Verify(DeckCountTooltip != null))
			{
				TooltipManager<UITooltip>.ShowTooltip(DeckCount.gameObject, DeckCountTooltipBias, DeckCountTooltip,
					(t) =>
					{
						var deckBuildTooltip = t as DeckBuildTooltip;
						if (XDebug.Verify(deckBuildTooltip != null))
						{
							// Uses the totals cached by the last UpdateCardCount. The difference
							// is worked in int, and the required line is hidden when it is zero or
							// less.
							int essenceNeeded = (int)m_EssenceTotal - (int)m_EssenceOwned;
							deckBuildTooltip.DeckMinimumText.VerifySetText(Localization.GetFormatted("DeckEditor_DeckMinimum", GlobalSingleton<ClientController>.Instance.MinDeckSize));
							deckBuildTooltip.EssenceValueText.VerifySetText(Localization.GetFormatted("DeckEditor_EssenceValue", m_EssenceTotal));
							deckBuildTooltip.EssenceNeededText.VerifySetText(Localization.GetFormatted("DeckEditor_EssenceRequired", essenceNeeded));
							deckBuildTooltip.EssenceNeededText.SetGameObjectActive(essenceNeeded > 0);
						}

						return true;
					});
			}
		}

		private void onPointerExitDeckCount(PointerEventData data)
		{
			if (DeckCountTooltip != null)
			{
				TooltipManager<UITooltip>.HideTooltip(DeckCount.gameObject);
			}
		}

		/// <summary>
		/// The slug overloads forward to the card handlers through the slug's source card and
		/// ignore a null slug.
		/// </summary>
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
				// Focus is cleared before the drag begins.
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

		/// <summary>
		/// Last slug given focus; the previous one is unfocused only if it is still active and
		/// enabled.
		/// </summary>
		private BaseCardSlug focusSlug;
		public void SetFocusSlug(BaseCardSlug slug)
		{
			if (focusSlug != null && focusSlug.isActiveAndEnabled)
			{
				focusSlug.Unfocus();
			}
			focusSlug = slug;
		}
		#endregion
	}
}
