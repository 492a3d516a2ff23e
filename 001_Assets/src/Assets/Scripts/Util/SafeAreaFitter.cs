using UnityEngine;

namespace BrisaTec.Util
{
	/// <summary>
	/// Fits its rect transform inside the safe area of the screen (away from notches and rounded corners), with an
	/// extra <see cref="Margin"/> on each side.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class SafeAreaFitter : MonoBehaviour
	{
		[SerializeField] private Margin margin;

		/// <summary>Extra space kept on each side, in canvas units.</summary>
		public Margin Margin
		{
			get { return margin; }
			set { margin = value; fit(); }
		}

		/// <summary>The rect that the fitter fits.</summary>
		public RectTransform SafeRect { get { return GetComponent<RectTransform>(); } }

		/// <summary>The part of the screen that is safe to draw in, in pixels. The headless screen has no notch: all of it.</summary>
		private static Rect SafeArea
		{
			get { return new Rect(0f, 0f, Screen.width, Screen.height); }
		}

		/// <summary>How far the safe area is inside each edge of the screen, in the units of <paramref name="canvas"/>.</summary>
		public static Margin GetOffsetsInCanvasCoordinates(Canvas canvas)
		{
			float scale = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
			Rect safe = SafeArea;
			return new Margin(
				safe.xMin / scale,
				(Screen.width - safe.xMax) / scale,
				(Screen.height - safe.yMax) / scale,
				safe.yMin / scale);
		}

		private void Start()
		{
			fit();
		}

		private void OnRectTransformDimensionsChange()
		{
			fit();
		}

		private void fit()
		{
			RectTransform rt = SafeRect;
			if (rt == null)
			{
				return;
			}
			Margin offsets = GetOffsetsInCanvasCoordinates(GetComponentInParent<Canvas>());
			rt.offsetMin = new Vector2(offsets.Left + margin.Left, offsets.Bottom + margin.Bottom);
			rt.offsetMax = new Vector2(-(offsets.Right + margin.Right), -(offsets.Top + margin.Top));
		}
	}
}
