/*
 * Counts a decision time down by each frame's delta time; the stored callback doubles as the
 * running flag, so SetTimer starts the count and CancelTimer stops it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Counts down a decision time and calls back when it runs out.</summary>
	public class GameTimer : MonoBehaviour
	{
		private Action onElapsed;

		public float TimeLeft { get; private set; }
		public bool IsRunning { get { return onElapsed != null; } }

		public void SetTimer(float seconds, Action onElapsed)
		{
			TimeLeft = seconds;
			this.onElapsed = onElapsed;
		}

		public void CancelTimer()
		{
			onElapsed = null;
			TimeLeft = 0f;
		}

		private void Update()
		{
			if (onElapsed == null)
			{
				return;
			}
			TimeLeft -= Time.deltaTime;
			if (TimeLeft <= 0f)
			{
				// Cleared before the call, so the callback can start a new timer without it being
				// cancelled.
				Action action = onElapsed;
				CancelTimer();
				action();
			}
		}
	}
}
