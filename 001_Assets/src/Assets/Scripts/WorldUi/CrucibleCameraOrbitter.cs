using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Orbits the Crucible camera rig about its vertical axis: while tracking the pointer it turns with the pointer's
	/// horizontal moves, and once released it keeps turning, slowed down by the angular drag.
	/// </summary>
	public class CrucibleCameraOrbitter : MonoBehaviour
	{
		public float DegreesPerPixel = 0.2f;
		public float AngularDrag = 90.0f;
		public float AngularVelocityMax = 180.0f;

		public float AngularVelocity { get; private set; }

		private bool tracking;
		private float lastPointerX;

		public void TrackPointerPosition(bool track)
		{
			tracking = track;
			lastPointerX = Input.mousePosition.x;
		}

		public void Stop()
		{
			tracking = false;
			AngularVelocity = 0.0f;
		}

		private void Update()
		{
			if (tracking)
			{
				var pointerX = Input.mousePosition.x;
				var deltaYaw = (pointerX - lastPointerX) * DegreesPerPixel;
				lastPointerX = pointerX;

				if (Time.deltaTime > 0.0f)
				{
					AngularVelocity = Mathf.Clamp(deltaYaw / Time.deltaTime, -AngularVelocityMax, AngularVelocityMax);
				}
				transform.rotation *= Quaternion.Euler(0.0f, deltaYaw, 0.0f);
			}
			else if (AngularVelocity != 0.0f)
			{
				var drag = AngularDrag * Time.deltaTime;
				AngularVelocity = Mathf.Abs(AngularVelocity) <= drag ? 0.0f : AngularVelocity - drag * Mathf.Sign(AngularVelocity);
				transform.rotation *= Quaternion.Euler(0.0f, AngularVelocity * Time.deltaTime, 0.0f);
			}
		}
	}
}
