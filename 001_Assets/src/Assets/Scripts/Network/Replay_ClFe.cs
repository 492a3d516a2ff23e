using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the record of a game to replay.</summary>
	[Serializable]
	public class Replay_ClFe : NetMessage
	{
		public DBID GameId;

		public Replay_ClFe()
		{
			EMessage = EMessage.Replay;
		}

		public Replay_ClFe(ulong token, DBID gameId) : this()
		{
			Token = token;
			GameId = gameId;
		}
	}
}
