/*
 * Shows one draft round's options as a centred row of editor cards and turns a click on one into a
 * pick. Show destroys the earlier options, stores how many picks the round has made and allows,
 * builds one card per guid and lays the row out. A click removes the card from the row, counts the
 * pick and hands the card to Draft.AnimatePick; OnAnimatePickFinish destroys a picked card.
 * Hovering selects a card and makes it the Draft's zoom candidate, while the drag, scroll and
 * unzoom members of the container interface do nothing here.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The cards offered in the current draft round. Clicking one picks it (through <see cref="Draft"/>) until the
	/// round's concurrent picks are made.
	/// </summary>
	public class DraftOptionContainer : MonoBehaviour, IEditorCardContainer
	{
		public Draft Draft;
		/// <summary>Scale of the option cards.</summary>
		public Vector3 CardScale = Vector3.one;
		/// <summary>Distance between the centres of two option cards.</summary>
		public float CardSpacing = 1f;

		/// <summary>
		/// The cards still on offer, in row order; a card's position here is the index given to
		/// AnimatePick.
		/// </summary>
		private readonly List<BaseEditorCard> options = new List<BaseEditorCard>();
		/// <summary>
		/// Compared with concurrentPicks in canPick: with 1 made and 2 allowed one more pick is
		/// possible, with 2 and 2 none.
		/// </summary>
		private uint currentPicks;
		private int concurrentPicks;
		private BaseEditorCard selectedCard;

		/// <summary>Shows <paramref name="cardGuids"/> as the options of the round.</summary>
		/// <param name="currentPicks">Picks already made in the round</param>
		/// <param name="concurrentPicks">Picks allowed in the round</param>
		public void Show(IEnumerable<GUID> cardGuids, uint currentPicks, int concurrentPicks)
		{
			// Destroying first keeps a repeated Show from leaving the last round's cards behind,
			// and it also clears the selection.
			destroyOptions();
			this.currentPicks = currentPicks;
			this.concurrentPicks = concurrentPicks;
			// A null list still stores the pick counts but leaves the row empty.
			if (cardGuids == null)
			{
				return;
			}
			foreach (GUID guid in cardGuids)
			{
				BaseEditorCard card = createCard(guid);
				// Guids without card data are skipped, so the row can hold fewer cards than guids.
				if (card != null)
				{
					options.Add(card);
				}
			}
			layout();
		}

		/// <summary>Removes the options, then calls <paramref name="doneAction"/> with the draft.</summary>
		public void Clear(Action<Draft> doneAction)
		{
			destroyOptions();
			if (doneAction != null)
			{
				doneAction(Draft);
			}
		}

		/// <summary>The picked card reached the picks: it is no longer needed.</summary>
		public void OnAnimatePickFinish(BaseEditorCard card)
		{
			if (card != null)
			{
				Destroy(card.gameObject);
			}
		}

		private BaseEditorCard createCard(GUID guid)
		{
			EditorCardInfo info = new EditorCardInfo(guid, 1, true);
			if (!XDebug.Verify(info.Data != null))
			{
				return null;
			}
			BaseEditorCard card;
			// Cards whose data asks for a path card get the path card prefab, all others the
			// ordinary editor card prefab.
			if (info.Data.UsePathCard)
			{
				card = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.EditorPathCard, transform, false);
			}
			else
			{
				card = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.EditorCard, transform, false);
			}
			if (!XDebug.Verify(card != null))
			{
				return null;
			}
			// The card forwards its pointer events to this container from now on.
			card.container = this;
			card.transform.localScale = CardScale;
			card.info = info;
			card.SetState(BaseEditorCard.State.Idle);
			card.Setup(false, true);
			return card;
		}

		private void layout()
		{
			// The row is centred on the container: three cards with spacing 2 give left = -2 and x
			// positions -2, 0 and 2; a single card sits at 0.
			float left = -(options.Count - 1) * CardSpacing * 0.5f;
			for (int i = 0; i < options.Count; ++i)
			{
				options[i].info.index = i;
				options[i].transform.localPosition = new Vector3(left + i * CardSpacing, 0f, 0f);
			}
		}

		private void destroyOptions()
		{
			foreach (BaseEditorCard card in options)
			{
				if (card != null)
				{
					Destroy(card.gameObject);
				}
			}
			options.Clear();
			selectedCard = null;
		}

		private bool canPick
		{
			// A pick needs a Draft that allows picking and fewer picks made than the round allows.
			get { return Draft != null && Draft.CanPick && currentPicks < concurrentPicks; }
		}

		#region IEditorCardContainer
		public BaseEditorCard SelectedCard { get { return selectedCard; } }
		/// <summary>
		/// No separate last selection is kept, so this is the current selection.
		/// </summary>
		public BaseEditorCard LastSelectedCard { get { return selectedCard; } }
		public bool IsDraggingCard { get { return false; } }
		public ParticleSystem NewCardVfx { get { return null; } }

		public void Select(BaseEditorCard card)
		{
			// Returning early keeps a reselected card from being unselected and selected again.
			if (selectedCard == card)
			{
				return;
			}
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

		public void OnPointerEnter(PointerEventData eventData, BaseEditorCard card)
		{
			Select(card);
			if (Draft != null)
			{
				Draft.ZoomCandidate = new EditorCardZoomAdapter(card, Draft.ZoomTarget, card.transform);
			}
		}

		public void OnPointerExit(PointerEventData eventData, BaseEditorCard card)
		{
			// Only the selected card clears the selection when the pointer leaves it.
			if (selectedCard == card)
			{
				Select(null);
			}
		}

		public void OnPointerDown(PointerEventData eventData, BaseEditorCard card)
		{
		}

		public void OnPointerUp(PointerEventData eventData, BaseEditorCard card)
		{
		}

		/// <summary>Picks the clicked option.</summary>
		public void OnPointerClick(PointerEventData eventData, BaseEditorCard card)
		{
			int index = options.IndexOf(card);
			// Cards already picked are no longer in options, so clicks on them, on non-idle cards,
			// or after the last allowed pick are ignored.
			if (index < 0 || !card.IsIdle || !canPick)
			{
				return;
			}
			// The card leaves the row and drops its container before the animation, so it can't be
			// picked twice; canPick has already proved Draft is set.
			options.RemoveAt(index);
			++currentPicks;
			Select(null);
			card.container = null;
			Draft.AnimatePick(card, index);
		}

		public void OnInitializePotentialDrag(PointerEventData eventData, BaseEditorCard card)
		{
		}

		public void OnBeginDrag(PointerEventData eventData, BaseEditorCard card)
		{
		}

		public void OnDrag(PointerEventData eventData, BaseEditorCard card)
		{
		}

		public void OnEndDrag(PointerEventData eventData, BaseEditorCard card)
		{
		}

		public bool IsFullyInView(BaseEditorCard card)
		{
			return true;
		}

		public void ScrollToTarget(BaseEditorCard card, bool instant)
		{
		}

		public void SetLastSelectedCard(BaseEditorCard card)
		{
		}

		public BaseEditorCard GetPrevCard(BaseEditorCard card, bool row, bool wrap)
		{
			int index = options.IndexOf(card);
			// With three options, the first card gives the last one when wrapping and null
			// otherwise; row is ignored.
			return index > 0 ? options[index - 1] : (wrap && options.Count > 0 ? options[options.Count - 1] : null);
		}

		public BaseEditorCard GetNextCard(BaseEditorCard card, bool row, bool wrap)
		{
			int index = options.IndexOf(card);
			// The last card gives the first one when wrapping; a card not in the row also gives
			// the first one when wrapping.
			return index >= 0 && index + 1 < options.Count ? options[index + 1] : (wrap && options.Count > 0 ? options[0] : null);
		}

		public float GetCanvasScaleFactor()
		{
			Canvas canvas = GetComponentInParent<Canvas>();
			// Without a parent canvas the scale is taken as 1.
			return canvas != null ? canvas.scaleFactor : 1f;
		}

		public void OnUnzoomed(BaseEditorCard card)
		{
		}
		#endregion IEditorCardContainer
	}
}
