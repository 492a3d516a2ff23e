namespace BrisaTec.Ccg
{
	/// <summary>How a mission's player burns cards for mana.</summary>
	public enum CardBurnStyle
	{
		Default = 0,
	}
}
