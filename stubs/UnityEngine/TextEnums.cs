// Stand-in for Unity's text types: Font, the layout enums (TextAnchor, TextAlignment), UIVertex, and the text generator and its settings.
using System.Collections.Generic;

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

	public struct TextGenerationSettings
	{
		public float scaleFactor;
	}

	// Headless layout: each character a quad half the font size wide, lines 1.2 font sizes apart, from the rect's top left, scaled to pixels.
	public class TextGenerator
	{
		private readonly List<UIVertex> vertices = new List<UIVertex>();

		internal TextGenerator(string text, Rect rect, int fontSize, float scaleFactor)
		{
			float w = fontSize * 0.5f, x = rect.xMin, y = rect.yMax;
			foreach (char c in text)
			{
				float right = c == '\n' ? x : x + w, bottom = c == '\n' ? y : y - fontSize;
				foreach (Vector3 p in new[] { new Vector3(x, y), new Vector3(right, y), new Vector3(right, bottom), new Vector3(x, bottom) })
				{
					vertices.Add(new UIVertex { position = p * scaleFactor });
				}
				if (c == '\n')
				{
					x = rect.xMin;
					y -= fontSize * 1.2f;
				}
				else
				{
					x = right;
				}
			}
		}

		public IList<UIVertex> verts { get { return vertices; } }
	}
}
