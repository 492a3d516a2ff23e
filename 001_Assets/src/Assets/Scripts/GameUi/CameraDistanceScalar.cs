using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Keeps an object the same size on screen however far the camera stands: its scale follows the camera's distance.</summary>
	public class CameraDistanceScalar : MonoBehaviour
	{
		/// <summary>The camera; the main camera when none.</summary>
		public Camera Camera;
		/// <summary>The distance at which the object has its own scale.</summary>
		public float ReferenceDistance = 10f;

		private Vector3 baseScale;
		private bool hasBaseScale;

		/// <summary>Scales the object for where the camera now stands.</summary>
		public void UpdateCameraPosition()
		{
			Camera camera = Camera != null ? Camera : Camera.main;
			if (!XDebug.Verify(camera != null && ReferenceDistance > 0f, "CameraDistanceScalar: no camera"))
			{
				return;
			}
			if (!hasBaseScale)
			{
				baseScale = transform.localScale;
				hasBaseScale = true;
			}
			float distance = Vector3.Distance(camera.transform.position, transform.position);
			transform.localScale = baseScale * (distance / ReferenceDistance);
		}
	}
}
