using System;

namespace BrisaTec.Ccg
{
	/// <summary>Tells the server the client has loaded the game and entered it.</summary>
	[Serializable]
	public class EnterGameMessage : NetMessage
	{
		public DBID GameId;

		public EnterGameMessage()
		{
			EMessage = EMessage.EnterGame;
		}

		public EnterGameMessage(DBID gameId) : this()
		{
			GameId = gameId;
		}
	}
}
