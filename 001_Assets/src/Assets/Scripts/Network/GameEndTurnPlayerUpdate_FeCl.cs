using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player's clock at the end of a turn.</summary>
	[Serializable]
	public class GameEndTurnPlayerUpdate_FeCl : NetMessage
	{
		public DBID GameId;
		public int Player;
		public PlayerGameAuxInfo PlayerGameAuxInfo;

		public GameEndTurnPlayerUpdate_FeCl()
		{
			EMessage = EMessage.GameEndTurnPlayerUpdate;
		}
	}
}
