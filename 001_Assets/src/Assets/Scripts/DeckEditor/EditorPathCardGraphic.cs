using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The frame that holds a path or power card in a relic scroll view; the pointer events on it go to the card's
	/// container as events on the card.
	/// </summary>
	public class EditorPathCardGraphic : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>Sides on which the selection arrow of the card is shown.</summary>
		[Flags]
		public enum SelectionArrowDirectionFlags
		{
			None = 0,
			Left = 1,
			Right = 2,
		}

		/// <summary>Position of the holder in its view.</summary>
		public int index;

		public EditorPathCard SourceCard { get; private set; }

		public void SetEditorPathCard(EditorPathCard card)
		{
			SourceCard = card;
			if (card != null)
			{
				card.transform.SetParent(transform, false);
				card.transform.localPosition = Vector3.zero;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (SourceCard != null && SourceCard.container != null)
			{
				SourceCard.container.OnPointerClick(eventData, SourceCard);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (SourceCard != null && SourceCard.container != null)
			{
				SourceCard.container.OnPointerEnter(eventData, SourceCard);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (SourceCard != null && SourceCard.container != null)
			{
				SourceCard.container.OnPointerExit(eventData, SourceCard);
			}
		}
	}
}
