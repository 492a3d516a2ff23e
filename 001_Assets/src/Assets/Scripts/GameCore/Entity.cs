using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Base of the board's MonoBehaviours that stand for a simulation entity.</summary>
	public abstract class Entity : MonoBehaviour
	{
		/// <summary>This object as an IEntity.</summary>
		public abstract IEntity IEntity { get; }

		/// <summary>The MonoBehaviour-level setup of an entity: ties its targetable object (if any) to it.</summary>
		public void Init()
		{
			TargetableObject targetable = GetComponent<TargetableObject>();
			if (targetable != null)
			{
				targetable.Init(IEntity);
			}
		}

		/// <summary>Plays an fx from this entity at a target (this entity when none).</summary>
		public FxRoot PlayFxFromPrefab(FxRoot fxPrefab, Entity target = null, int? intensity = null)
		{
			if (!XDebug.Verify(fxPrefab != null))
			{
				return null;
			}
			return FxRoot.PlayFromPrefab(fxPrefab, new FxParams(this, target != null ? target : this, intensity));
		}
	}
}
