using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One column of the relic selection panel: every path (or every power), the owned ones usable. Clicking a relic
	/// chooses it for the deck; a double click zooms it.
	/// </summary>
	public class RelicSelectionScroll : RelicScrollView, IEditorCardContainer
	{
		private RelicSelectionPanel panel;
		private CardType relicType;
		private int scrollingDisabled;

		/// <summary>Side on which the chosen relic shows its selection arrow.</summary>
		public EditorPathCardGraphic.SelectionArrowDirectionFlags PathCardSelectionArrowDirectionFlags { get; set; }

		/// <summary>Shows the relics of <paramref name="type"/> (Path or Power).</summary>
		public void Init(RelicSelectionPanel panel, CardType type)
		{
			this.panel = panel;
			relicType = type;

			List<CardData> relicData = new List<CardData>();
			foreach (KeyValuePair<GUID, CardData> pair in CardDatabase.Instance.byguid)
			{
				if (pair.Value.type == type && !pair.Value.Hide)
				{
					relicData.Add(pair.Value);
				}
			}
			relicData.Sort(CardData.Sort);
			List<GUID> relics = relicData.ConvertAll(data => data.guid);
			Init(relics, panel != null ? panel.Relics : null);
		}

		/// <summary>Chooses the relic that the deck has now.</summary>
		public void RefreshSelection()
		{
			Deck deck = panel != null ? panel.Deck : null;
			if (deck == null)
			{
				return;
			}
			GUID current = relicType == CardType.Power ? deck.PowerPlayerModifier : deck.PathPlayerModifier;
			Select(findCard(current));
		}

		public void DisableScrolling()
		{
			if (scrollingDisabled++ == 0 && ScrollRect != null)
			{
				ScrollRect.StopMovement();
				ScrollRect.enabled = false;
			}
		}

		public void EnableScrolling()
		{
			if (XDebug.Verify(scrollingDisabled > 0) && --scrollingDisabled == 0 && ScrollRect != null)
			{
				ScrollRect.enabled = true;
			}
		}

		/// <summary>Highlights the relic under the pointer (after a zoom, when the pointer didn't move onto it).</summary>
		public void RefreshCardUnderPointer()
		{
			EditorPathCard card = FramePointerData.Current.GetPointerOverObject<EditorPathCard>();
			if (card != null && card.container == (IEditorCardContainer)this)
			{
				card.Select();
			}
		}

		private BaseEditorCard findCard(GUID guid)
		{
			foreach (EditorPathCard card in Content.GetComponentsInChildren<EditorPathCard>(true))
			{
				if (card.Guid == guid)
				{
					return card;
				}
			}
			return null;
		}

		#region IEditorCardContainer
		public new void OnPointerClick(PointerEventData eventData, BaseEditorCard card)
		{
			if (eventData.dragging || card == null)
			{
				return;
			}
			if (eventData.clickCount > 1)
			{
				if (panel != null)
				{
					panel.Zoom(card);
				}
			}
			else if (card.IsOwned || (panel != null && panel.AllowPhantom))
			{
				Select(card);
			}
		}

		/// <summary>Hovering highlights a relic without choosing it.</summary>
		public new void OnPointerEnter(PointerEventData eventData, BaseEditorCard card)
		{
			card.Select();
		}

		public new void OnPointerExit(PointerEventData eventData, BaseEditorCard card)
		{
			if (card != SelectedCard)
			{
				card.Unselect();
			}
		}

		#endregion IEditorCardContainer
	}
}
