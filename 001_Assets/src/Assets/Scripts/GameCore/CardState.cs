namespace BrisaTec.Ccg
{
	/// <summary>Where a card is and what it is doing.</summary>
	public enum CardState
	{
		/// <summary>
		/// The Idle values say which zone holds a card that is not in play.
		/// </summary>
		IdleInLibrary,
		IdleInHand,
		IdleInGraveyard,
		InPlay,
		CardWheel,
		PendingDestruction,
	}
}
