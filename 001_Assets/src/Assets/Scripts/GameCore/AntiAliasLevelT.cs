namespace BrisaTec.Ccg
{
	/// <summary>The anti-aliasing option of the graphics settings: off, or multisampling with 2 or 4 samples.</summary>
	public enum AntiAliasLevelT
	{
		Disabled,
		MSAAx2,
		MSAAx4,
	}
}
