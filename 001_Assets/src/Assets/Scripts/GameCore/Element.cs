namespace BrisaTec.Ccg
{
	/// <summary>The elements of the story's mana, as indexes of a player's mana (Blood is the red mana).</summary>
	public enum Element
	{
		Blood = ManaType.Red,
	}
}
