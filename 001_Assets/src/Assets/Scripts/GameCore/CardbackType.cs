namespace BrisaTec.Ccg
{
	/// <summary>The two parts of a card back that a player chooses: its background (material) and its trim.</summary>
	public enum CardbackType
	{
		/// <summary>
		/// Each value names one part of the card back, chosen separately.
		/// </summary>
		Background,
		Trim,
	}
}
