namespace BrisaTec.Ccg
{
	/// <summary>
	/// The kinds of decisions the AI goes through in a turn, in order; None when it is done.
	/// </summary>
	public enum AIDecisionType
	{
		None,
		Burn,
		Play,
		Act,
	}
}
