using System;

namespace BrisaTec.Ccg
{
	/// <summary>Timing facts of a game that the server sends with connection messages: the turn they hold for, and the
	/// pauses of the end-turn timer.</summary>
	[Serializable]
	public class GameAuxInfo
	{
		public int Turn;
		public TimeSpan DisconnectedEndTurnPauseTime;
		public TimeSpan EndTurnPauseTime;
	}
}
