/*
 * Keeps a static list of the enabled targetable objects, which OnEnable fills and OnDisable
 * empties. It also works out which entity each object stands for and gives the transform where
 * targeting arrows end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Makes a board object a target of the targeting controller: it knows its entity, where arrows end,
	/// and tells its owner when its target state changes.</summary>
	public class TargetableObject : MonoBehaviour
	{
		public enum TargetStateT
		{
			None,
			NotTargetable,
			Targetable,
			Targeted,
			Targeting,
			/// <summary>
			/// Untargetable is another name for NotTargetable, so the two compare equal.
			/// </summary>
			Untargetable = NotTargetable,
		}

		private static readonly List<TargetableObject> all = new List<TargetableObject>();

		[Tooltip("Where targeting arrows end; this transform when not set.")]
		public Transform destinationTransform;
		public Canvas modalSelectionCanvas;

		public Action<TargetStateT> SetTargetState;

		private IEntity entity;

		public static IEnumerable<TargetableObject> Enumerate()
		{
			// This returns a copy, so a caller may enable or disable targets while it walks the
			// result.
			return all.ToArray();
		}

		public void Init(IEntity entity)
		{
			this.entity = entity;
		}

		public IEntity TargetEntity
		{
			get
			{
				// Without Init, the IEntity of an Entity component on the same object is cached.
				// If there is none, the entity stays null and is looked up again on the next read.
				if (entity == null)
				{
					Entity owner = GetComponent<Entity>();
					entity = owner != null ? owner.IEntity : null;
				}
				return entity;
			}
		}

		public Transform DestinationTransform
		{
			get { return destinationTransform != null ? destinationTransform : transform; }
		}

		private void OnEnable()
		{
			if (!all.Contains(this))
			{
				all.Add(this);
			}
		}

		private void OnDisable()
		{
			all.Remove(this);
		}
	}
}
