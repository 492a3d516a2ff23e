// Stand-in for Unity's UnityEngine.RectTransformUtility: screen points to and from UI rectangles, through the camera or, without one, straight on the screen.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

		// Where the ray under the screen point meets the rectangle's plane, in the rectangle's local space.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin = rect.position;
			Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, origin.z - 1f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
			var plane = new Plane(rect.rotation * -Vector3.forward, origin);
			float enter;
			if (!plane.Raycast(ray, out enter))
			{
				return false;
			}
			localPoint = rect.InverseTransformPoint(ray.GetPoint(enter));
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 localPoint;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out localPoint) && rect.rect.Contains(localPoint);
		}
	}
}
