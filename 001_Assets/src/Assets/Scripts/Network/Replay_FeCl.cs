using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>A recorded game (the game record as JSON) to replay, with the actions played since it was written.</summary>
	[Serializable]
	public class Replay_FeCl : NetMessage
	{
		public DBID GameId;
		public string GameRecord;
		public List<GameHistory.Node> AdditionalHistory;
		public bool Live;

		public Replay_FeCl()
		{
			EMessage = EMessage.Replay;
		}
	}
}
