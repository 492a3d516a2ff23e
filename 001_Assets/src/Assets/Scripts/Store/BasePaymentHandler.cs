using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Buys store items with real money through one payment provider (Steam, the test form, ...).</summary>
	public abstract class BasePaymentHandler : MonoBehaviour
	{
		public abstract PaymentProvider GetPaymentProvider();

		/// <summary>Why payments cannot be made now (string table keys); none when they can.</summary>
		public abstract IEnumerable<string> GetPaymentEnabledErrors();

		public abstract bool IsPurchaseInProgress();

		/// <summary>Starts buying the item; resultHandler gets how it ended.</summary>
		public abstract void PurchaseStoreItem(GUID storeItemGuid, Action<PurchaseResult> resultHandler);

		public abstract void AbortPurchase(string reason);
	}
}
