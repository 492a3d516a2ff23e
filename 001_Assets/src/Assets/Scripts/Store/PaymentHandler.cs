using System;
using System.Linq;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The client's real-money purchases: hands each one to the payment handler (a child BasePaymentHandler) of the
	/// provider that the server's payment config names. With no provider configured, a purchase fails.
	/// </summary>
	public class PaymentHandler : MonoBehaviour
	{
		private BasePaymentHandler current;

		/// <summary>Picks the payment handler of the provider the server takes; false if there is none for it.</summary>
		public bool HandlePaymentConfigMessage(PaymentConfig_FeCl message)
		{
			if (!XDebug.Verify(message != null))
			{
				return false;
			}
			current = GetComponentsInChildren<BasePaymentHandler>(true).FirstOrDefault(handler => handler.GetPaymentProvider() == message.PaymentProvider);
			if (current == null)
			{
				XDebug.LogWarning($"PaymentHandler: no payment handler for provider {message.PaymentProvider}");
				return false;
			}
			return true;
		}

		public void PurchaseStoreItem(GUID storeItemGuid, Action<PurchaseResult> resultHandler)
		{
			if (current == null)
			{
				resultHandler(PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
				return;
			}
			string enabledError = current.GetPaymentEnabledErrors().FirstOrDefault();
			if (enabledError != null)
			{
				resultHandler(PurchaseResult.Failed(enabledError, retryAllowed: true));
				return;
			}
			current.PurchaseStoreItem(storeItemGuid, resultHandler);
		}
	}
}
