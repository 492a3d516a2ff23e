using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Where an fx entity's lane sits, seen from its owner: the far, middle or near lane, or a side.</summary>
	public enum FxLaneConstraintType
	{
		Left,
		Right,
		Local,
		Middle,
		Opponent,
	}
}
