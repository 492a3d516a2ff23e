using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>An arrow drawn from a source to the pointer (or a sticky target) while targeting.</summary>
	public class TargetingArrowBase : MonoBehaviour
	{
		public Color TintColor = Color.white;
		[Tooltip("When set, the arrow ends here instead of at the pointer.")]
		public Transform StickyTarget;
		/// <summary>When set, the arrow destroys itself once it has no target (its target was destroyed).</summary>
		public bool DestroyIfNullTarget;

		public Transform Source { get; private set; }
		public Transform Destination { get; private set; }
		public Vector3 EndPosition { get; private set; }
		public bool IsActive { get; private set; }

		public void Begin(Color color, Transform source, Transform destination = null)
		{
			TintColor = color;
			Source = source;
			Destination = destination;
			IsActive = true;
			gameObject.SetActive(true);
			Update();
		}

		public void End()
		{
			IsActive = false;
			Source = null;
			Destination = null;
			StickyTarget = null;
			gameObject.SetActive(false);
		}

		public void Update()
		{
			if (!IsActive || Source == null)
			{
				return;
			}
			Transform end = StickyTarget != null ? StickyTarget : Destination;
			if (DestroyIfNullTarget && end == null)
			{
				Destroy(gameObject);
				return;
			}
			EndPosition = end != null ? end.position : Input.mousePosition;
			transform.position = Source.position;
		}
	}
}
