namespace BrisaTec.Ccg
{
	/// <summary>Which art texture to load: the full one, or the generated low-resolution copy.</summary>
	public enum ArtTextureQuality
	{
		Default,
		Low,
	}
}
