namespace BrisaTec.Ccg
{
	/// <summary>
	/// Which AI plays a computer player.
	/// </summary>
	public enum AIType
	{
		Default,
	}
}
