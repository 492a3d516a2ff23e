using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// How many times the player has been shown each hint (saved with the player's data), so that hints stop showing.
	/// Counts stop at MaxCount.
	/// </summary>
	[Serializable]
	public class SHints
	{
		public const int MaxCount = byte.MaxValue;

		public Dictionary<Hint, int> Counts = new Dictionary<Hint, int>();

		public int Get( Hint hint )
		{
			int count;
			return Counts != null && Counts.TryGetValue( hint, out count ) ? count : 0;
		}

		/// <summary>Counts one more showing of the hint; false when its count is already at MaxCount.</summary>
		public bool Add( Hint hint, out int value )
		{
			if ( Counts == null )
			{
				Counts = new Dictionary<Hint, int>();
			}
			value = Get( hint );
			if ( value >= MaxCount )
			{
				return false;
			}
			Counts[hint] = ++value;
			return true;
		}

		public void Clear()
		{
			Counts?.Clear();
		}
	}
}
