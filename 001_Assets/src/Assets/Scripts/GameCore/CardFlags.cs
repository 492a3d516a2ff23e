using System;

namespace BrisaTec.Ccg
{
	/// <summary>Marks on a card in play or in a library.</summary>
	[Flags]
	public enum CardFlags
	{
		/// <summary>
		/// Without Generated, a card came from the deck rather than from an effect.
		/// </summary>
		None = 0,
		/// <summary>Made during the game (by an effect), not from the deck.</summary>
		Generated = 1 << 0,
	}
}
