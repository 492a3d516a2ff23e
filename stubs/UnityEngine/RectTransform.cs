// Stand-in for Unity's UnityEngine.RectTransform: a UI rectangle given by anchors, pivot, size and position.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		/// <summary>
		/// Nothing in this stub sets the anchors, so they stay at the centre and rect and
		/// SetSizeWithCurrentAnchors get no spread from the parent; Unity exposes anchorMin and
		/// anchorMax to change them.
		/// </summary>
		[SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public enum Axis
		{
			Horizontal,
			Vertical
		}

		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		// The position of the pivot from its anchors: kept here as the local position's x and y.
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 change = value - offsetMin;
				m_SizeDelta -= change;
				anchoredPosition += Vector2.Scale(change, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 change = value - offsetMax;
				m_SizeDelta += change;
				anchoredPosition += Vector2.Scale(change, m_Pivot);
			}
		}

		// The rectangle in local space: the parent's size spread by the anchors, plus sizeDelta, placed around the pivot.
		public Rect rect
		{
			get
			{
				var parentRect = parent as RectTransform;
				Vector2 size = m_SizeDelta;
				if (parentRect != null)
				{
					size += Vector2.Scale(parentRect.rect.size, m_AnchorMax - m_AnchorMin);
				}
				return new Rect(-Vector2.Scale(size, m_Pivot), size);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var parentRect = parent as RectTransform;
			int i = (int)axis;
			float spread = parentRect == null ? 0f : (i == 0 ? parentRect.rect.width * (m_AnchorMax.x - m_AnchorMin.x) : parentRect.rect.height * (m_AnchorMax.y - m_AnchorMin.y));
			if (i == 0)
			{
				m_SizeDelta.x = size - spread;
			}
			else
			{
				m_SizeDelta.y = size - spread;
			}
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++)
			{
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
			}
		}
	}
}
