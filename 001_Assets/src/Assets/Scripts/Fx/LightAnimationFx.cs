/*
 * Plays an AnimationClip on a scene object found by name, which needs a legacy Animation
 * component, and fades the clip out when the fx stops. The node's duration comes from the clip
 * length.
 */
using UnityEngine;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public class LightAnimationFx : FxNode
	{
		public string LightName = "MainLight";
		public AnimationClip AnimationClip;
		public int AnimationLayer;

		private Animation referenceAnimation;


		protected override bool OnInitializeNode()
		{
			if (this.AnimationClip != null)
			{
				// Without a clip, IntrinsicDuration keeps its inherited value.
				IntrinsicDuration = this.AnimationClip.length;
			}
			
			return true;
		}

		protected override void OnStartFx()
		{
			GameObject light = GameObject.Find(LightName);
			if (light == null)
			{
				XDebug.LogWarning("LightAnimationFx.StartFx: failed to find light named {0}", LightName);
				return;
			}

			this.referenceAnimation = light.GetComponent<Animation>();
			if (this.referenceAnimation == null)
			{
				XDebug.LogWarning("LightAnimationFx.StartFx: failed to animation component on {0}", LightName);
				return;
			}
			
			if (this.AnimationClip == null)
			{
				XDebug.LogWarning("LightAnimationFx.StartFx: AnimationClip is null");
				return;
			}

			// The clip is registered under its own name, so its state can be looked up by that
			// name here and in OnStopFx.
			this.referenceAnimation.AddClip(this.AnimationClip, this.AnimationClip.name);
			this.referenceAnimation[this.AnimationClip.name].layer = this.AnimationLayer;
			this.referenceAnimation.Play(this.AnimationClip.name);
		}
		
		protected override bool OnStopFx(bool hardStop)
		{
			if (this.referenceAnimation == null || this.AnimationClip == null)
			{
				return true;
			}
			
			var animationState = this.referenceAnimation[this.AnimationClip.name];
			// A missing, disabled or zero-weight state needs no fade, so the stop completes at
			// once.
			if (animationState == null || !animationState.enabled || animationState.weight <= 0.0f)
			{
				return true;
			}
			
			this.referenceAnimation.Blend(this.AnimationClip.name, 0, 0.01f);
			
			// Returning false defers the stop; Status becomes Stopped once the 0.01 s blend to
			// weight 0 has run.
			this.DoAfterDelay(0.01f, () => this.Status = StatusT.Stopped);
			return false;
		}
	}
}
