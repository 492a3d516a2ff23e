namespace BrisaTec.Ccg {
	using Newtonsoft.Json;

	/// <summary>
	/// The underlying type is int.
	/// </summary>
	public enum NonCurrencyAsset {
		/// <summary>
		/// Members take values 0 to 8 in order, so reordering changes them.
		/// </summary>
		Experience,
		Maat,
		RP,
		MMR,
		Portrait,
		Cardback,
		PlayerModifier,
		Card,
		Item
	}
}
