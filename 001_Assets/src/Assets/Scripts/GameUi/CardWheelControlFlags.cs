using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Why a card wheel closes, and which of its buttons it shows.</summary>
	[Flags]
	public enum CardWheelControlFlags
	{
		None = 0,
		Ok = 1,
		Cancel = 2,
		HardClose = 4,
		Custom0 = 8,
		Custom1 = 16,
		Custom2 = 32,
	}
}
