using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>An invisible graphic that catches pointer events; can be shown for debugging.</summary>
	public class TouchableGraphic : UnityEngine.UI.Graphic
	{
		public bool Visible { get; private set; }

		public void SetVisible(bool visible)
		{
			Visible = visible;
			Color c = color;
			c.a = visible ? 1f : 0f;
			color = c;
		}
	}
}
