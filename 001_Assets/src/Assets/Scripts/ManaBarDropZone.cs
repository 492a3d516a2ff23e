using UnityEngine;
using UnityEngine.EventSystems;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Arms a burn when a card from this zone's team hovers here for BurnHoverDelay, then burns it
	/// on drop.
	/// </summary>
	public class ManaBarDropZone : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public UnityEngine.UI.Graphic mask;     // very opaque black mask that blocks targeting behind it

		private IID capturedCard = IID.Invalid;

		private Coroutine pendingAddOnDropDelayedCoroutine;
		
		private int team;

		public IID CapturedCardIid => capturedCard;

		public void Init(Player player)
		{
			team = player.TeamIndex;
		}

		// The parameter is a sign that there is a card in our responsibility zone, which is to say, the
		// healthzone. It is not an instruction that the card in question is being dragged.
		public void EnableDrop(bool enable)
		{
			if (XDebug.Verify(mask != null)) mask.raycastTarget = enable;
			if (enable)
			{
				Card draggingCard = Card.GetDraggingCard();
				// The card already entered while the zone was disabled, so it is armed at once
				// instead of waiting for another enter.
				if (draggingCard != null && draggingCard.Iid == capturedCard && draggingCard.CanBeBurned())
				{
					// If a card is being dragged while pointer enters, toggle the burn.
					addOnDrop();
				}
			}
			else
			{
				// If the zone is disabled, clear state
				capturedCard = IID.Invalid;
			}
		}

		public void OnPointerEnter(PointerEventData data)
		{
			Card draggingCard = Card.GetDraggingCard();
			if (draggingCard != null && draggingCard.Owner.TeamIndex == team)
			{
				capturedCard = draggingCard.Iid;
				// Clears any drop action left by another zone, so a drop before the delay ends
				// does nothing here.
				draggingCard.SetDropAction(null);
				// Restarts the delay, so at most one pending arm runs per zone.
				CancelAddOnDropDelayed();
				pendingAddOnDropDelayedCoroutine = StartCoroutine(AddOnDropDelayed());
			}
		}

		public void OnPointerExit(PointerEventData data)
		{
			if (!GameController.IsGameValid) return;
			
			// Data.position will always be Y < 0 in Mobile, and Data.position is 'lastPosition' error-corrected in Desktop (Because we stop receiving isDragging = true when the pointer leaves the window in Desktop, which causes Unthreaten() to happen at the wrong time, it took a long time to figure this out).
			if (data.position.y >= 0f) // Data.position will always be Y < 0 in Mobile
			{
				capturedCard = IID.Invalid;
				CancelAddOnDropDelayed();
				// Normally, we can best track the HoverEnter/Exit of the mouse to activate the burn overlay.
				// Unfortunately, this doesn't really work if by moving the card through the event system,
				// it alters the zones underneath it. I.e., we cannot use Unity's normal move events to
				// determine that we're out of a zone -- we need to use our knowledge of the card state.
				// Visually this will flicker as the flare and healthzone mask hide, then the overlay hides.
				// Not sure if there is a better way to make these events behave more consistently with
				//   |  what you can do with targeting cards.
				Card draggingCard = Card.GetDraggingCard();
				if (draggingCard != null)
				{
					if (draggingCard.Owner.TeamIndex == team)
					{
						if (draggingCard.CanBeBurned())
						{
							draggingCard.ThreatenBurn(false);
							if (draggingCard.Owner.ManaBar != null)
							{
								draggingCard.Owner.ManaBar.ThreatenBurn(false);
							}
						}
						// Only our own action is removed, so an action set by another zone
						// survives.
						if (draggingCard.DropAction == OnDrop)
							draggingCard.SetDropAction(null);
					}
				}
			}
		}

		void CancelAddOnDropDelayed()
		{
			this.SafeStopCoroutine(ref pendingAddOnDropDelayedCoroutine);
		}

		void addOnDrop()
		{
			Card draggingCard = Card.GetDraggingCard();
			if (draggingCard != null)
			{
				if (draggingCard.Owner.TeamIndex == team)
				{
					if (draggingCard.CanBeBurned())
					{
						// Clearing the capture stops a later EnableDrop(true) from arming this
						// card a second time.
						capturedCard = IID.Invalid;
						draggingCard.ThreatenBurn(true);
						if (draggingCard.Owner.ManaBar != null)
						{
							draggingCard.Owner.ManaBar.ThreatenBurn(true);
						}
					}
					// Set even when the card cannot be burned, so a drop still reaches OnDrop and
					// shows the burn error.
					draggingCard.SetDropAction(OnDrop);
				}
			}
		}

		System.Collections.IEnumerator AddOnDropDelayed()
		{
			yield return new WaitForSeconds(GameDatabase.UiData.BurnHoverDelay);
			addOnDrop();
		}

		public void OnDrop(Card card)
		{
			// Cleared first, so the action runs once per drop.
			card.SetDropAction(null);
			capturedCard = IID.Invalid;
			ManaBarBase manaBar = card.Owner.ManaBar;
			if (manaBar != null && manaBar.CanReactToCard(card))
			{
				if (card.CanBeBurned())
				{
					card.BurnFromUi();
				}
				else
				{
					// If the tutorial handles the error, the card is neither reported nor snapped
					// back.
					if (TutorialController.HandleCardDropError(card)) return;
					GameController.Instance.DisplayError(card.GetBurnError());
					card.SnapBackToHand();
				}
			}
		}
	}
}
