/*
 * Runs a begin, loop and end phase and names the clip that belongs to each; it only picks clips
 * and counts time, leaving playback to whoever reads Phase and CurrentClip. BeginAnimation enters
 * Begin, or Loop when there is no begin clip. Update moves Begin to Loop and End to Idle by
 * elapsed time. Loop lasts until EndAnimation moves it to End, or to Idle when there is no end
 * clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Plays a begin clip, then loops a clip until ended, then plays an end clip, fading between them.</summary>
	public class AnimationLoopFade : MonoBehaviour
	{
		public enum PhaseT
		{
			Idle,
			Begin,
			Loop,
			End,
		}

		public AnimationClip BeginClip;
		public AnimationClip LoopClip;
		public AnimationClip EndClip;
		public float BeginFadeSeconds;
		public float LoopFadeInSeconds;
		public float LoopFadeOutSeconds;
		public float EndFadeOutSeconds;

		private float phaseTime;

		public PhaseT Phase { get; private set; }
		public AnimationClip CurrentClip { get; private set; }

		public void Initialize()
		{
			Phase = PhaseT.Idle;
			CurrentClip = null;
		}

		public void BeginAnimation()
		{
			enterPhase(BeginClip != null ? PhaseT.Begin : PhaseT.Loop);
		}

		public void EndAnimation()
		{
			// Ending from Idle does nothing.
			if (Phase != PhaseT.Idle)
			{
				enterPhase(EndClip != null ? PhaseT.End : PhaseT.Idle);
			}
		}

		private void enterPhase(PhaseT phase)
		{
			Phase = phase;
			phaseTime = 0f;
			CurrentClip = phase == PhaseT.Begin ? BeginClip : phase == PhaseT.Loop ? LoopClip : phase == PhaseT.End ? EndClip : null;
		}

		private void Update()
		{
			// Loop waits for EndAnimation and Idle has nothing to time.
			if (Phase == PhaseT.Idle || Phase == PhaseT.Loop)
			{
				return;
			}
			phaseTime += Time.deltaTime;
			float length = CurrentClip != null ? CurrentClip.length : 0f;
			// A null clip counts as zero length, so the phase moves on next frame. Begin hands
			// over early by LoopFadeInSeconds: a 2 s clip with a 0.5 s fade enters Loop at 1.5 s.
			// End runs past its clip by EndFadeOutSeconds.
			if (Phase == PhaseT.Begin && phaseTime >= length - LoopFadeInSeconds)
			{
				enterPhase(PhaseT.Loop);
			}
			else if (Phase == PhaseT.End && phaseTime >= length + EndFadeOutSeconds)
			{
				enterPhase(PhaseT.Idle);
			}
		}
	}
}
