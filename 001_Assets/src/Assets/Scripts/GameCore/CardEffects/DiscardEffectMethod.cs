namespace BrisaTec.Ccg
{
	/// <summary>Who picks the cards that a discard effect takes from a hand.</summary>
	public enum DiscardEffectMethod
	{
		/// <summary>The player who discards picks.</summary>
		Discard,
		/// <summary>The cards are picked at random.</summary>
		Random,
		/// <summary>The player who discards picks (the effect names them the discardee).</summary>
		DiscardeeChooses,
		/// <summary>The player of the effect picks from the other player's hand.</summary>
		DiscarderChooses,
	}
}
