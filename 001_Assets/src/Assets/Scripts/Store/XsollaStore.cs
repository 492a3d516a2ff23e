namespace BrisaTec.Ccg {
	using UnityEngine;

	/// <summary>
	/// The underlying type is int.
	/// </summary>
	public enum PaymentStep {
		/// <summary>
		/// Numbering starts at 1, so a value of 0 matches no step.
		/// </summary>
		Initiated = 1,
		UserCancel,
		ClientError,
		ClientSuccess,
		Paid,
		Refunded,
		ServerError,
	}

	/// <summary>
	/// The underlying type is int.
	/// </summary>
	public enum PaymentRecordType {
		Purchase = 1,
		Refund,
		RedeemCode,
		CsrGrant,
	}
}
