/*
 * Lets the user spin the crucible ground by dragging, or hands the drag to the camera orbitter
 * when CameraOrbits is set. While dragging, each frame projects the pointer onto the y=0 plane. It
 * then rotates the object by the signed angle between the last and current hit points around the
 * world origin, scaled down near the centre, and records the angular velocity. After release the
 * spin slows linearly by AngularDrag per second, is clamped to AngularVelocityMax, and stops at
 * zero. A pointer press halts any spin.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
    public class CrucibleGround : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public CrucibleCameraOrbitter CrucibleCameraOrbitter;
        public bool  CameraOrbits;
        public float AngularDrag;

        [Tooltip("Minimum angular velocity when releasing. Otherwise, stop")]
        public float AngularVelocityReleaseMin;

        public float AngularVelocityMax;
        public float NoPointerTrackDistanceMin;
        public float NoPointerTrackDistanceMax;

        public float AngularVelocity { get; set; } = 0.0f;

        private bool dragging;
        private Vector3 lastPointerIntercept;

        private void Update()
        {
            if (dragging)
            {
                var pointerIntercept = GetPointerIntercept();
                var oldAtan2Y = Mathf.Atan2(lastPointerIntercept.z, lastPointerIntercept.x);
                // Vector3.Angle is unsigned, so the direction comes from the difference of the two
                // atan2 headings. Example: last (1,0,0), current (0,0,1) gives headings 0° and
                // 90°, sign +1, and deltaYaw -90.
                var sign = Mathf.Sign(Mathf.DeltaAngle(oldAtan2Y * Mathf.Rad2Deg, Mathf.Atan2(pointerIntercept.z, pointerIntercept.x) * Mathf.Rad2Deg));
                var deltaYaw = -Vector3.Angle(lastPointerIntercept, pointerIntercept) * sign;

                // Fraction of the rotation to apply, from the pointer's distance to the origin;
                // Lerp clamps it to 0..1. Example: Min 2, Max 10 and distance 7 give 0.5, so the
                // turn is halved; a distance of 2 or less gives no turn.
                var targetYaw = (pointerIntercept.magnitude - NoPointerTrackDistanceMin) / NoPointerTrackDistanceMax;
                deltaYaw = Mathf.Lerp(0.0f, deltaYaw, targetYaw);

                AngularVelocity = deltaYaw / Time.deltaTime;
                transform.rotation *= Quaternion.Euler(0.0f, deltaYaw, 0.0f);
                lastPointerIntercept = pointerIntercept;

                // A drag slower than this at release leaves no spin behind.
                if (Mathf.Abs(AngularVelocity) < AngularVelocityReleaseMin)
                {
                    AngularVelocity = 0.0f;
                }
            }
            else if (AngularVelocity != 0.0f)
            {
                // Example: AngularDrag 90 and deltaTime 0.02 give 1.8 per frame, so 100 becomes
                // 98.2, and any speed within ±1.8 snaps to zero.
                var dragVelocity = AngularDrag * Time.deltaTime;
                if (AngularVelocity < dragVelocity && AngularVelocity > -dragVelocity)
                {
                    AngularVelocity = 0.0f;
                }
                else
                {
                    AngularVelocity -= dragVelocity * Mathf.Sign(AngularVelocity);
                }

                // The cap only applies in this coasting branch, not to the drag-measured velocity.
                AngularVelocity = Mathf.Clamp(AngularVelocity, -AngularVelocityMax, AngularVelocityMax);
                transform.Rotate(0.0f, AngularVelocity * Time.deltaTime, 0.0f);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (CameraOrbits)
            {
                CrucibleCameraOrbitter.TrackPointerPosition(true);
            }
            else
            {
                dragging = true;
                // Seeds the start point so the first Update measures from where the drag began.
                lastPointerIntercept = GetPointerIntercept();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (CameraOrbits)
            {
                CrucibleCameraOrbitter.TrackPointerPosition(false);
            }
            else
            {
                dragging = false;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (CameraOrbits)
            {
                CrucibleCameraOrbitter.Stop();
            }
            else
            {
                // A press stops the coasting spin immediately.
                AngularVelocity = 0.0f;
            }
        }

        private Vector3 GetPointerIntercept()
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            var horizontalPlane = new Plane(Vector3.up, 0.0f);
            if (horizontalPlane.Raycast(ray, out var distance))
            {
                return ray.GetPoint(distance);
            }

            // Used when the ray never meets the plane, such as when it is parallel to it or points
            // away from it.
            return Vector3.zero;
        }
    }
}
