using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The render layers the board puts its objects on.</summary>
	public static class Layers
	{
		public const int Default = 0;
		/// <summary>Above the darkening overlay: objects that stay lit while a modal state darkens the board.</summary>
		public const int AboveOverlay = 8;
	}
}
