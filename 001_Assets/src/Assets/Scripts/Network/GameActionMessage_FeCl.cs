using System;

namespace BrisaTec.Ccg
{
	/// <summary>An action played in a multiplayer game, with the game's checksums before and after it.</summary>
	[Serializable]
	public class GameActionMessage_FeCl : NetMessage
	{
		public DBID GameId;
		public int Player;
		public int Index;
		public GameAction Action;
		public uint PreChecksum;
		public uint PostChecksum;

		public GameActionMessage_FeCl()
		{
			EMessage = EMessage.GameAction;
		}
	}
}
