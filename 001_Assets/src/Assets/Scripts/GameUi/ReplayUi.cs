/*
 * Show stores the WithSloMoJump choice and activates this object; Hide deactivates it at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The replay controls shown over a finished game.</summary>
	public class ReplayUi : MonoBehaviour
	{
		/// <summary>
		/// Holds the value from the last Show; Hide does not reset it.
		/// </summary>
		public bool WithSloMoJump { get; private set; }

		public void Show(bool withSloMoJump)
		{
			WithSloMoJump = withSloMoJump;
			gameObject.SetActive(true);
		}

		public void Hide(bool animate = true)
		{
			gameObject.SetActive(false);
		}
	}
}
