/*
 * Defines how deck editor card slugs and their container work together: the container gets each
 * drag phase along with the slug it concerns, can be given a focus slug and reports whether a drag
 * is running, while a slug exposes its object, flags, state and click handling.
 */
namespace BrisaTec.Ccg {
	using UnityEngine;
	using UnityEngine.EventSystems;

	public interface ISlugContainer {
		void OnInitializePotentialDrag(PointerEventData eventData, BaseCardSlug slug);
		void OnBeginDrag(PointerEventData eventData, BaseCardSlug slug);
		void OnDrag(PointerEventData eventData, BaseCardSlug slug);
		void OnEndDrag(PointerEventData eventData, BaseCardSlug slug);
		void SetFocusSlug(BaseCardSlug slug);
		bool IsDragging { get; }
	}

	public interface ISlug {
		GameObject GameObject { get; }
		Transform Transform { get; }
		bool Selected { get; set; }
		bool Invalid { get; set; }
		void OnPointerClick(PointerEventData eventData);
		SlugState State { get; set; }

	}

	public enum SlugState {
		Disabled,
		Normal,
		Highlighted,
		Selected
	}

	public enum PointerEventType {
		Enter,
		Exit,
		Down,
		Up,
		Click,
		InitializePotentialDrag,
		BeginDrag,
		Drag,
		EndDrag
	}
}
