namespace BrisaTec.Ccg {
	using Newtonsoft.Json;

	/// <summary>
	/// The underlying type is int.
	/// </summary>
	public enum PaymentProvider {
		/// <summary>
		/// None takes 0 implicitly; the rest keep explicit values when reordered.
		/// </summary>
		None,
		Test = 1,
		Xsolla = 2,
		Steam = 3,
		Google = 4,
		Apple = 5,
		UnityIapFake = 6,
	}
}
