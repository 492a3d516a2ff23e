using UnityEngine;

namespace BrisaTec.Util
{
	public static class CameraExtensions
	{
		/// <summary>
		/// The point that the camera sees where it sees position, on the plane distance in front of the camera
		/// (along its view direction).
		/// </summary>
		public static Vector3 ProjectToCameraPlane(this Camera camera, Vector3 position, float distance)
		{
			Vector3 origin = camera.transform.position;
			Vector3 forward = camera.transform.forward;
			Vector3 ray = position - origin;
			float depth = Vector3.Dot(ray, forward);
			if (Mathf.Approximately(depth, 0f))
			{
				return origin + forward * distance;
			}
			return origin + ray * (distance / depth);
		}
	}
}
