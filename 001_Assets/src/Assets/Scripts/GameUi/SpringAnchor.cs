/*
 * Each LateUpdate moves Target toward Anchor with a damped spring, limits how far it may trail,
 * copies Anchor's rotation, and raises OnAtRest once each time it settles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Pulls a target transform towards an anchor like a damped spring, and tells when it comes to rest.</summary>
	public class SpringAnchor : MonoBehaviour
	{
		public Transform Anchor;
		public Transform Target;
		public float SpringConstant = 100f;
		public float Damping = 10f;
		[Tooltip("Closer than this, and slow, the target is at rest.")]
		public float MinDistance = 0.001f;
		[Tooltip("The target never trails the anchor by more than this.")]
		public float MaxDistance = 1f;

		public event EventHandler OnAtRest;

		private Vector3 velocity;

		public bool AtRest { get; private set; }

		private void LateUpdate()
		{
			if (Anchor == null || Target == null)
			{
				return;
			}
			float dt = Time.deltaTime;
			Vector3 offset = Target.position - Anchor.position;
			// Velocity is updated first and the offset then moves by the new velocity. For
			// example, offset 0.1, velocity 0 and dt 0.02 give velocity -0.2 and offset 0.096.
			velocity += (-SpringConstant * offset - Damping * velocity) * dt;
			offset += velocity * dt;
			if (offset.magnitude > MaxDistance)
			{
				offset = offset.normalized * MaxDistance;
			}
			Target.position = Anchor.position + offset;
			Target.rotation = Anchor.rotation;

			bool atRest = offset.magnitude <= MinDistance && velocity.magnitude * dt <= MinDistance;
			// OnAtRest fires only on the frame the target comes to rest; any frame out of rest
			// clears AtRest, so the next settling fires it again.
			if (atRest && !AtRest)
			{
				AtRest = true;
				OnAtRest?.Invoke(this, EventArgs.Empty);
			}
			else if (!atRest)
			{
				AtRest = false;
			}
		}
	}
}
