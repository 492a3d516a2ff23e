using UnityEngine;

namespace BrisaTec.Util
{
	/// <summary>Colour helpers.</summary>
	public static class XColor
	{
		/// <summary>The colour of a packed 0xRRGGBBAA value (as colours are stored in the game data).</summary>
		public static Color FromRgba(uint rgba)
		{
			return new Color(
				((rgba >> 24) & 0xFF) / 255f,
				((rgba >> 16) & 0xFF) / 255f,
				((rgba >> 8) & 0xFF) / 255f,
				(rgba & 0xFF) / 255f);
		}
	}
}
