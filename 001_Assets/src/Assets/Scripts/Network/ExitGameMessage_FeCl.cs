using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player left the game.</summary>
	[Serializable]
	public class ExitGameMessage_FeCl : NetMessage
	{
		public DBID AccountId;

		public ExitGameMessage_FeCl()
		{
			EMessage = EMessage.ExitGame;
		}
	}
}
