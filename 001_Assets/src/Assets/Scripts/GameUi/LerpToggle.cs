using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A lerp toggle of its own kind, and the helper that switches any lerp toggle on or off.</summary>
	public class LerpToggle : LerpToggleBase
	{
		/// <summary>Turns a toggle on or off, animated or at once; does nothing when there is none.</summary>
		public static void TryEnable(LerpToggleBase toggle, bool show, bool animate)
		{
			if (toggle == null)
			{
				return;
			}
			if (animate)
			{
				toggle.IsOn = show;
			}
			else
			{
				toggle.SnapTo(show ? 1f : 0f);
			}
		}
	}
}
