using System;

namespace BrisaTec.Ccg
{
	/// <summary>An event of a game in progress (an emote, ...).</summary>
	[Serializable]
	public class GameEventMessage : NetMessage
	{
		public DBID GameId;
		public IGameEvent GameEvent;

		public GameEventMessage()
		{
			EMessage = EMessage.GameEvent;
		}

		public GameEventMessage(ulong token, DBID gameId, IGameEvent gameEvent) : this()
		{
			Token = token;
			GameId = gameId;
			GameEvent = gameEvent;
		}
	}
}
