namespace BrisaTec.Ccg
{
	/// <summary>
	/// The option a player picks when a card offers a choice on casting.
	/// </summary>
	public enum CastingChoice
	{
		None,
		Left,
		Right,
	}
}
