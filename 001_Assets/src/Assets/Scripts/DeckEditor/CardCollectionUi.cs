/*
 * Runs the card collection screen. ShowCardCollection stores a clone of a collection in static
 * state, sets the scene mode and loads the scene. Awake keeps the component only in CardCollection
 * mode. Start wires the UI and either uses that stored collection or fetches one from
 * ClientController, then onCollectionLoaded enables input and starts an async filter whose
 * callback refreshes counts. Each frame, keyboard and mouse input move the selection. Zooming goes
 * through the CardZoom modal, whose clear callback unzooms, and OnDestroy resets the statics.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{

/// <summary>
/// Implements the scene-level begin/end drag handlers, and also per-card pointer and drag overloads
/// that take the card as a second argument and forward drags to the scroll rect.
/// </summary>
public class CardCollectionUi : CardScrollUi, IEditorCardContainer, IBeginDragHandler, IEndDragHandler
{
	public static bool IsInstantiated
	{
		get
		{
			// True only from an Awake in CardCollection mode until OnDestroy clears the instance.
			return instance != null;
		}
	}
	
	public static CardCollectionUi Instance
	{
		get
		{
			return instance;
		}
	}
	
	public bool KeyboardActive
	{
		get
		{
			return this.keyboardActivated;
		}
	}
	
	public override bool IsDragging
	{
		get
		{
			return this.dragging;
		}
	}
	
	public bool IsTouchDrag
	{
		get
		{
			return this.touchDrag;
		}
	}
	
	public bool Interactable
	{
		get
		{
			// Start sets the canvas group non-interactable and onCollectionLoaded sets it
			// interactable again, so Update ignores input until the collection has arrived.
			return Application.isFocused && this.canvasGroup.interactable;
		}
	}
	
	public bool IsDraggingCard
	{
		get
		{
			return false;
		}
	}
	
	public ParticleSystem NewCardVfx
	{
		get
		{
			return this.newCardVfx;
		}
	}
	
	public BaseEditorCard SelectedCard
	{
		get
		{
			return this.selectedCard;
		}
	}
	
	public CardList Cards
	{
		get
		{
			// The shared static list, which is null before a load and after OnDestroy.
			return s_collection;
		}
	}
	
	
	public static void ShowCardCollection(CardList collection)
	{
		// A null collection returns here, so the scene is not loaded.
		if (!XDebug.Verify(collection != null, default(ParamGuard)))
			return;
		
		// Start sees this non-null value and skips fetching the collection from ClientController.
		s_collection = collection.Clone();
		
		var cardCollection = GlobalSingleton<CollectionSceneParameters>.Instance;
		// The mode must be set before LoadScene so that Awake in the new scene finds
		// CardCollection and keeps this component active.
		cardCollection.Mode = CollectionSceneParameters.CollectionMode.CardCollection;
		
		GlobalSingleton<ClientController>.Instance.LoadScene("CardCollection");
	}
	
	
	void Awake()
	{
		// In any other mode the object deactivates itself and instance stays unset, so Start does
		// not run on this component.
		if (CollectionSceneParameters.CollectionMode.CardCollection != GlobalSingleton<CollectionSceneParameters>.Instance.Mode)
		{
			this.gameObject.SetActive(false);
			return;
		}
		
		instance = this;
	}
	
	void Start()
	{
		ClientController.ApplicationInitialize();
		
		this.canvas = base.GetComponentInParent<Canvas>();
		this.canvasGroup = base.GetComponentInParent<CanvasGroup>();
		
		this.container = this;
		// Stays false until onCollectionLoaded, which keeps Update from handling input early.
		this.canvasGroup.interactable = false;
		this.keyboardActivated = false;
		
		this.Init(this, RectTransform.Axis.Vertical);
		TopBar.Init("Title_Collection", true, NavButtonType.Back, new UnityEngine.Events.UnityAction(this.OnBackButtonPressed), new Action(this.EscapeKeyHandler));
		if (this.NoMatchText != null)
			this.NoMatchText.Text = "";
		
		if (XDebug.Verify(this.ScrollUpButton != null && this.ScrollDownButton != null, default(ParamGuard)))
		{
			this.ScrollUpButton.onClick.RemoveAllListeners();
			// Clearing first leaves each button with just this one paging listener.
			this.ScrollUpButton.onClick.AddListener(() => pagePrev());
			
			this.ScrollDownButton.onClick.RemoveAllListeners();
			this.ScrollDownButton.onClick.AddListener(() => pageNext());
		}
		
		ProxyButton.VerifySetButtonInteractable(this.AutoUnmakeButton, false);
		
		// With no collection passed through ShowCardCollection, it is requested asynchronously;
		// the callback clones ClientController.Collection rather than using its own argument.
		if (s_collection == null)
		{
			GlobalSingleton<ClientController>.Instance.RetrieveCollection(delegate (CardList collection)
			{
				if (XDebug.Verify(GlobalSingleton<ClientController>.Instance.HasCollection, default(ParamGuard)))
				{
					s_collection = GlobalSingleton<ClientController>.Instance.Collection.Clone();
					
					this.onCollectionLoaded();
				}
			});
		}
		else
			this.onCollectionLoaded();
		
		if (this.CraftingPanel != null)
			CraftingPanel.ResetUndo();
		
		var fullScreenOverlay = SceneSingleton<FullScreenOverlay>.Instance;
		fullScreenOverlay.FadeInScene();
	}
	
	/// <summary>
	/// Returns null only for a null collection. A card that is not in the collection still gets an
	/// info object with count 0 and not owned. If the collection holds 3 copies, Count and
	/// CountInCollection are both 3, isOwned is true, and allowGallery also needs a live
	/// ClientController that allows it.
	/// </summary>
	public static EditorCardInfo getEditorCardInfo(CardList collection, GUID cardguid)
	{
		if (collection == null)
			return null;
		
		var key = new EditorCardInfo(cardguid, 0, false, false, false);
		
		uint num;
		bool isNew;
		if (collection.GetCardInfo(cardguid, out num, out isNew))
		{
			key.Count = key.CountInCollection = num;
			
			key.isNew = isNew;
			key.isOwned = true;
			key.allowGallery = GlobalSingleton<ClientController>.IsInstantiated && GlobalSingleton<ClientController>.Instance.AllowGallery(cardguid);
		}
		
		return key;
	}
	
	public bool IsSelectionEnabled()
	{
		// Selection is blocked while a modal disables it, or while a card is zoomed, from Zoom
		// until OnUnzoomed.
		if (ModalStates.Instance.IsSelectionDisabled() || this.zoomedCard != null)
			return false;
		
		return true;
	}
	
	protected override void onCardAdded(BaseEditorCard card)
	{
		base.onCardAdded(card);
		
		var editorCard = card as EditorCard;
		if (editorCard != null)
			editorCard.ShowPipCount(editorCard.Count, 0, 0);
	}
	
	static void filterCompleteCallback(CardCollectionUi ui, CardFilterResult results)
	{
		// The filter finishes asynchronously and may complete after the scene has gone, so the UI
		// is checked before it is updated.
		if (ui.ExistsInScene<CardCollectionUi>())
			ui.UpdateCardCount(results);
	}
	
	void onCollectionLoaded()
	{
		if (XDebug.Verify(s_collection != null, default(ParamGuard)))
		{
			canvasGroup.interactable = true;
			
			// Filter buttons call ToggleFilter when they change.
			this.filters.InitButtons(this.ToggleFilter, s_collection, null, false);
			
			// The lambda captures a local variable, so it keeps reading this list even if
			// s_collection is later set to null by OnDestroy.
			var collection = s_collection;
			this.ApplyFilterAsyncCancellingPrevious(guid => getEditorCardInfo(collection, guid), this.filters.GetFilterInfo(), results => filterCompleteCallback(this, results));
			this.resizeContent(true);
		}
		
		// These run even when the verify above fails.
		this.updateScrollButtonVisibility();
		this.updateAutoUnmakeButton();
		
		ProxyButton.VerifySetButtonClickHandler(this.AutoUnmakeButton, this.autoUnmake);
	}
	
	public float GetCanvasScaleFactor()
	{
		if (!(this.canvas != null))
			return 1f;
		
		return this.canvas.scaleFactor;
	}
	
	void Update()
	{
		// base.Update is also skipped while the app is unfocused or the canvas is
		// non-interactable.
		if (this.Interactable)
		{
			base.Update();
			this.handleKeyboardInput();
			this.handleMouseInput();
		}
	}
	
	private void directionArrowHelper(BaseEditorCard card)
	{
		// Keyboard mode stops pointer enter and exit from changing the selection until the mouse
		// moves again; see handleMouseInput.
		this.keyboardActivated = true;
		
		if (card != null)
		{
			this.Select(card);
			
			if (!base.IsFullyInView(card))
				base.ScrollToTarget(card);
		}
	}
	
	/// <summary>
	/// Starts from LastSelectedCard and takes |dir| neighbour steps, by rows when row is true,
	/// stopping early at an edge. For example, dir -3 takes up to three GetPrevCard steps. With
	/// nothing selected, no steps are taken and the last selected card is reselected.
	/// </summary>
	void selectInDirection(int dir, bool row, bool wrap = true)
	{
		if (!this.IsSelectionEnabled())
			return;
		
		var prev = this.LastSelectedCard;
		if (this.selectedCard != null)
		{
			for (int i = 0; prev != null && i < XMath.Abs(dir); i++)
			{
				var next = dir < 0 ? base.GetPrevCard(prev, row, wrap) : base.GetNextCard(prev, row, wrap);
				if (next == null)
					break;
				prev = next;
			}
		}
		
		directionArrowHelper(prev);
	}
	
	/// <summary>
	/// Turns an analog axis into repeated single-card steps. The name parameter is not read.
	/// </summary>
	void handleJoystickDirection(string name, bool row, float delta, ref float register, float deadzone, float sensitivity)
	{
		if (!this.IsSelectionEnabled())
			return;
		
		if (delta < -deadzone)
		{
			// A register of 0 means a fresh press: it jumps to -100 and steps at once. While the
			// axis is held, delta*sensitivity is added each frame.
			register = register == 0 ? -100 : register + delta * sensitivity;
			if (register <= -100)
			{
				this.selectInDirection(-1, row, false);
				// Subtracting 100 but staying at -1 or lower keeps the register non-zero, so the
				// next frame accumulates instead of counting as a fresh press.
				register = XMath.Min(register + 100, -1f);
			}
		}
		else if (delta > deadzone)
		{
			register = register == 0 ? 100 : register + delta * sensitivity;
			if (register >= 100)
			{
				this.selectInDirection(1, row, false);
				// With delta 0.5 and sensitivity 40, the first frame sets 100 and steps, leaving
				// 1. After that the register goes 21, 41, 61, 81, 101, so the next step comes on
				// the fifth held frame and the register drops back to 1.
				register = XMath.Max(register - 100, 1f);
			}
		}
		else
		{
			// Moving the axis back inside the deadzone resets it, so the next push counts as a
			// fresh press again.
			register = 0;
		}
	}
	
	/// <summary>
	/// Acts once per press. controllerLRTrigger keeps the value that fired and only returns to 0
	/// when the axis reads exactly 0. The negative side toggles zoom on the selected card, while
	/// the positive side only unzooms.
	/// </summary>
	void handleLeftRightTriggerZoom()
	{
		var LRTrigger = Input.GetAxis("LRTrigger");
		if (LRTrigger == 0)
		{
			this.controllerLRTrigger = 0;
			return;
		}
		
		if (LRTrigger < -GlobalSingleton<GameDatabase>.Instance.uiData.LRTriggerSensitivity && this.controllerLRTrigger == 0)
		{
			this.controllerLRTrigger = LRTrigger;
			if (this.selectedCard != null)
			{
				if (this.selectedCard.IsIdle)
				{
					this.Zoom(this.selectedCard);
					return;
				}
				else if (this.selectedCard.Zoomed || this.selectedCard.Zooming)
				{
					this.Unzoom();
					return;
				}
			}
		}
		else if (LRTrigger > GlobalSingleton<GameDatabase>.Instance.uiData.LRTriggerSensitivity && this.controllerLRTrigger == 0)
		{
			this.controllerLRTrigger = LRTrigger;
			if (this.selectedCard != null)
			{
				if (this.selectedCard.Zoomed || this.selectedCard.Zooming)
				{
					this.Unzoom();
				}
			}
		}
	}
	
	void handleJoystickInput()
	{
		this.handleJoystickDirection("DpadX", false, Input.GetAxis("DpadX"), ref this.controllerDpadX, 0, GlobalSingleton<GameDatabase>.Instance.uiData.DPadSensitivityX);
		// DpadY is negated but LeftStickY is not, so the two raw Y axes map opposite signs to the
		// same row direction.
		this.handleJoystickDirection("DpadY", true, -Input.GetAxis("DpadY"), ref this.controllerDpadY, 0, GlobalSingleton<GameDatabase>.Instance.uiData.DPadSensitivityY);
		this.handleJoystickDirection("LeftStickX", false, Input.GetAxis("LeftStickX"), ref this.controllerLeftStickX, GlobalSingleton<GameDatabase>.Instance.uiData.LeftStickDeadZone, GlobalSingleton<GameDatabase>.Instance.uiData.LeftStickSensitivityX);
		this.handleJoystickDirection("LeftStickY", true, Input.GetAxis("LeftStickY"), ref this.controllerLeftStickY, GlobalSingleton<GameDatabase>.Instance.uiData.LeftStickDeadZone, GlobalSingleton<GameDatabase>.Instance.uiData.LeftStickSensitivityY);
		this.handleLeftRightTriggerZoom();
	}
	
	void OnGUI()
	{
		// A wheel event first unzooms a zoomed or zooming card and is consumed. While a card is
		// unzooming the event is ignored.
		if (Event.current.type == EventType.ScrollWheel)
		{
			if (this.selectedCard != null)
			{
				if (this.selectedCard.Zoomed || this.selectedCard.Zooming)
				{
					this.Unzoom();
					return;
				}
				else if (this.selectedCard.Unzooming)
					return;
			}
			
			var scrollwheel = Input.GetAxis("Mouse ScrollWheel");
			if (scrollwheel < 0)
			{
				// Moves by one CellHeight in content units, then normalizes and clamps. With
				// DenormalizedHeight 1000, position 0.5 and CellHeight 200, the target is
				// (500-200)/1000 = 0.3. The >0 check avoids dividing by zero.
				if (this.DenormalizedHeight > 0)
				{
					var destination = this.scrollrect.verticalNormalizedPosition*this.DenormalizedHeight - this.CellHeight;
					this.ScrollToTarget(XMath.Max(destination / this.DenormalizedHeight, 0f));
				}
			}
			else if (scrollwheel > 0)
			{
				if (this.DenormalizedHeight > 0)
				{
					var destination = this.scrollrect.verticalNormalizedPosition*this.DenormalizedHeight + this.CellHeight;
					this.ScrollToTarget(XMath.Min(destination / this.DenormalizedHeight, 1f));
				}
			}
			else if (!this.IsScrolling)
			{
				// When the wheel axis reads 0 but a scroll event arrived, the event delta is used
				// instead. It is scaled by frame time and by 500/GridHeight, with GridHeight
				// floored at 1. This is skipped while a ScrollToTarget is in progress.
				var delta = -Event.current.delta.y * Time.deltaTime * (500f/XMath.Max(this.GridHeight, 1));
				this.scrollrect.verticalNormalizedPosition = XMath.Clamp(scrollrect.verticalNormalizedPosition + delta, 0f, 1f);
			}
		}
	}
	
	void handleMouseInput()
	{
		if (!this.IsSelectionEnabled())
			return;
		
		// Any mouse movement hands selection back to hover.
		if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
			this.keyboardActivated = false;
	}
	
	void handleKeyboardInput()
	{
		// Keys typed into the search field must not move the selection.
		if (this.filters != null && this.filters.IsSearchFieldFocused)
			return;
		
		if (Input.GetKeyUp(KeyCode.Return))
		{
			if (this.selectedCard != null)
			{
				// Return zooms the selected card only when it is idle and no zoom is active.
				// Otherwise it unzooms a zoomed or zooming card.
				if (!ModalStates.Instance.IsActive(ModalState.CardZoom) && this.zoomedCard == null && this.selectedCard.IsIdle)
					this.Zoom(this.selectedCard);
				else if (this.selectedCard.Zoomed || this.selectedCard.Zooming)
					this.Unzoom();
			}
		}
		
		if (Input.GetKeyUp(KeyCode.LeftArrow))
			this.selectInDirection(-1, false);
		
		if (Input.GetKeyUp(KeyCode.RightArrow))
			this.selectInDirection(1, false);
		
		if (Input.GetKeyUp(KeyCode.UpArrow))
			this.selectInDirection(-1, true);
		
		if (Input.GetKeyUp(KeyCode.DownArrow))
			this.selectInDirection(1, true);
		
		// Pages by PageHeight-1 rows, but never fewer than 2: a PageHeight of 4 steps 3 rows, and
		// a PageHeight of 1 steps 2. Paging fires on key down, while the arrow keys fire on key
		// up.
		if (Input.GetKeyDown(KeyCode.PageUp))
			this.selectInDirection(-XMath.Max(this.PageHeight - 1, 2), true);
		
		if (Input.GetKeyDown(KeyCode.PageDown))
			this.selectInDirection(+XMath.Max(this.PageHeight - 1, 2), true);
	}
	
	public override void OnScroll(Vector2 vec)
	{
		base.OnScroll(vec);
		this.updateScrollButtonVisibility();
	}
	
	void updateScrollButtonVisibility()
	{
		// Skipped while zoomed. Overflow needs content more than 20 units taller than the
		// viewport. With content 1000, viewport 400 and threshold 30, offset 0 turns
		// ScrollUpButtonLerpToggle on and ScrollDownButtonLerpToggle off, and offset 600 does the
		// reverse.
		if (!ModalStates.Instance.IsActive(ModalState.CardZoom) && XDebug.Verify(this.ScrollUpButtonLerpToggle != null && this.ScrollDownButtonLerpToggle != null, default(ParamGuard)))
		{
			var overflows = this.Content.rect.height > this.ScrollRect.viewport.rect.height + 20;
			this.ScrollUpButtonLerpToggle.IsOn = overflows && -this.Content.anchoredPosition.y < this.Content.rect.height - this.ScrollRect.viewport.rect.height - this.ScrollButtonFadeThreshold;
			this.ScrollDownButtonLerpToggle.IsOn = overflows && -this.Content.anchoredPosition.y > this.ScrollButtonFadeThreshold;
		}
	}
	
	/// <summary>
	/// Distance in content units from either scroll end at which the scroll buttons switch.
	/// </summary>
	public float ScrollButtonFadeThreshold = 30;
	
	public void UpdateCardCount(CardFilterResult results)
	{
		// Shows the size of the whole collection, not the number of filter matches.
		if (this.cardCount != null)
			this.cardCount.text = s_collection.Count.ToString();
		
		var collection = s_collection;
		
		// A null result, as passed by UpdateCard, reuses the stored filter result. Counts are then
		// refreshed without refiltering, and NoMatchText is left unchanged.
		if (results != null)
			this.cardFilterResult = results;
		
		this.filters.UpdateCounts(this.cardFilterResult, guid => getEditorCardInfo(collection, guid));
		
		if (results != null && this.NoMatchText != null)
		{
			var noMatch = results.MatchingCards.Count == 0;
			this.NoMatchText.Text = noMatch ? Localization.Get("NoFilterMatch") : "";
		}
		
		this.updateAutoUnmakeButton();
	}
	
	public void ToggleFilter()
	{
		if (s_collection != null)
		{
			// The callback restores this position after refiltering, but only if this UI still
			// exists.
			var preservedScrollPos = this.scrollrect.verticalNormalizedPosition;
			
			var collection = s_collection;
			this.ApplyFilterAsyncCancellingPrevious(guid => getEditorCardInfo(collection, guid), this.filters.GetFilterInfo(), results =>
			{
				if (this.ExistsInScene<CardCollectionUi>())
				{
					this.scrollrect.verticalNormalizedPosition = preservedScrollPos;
					this.UpdateCardCount(results);
				}
			});
		}
	}
	
	public override void Select(BaseEditorCard card)
	{
		// The old card is deselected and moved back to its grid slot even when the new selection
		// is then refused below.
		if (this.selectedCard != null && this.selectedCard != card)
		{
			var unselectedCard = this.selectedCard;
			this.selectedCard = null;
			unselectedCard.Unselect();
			unselectedCard.Unfocus();
			unselectedCard.transform.localPosition = base.CalcGridPosition(unselectedCard);
		}
		
		// During a drag or while the list still has velocity, nothing is selected, so the
		// selection can end up empty.
		if (this.IsDragging || this.HasVelocity)
			return;
		
		this.selectedCard = card;
		base.SetLastSelectedCard(card);
		
		if (card != null)
		{
			card.Select();
			card.Focus();
			
			// In SlugMode the card's position is left alone.
			if (!this.SlugMode)
				card.transform.localPosition = base.CalcGridPosition(card);
		}
	}
	
	public void OnPointerEnter(PointerEventData eventData, BaseEditorCard card)
	{
		if (!this.IsSelectionEnabled())
			return;
		
		this.HoverSound?.Play2D();
		
		// During a touch drag, hovering plays the sound but does not select.
		if (this.IsTouchDrag)
			return;
		
		if (!this.KeyboardActive && card.IsIdle)
			this.Select(card);
	}
	
	public void OnPointerExit(PointerEventData eventData, BaseEditorCard card)
	{
		// Leaving a card deselects it only in mouse mode. Every exit also clears the card's new
		// flag in s_collection.
		if (this.selectedCard == card && !this.keyboardActivated && card.IsIdle)
			this.Select(null);
		
		if (s_collection != null)
			s_collection.SetCardIsNew(card.Guid, false);
	}
	
	public void OnPointerDown(PointerEventData eventData, BaseEditorCard card)
	{
		this.PressSound?.Play2D();
		
		if (this.selectedCard != card)
			this.Select(card);
	}
	
	public void OnPointerUp(PointerEventData eventData, BaseEditorCard card)
	{
		this.ReleaseSound?.Play2D();
	}
	
	public void OnPointerClick(PointerEventData eventData, BaseEditorCard card)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			// A second left click on the same card within DoublePressTimeSensitivity seconds zooms
			// it. The time and card are recorded on every left click.
			if (Time.time < this.lastClickTime + InputNormalizer.DoublePressTimeSensitivity && this.lastClickCard == card)
			{
				this.Zoom(card);
				this.ClearDoubleClick();
			}
			
			this.lastClickTime = Time.time;
			this.lastClickCard = card;
		}
	}
	
	void ClearDoubleClick()
	{
		this.lastClickTime = float.NegativeInfinity;
		this.lastClickCard = null;
	}
	
	public void OnInitializePotentialDrag(PointerEventData eventData, BaseEditorCard card)
	{
		this.scrollrect.OnInitializePotentialDrag(eventData);
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{
		CardTooltipCollection.HideAll();
		
		this.dragging = true;
		// Mouse axes reading near zero at the start of a drag are taken to mean a touch drag.
		this.touchDrag = Mathf.Approximately(Input.GetAxis("Mouse X"), 0) && Mathf.Approximately(Input.GetAxis("Mouse Y"), 0);
	}
	
	public void OnBeginDrag(PointerEventData eventData, BaseEditorCard card)
	{
		// Forwarding to the scroll rect lets a drag that starts on a card scroll the list.
		scrollrect.OnBeginDrag(eventData);
		
		CardTooltipCollection.HideAll();
		
		this.dragging = true;
		this.touchDrag = Mathf.Approximately(Input.GetAxis("Mouse X"), 0) && Mathf.Approximately(Input.GetAxis("Mouse Y"), 0);
	}
	
	public void OnDrag(PointerEventData eventData, BaseEditorCard card)
	{
		scrollrect.OnDrag(eventData);
	}
	
	public void OnEndDrag(PointerEventData eventData)
	{
		this.touchDrag = false;
		this.dragging = false;
		
		// After a drag, whatever card is now under the pointer becomes selected.
		this.selectCardUnderPointer();
	}
	
	public void OnEndDrag(PointerEventData eventData, BaseEditorCard card)
	{
		scrollrect.OnEndDrag(eventData);
		this.dragging = false;
		
		this.selectCardUnderPointer();
	}
	
	public void UpdateCard(GUID cardGuid)
	{
		// Invalid GUIDs and cards that are not in the grid are ignored.
		if (cardGuid == GUID.Invalid)
			return;
		
		var card = this.FindCard(cardGuid) as EditorCard;
		if (card != null)
			this.UpdateCard(card);
	}
	
	public void UpdateCard(EditorCard card)
	{
		if (!XDebug.Verify(card != null, default(ParamGuard)))
			return;
		
		// Takes the count from ClientController's collection and writes it into s_collection with
		// the new flag false. The card counts as owned, and may show the gallery, only when the
		// count is above 0.
		var count = GlobalSingleton<ClientController>.Instance.Collection.GetCardCount(card.Guid);
		s_collection.SetCardCount(card.Guid, count, false);
		
		card.Count = count;
		card.IsOwned = count > 0;
		card.Phantom = false;
		card.AllowGallery = card.IsOwned;
		
		card.Setup(true, false);
		
		// Null reuses the stored filter result, so the counts refresh without a new filter pass.
		this.UpdateCardCount(null);
	}
	
	void craftingUpdate(EditorCard card)
	{
		// Passed to CardInfoPanel.Init as the callback for crafting changes.
		if (XDebug.Verify(card != null && s_collection != null, default(ParamGuard)))
			this.UpdateCard(card.Guid);
	}
	
	void onGallery(bool showGallery)
	{
		if (XDebug.Verify(this.CardInfoPanel != null && this.CraftingPanel != null, default(ParamGuard)))
			this.CardInfoPanel.FadeInOut(!showGallery);
	}
	
	void Zoom(BaseEditorCard baseCard)
	{
		// Only one zoom can be active at a time. The CardZoom modal is registered with a callback
		// that unzooms this card, and scrolling stays off until OnUnzoomed.
		if (!ModalStates.Instance.IsActive(ModalState.CardZoom) && this.zoomedCard == null)
		{
			this.DisableScrolling();
			
			this.zoomedCard = baseCard;
			ModalStates.Instance.Set(ModalState.CardZoom, baseCard, () => this.Unzoom(baseCard));
			
			if (baseCard is EditorCard)
				((EditorCard)baseCard).HideCount();
			
			// Once the base zoom runs this callback, the info panel is set up. It opens in
			// crafting mode when the crafting filter toggle is on.
			base.Zoom(baseCard, this.zoomTarget, this.CardInfoPanel, (z, bGallery) =>
			{
				var editorCard = z as EditorCard;
				if (editorCard != null)
				{
					editorCard.OnGalleryFn = this.onGallery;
					if (editorCard != null && XDebug.Verify(this.CardInfoPanel != null && this.CraftingPanel != null, default(ParamGuard)))
					{
						editorCard.ShowCount(editorCard.Count);
						
						var bCrafting = this.filters != null && this.filters.filterCrafting.isOn;
						this.CardInfoPanel.Init(editorCard, bCrafting, this.CraftingPanel, this.craftingUpdate);
						this.CardInfoPanel.Show(false);
					}
				}
			});
		}
	}
	
	void Unzoom()
	{
		// Unzooms indirectly by clearing the CardZoom modal that Zoom registered together with an
		// Unzoom(card) callback.
		ModalStates.Instance.Clear(ModalState.CardZoom, null);
	}
	
	public override void Unzoom(BaseEditorCard basecard)
	{
		base.Unzoom(basecard);
		
		if (basecard is EditorCard)
			((EditorCard)basecard).HideCount();
		
		if (XDebug.Verify(this.CardInfoPanel != null, default(ParamGuard)))
		{
			this.CardInfoPanel.Hide(false);
			if (XDebug.Verify(this.CraftingPanel != null, default(ParamGuard)))
				this.CraftingPanel.ClearCard();
		}
	}
	
	public void OnUnzoomed(BaseEditorCard card)
	{
		var editorCard = card as EditorCard;
		if (editorCard != null)
			editorCard.ShowPipCount(editorCard.Count, 0, 0);
		
		// Clearing zoomedCard lets selection work again through IsSelectionEnabled.
		this.zoomedCard = null;
		
		this.EnableScrolling();
		this.selectCardUnderPointer();
	}
	
	public void OnBackButtonPressed()
	{
		GlobalSingleton<ClientController>.Instance.ClearNewCards();
		GlobalSingleton<ClientController>.Instance.LoadLastScene();
	}
	
	public void EscapeKeyHandler()
	{
		// Escape is tried in order: an open modal such as a zoom, then the filters, then
		// navigating back.
		if (Application.isFocused)
		{
			if (ModalStates.TryEscape())
				return;
			
			if (this.filters != null && this.filters.TryEscape())
				return;
			
			this.OnBackButtonPressed();
		}
	}
	
	public void OnDestroy()
	{
		// Clearing the statics means the next load without ShowCardCollection fetches the
		// collection again, and IsInstantiated reports false.
		s_collection = null;
		instance = null;
	}
	
	/// <summary>
	/// Returns false below player level 1. Otherwise returns true when any card that is valid in a
	/// deck under the current settings has more copies than its rarity's deck maximum, for example
	/// 3 owned against a maximum of 2.
	/// </summary>
	bool hasCardsToAutoUnmake()
	{
		if (GlobalSingleton<ClientController>.Instance.PlayerLevel < 1)
			return false;
		
		if (XDebug.Verify(s_collection != null, default(ParamGuard)))
		{
			foreach (var kv in s_collection)
			{
				var cardInfo = kv.Value;
				var cardData = MTSingleton<CardDatabase>.Instance.GetCardData(cardInfo.CardGuid, "");
				if (cardData != null && cardData.IsValidInDeck(GlobalSingleton<ClientController>.Instance.GameSettings))
				{
					if (XDebug.Verify(cardData != null, default(ParamGuard)) && cardInfo.Count > GameDatabase.GetMaxCountInDeckByRarity(cardData.rarity))
						return true;
				}
			}
		}
		
		return false;
	}
	
	void updateAutoUnmakeButton()
	{
		ProxyButton.VerifySetButtonInteractable(this.AutoUnmakeButton, this.hasCardsToAutoUnmake());
	}
	
	void autoUnmake()
	{
		if (XDebug.Verify(this.AutoUnmakePanel != null, default(ParamGuard)))
			this.AutoUnmakePanel.Show(this, false);
	}
	
	public Transform zoomTarget;
	public CardFilters filters;
	public Text cardCount;
	public ParticleSystem newCardVfx;
	
	public TypogenicText NoMatchText;
	public Button ScrollUpButton;
	public Button ScrollDownButton;
	public LerpToggleBase ScrollUpButtonLerpToggle;
	public LerpToggleBase ScrollDownButtonLerpToggle;
	public CardInfoPanel CardInfoPanel;
	public CraftingPanel CraftingPanel;
	public MObject HoverSound;
	
	public ProxyButton AutoUnmakeButton;
	public AutoUnmakePanel AutoUnmakePanel;
	
	/// <summary>
	/// Shared between ShowCardCollection, which runs before the scene loads, and the scene's
	/// instance.
	/// </summary>
	static CardList s_collection;
	static CardCollectionUi instance;
	
	/// <summary>
	/// The last filter result, reused when UpdateCardCount receives null.
	/// </summary>
	CardFilterResult cardFilterResult;
	
	Canvas canvas;
	CanvasGroup canvasGroup;
	
	BaseEditorCard zoomedCard;
	BaseEditorCard lastClickCard;
	bool keyboardActivated;
	bool dragging;
	bool touchDrag;
	float lastClickTime;
	
	/// <summary>
	/// Per-axis step accumulators for handleJoystickDirection, where 0 means idle.
	/// </summary>
	float controllerDpadX;
	float controllerDpadY;
	float controllerLeftStickX;
	float controllerLeftStickY;
	/// <summary>
	/// The last trigger value that fired. Any non-zero value blocks a repeat until the axis reads
	/// 0.
	/// </summary>
	float controllerLRTrigger;
	
	const int downloadBufferSize = 4096;
}

public class CardFilterResult
{
	/// <summary>
	/// An empty list makes UpdateCardCount show the no-match text.
	/// </summary>
	public readonly List<EditorCardInfo> MatchingCards = new List<EditorCardInfo>();
	
	public uint ForCompletionOwned;
	public uint ForCompletionTotal;
}

}
