namespace BrisaTec.Ccg
{
	/// <summary>The resolution option of the graphics settings (high definition or not).</summary>
	public enum DpiLevelT
	{
		/// <summary>
		/// Declared order sets the underlying values: Low is 0, Standard 1, High 2.
		/// </summary>
		Low,
		Standard,
		High,
	}
}
