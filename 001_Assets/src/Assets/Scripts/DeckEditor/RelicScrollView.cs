/*
 * Lists relic cards in a scroll view, each relic an EditorPathCard inside an EditorPathCardGraphic
 * holder, and serves as those cards' container for pointer input. Init clears the old holders and
 * adds one per available GUID, marking it owned when ownedRelics is null or contains it. Drag
 * events pass straight to the ScrollRect, hovering selects a card, and a click or a wheel-up zooms
 * a card through the CardZoom modal state, with scrolling disabled until the unzoom animation
 * calls OnUnzoomed. Card sizes follow the viewport and are recomputed whenever the rect changes
 * size.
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
	public class RelicScrollView : BaseScrollView, IEditorCardContainer
	{
		public Transform ZoomTarget;

		/// <summary>
		/// Holders in insertion order; each holder's index and its card's info.index equal the
		/// holder's position in this list.
		/// </summary>
		private List<EditorPathCardGraphic> cardholders = new List<EditorPathCardGraphic>();

		public override void Awake()
		{
			base.Awake();
		}

		public void Clear()
		{
			if (cardholders != null)
			{
				foreach (var card in cardholders)
				{
					// A foreach variable cannot be passed by ref, so SafeDestroy gets a local
					// copy.
					var c = card;
					GameObjectUtil.SafeDestroy(ref c);
				}
				cardholders.Clear();
			}
		}

		public void Init(
			IEnumerable<GUID> availableRelics,
			ICollection<GUID> ownedRelics)
		{
			Clear();
			if (availableRelics != null)
			{
				foreach (var guid in availableRelics)
				{
					// A null ownedRelics means every available relic is treated as owned.
					AddCard(guid, ownedRelics == null || ownedRelics.Contains(guid));
				}
			}
		}

		BaseEditorCard zoomedCard;
		BaseEditorCard selectedCard;

		protected void OnRectTransformDimensionsChange()
		{
			foreach (var holder in cardholders)
			{
				var rectXform = holder.GetComponent<RectTransform>();
				rectXform.sizeDelta = getCardSize(GameDatabase.Instance.uiData.PathCardAspectRatio);
				if (holder.SourceCard != null)
				{
					// Card scale equals the holder's height, clamped at zero, so resizing the
					// viewport rescales every card to match its new holder.
					var scale = Mathf.Max(0.0f, rectXform.rect.height);
					holder.SourceCard.transform.localScale = new Vector3(scale, scale, scale);
				}
			}
		}

		/// <summary>
		/// Vertical lists fill the viewport width, e.g. width 300 with aspect 0.75 gives 300 x 400;
		/// horizontal lists fill the height, e.g. height 400 gives 300 x 400. The 0.01 floor avoids
		/// dividing by zero, and without a ScrollRect the size falls back to 100 x 100.
		/// </summary>
		private Vector2 getCardSize(float aspectRatio)
		{
			if (XDebug.Verify(ScrollRect != null, ParamGuard.Explicit))
			{
				var height = Mathf.Max(0.0f, ScrollRect.viewport.rect.height);
				var width = Mathf.Max(0.0f, ScrollRect.viewport.rect.width);

				var size = !ScrollRect.horizontal
					? new Vector2(width, width / Mathf.Max(0.01f, aspectRatio))
					: new Vector2(height * aspectRatio, height);
				return size;
			}
			return new Vector2(100,100);
		}

		public void AddCard(GUID cardGuid, bool owned)
		{
			if (!XDebug.Verify(
				GameDatabase.Instance.prefabs.EditorPathCard != null &&
				Content != null, ParamGuard.Explicit))
			{
				return;
			}

			if (!XDebug.Verify(
				GameDatabase.Instance.prefabs.EditorPathCardGraphic != null &&
				Content != null, ParamGuard.Explicit))
			{
				return;
			}

			var holder = Instantiate(
				GameDatabase.Instance.prefabs.EditorPathCardGraphic,
				Content);
			var rectXform = holder.GetComponent<RectTransform>();
			rectXform.sizeDelta = getCardSize(GameDatabase.Instance.uiData.PathCardAspectRatio);
			rectXform.SetParent(Content, false);

			var phantomCard = Instantiate(
				GameDatabase.Instance.prefabs.EditorPathCard,
				rectXform);
			// On failure the holder is destroyed too, so no empty holder is left in Content.
			if (!XDebug.Verify(phantomCard != null, ParamGuard.Explicit))
			{
				GameObjectUtil.SafeDestroy(ref holder);
				return;
			}

			// Read after sizeDelta is set above, so the scale reflects the new holder height.
			var scale = Mathf.Max(0.0f, rectXform.rect.height);

			phantomCard.container = this;
			phantomCard.SetState(BaseEditorCard.State.Idle);
			phantomCard.transform.localScale = new Vector3(scale, scale, scale);
			phantomCard.info = new EditorCardInfo(cardGuid, 1, owned, owned, false); // count == 1 for relics.
			// Set before the holder is added, so it equals the holder's position in cardholders.
			phantomCard.info.index = cardholders.Count;
			phantomCard.Setup(false, true);
			phantomCard.DisableInteractableHighlight();

			holder.index = cardholders.Count;
			holder.SetEditorPathCard(phantomCard);
			cardholders.Add(holder);
		}

		public void OnPointerClick(PointerEventData eventData, BaseEditorCard card)
		{
			// A click that ends a drag scrolls the list and must not also zoom.
			if (eventData.dragging)
			{
				return;
			}

			TryZoom(card);
		}

		/// <summary>
		/// Only one card can be zoomed at once. Its position and lossyScale are captured before
		/// zooming so that the CardZoom callback can animate it back to them.
		/// </summary>
		private void TryZoom(BaseEditorCard card)
		{
			if (zoomedCard == null && card.CanBeZoomed())
			{
				ScrollRect.StopMovement();
				ScrollRect.enabled = false;
				zoomedCard = card;
				var origPos = card.transform.position;
				var origScale = card.transform.lossyScale;
				ModalStates.Instance.Set(ModalState.CardZoom, card,
					() => unzoom(card, origPos, origScale));
				card.SetActive(true);
				card.Zoom(ZoomTarget, null, GameDatabase.Instance.uiData.EditorZoomSpeed, null);
			}
		}

		private void unzoom(BaseEditorCard card, Vector3 pos, Vector3 sca)
		{
			// Unzoom's completion callback runs OnUnzoomed, which re-enables scrolling and frees
			// the zoom slot.
			card.Unzoom(pos, card.transform.rotation, sca, GameDatabase.Instance.uiData.EditorUnzoomSpeed, (b) => OnUnzoomed(card));
		}

		public void OnUnzoomed(BaseEditorCard card)
		{
			ScrollRect.enabled = true;
			zoomedCard = null;
			card.SetActive(false);
		}

		public void OnInitializePotentialDrag(PointerEventData eventData, BaseEditorCard card)
		{
			ScrollRect.OnInitializePotentialDrag(eventData);
		}

		public void OnBeginDrag(PointerEventData eventData, BaseEditorCard card)
		{
			ScrollRect.OnBeginDrag(eventData);
		}

		public void OnDrag(PointerEventData eventData, BaseEditorCard card)
		{
			ScrollRect.OnDrag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData, BaseEditorCard card)
		{
			ScrollRect.OnEndDrag(eventData);
		}

		public void OnPointerEnter(PointerEventData eventData, BaseEditorCard card)
		{
			Select(card);
		}

		public void OnPointerExit(PointerEventData eventData, BaseEditorCard card)
		{
			// Only the card that is still selected is cleared, so entering a new card before
			// leaving the old one does not lose the new selection.
			if (selectedCard == card)
			{
				Select(null);
			}
		}

		/// <summary>
		/// Unselects the previous card before selecting the new one; passing the current card again
		/// does nothing.
		/// </summary>
		public void Select(BaseEditorCard card)
		{
			if (selectedCard != card)
			{
				if (selectedCard != null)
				{
					selectedCard.Unselect();
				}
				selectedCard = card;
				if (selectedCard != null)
				{
					selectedCard.Select();
				}
			}
		}

		/// <summary>
		/// Wheel down unzooms the zoomed card when it allows, else ends an active gallery; wheel up
		/// zooms the hovered card.
		/// </summary>
		void OnGUI()
		{
			if (Event.current.type == EventType.ScrollWheel)
			{
				if (Input.GetAxis("Mouse ScrollWheel") < 0f)
				{
					if (zoomedCard != null)
					{
						if (zoomedCard.CanBeUnzoomed())
							ModalStates.Instance.Clear(ModalState.CardZoom);
						else if (ModalStates.Instance.IsActive(ModalState.Gallery))
							SceneSingleton<GalleryController>.Instance.GalleryEnd();
					}
				}
				else if (Input.GetAxis("Mouse ScrollWheel") > 0f)
				{
					if (selectedCard != null)
					{
						TryZoom(selectedCard);
					}
				}
			}
		}

		public BaseEditorCard SelectedCard
		{
			get { return selectedCard; }
		}

		/// <summary>
		/// These container members do no tracking, navigation or card dragging; each returns a
		/// constant or does nothing.
		/// </summary>
		public BaseEditorCard LastSelectedCard
		{
			get { return null; }
		}

		public void OnPointerDown(PointerEventData eventData, BaseEditorCard card)
		{
		}

		public void OnPointerUp(PointerEventData eventData, BaseEditorCard card)
		{
		}

		public bool IsFullyInView(BaseEditorCard card)
		{
			return true;
		}

		public bool IsDraggingCard
		{
			get { return false; }
		}

		public void ScrollToTarget(BaseEditorCard card, bool instant)
		{
		}

		public void SetLastSelectedCard(BaseEditorCard card)
		{
		}

		public BaseEditorCard GetPrevCard(BaseEditorCard card, bool row, bool wrap)
		{
			return null;
		}

		public BaseEditorCard GetNextCard(BaseEditorCard card, bool row, bool wrap)
		{
			return null;
		}

		public float GetCanvasScaleFactor()
		{
			return 1;
		}

		public ParticleSystem NewCardVfx { get { return null; } }
	}
}
