using System;

namespace BrisaTec.Util
{
	/// <summary>The extent of a TypogenicText's text, in its local units, from its character size.</summary>
	public static class TypogenicExt
	{
		// A glyph's advance, as a part of the character size (the average of a proportional font).
		private const float AdvancePerSize = 0.5f;

		/// <summary>The width of the longest line and the height of all lines.</summary>
		public static void ComputeTypogenicTextSize(this TypogenicText text, out float width, out float height)
		{
			string[] lines = (text.Text ?? string.Empty).Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				longest = Math.Max(longest, line.TrimEnd('\r').Length);
			}
			width = longest * text.Size * AdvancePerSize;
			height = lines.Length * text.Size;
		}

		public static void ComputeTypogenicTextHeight(this TypogenicText text, out float height)
		{
			float width;
			ComputeTypogenicTextSize(text, out width, out height);
		}
	}
}
