/*
 * Moves this object each frame from a resolved origin toward a resolved destination, bending the
 * straight path with an optional speed curve, a parabolic arc and a twisting offset.
 * Initialization derives the run time from the distance and Speed and measures the speed curve's
 * time span. Start records the clock and places the object at once, then LateUpdate repositions it
 * while running. Both endpoints are resolved again on every update, so the path follows a source
 * or target that moves.
 */
using System;

using UnityEngine;

using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public class LinearMovementFx : FxNode
	{
		public FxPosition OriginPosition = new FxPosition(FxPosition.Type.FxSource);
		public FxPosition DestinationPosition = new FxPosition(FxPosition.Type.FxTarget);

		[Tooltip("This value sets the speed of movement in a straight line from the source to the destination, not considering any ancillary movement from the arc curve. This is really just used to compute the total time the linear movement will take.")]
		public float Speed = 1.0f;
		[Tooltip("This curve sets the relative position along the straight line from source to destination. So, where the curve is below 0, it will be lagging behind linear and where the curve is above 0, it will be ahead of linear. The beginning and ending of the curve should usually be at 0. Note that the time scale on this curve will be automatically rescaled to match the length of the linear movement.")]
		public AnimationCurve SpeedCurve;

		[Tooltip("Set arc height > 0 to cause movement in a parabolic arc rather than a straight line.")]
		public float ArcHeight;
		[Tooltip("Sets the angular speed (in degrees / second) of the twist.")]
		public float TwistRate;
		[Tooltip("Sets the maximum position offset from the plane arc when twist is used.")]
		public float TwistOffset;
		[Tooltip("Change the transform rotation so the forward vector points in the direction of movement.")]
		public bool PointInDirectionOfMovement;

		private float startTime;
		private float speedCurveTime;
		

		protected override bool OnInitializeNode()
		{
			if ( this.IsInfinite )
			{
				XDebug.LogWarning("LinearMovementFx cannot have infinite duration.");
				return false;
			}

			Vector3 origin;
			Vector3 destination;
			this.computeEndPoints(out origin, out destination);
			// Run time is distance over speed, e.g. 6 units at Speed 2 gives 3 seconds.
			IntrinsicDuration = Vector3.Distance(origin, destination) / this.Speed;

			// Stays zero when the curve has fewer than two keys, which turns the curve off in
			// updatePosition.
			speedCurveTime = 0f;
			// If an invalid speed curve is given, fall back on an empty curve instead.
			if ((SpeedCurve != null) && (SpeedCurve.length > 1))
				speedCurveTime = (SpeedCurve[SpeedCurve.length - 1].time - SpeedCurve[0].time);

			return true;
		}


		protected override void OnStartFx()
		{
			startTime = Time.time;
			// Placing the object now means its first rendered frame is already on the path.
			this.updatePosition();
		}


		protected override bool OnStopFx(bool hardStop)
		{
			return true;
		}


		/// <summary>
		/// LateUpdate runs after the frame's Update calls, so the resolved endpoints reflect this
		/// frame's movement.
		/// </summary>
		public void LateUpdate()
		{
			if ( this.IsRunning )
			{
				this.updatePosition();
			}
		}


		private void computeEndPoints(out Vector3 origin, out Vector3 destination)
		{
			Vector3 ignore0, ignore1;
			this.OriginPosition.Resolve(this.FxRoot, out origin, out ignore0, out ignore1);
			this.DestinationPosition.Resolve(this.FxRoot, out destination, out ignore0, out ignore1);
		}


		private void updatePosition()
		{
			Vector3 origin;
			Vector3 destination;
			this.computeEndPoints(out origin, out destination);

			float elapsedTime = Time.time - startTime;
			// Clamped, so once the run time has passed the object holds at the destination, e.g.
			// 1.5 s into 3 s gives 0.5.
			float normalizedTime = elapsedTime / this.Duration;
			normalizedTime = Mathf.Clamp01(normalizedTime);

			Vector3 direction = (destination - origin).normalized;
			Quaternion newLocalRotation = Quaternion.identity;

			Vector3 localPos = this.transform.position;
			Vector3 newPos = this.transform.position; 

			float speedTime = normalizedTime;
			if ((SpeedCurve != null) && (speedCurveTime > 0))
				speedTime += SpeedCurve.Evaluate(normalizedTime * speedCurveTime);

			newPos = Vector3.LerpUnclamped(origin, destination, speedTime);
			
			if (this.ArcHeight > 0)
			{
				float yDistance = destination.y - origin.y;
				float scaledArcHeight = (this.ArcHeight + Mathf.Max(0, yDistance));
				float arcVal = 2 * Mathf.Sqrt(scaledArcHeight * scaledArcHeight - scaledArcHeight * yDistance);
				float leftSide = 2 * scaledArcHeight + arcVal;
				float quadraticEquationRight = yDistance - leftSide;

				float diffTime = quadraticEquationRight * (speedTime * speedTime) + leftSide * speedTime;
				
				newPos.y = origin.y + diffTime;
				
				// The parabola's slope tilts direction so the twist offset below follows the arc.
				float arcSlope = (2 * quadraticEquationRight * speedTime) + leftSide;
				direction.y += arcSlope;
			}

			if ( this.TwistRate > 0 )
			{
				float angle = elapsedTime * this.TwistRate;
				Quaternion angularRotation = Quaternion.Euler(0, 0, angle); // Apply a rotation about the forward vector of the fx.
				newLocalRotation *= angularRotation;

				// At speedTime 0.5 the factor is 4 × 0.25 = 1, giving the full TwistOffset, which
				// falls to zero at both ends.
				float radius = TwistOffset * 4 * speedTime * (1 - speedTime); // quadratic with roots at 0 and 1 scaled so the max magnitude is equal to the variable by design.

				Vector3 offsetDirection = angularRotation * Vector3.up;
				offsetDirection = Quaternion.FromToRotation(Vector3.forward, direction) * offsetDirection; // Apply the orientation of the linear motion to the offset direction.
				newPos += offsetDirection * radius;
			}

			if ( this.PointInDirectionOfMovement )
			{
				// Faces from the previous position toward the new one, applied after the twist
				// roll.
				newLocalRotation *= Quaternion.LookRotation(newPos - localPos);
			}

			this.transform.SetPositionAndRotation(newPos,newLocalRotation);
		}
	}
}
