namespace BrisaTec.Ccg
{
	/// <summary>
	/// How the AI treats an ability when it weighs a move.
	/// </summary>
	public enum AiStyle
	{
		Default,
		NoOccupy,
	}
}
