namespace BrisaTec.Ccg
{
	/// <summary>
	/// Lane numbers of a side of the board. In a two-headed game the side has 13 lanes: those below PlayerLane are the
	/// primary player's, those above the secondary player's, and PlayerLane itself stands for the side's players.
	/// </summary>
	public static class LaneConstants
	{
		/// <summary>
		/// Middle of the 13 lanes, so six lanes lie on each side of it.
		/// </summary>
		public const int PlayerLane = 6;
	}
}
