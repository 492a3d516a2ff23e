namespace BrisaTec.Ccg
{
	/// <summary>
	/// Which AI plays a computer player.
	/// </summary>
	public enum AIType
	{
		Default,
		Tutorial01,
		StoryTutorial01,
		StoryTutorial02,
		StoryTutorial03,
		StoryTutorial04,
	}
}
