namespace BrisaTec.Ccg
{
	/// <summary>Whether a card may still be burnt for mana.</summary>
	public enum BurnState
	{
		Available,
		Burned,
		Unburnable,
	}
}
