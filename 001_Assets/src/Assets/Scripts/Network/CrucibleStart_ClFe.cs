using System;

namespace BrisaTec.Ccg
{
	/// <summary>Starts a Crucible run with a deck.</summary>
	[Serializable]
	public class CrucibleStart_ClFe : NetMessage
	{
		public DBID DeckId;

		public CrucibleStart_ClFe()
		{
			EMessage = EMessage.CrucibleStart;
		}

		public CrucibleStart_ClFe(ulong token, DBID deckId) : this()
		{
			Token = token;
			DeckId = deckId;
		}
	}
}
