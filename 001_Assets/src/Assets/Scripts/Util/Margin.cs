using System;

namespace BrisaTec.Util
{
	/// <summary>Space kept free on each side of a rectangle (borders of a grid, safe-area offsets).</summary>
	[Serializable]
	public struct Margin
	{
		public float Left;
		public float Right;
		public float Top;
		public float Bottom;

		public Margin(float left, float right, float top, float bottom)
		{
			Left = left;
			Right = right;
			Top = top;
			Bottom = bottom;
		}

		/// <summary>This margin with every side multiplied by <paramref name="scale"/>.</summary>
		public Margin Scale(float scale)
		{
			return new Margin(Left * scale, Right * scale, Top * scale, Bottom * scale);
		}
	}
}
