using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Makes input feel the same on every screen and device: press timings, drag threshold and scroll speed scaled by
	/// the screen's density, and which pointer buttons count as the context (alternate) click.
	/// </summary>
	public static class InputNormalizer
	{
		/// <summary>Two presses closer than this are a double press.</summary>
		public const float DoublePressTimeSensitivity = 0.3f;

		/// <summary>A press held this long is a long press (a touch's right click).</summary>
		public const float LongPressSeconds = 0.5f;

		// Points are 1/72 inch; a screen that does not tell its density is taken as a desktop one.
		private const float PointsPerInch = 72f;
		private const float DefaultDpi = 96f;
		private const float DragThresholdPoints = 6f;
		private const float ScrollSensitivityPoints = 20f;

		private static float Dpi
		{
			get { return Screen.dpi > 0f ? Screen.dpi : DefaultDpi; }
		}

		public static float PointsToPixels(float points)
		{
			return points * Dpi / PointsPerInch;
		}

		/// <summary>Sets the event system's drag threshold for this screen's density.</summary>
		public static void Normalize()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.pixelDragThreshold = Mathf.Max(1, Mathf.RoundToInt(PointsToPixels(DragThresholdPoints)));
			}
		}

		/// <summary>Sets the scroll view's wheel speed for this screen's density, times scale.</summary>
		public static void Normalize(ScrollRect scrollRect, float scale)
		{
			if (XDebug.Verify(scrollRect != null))
			{
				scrollRect.scrollSensitivity = PointsToPixels(ScrollSensitivityPoints) * scale;
			}
		}

		/// <summary>The click opens a context menu: the right button.</summary>
		public static bool IsContextButtonClicked(PointerEventData eventData)
		{
			return eventData != null && eventData.button == PointerEventData.InputButton.Right;
		}

		/// <summary>The click is an alternate one: the right button, or the middle one too if orMiddle.</summary>
		public static bool IsAltMouseButtonClicked(PointerEventData eventData, bool orMiddle = false)
		{
			return eventData != null && (eventData.button == PointerEventData.InputButton.Right ||
				(orMiddle && eventData.button == PointerEventData.InputButton.Middle));
		}
	}
}
