namespace BrisaTec.Ccg
{
	/// <summary>The anisotropic filtering option of the graphics settings: off, as each texture asks, or on for all.</summary>
	public enum AnisoLevelT
	{
		Disabled,
		PerTexture,
		ForceOn,
	}
}
