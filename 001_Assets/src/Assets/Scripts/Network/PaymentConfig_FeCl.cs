using System;

namespace BrisaTec.Ccg
{
	/// <summary>The payment providers the server takes.</summary>
	[Serializable]
	public class PaymentConfig_FeCl : NetMessage
	{
		public PaymentConfig_FeCl()
		{
			EMessage = EMessage.PaymentConfig;
		}
	}
}
