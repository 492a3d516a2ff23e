/*
 * Refund reasons with fixed codes: 0 to 12 are contiguous, and PaymentSystemRefund is set apart at
 * 100.
 */
namespace BrisaTec.Ccg {
	using UnityEngine;

	public enum RefundReason
	{
		None = 0,
		PublisherRefund = 1,
		Chargeback = 2,
		IntegrationError = 3,
		Fraud = 4,
		TestPayment = 5,
		ExpiredInvoice = 6,
		PaymentSystemRefused = 7,
		PaymentSystemCanceled = 8,
		UserInitiatedRefund = 9,
		GameInitiatedRefund = 10,
		AccountReportedFraud = 11,
		FriendlyFraud = 12,
		
		PaymentSystemRefund = 100,
	}
}
