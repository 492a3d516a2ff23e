using UnityEngine;

namespace BrisaTec.Util
{
	/// <summary>Small geometry helpers for the UI: rects, margins and points between spaces.</summary>
	public static class Geometry
	{
		/// <summary><paramref name="margin"/> with every side multiplied by <paramref name="scale"/>.</summary>
		public static Margin Scale(Margin margin, float scale)
		{
			return margin.Scale(scale);
		}

		/// <summary>True if <paramref name="inner"/> lies wholly inside <paramref name="outer"/>.</summary>
		public static bool Contains(Rect outer, Rect inner)
		{
			return inner.xMin >= outer.xMin && inner.xMax <= outer.xMax && inner.yMin >= outer.yMin && inner.yMax <= outer.yMax;
		}

		/// <summary>
		/// The point of <paramref name="target"/> seen by <paramref name="camera"/>, moved by <paramref name="screenOffset"/>
		/// pixels, in the local space of <paramref name="parent"/> (a screen-space canvas rect).
		/// </summary>
		public static Vector2 TransformPoint(Transform target, Camera camera, Vector2 screenOffset, RectTransform parent)
		{
			Vector3 screen = camera != null ? camera.WorldToScreenPoint(target.position) : target.position;
			screen.x += screenOffset.x;
			screen.y += screenOffset.y;
			screen.z = 0f;
			Vector3 local = parent != null ? parent.InverseTransformPoint(screen) : screen;
			return new Vector2(local.x, local.y);
		}
	}
}
