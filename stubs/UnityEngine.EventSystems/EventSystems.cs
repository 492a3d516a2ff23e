// Stand-in for Unity's UnityEngine.EventSystems: pointer event data, the handler interfaces, UIBehaviour and the EventSystem.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Pointer data here only holds the values set on it, and nothing sends events to the handler
	/// interfaces, unlike Unity, whose EventSystem drives them through its input modules.
	/// </summary>
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}

		public bool used { get; private set; }
		public void Use() { used = true; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public float distance { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Camera pressEventCamera { get; set; }
		public Vector2 delta { get; set; }
		public int pointerId { get; set; }
		public int clickCount { get; set; }
		public bool dragging { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerEnter { get; set; }
		public Vector2 scrollDelta { get; set; }
	}

	// Base of the UI components: Unity calls its messages through the derived classes' overrides.
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
	}

	// Headless: no pointer has been seen, so there is no last pointer data.
	public abstract class PointerInputModule : BaseInputModule
	{
		protected PointerEventData GetLastPointerEventData(int id)
		{
			return null;
		}
	}

	// Headless: no pointer, so nothing is ever under it; the selected object is kept.
	public class EventSystem : UIBehaviour
	{
		private static EventSystem currentSystem;

		public static EventSystem current
		{
			get { return currentSystem != null ? currentSystem : null; }
			set { currentSystem = value; }
		}

		public GameObject currentSelectedGameObject { get; private set; }
		public int pixelDragThreshold { get; set; } = 10;
		public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }

		/// <summary>
		/// Only the first system enabled becomes current and nothing clears it, unlike Unity, which
		/// drops a system from its list when it is disabled.
		/// </summary>
		protected override void OnEnable()
		{
			if (currentSystem == null)
			{
				currentSystem = this;
			}
		}

		/// <summary>
		/// Only stores the object, unlike Unity, which also sends deselect and select events to the
		/// old and new objects.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}
	}
}
