/*
 * Slides a panel's anchored position toward a target so that it lands exactly when the chosen time
 * runs out. Position reads and writes and the OnMoveBegin and OnMoveEnd callbacks all go through
 * the XPanel on the same object. MoveTo either snaps when the target is already close, or records
 * the target and end time and enables the component. Update then advances the position each frame,
 * and when time is up it snaps to the target and stops.
 */
using UnityEngine;

namespace BrisaTec.Util
{
    public class XPanelMove : MonoBehaviour
    {
        public Vector2  TargetPosition { get; set; }

        // If other panel components doesn't work as in AnchoredPosition, just warn with error message without exception.
        public Vector2 AnchoredPosition
        {
            get
            {
                XPanel panel = GetComponent<XPanel>();
                if(XDebug.Verify(panel != null))
                {
                    return panel.AnchoredPosition;
                }
                return Vector2.zero;
            }
            set
            {
                XPanel panel = GetComponent<XPanel>();
                if (XDebug.Verify(panel != null))
                {
                    panel.AnchoredPosition = value;
                }
            }
        }

        /// <summary>
        /// A value of 0 means no move is running.
        /// </summary>
        private float endTime = 0f;

        public void Update()
        {
            if (Time.time < endTime)
            {
                Vector2 move = TargetPosition - AnchoredPosition;
                // Uses the same linear scheme as XPanelFade: it covers dt divided by the time left
                // before this frame of the remaining offset.
                float factor = XMath.Clamp(Time.deltaTime / (endTime - Time.time + Time.deltaTime), 0f, 1f);
				AnchoredPosition += move * factor;
            }
            else
            {
				AnchoredPosition = TargetPosition;
                StopMovement();
            }
        }

        public void StopMovement()
        {
            // The guard makes OnMoveEnd fire once per move and turns idle calls into no-ops.
            if (endTime != 0f)
            {
                endTime = 0f;
                this.enabled = false;
                XPanel panel = GetComponent<XPanel>();
                if (panel != null)
                {
                    panel.OnMoveEnd();
                }
            }
        }

        private bool setTargetPosition(Vector2 target)
        {
            // A target closer than about 0.32 units (squared distance under 0.1) is snapped to
            // immediately, with OnMoveBegin and OnMoveEnd called back to back.
            if((target - AnchoredPosition).sqrMagnitude < 0.1f)
            {
                XPanel panel = GetComponent<XPanel>();
                if (panel != null)
                {
                    panel.OnMoveBegin();
                }
                AnchoredPosition = target;
                TargetPosition = AnchoredPosition;
                if (panel != null)
                {
                    panel.OnMoveEnd();
                }
                return true;
            }
            else
            {
                TargetPosition = target;
                return false;
            }
        }

        private void moveBegin(float animationTime)
        {
            endTime = Time.time + animationTime;
            this.enabled = true;
            XPanel panel = GetComponent<XPanel>();
            if (panel != null)
            {
                panel.OnMoveBegin();
            }
        }

        public bool MoveTo(Vector2 target, Vector2 expectedOrigin, float animationTime)		//animationTime parameter is for  testing
        {
            if (setTargetPosition(target))
            {
                return true;
            }
            // The time is scaled by the remaining distance over the expected distance, so starting
            // partway along the path shortens the move.
            float distNew = (target - expectedOrigin).magnitude;
            float distOld = (target - AnchoredPosition).magnitude;
            
            if(!XMath.Approximately(distNew, distOld))
            {
                animationTime *= distOld / distNew;
            }
            moveBegin(animationTime);
            return false;
        }

        public bool MoveTo(Vector2 target, float velocity)
        {
            // A velocity of 0.01 or less fails the check and is treated as finished, without
            // starting a move.
            if (setTargetPosition(target) || !XDebug.Verify (velocity > 0.01f))
			{
				return true;
			}
			float animationTime = (target - AnchoredPosition).magnitude / velocity;
			moveBegin(animationTime);
			return false;
        }
    }
}
