using UnityEngine;

namespace BrisaTec.Util
{
	public static class Color32Extensions
	{
		/// <summary>The colour as rich text writes it after '#': RRGGBBAA in hex.</summary>
		public static string ToHtmlColorString(this Color32 color)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a);
		}
	}
}
