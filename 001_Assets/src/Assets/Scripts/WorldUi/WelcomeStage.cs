namespace BrisaTec.Ccg
{
	/// <summary>The pages of the welcome panel, in the order it shows them.</summary>
	public enum WelcomeStage
	{
		Init,
		EarlyAccess,
		Begin,
		Hearth,
		Magic,
		End,
		Close,
	}
}
