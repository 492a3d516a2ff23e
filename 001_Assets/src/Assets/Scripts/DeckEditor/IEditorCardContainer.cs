using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Owner of editor cards (collection, deck, relic views, card slugs): the cards forward their pointer and drag
	/// events to it, and it keeps the selection and scrolling.
	/// </summary>
	public interface IEditorCardContainer
	{
		BaseEditorCard SelectedCard { get; }
		BaseEditorCard LastSelectedCard { get; }
		bool IsDraggingCard { get; }
		ParticleSystem NewCardVfx { get; }

		void Select(BaseEditorCard card);

		void OnPointerEnter(PointerEventData eventData, BaseEditorCard card);
		void OnPointerExit(PointerEventData eventData, BaseEditorCard card);
		void OnPointerDown(PointerEventData eventData, BaseEditorCard card);
		void OnPointerUp(PointerEventData eventData, BaseEditorCard card);
		void OnPointerClick(PointerEventData eventData, BaseEditorCard card);
		void OnInitializePotentialDrag(PointerEventData eventData, BaseEditorCard card);
		void OnBeginDrag(PointerEventData eventData, BaseEditorCard card);
		void OnDrag(PointerEventData eventData, BaseEditorCard card);
		void OnEndDrag(PointerEventData eventData, BaseEditorCard card);

		bool IsFullyInView(BaseEditorCard card);
		void ScrollToTarget(BaseEditorCard card, bool instant = false);
		void SetLastSelectedCard(BaseEditorCard card);
		BaseEditorCard GetPrevCard(BaseEditorCard card, bool row, bool wrap);
		BaseEditorCard GetNextCard(BaseEditorCard card, bool row, bool wrap);
		float GetCanvasScaleFactor();
		void OnUnzoomed(BaseEditorCard card);
	}
}
