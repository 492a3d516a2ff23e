using System;

namespace BrisaTec.Ccg
{
	[Flags]
	public enum DeckFlags
	{
		None = 0,
		/// <summary>The deck follows the deck building rules.</summary>
		StandardLegal = 1 << 0,
		/// <summary>The deck holds cards its owner does not own.</summary>
		Phantom = 1 << 1,
		Featured = 1 << 2,
		/// <summary>Not yet checked.</summary>
		Pending = 1 << 3,
		Gauntlet = 1 << 4,
		Arena = 1 << 5,
	}
}
