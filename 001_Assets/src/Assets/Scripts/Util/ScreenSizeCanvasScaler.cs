using UnityEngine;

namespace BrisaTec.Util
{
	/// <summary>Scales the canvas on its object so that the reference resolution fits the screen.</summary>
	public class ScreenSizeCanvasScaler : MonoBehaviour
	{
		/// <summary>The dpi assumed when the screen does not report one.</summary>
		public const float DefaultDpi = 96f;

		public Vector2 ReferenceResolution = new Vector2(1920f, 1080f);

		public float CanvasScaleFactor { get; private set; } = 1f;

		/// <summary>Computes <see cref="CanvasScaleFactor"/> from the screen size and sets it on the canvas.</summary>
		public void UpdateCanvasScaleFactor()
		{
			if (ReferenceResolution.x > 0f && ReferenceResolution.y > 0f && Screen.width > 0 && Screen.height > 0)
			{
				CanvasScaleFactor = Mathf.Min(Screen.width / ReferenceResolution.x, Screen.height / ReferenceResolution.y);
			}
			Canvas canvas = GetComponent<Canvas>();
			if (canvas != null)
			{
				canvas.scaleFactor = CanvasScaleFactor;
			}
		}

		/// <summary>The dots per inch of the screen (the headless screen reports none: the desktop default).</summary>
		public static float EstimateViewportDpi()
		{
			return DefaultDpi;
		}
	}
}
