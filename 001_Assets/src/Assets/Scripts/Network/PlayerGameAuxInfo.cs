using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player's clocks in a multiplayer game, kept by the server beside the game's state.</summary>
	[Serializable]
	public class PlayerGameAuxInfo
	{
		/// <summary>How long a disconnected player has left to come back.</summary>
		public TimeSpan DisconnectedGracePeriodRemaining;

		/// <summary>The time the player has on top of each turn's time.</summary>
		public TimeSpan EndTurnBonusTime;
	}
}
