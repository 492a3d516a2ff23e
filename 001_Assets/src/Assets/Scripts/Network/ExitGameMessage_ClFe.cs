/*
 * Leaves the game named by GameId; unlike EnterGameMessage, its constructor also sets Token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Leaves a game.</summary>
	[Serializable]
	public class ExitGameMessage_ClFe : NetMessage
	{
		public DBID GameId;

		public ExitGameMessage_ClFe()
		{
			EMessage = EMessage.ExitGame;
		}

		public ExitGameMessage_ClFe(ulong token, DBID gameId) : this()
		{
			Token = token;
			GameId = gameId;
		}
	}
}
