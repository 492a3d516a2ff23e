using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>One icon that a creature's cycling icon shows in turn: its animation names and its place in the cycle.</summary>
	public interface ICyclingIconData
	{
		string AnimationNameBase { get; }
		ulong SortOrder { get; }
	}
}
