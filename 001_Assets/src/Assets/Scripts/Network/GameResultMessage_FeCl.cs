using System;

namespace BrisaTec.Ccg
{
	/// <summary>The result of a multiplayer game.</summary>
	[Serializable]
	public class GameResultMessage_FeCl : NetMessage
	{
		public GameResult GameResult;

		public GameResultMessage_FeCl()
		{
			EMessage = EMessage.GameResult;
		}
	}
}
