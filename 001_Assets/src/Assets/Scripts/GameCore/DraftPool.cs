namespace BrisaTec.Ccg
{
	/// <summary>The pools a draft picks its card options from.</summary>
	public enum DraftPool
	{
		/// <summary>
		/// Declared order sets the underlying values, from Common at 0 to MobPower at 6.
		/// </summary>
		Common,
		Uncommon,
		Rare,
		Path,
		Power,
		MobPath,
		MobPower,
	}
}
