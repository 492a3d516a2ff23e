using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Draws the border line of a touchable area; subclasses say which line renderer draws it.</summary>
	public abstract class TouchableBorderLineRenderer : MonoBehaviour
	{
		public abstract Color Color { get; set; }
		public abstract float LineThickness { get; set; }
		public abstract List<Vector2> Points { get; set; }
	}
}
