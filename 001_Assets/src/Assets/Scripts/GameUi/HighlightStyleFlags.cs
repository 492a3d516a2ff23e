using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The highlights a board object can show at once.</summary>
	[Flags]
	public enum HighlightStyleFlags
	{
		None = 0,
		Selected = 1,
		Actionable = 2,
		Burning = 4,
		Casting = 8,
		Targetable = 16,
		Targeted = 32,
	}
}
