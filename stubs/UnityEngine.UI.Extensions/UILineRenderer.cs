// Stand-in for the Unity UI Extensions package's UnityEngine.UI.Extensions.UILineRenderer: a UI line through points, kept and not drawn.
namespace UnityEngine.UI.Extensions
{
	public class UILineRenderer : MaskableGraphic
	{
		public Vector2[] Points = new Vector2[0];
		public float LineThickness = 2f;
	}
}
