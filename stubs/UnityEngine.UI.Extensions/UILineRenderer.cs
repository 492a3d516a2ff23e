// Stand-in for the Unity UI Extensions package's UnityEngine.UI.Extensions.UILineRenderer: a UI line through points, kept and not drawn.
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		public List<Vector2> Points = new List<Vector2>();
		public float LineThickness = 2f;
	}
}
