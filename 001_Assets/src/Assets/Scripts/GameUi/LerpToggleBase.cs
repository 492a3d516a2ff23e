using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaTec
{
	/// <summary>
	/// A two-state (off 0, on 1) transition that moves over frames: ConversionProportion goes toward its target at the
	/// speed of one whole transition per TransitionSec, each step shown through UpdateAffected (which the derived
	/// toggles override: fade, move, resize, ...). When it reaches the target, OnLerpComplete is raised with the toggle as sender.
	/// </summary>
	public class LerpToggleBase : MonoBehaviour
	{
		/// <summary>Seconds of a whole transition from off to on.</summary>
		public float TransitionSec = 0.25f;

		public event EventHandler<LerpCompleteArgs> OnLerpComplete;

		[SerializeField]
		protected float conversionProportion;
		[SerializeField]
		private float target;
		private bool lerping;
		private readonly List<EventHandler<LerpCompleteArgs>> onceHandlers = new List<EventHandler<LerpCompleteArgs>>();

		/// <summary>Where the transition stands (0 off .. 1 on); setting it jumps there.</summary>
		public float ConversionProportion
		{
			get { return conversionProportion; }
			set { SnapTo(value); }
		}

		/// <summary>Where the transition is going.</summary>
		public float TargetConversion
		{
			get { return target; }
		}

		/// <summary>Whether the toggle is (going) on; setting it starts the transition there.</summary>
		public bool IsOn
		{
			get { return target > 0.5f; }
			set { LerpTo(value ? 1f : 0f); }
		}

		public bool IsLerpComplete
		{
			get { return conversionProportion == target; }
		}

		/// <summary>Starts the transition toward the value.</summary>
		public void LerpTo(float value)
		{
			target = Mathf.Clamp01(value);
			lerping = conversionProportion != target;
		}

		/// <summary>Jumps to the value, with no transition and no completion.</summary>
		public void SnapTo(float value)
		{
			target = Mathf.Clamp01(value);
			conversionProportion = target;
			lerping = false;
			UpdateAffected();
		}

		/// <summary>Jumps to the target and completes.</summary>
		public void Snap()
		{
			conversionProportion = target;
			UpdateAffected();
			complete();
		}

		/// <summary>Turns the toggle on or off and calls the handler once when it gets there (at once if it is there).</summary>
		public void SetIsOnWithComplete(bool isOn, EventHandler<LerpCompleteArgs> handler)
		{
			if (handler != null)
			{
				onceHandlers.Add(handler);
			}
			IsOn = isOn;
			if (!lerping)
			{
				complete();
			}
		}

		/// <summary>Adds the handler to OnLerpComplete, and calls it now if the toggle is not moving.</summary>
		public void AddOnCompleteHandlerAndCallIfComplete(EventHandler<LerpCompleteArgs> handler)
		{
			OnLerpComplete += handler;
			if (IsLerpComplete && handler != null)
			{
				handler(this, new LerpCompleteArgs(IsOn));
			}
		}

		/// <summary>Removes every completion handler.</summary>
		public void ClearOnLerpComplete()
		{
			OnLerpComplete = null;
			onceHandlers.Clear();
		}

		/// <summary>Shows the transition at conversionProportion (0 off .. 1 on).</summary>
		protected virtual void UpdateAffected()
		{
		}

		protected virtual void Update()
		{
			if (!lerping)
			{
				return;
			}
			float step = TransitionSec > 0f ? Time.deltaTime / TransitionSec : 1f;
			conversionProportion = conversionProportion < target ? Mathf.Min(conversionProportion + step, target) : Mathf.Max(conversionProportion - step, target);
			UpdateAffected();
			if (conversionProportion == target)
			{
				complete();
			}
		}

		private void complete()
		{
			lerping = false;
			var args = new LerpCompleteArgs(IsOn);
			var once = onceHandlers.ToArray();
			onceHandlers.Clear();
			foreach (var handler in once)
			{
				handler(this, args);
			}
			if (OnLerpComplete != null)
			{
				OnLerpComplete(this, args);
			}
		}
	}
}
