/*
 * Shows a card outside of a game, forwards every pointer and drag event to the container holding
 * it, and moves the card to a zoom target and back. The move state goes Idle → Zooming → Zoomed →
 * Unzooming → Idle, with Dragging set from any state by BeginDrag. A move either places the card
 * at once or runs one coroutine at a time, then finishMove sets the final state, shows tooltips
 * after a zoom and calls back. Unzoom tells the container through OnUnzoomed before the caller's
 * own callback runs.
 */
using System;
using System.Collections;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A card shown outside of a game (collection, deck editor, draft, relic selection). It shows the card of its
	/// <see cref="info"/>, forwards its pointer events to its <see cref="container"/>, and zooms to a target and back.
	/// </summary>
	public abstract class BaseEditorCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
		IPointerUpHandler, IPointerClickHandler, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum State
		{
			Idle,
			Zooming,
			Zoomed,
			Unzooming,
			Dragging,
		}

		#region Config
		public MeshRenderer artMesh;
		public BoxCollider Collider;
		public Renderer InteractableHighlight;
		/// <summary>Plate shown over a card that can't be used (not owned).</summary>
		public GameObject LockPlate;
		#endregion Config

		/// <summary>The card shown, its count and ownership.</summary>
		public EditorCardInfo info;
		/// <summary>The view holding the card; null while the card is dragged.</summary>
		public IEditorCardContainer container;

		/// <summary>
		/// Only move and SetState write this; moveCoroutine is the running move, null when no move
		/// is running.
		/// </summary>
		private State state = State.Idle;
		private Coroutine moveCoroutine;
		private CardTooltipCollection tooltipCollection;

		#region Properties
		/// <summary>The view that a dragged copy of the card came from.</summary>
		public IEditorCardContainer SourceContainer { get; set; }
		/// <summary>Where the card's tooltips were placed the last time the card was positioned.</summary>
		public Vector3 TooltipPosition { get; set; }

		/// <summary>
		/// With no info these fall back to an invalid GUID, null data, index -1 and Common rarity,
		/// so callers can query a card that is not set up yet.
		/// </summary>
		public GUID Guid { get { return info != null ? info.cardguid : GUID.Invalid; } }
		public CardData CardData { get { return info != null ? info.Data : null; } }
		public int Index { get { return info != null ? info.index : -1; } }
		public bool IsPathCard { get { return CardData != null && CardData.UsePathCard; } }
		public CardRarity Rarity { get { return CardData != null ? CardData.rarity : CardRarity.Common; } }
		public bool IsValidInDeck
		{
			// Uses the client's game settings, which are a new default GameSettings when none are
			// loaded.
			get { return CardData != null && CardData.IsValidInDeck(GlobalSingleton<ClientController>.Instance.GameSettings); }
		}

		public bool IsOwned
		{
			get { return info != null && info.isOwned; }
			// With no info the Verify fails and the value is not stored.
			set { if (XDebug.Verify(info != null)) info.isOwned = value; }
		}
		public bool AllowGallery
		{
			get { return info != null && info.allowGallery; }
			set { if (XDebug.Verify(info != null)) info.allowGallery = value; }
		}
		/// <summary>A phantom card is in the deck without being in the collection; it is drawn grayed out.</summary>
		public bool Phantom
		{
			get { return info != null && info.phantom; }
			set { if (XDebug.Verify(info != null)) info.phantom = value; }
		}

		public bool IsIdle { get { return state == State.Idle; } }
		/// <summary>
		/// IsZoomed and Zoomed make the same test.
		/// </summary>
		public bool IsZoomed { get { return state == State.Zoomed; } }
		public bool Zooming { get { return state == State.Zooming; } }
		public bool Zoomed { get { return state == State.Zoomed; } }
		public bool Unzooming { get { return state == State.Unzooming; } }

		public bool HasTooltipCollection { get { return TooltipCollection != null; } }

		private CardTooltipCollection TooltipCollection
		{
			get
			{
				if (tooltipCollection == null)
				{
					// The true argument also finds a collection on an inactive child; once found
					// it is cached, but while none exists each access searches again.
					tooltipCollection = GetComponentInChildren<CardTooltipCollection>(true);
				}
				return tooltipCollection;
			}
		}
		#endregion Properties

		/// <summary>Shows the card of <see cref="info"/>.</summary>
		/// <param name="refresh">Only the count or ownership changed: redraw them, shown or not</param>
		/// <param name="force">Show the card in any case</param>
		public virtual void Setup(bool refresh, bool force = false)
		{
			// Both the info and its card data are needed; otherwise nothing changes, not even the
			// name or lock plate.
			if (!XDebug.Verify(info != null && CardData != null))
			{
				return;
			}
			name = string.Format("EditorCard({0})", CardData.name);
			// Done on every call, so a refresh after the card becomes owned hides the plate.
			ShowLockPlate(!IsOwned);
			// A refresh alone leaves the card's active state as it is: Setup(true) keeps a hidden
			// card hidden, Setup(true, true) shows it.
			if (force || !refresh)
			{
				SetActive(true);
			}
		}

		public void SetState(State newState)
		{
			// move sets Zooming or Unzooming itself while its coroutine runs, so those keep the
			// coroutine; any other state stops it, and the stopped move's finishMove and callback
			// never run.
			if (newState != State.Zooming && newState != State.Unzooming)
			{
				MonoBehaviourUtil.SafeStopCoroutine(this, ref moveCoroutine);
			}
			state = newState;
		}

		public void SetActive(bool value)
		{
			if (!value)
			{
				// Tooltips are hidden before the card itself is deactivated.
				ShowTooltipCollection(false, true);
			}
			gameObject.SetActive(value);
		}

		/// <summary>Puts the card and all its children in <paramref name="layer"/>.</summary>
		public void SetLayer(int layer)
		{
			setLayer(transform, layer);
		}

		private static void setLayer(Transform t, int layer)
		{
			t.gameObject.layer = layer;
			for (int i = 0; i < t.childCount; ++i)
			{
				setLayer(t.GetChild(i), layer);
			}
		}

		public void ShowLockPlate(bool show)
		{
			if (LockPlate != null)
			{
				LockPlate.SetActive(show);
			}
		}

		#region Selection
		public void Select()
		{
			if (InteractableHighlight != null)
			{
				InteractableHighlight.enabled = true;
			}
		}

		public void Unselect()
		{
			DisableInteractableHighlight();
			ShowTooltipCollection(false);
		}

		/// <summary>Shows the card's tooltips, as when the pointer rests on it.</summary>
		public void Focus()
		{
			if (IsIdle)
			{
				ShowTooltipCollection(true);
			}
		}

		/// <summary>Hides the card's tooltips.</summary>
		public void Unfocus()
		{
			ShowTooltipCollection(false);
		}

		public void DisableInteractableHighlight()
		{
			if (InteractableHighlight != null)
			{
				InteractableHighlight.enabled = false;
			}
		}

		public void ShowTooltipCollection(bool show, bool immediate = false)
		{
			CardTooltipCollection tooltips = TooltipCollection;
			if (tooltips != null)
			{
				tooltips.gameObject.SetActive(show);
			}
		}
		#endregion Selection

		#region Drag
		/// <summary>
		/// Setting Dragging also cancels a zoom or unzoom in progress.
		/// </summary>
		public void BeginDrag()
		{
			container = null;
			SetState(State.Dragging);
			DisableInteractableHighlight();
		}

		public void EndDrag()
		{
			SetState(State.Idle);
		}
		#endregion Drag

		#region Zoom
		public bool CanBeZoomed()
		{
			return IsIdle;
		}

		public bool CanBeUnzoomed()
		{
			// Unzooming is allowed while the zoom is still running; the unzoom then starts from
			// wherever the card is.
			return state == State.Zoomed || state == State.Zooming;
		}

		/// <summary>Moves the card to <paramref name="zoomTarget"/>, beside the info panel when it would cover it.</summary>
		public void Zoom(Transform zoomTarget, CardInfoPanel cardInfoPanel, float zoomSec, Action<bool> onZoom)
		{
			if (!XDebug.Verify(zoomTarget != null))
			{
				return;
			}
			Zoom(zoomTarget.position, zoomTarget.rotation, zoomTarget.lossyScale, cardInfoPanel, zoomSec, onZoom);
		}

		public void Zoom(Vector3 position, Quaternion rotation, Vector3 lossyScale, CardInfoPanel cardInfoPanel, float zoomSec, Action<bool> onZoom)
		{
			if (cardInfoPanel != null)
			{
				// The panel may shift the position (passed by ref) so the card does not cover it;
				// rotation and scale stay as given.
				cardInfoPanel.RepositionCardZoom(ref position, rotation, lossyScale);
			}
			// Activated first because move places the card at once, without animation, when it is
			// inactive in the hierarchy.
			SetActive(true);
			DisableInteractableHighlight();
			move(State.Zooming, State.Zoomed, position, rotation, lossyScale, zoomSec, onZoom, true);
		}

		/// <summary>Moves the card back to <paramref name="position"/> in the view it came from.</summary>
		public void Unzoom(Vector3 position, Quaternion rotation, Vector3 lossyScale, float unzoomSec, Action<bool> onUnzoom)
		{
			ShowTooltipCollection(false, true);
			// The callback's argument is false here, as move is called with zoomed false.
			move(State.Unzooming, State.Idle, position, rotation, lossyScale, unzoomSec, delegate(bool zoomed)
			{
				if (container != null)
				{
					container.OnUnzoomed(this);
				}
				if (onUnzoom != null)
				{
					onUnzoom(zoomed);
				}
			}, false);
		}

		private void move(State during, State after, Vector3 position, Quaternion rotation, Vector3 lossyScale, float sec, Action<bool> onDone, bool zoomed)
		{
			// Only one move drives the transform; starting a new one drops the old one's callback.
			MonoBehaviourUtil.SafeStopCoroutine(this, ref moveCoroutine);
			state = during;
			// A zero or negative duration, or an inactive object that could not run a coroutine,
			// jumps straight to the end and still calls back in this same call.
			if (sec <= 0f || !gameObject.activeInHierarchy)
			{
				place(position, rotation, lossyScale, 1f, transform.position, transform.rotation, transform.localScale);
				finishMove(after, onDone, zoomed);
				return;
			}
			moveCoroutine = StartCoroutine(moveOverTime(after, position, rotation, lossyScale, sec, onDone, zoomed));
		}

		private IEnumerator moveOverTime(State after, Vector3 position, Quaternion rotation, Vector3 lossyScale, float sec, Action<bool> onDone, bool zoomed)
		{
			Vector3 startPosition = transform.position;
			Quaternion startRotation = transform.rotation;
			Vector3 startScale = transform.localScale;
			// t grows by the frame time, so at 60 fps a 0.25 s move takes about 15 frames with
			// t/sec from 0 up to just below 1.
			for (float t = 0f; t < sec; t += Time.deltaTime)
			{
				place(position, rotation, lossyScale, t / sec, startPosition, startRotation, startScale);
				yield return null;
			}
			// The last step at exactly 1 puts the card on the target whatever the frame timing.
			place(position, rotation, lossyScale, 1f, startPosition, startRotation, startScale);
			// Cleared before the callback, so a move started from the callback stores its own
			// coroutine and does not stop this one from inside itself.
			moveCoroutine = null;
			finishMove(after, onDone, zoomed);
		}

		private void place(Vector3 position, Quaternion rotation, Vector3 lossyScale, float t, Vector3 startPosition, Quaternion startRotation, Vector3 startScale)
		{
			// The target scale is world-space; each axis is divided by the parent's world scale to
			// get the local scale, e.g. a target of 2 under a parent of 0.5 gives 4. An axis of
			// zero is used as is.
			Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
			Vector3 localScale = new Vector3(
				parentScale.x != 0f ? lossyScale.x / parentScale.x : lossyScale.x,
				parentScale.y != 0f ? lossyScale.y / parentScale.y : lossyScale.y,
				parentScale.z != 0f ? lossyScale.z / parentScale.z : lossyScale.z);
			// Position and rotation are set in world space, so the parent's transform needs no
			// conversion for them.
			transform.position = Vector3.Lerp(startPosition, position, t);
			transform.rotation = Quaternion.Slerp(startRotation, rotation, t);
			transform.localScale = Vector3.Lerp(startScale, localScale, t);
		}

		private void finishMove(State after, Action<bool> onDone, bool zoomed)
		{
			// The state is final before tooltips and the callback, so a callback that checks
			// IsIdle or IsZoomed sees the end state.
			state = after;
			if (zoomed)
			{
				ShowTooltipCollection(true);
			}
			if (onDone != null)
			{
				onDone(zoomed);
			}
		}
		#endregion Zoom

		#region Pointer events, handled by the container
		public void OnPointerEnter(PointerEventData eventData)
		{
			// Events that arrive while there is no container, as during a drag, are dropped.
			if (container != null) container.OnPointerEnter(eventData, this);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (container != null) container.OnPointerExit(eventData, this);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (container != null) container.OnPointerDown(eventData, this);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (container != null) container.OnPointerUp(eventData, this);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (container != null) container.OnPointerClick(eventData, this);
		}

		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (container != null) container.OnInitializePotentialDrag(eventData, this);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (container != null) container.OnBeginDrag(eventData, this);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (container != null) container.OnDrag(eventData, this);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (container != null) container.OnEndDrag(eventData, this);
		}
		#endregion Pointer events

		public override string ToString()
		{
			return string.Format("EditorCard({0}[{1}])", CardData != null ? CardData.name : "(null)", Guid);
		}
	}
}
