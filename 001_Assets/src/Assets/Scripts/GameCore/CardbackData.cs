using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A card back part (a background or a trim): its texture, tint texture and tint colours (RGBA), and how it is unlocked.</summary>
	[Serializable]
	public class CardbackData
	{
		public GUID Guid;
		public CardbackType Type;
		public string Name;
		public string File;
		public string TintFile;
		public uint TintColor0;
		public uint TintColor1;
		public uint TintColor2;
		public bool DefaultUnlocked;
		public bool Hidden;
	}
}
