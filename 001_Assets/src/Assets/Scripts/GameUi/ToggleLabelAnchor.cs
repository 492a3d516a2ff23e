/*
 * Keeps a label's RectTransform inset from one side by the width of a neighbouring anchor element
 * plus padding, recomputing in Start and on every Update, including in edit mode.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
	[ExecuteInEditMode]
	public class ToggleLabelAnchor : MonoBehaviour
	{
		public enum LabelAnchor
		{
			Left,
			Right
		}

		public RectTransform AnchorTransform;
		public LabelAnchor Anchor = LabelAnchor.Right;
		public float Padding;

		private RectTransform rectTransform;

		void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		private void updateAnchor()
		{
			if (Anchor == LabelAnchor.Right)
			{
				float leftPadding = 0;
				if (AnchorTransform != null)
				{
					// For example, an anchor width of 20 and Padding of 5 move the left edge in by
					// 25; with no anchor, the label spans the full width.
					leftPadding = AnchorTransform.sizeDelta.x + Padding;
				}

				rectTransform.offsetMin = new Vector2(leftPadding, rectTransform.offsetMin.y);
				rectTransform.offsetMax = new Vector2(0, rectTransform.offsetMax.y);
			}
			else
			{
				float rightPadding = 0;
				if (AnchorTransform != null)
				{
					rightPadding = AnchorTransform.sizeDelta.x + Padding;
				}

				rectTransform.offsetMin = new Vector2(0, rectTransform.offsetMin.y);
				// offsetMax counts inward insets as negative, so the right inset is negated.
				rectTransform.offsetMax = new Vector2(-rightPadding, rectTransform.offsetMax.y);
			}
		}

		public void Start()
		{
			updateAnchor();
		}

		public void Update()
		{
			updateAnchor();
		}
	}
}
