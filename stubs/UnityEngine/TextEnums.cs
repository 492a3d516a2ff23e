// Stand-in for Unity's text types: Font, the layout enums (TextAnchor, TextAlignment) and UIVertex.
namespace UnityEngine
{
	public class Font : Object
	{
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
	}
}
