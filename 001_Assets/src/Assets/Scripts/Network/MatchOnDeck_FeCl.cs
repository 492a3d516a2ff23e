/*
 * Tells the client a match was found in a match session, under EMessage.MatchOnDeck, the same kind
 * the client's MatchOnDeck_ClFe uses to accept or decline.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A match was found: the players have ExpirationPeriod milliseconds to accept it.</summary>
	[Serializable]
	public class MatchOnDeck_FeCl : NetMessage
	{
		public DBID MatchSessionId;
		public DBID GameId;
		public MatchType MatchType;
		public int PlayerTotal;
		/// <summary>
		/// In milliseconds: a value of 30000 gives the players 30 seconds to answer.
		/// </summary>
		public long ExpirationPeriod;
		public bool AllowAutoReady;

		public MatchOnDeck_FeCl()
		{
			EMessage = EMessage.MatchOnDeck;
		}

		public MatchOnDeck_FeCl(ulong token, DBID matchSessionId, DBID gameId, MatchType matchType, int playerTotal, long expirationPeriod, bool allowAutoReady) : this()
		{
			Token = token;
			MatchSessionId = matchSessionId;
			GameId = gameId;
			MatchType = matchType;
			PlayerTotal = playerTotal;
			ExpirationPeriod = expirationPeriod;
			AllowAutoReady = allowAutoReady;
		}
	}
}
