namespace BrisaTec.Ccg {
	/// <summary>
	/// The underlying type is int.
	/// </summary>
	public enum LootTableResult {
		/// <summary>
		/// Values are explicit, so reordering members does not change them.
		/// </summary>
		Success = 0,
		NotUnique = 1,
		InternalError = 2,
	}
}
