// Stand-in for Unity's UnityEngine.UI ScrollRect, Scrollbar and layout components: they keep their values and raise their events; no layout is computed.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Drags and scrolls shift the content by the raw delta with no clamping, elasticity or
	/// inertia, and a drag with any button moves it, unlike Unity's ScrollRect, which pulls content
	/// back to its bounds by its movement type and drags only with the left button.
	/// </summary>
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get; set; }
		public float scrollSensitivity { get; set; } = 1f;

		private RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		// 0 at the content's start (left, bottom), 1 at its end, from where the content sits in the view.
		public Vector2 normalizedPosition
		{
			get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
			set
			{
				SetNormalized(value.x, 0);
				SetNormalized(value.y, 1);
			}
		}

		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

		private float Hidden(int axis)
		{
			if (m_Content == null)
			{
				return 0f;
			}
			Rect c = m_Content.rect, v = ViewRect.rect;
			return axis == 0 ? c.width - v.width : c.height - v.height;
		}

		private float GetNormalized(int axis)
		{
			float hidden = Hidden(axis);
			if (hidden <= 0f)
			{
				return 0f;
			}
			Vector2 pos = m_Content.anchoredPosition;
			return axis == 0 ? Mathf.Clamp01(-pos.x / hidden) : Mathf.Clamp01(1f - pos.y / hidden);
		}

		private void SetNormalized(float value, int axis)
		{
			if (m_Content == null)
			{
				return;
			}
			float hidden = Math.Max(0f, Hidden(axis));
			Vector2 pos = m_Content.anchoredPosition;
			if (axis == 0)
			{
				pos.x = -value * hidden;
			}
			else
			{
				pos.y = (1f - value) * hidden;
			}
			if (pos != m_Content.anchoredPosition)
			{
				m_Content.anchoredPosition = pos;
				// The event is raised at once here, unlike Unity, which raises onValueChanged from
				// LateUpdate after the content has moved.
				m_OnValueChanged.Invoke(normalizedPosition);
			}
		}

		public void StopMovement() { velocity = Vector2.zero; }
		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }

		public virtual void OnDrag(PointerEventData eventData)
		{
			MoveContent(eventData.delta);
		}

		public virtual void OnScroll(PointerEventData eventData)
		{
			Vector2 d = eventData.scrollDelta;
			MoveContent(new Vector2(d.x, -d.y) * scrollSensitivity);
		}

		private void MoveContent(Vector2 delta)
		{
			if (m_Content == null)
			{
				return;
			}
			m_Content.anchoredPosition += new Vector2(m_Horizontal ? delta.x : 0f, m_Vertical ? delta.y : 0f);
			m_OnValueChanged.Invoke(normalizedPosition);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
