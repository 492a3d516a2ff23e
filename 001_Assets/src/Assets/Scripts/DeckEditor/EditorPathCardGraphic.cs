using System;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The frame that holds a path or power card in a relic scroll view.</summary>
	public class EditorPathCardGraphic : MonoBehaviour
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
	}
}
