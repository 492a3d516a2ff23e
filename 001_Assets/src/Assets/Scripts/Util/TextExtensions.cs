using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	public static class TextExtensions
	{
		/// <summary>The size the value takes in the text's font: as wide as it is, up to maxExtents.x (wrapping onto more lines), as tall as its lines.</summary>
		public static Vector3 GetTextExtents(this Text text, string value, Vector2 maxExtents)
		{
			string shown = text.text;
			text.text = value;
			float width = text.preferredWidth;
			float height = text.preferredHeight;
			text.text = shown;
			if (maxExtents.x > 0f && width > maxExtents.x)
			{
				height *= Mathf.Ceil(width / maxExtents.x);
				width = maxExtents.x;
			}
			return new Vector3(width, height);
		}
	}
}
