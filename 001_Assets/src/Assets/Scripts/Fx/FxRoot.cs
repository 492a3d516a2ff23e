using System;
using BrisaTec;
using UnityEngine;


namespace BrisaTec.Ccg
{
	/// <summary>
	/// FxRoot is the master control class for a hierarchy that represents a staged visual effect.
	/// Typically you will want to make separate prefabs for every inhouse effect and use them
	/// to make FxRoot instances in the game.
	///
	/// Children of FxRoot are the other sub effects that make up the whole staged effect.
	/// Each stage must itself be derived from the FxRoot class. They can be joined together
	/// in a chain, put in parallel or a complicated tree structure.
	/// </summary>
	[DisallowMultipleComponent]
	public class FxRoot : FxGroup
	{
		#region Begin static animator param hashes

		private static int AnimParamHashIntensity = Animator.StringToHash("Intensity");
		private static int AnimParamHashSourceLeftLane = Animator.StringToHash("SourceLeftLane");
		private static int AnimParamHashSourceRightLane  = Animator.StringToHash("SourceRightLane");
		private static int AnimParamHashTargetLeftLane = Animator.StringToHash("TargetLeftLane");
		private static int AnimParamHashTargetRightLane = Animator.StringToHash("TargetRightLane");

		#endregion End static animator param hashes

		[NonSerialized]
		public FxParams FxParams; // set in Initialize - each container can mutate for its children

		[Tooltip("The contact time specifies when game state changes are applied, e.g. when target creature's health is reduced.")]
		public ContactTimePointT ContactTimePoint;

		[Tooltip("The release time specifies when subsequent effects can start.")]
		public ReleaseTimePointT ReleaseTimePoint;

		[Tooltip("The name of an object to reparent this fx to upon start. You can use / to specify a path.")]
		public string ReparentTarget;

		[Tooltip("Only set this when a programmer tells you to - uses original targets of an effect instead of redirected targets")]
		public bool UseOriginalTargets;

		[Tooltip("Parameters to be injected into every animator within this object or it's descendents.")]
		public AnimatorParameterInjectionsType AnimatorParameterInjections;

		[Serializable]
		public class AnimatorParameterInjectionsType
		{
			[Tooltip("Inject (int)Intensity = FxParams.Intensity")]
			public bool Intensity;

			[Tooltip("Inject (bool) SourceLeftLane = FxParams.Source is leftmost lane")]
			public bool SourceLeftLane;

			[Tooltip("Inject (bool) SourceRightLane = FxParams.Source is rightmost lane")]
			public bool SourceRightLane;

			[Tooltip("Inject (bool) TargetLeftLane = FxParams.Target is leftmost lane")]
			public bool TargetLeftLane;

			[Tooltip("Inject (bool) TargetRightLane = FxParams.Target is rightmost lane")]
			public bool TargetRightLane;
		}

		/// <summary>
		/// The "contact" time is when the effects delivered by the fx need to occur.
		/// E.g. if the fx is firing bullets, then contact occurs when the bullet hits the target.
		/// Or if the fx is casting a spell, then contact occurs when the spell takes effect.
		/// The FxRoot expresses the contact time directly as the number of seconds since the fx was launched.
		/// It can be calculated from the other fields depending on the ContactTimeType value.
		/// Example: contactTime = timeLaunched + 1.2.
		/// </summary>
		public float ContactTime { get; set; }

		/// <summary>
		/// The "release" time is when the next fx is allowed to start,
		/// e.g. to prevent previous fx from inappropriately overlapping with the next one.
		/// The FxRoot expresses the release time directly as the number of seconds since the fx was launched.
		/// It can be calculated from the other fields depending on the ReleaseTimeType value.
		/// Example: releaseTime = contactTime + 0.2.
		/// </summary>
		public float ReleaseTime { get; set; }
			
		/// <summary>
		/// The game time when this fx began operation.
		/// Zero if this fx has not yet begun operation.
		/// </summary>
		public float StartGameTime { get; private set; }

		/// <summary>
		/// The number of seconds that have elapsed since this fx began operation,
		/// or zero if this fx has not yet begun operation.
		/// </summary>
		public float FxTime {
			get {
				return IsRunning && StartGameTime != 0 ? Time.time - StartGameTime : 0;
			}
		}
		
		[Tooltip("Choose whether to block the source entity during the fx presentation sequence. Setting this to false can allow fx on the source to overlap with other fx on the source.")]
		public bool BlockSourceEntity = true;

		[Tooltip("Skips playing the fx if the effect has the following results.")]
		[SkipActivationOnResult]
		public ActivationResultType SkipActivationOnResult = ActivationResultType.DefaultFailed;

		protected override void OnStartFx()
		{
			StartGameTime = Time.time;

			base.OnStartFx();

			if ( !String.IsNullOrEmpty(ReparentTarget) )
			{
				GameObject newParent = GameObject.Find(ReparentTarget);
				if ( newParent == null )
				{
					XDebug.LogWarning("Could not find new parent {0} for fx {1}.", ReparentTarget, name);
				}
				else
				{
					gameObject.transform.SetParent(newParent.transform, false);
				}
			}

			InjectAnimatorParams(gameObject);
		}

		public void InjectAnimatorParams(GameObject parentObject)
		{
			Animator[] animators = null;

			if ( AnimatorParameterInjections.Intensity && FxParams.Intensity.HasValue )
			{
				injectAnimatorParameter(parentObject, ref animators, AnimParamHashIntensity, FxParams.Intensity.Value);
			}

			if (AnimatorParameterInjections.SourceLeftLane)
			{
				bool sourceLeftLane  = FxParams.Source.GetLaneConstraintType() == FxLaneConstraintType.Left;
				injectAnimatorParameter(parentObject, ref animators, AnimParamHashSourceLeftLane, sourceLeftLane);
			}
			if (AnimatorParameterInjections.SourceRightLane)
			{
				bool sourceRightLane = FxParams.Source.GetLaneConstraintType() == FxLaneConstraintType.Right;
				injectAnimatorParameter(parentObject, ref animators, AnimParamHashSourceRightLane, sourceRightLane);
			}
			if (AnimatorParameterInjections.TargetLeftLane)
			{
				bool targetLeftLane  = FxParams.Target.GetLaneConstraintType() == FxLaneConstraintType.Left;
				injectAnimatorParameter(parentObject, ref animators, AnimParamHashTargetLeftLane, targetLeftLane);
			}
			if (AnimatorParameterInjections.TargetRightLane)
			{
				bool targetRightLane = FxParams.Target.GetLaneConstraintType() == FxLaneConstraintType.Right;
				injectAnimatorParameter(parentObject, ref animators, AnimParamHashTargetRightLane, targetRightLane);
			}
		}

		private void injectAnimatorParameter(GameObject parentObject, ref Animator[] animators, int animaParamHash, object value)
		{
			if (animators == null)
				animators = parentObject.GetComponentsInChildren<Animator>() ?? new Animator[0];

			foreach (var anim in animators)
			{
				if (anim?.parameters == null)
					continue;

				for (int i = 0; i < anim.parameters.Length; i++)
				{
					if (anim.parameters[i].nameHash == animaParamHash)
					{
						if (value is bool)
						{
							XDebug.Verify(anim.parameters[i].type == AnimatorControllerParameterType.Bool, "Animator parameter needs to be bool type in fx {0}", name);
							anim.SetBool(animaParamHash, (bool)value);
							break;
						}
						else if (value is int)
						{
							XDebug.Verify(anim.parameters[i].type == AnimatorControllerParameterType.Int, "Animator parameter needs to be int type in fx {0}", name);
							anim.SetInteger(animaParamHash, (int)value);
							break;
						}
						else if (value is float)
						{
							XDebug.Verify(anim.parameters[i].type == AnimatorControllerParameterType.Float, "Animator parameter needs to be float type in fx {0}", name);
							anim.SetFloat(animaParamHash, (float)value);
							break;
						}
						else
						{
							break;
						}
					}
				}
			}
		}

		public static FxRoot PlayFromResource(string name, FxParams fxParams)
		{
			FxRoot newFx = CreateFromResource(name);
			if ( newFx )
			{
				newFx.StartFx(fxParams);
			}

			return newFx;
		}

		public static FxRoot PlayFromPrefab(FxRoot fxPrefab, FxParams fxParams, Transform parent = null)
		{
			FxRoot newFx = CreateFromPrefab(fxPrefab, parent);
			if( newFx )
			{
				newFx.StartFx(fxParams);
			}
			
			return newFx;
		}
		
		public static FxRoot CreateFromResource(string name)
		{
			FxRoot fxPrefab = GetPrefabOrWarn(name);
			if ( fxPrefab != null )
			{
				return CreateFromPrefab(fxPrefab);
			}

			return null;
		}

		public static FxRoot GetPrefab(string name)
		{
			if(!XDebug.VerifyWarn (!string.IsNullOrEmpty (name)))
				return null;

			return AssetBundleLoader.Instance.Load<GameObject>(GetPrefabPath(name))?.GetComponent<FxRoot>();
		}
		
		public static FxRoot GetPrefabOrWarn(string name)
		{
			FxRoot result = GetPrefab(name);
			if(result == null)
				XDebug.LogWarning ("Could not load fx resource " + GetPrefabPath (name));
			return result;
		}

		static string GetPrefabPath(string name)
		{
			string path = "FxPrefabs/" + name;
			return path;
		}

		public static FxRoot CreateFromPrefab(FxRoot fxPrefab, Transform parent = null)
		{
			if ( !XDebug.VerifyWarn(fxPrefab != null) )
			{
				return null;
			}

			FxRoot newFx = Instantiate(fxPrefab, parent);
			if(newFx == null)
				XDebug.LogWarning ("Failed to create fxRoot from prefab: {0}", fxPrefab.name);

			return newFx;
		}

		protected override bool OnInitialize(FxRoot fxRoot)
		{
			if ( !base.OnInitialize(fxRoot) )
			{
				XDebug.LogWarning("Failed to initialize base");
				return false;
			}

			// must assign BeginTime after Initialized
			BeginTime = 0f;

			return this.resolveContactTime() && this.resolveReleaseTime();
		}


		private bool resolveContactTime()
		{
			if (ContactTimePoint.TimePointType == ContactTimePointT.Type.SelfBeginTime)
			{
				this.ContactTime = ContactTimePoint.TimeDelta;
				return true;
			}
			else if (ContactTimePoint.TimePointType == ContactTimePointT.Type.SelfEndTime)
			{
				if (this.IsInfinite)
				{
					XDebug.LogWarning("Invalid configuration for fx {0}. Contact time is infinite.", name);
					return false;
				}

				this.ContactTime = this.Duration + ContactTimePoint.TimeDelta;
				return true;
			}
			else
			{
				if (ContactTimePoint.ReferenceFx == null)
				{
					XDebug.LogWarning("Invalid configuration for fx {0}. Contact time refers to null fx.", name);
					return false;
				}
				else if (ContactTimePoint.ReferenceFx.Status != StatusT.Initialized)
				{
					XDebug.LogWarning("Invalid configuration for fx {0}. Contact time refers to uninitialized fx.", name);
					return false;
				}
				//
				// If we made it here, then ReferenceFx is valid and initialized.
				//
				else if (ContactTimePoint.TimePointType == ContactTimePointT.Type.ReferenceFxBeginTime)
				{
					this.ContactTime = ContactTimePoint.ReferenceFx.BeginTime + ContactTimePoint.TimeDelta;
					return true;
				}
				else if (ContactTimePoint.TimePointType == ContactTimePointT.Type.ReferenceFxEndTime)
				{
					if (ContactTimePoint.ReferenceFx.IsInfinite)
					{
						XDebug.LogWarning("Invalid configuration for fx {0}. Contact time is infinite.", name);
						return false;
					}

					this.ContactTime = ContactTimePoint.ReferenceFx.EndTime + ContactTimePoint.TimeDelta;
					return true;
				}
				else
				{
					// We should never get here (all enum cases handled before current if)
					return false;
				}
			}
		}

		private bool resolveReleaseTime()
		{
			if (ReleaseTimePoint.TimePointType == ReleaseTimePointT.Type.ContactTime)
			{
				this.ReleaseTime = this.ContactTime + ReleaseTimePoint.TimeDelta;
				return true;
			}
			else if (ReleaseTimePoint.TimePointType == ReleaseTimePointT.Type.SelfBeginTime)
			{
				this.ReleaseTime = ReleaseTimePoint.TimeDelta;
				return true;
			}
			else if (ReleaseTimePoint.TimePointType == ReleaseTimePointT.Type.SelfEndTime)
			{
				if (this.IsInfinite)
				{
					XDebug.LogWarning("Invalid configuration for fx {0}. Release time is infinite.", name);
					return false;
				}

				this.ReleaseTime = this.Duration + ReleaseTimePoint.TimeDelta;
				return true;
			}
			else
			{
				if (ReleaseTimePoint.ReferenceFx == null)
				{
					XDebug.LogWarning("Invalid configuration for fx {0}. Release time refers to null fx.", name);
					return false;
				}
				else if (ReleaseTimePoint.ReferenceFx.Status != StatusT.Initialized)
				{
					XDebug.LogWarning("Invalid configuration for fx {0}. Release time refers to uninitialized fx.", name);
					return false;
				}
				//
				// If we made it here, then ReferenceFx is valid and initialized.
				//
				else if (ReleaseTimePoint.TimePointType == ReleaseTimePointT.Type.ReferenceFxBeginTime)
				{
					this.ReleaseTime = ReleaseTimePoint.ReferenceFx.BeginTime + ReleaseTimePoint.TimeDelta;
					return true;
				}
				else if (ReleaseTimePoint.TimePointType == ReleaseTimePointT.Type.ReferenceFxEndTime)
				{
					if (ReleaseTimePoint.ReferenceFx.IsInfinite)
					{
						XDebug.LogWarning("Invalid configuration for fx {0}. Release time is infinite.", name);
						return false;
					}

					this.ReleaseTime = ReleaseTimePoint.ReferenceFx.EndTime + ReleaseTimePoint.TimeDelta;
					return true;
				}
				else
				{
					// We should never get here (all enum cases handled before current if)
					return false;
				}
			}
		}


		[Serializable]
		public struct ContactTimePointT
		{
			public enum Type
			{
				SelfEndTime,
				SelfBeginTime,
				ReferenceFxBeginTime,
				ReferenceFxEndTime
			}

			public Type TimePointType;
			public float TimeDelta;
			public FxBase ReferenceFx;
		}

		[Serializable]
		public struct ReleaseTimePointT
		{
			public enum Type
			{
				ContactTime,
				SelfBeginTime,
				SelfEndTime,
				ReferenceFxBeginTime,
				ReferenceFxEndTime
			}

			public Type TimePointType;
			public float TimeDelta;
			public FxBase ReferenceFx;
		}
	}


	public class SkipActivationOnResultAttribute : PropertyAttribute { }
}
