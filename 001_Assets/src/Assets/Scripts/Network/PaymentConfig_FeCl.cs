using System;

namespace BrisaTec.Ccg
{
	/// <summary>The payment provider the server takes real money through.</summary>
	[Serializable]
	public class PaymentConfig_FeCl : NetMessage
	{
		public PaymentProvider PaymentProvider;

		public PaymentConfig_FeCl()
		{
			EMessage = EMessage.PaymentConfig;
		}
	}
}
