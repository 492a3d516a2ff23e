namespace BrisaTec.Api
{
	/// <summary>The CardCollection scene: the top bar names it (nameof) when it loads it or asks whether it is the current scene.</summary>
	public static class CardCollection
	{
	}
}
