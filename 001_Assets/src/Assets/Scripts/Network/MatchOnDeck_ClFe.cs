/*
 * Answers a found match for GameId, where Ready true accepts and false declines; it shares
 * EMessage.MatchOnDeck with the server's MatchOnDeck_FeCl.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Accepts or declines a match found.</summary>
	[Serializable]
	public class MatchOnDeck_ClFe : NetMessage
	{
		public DBID GameId;
		public bool Ready;

		public MatchOnDeck_ClFe()
		{
			EMessage = EMessage.MatchOnDeck;
		}

		public MatchOnDeck_ClFe(DBID gameId, bool ready) : this()
		{
			GameId = gameId;
			Ready = ready;
		}
	}
}
