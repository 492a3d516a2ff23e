namespace BrisaTec.Api
{
	/// <summary>The PackOpening scene: the top bar names it (nameof) when it loads it or asks whether it is the current scene.</summary>
	public static class PackOpening
	{
	}
}
