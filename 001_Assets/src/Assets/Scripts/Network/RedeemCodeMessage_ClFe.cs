/*
 * Sends a code to redeem under a token, so the RedeemCode answer can find its waiting callback.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Redeems a code.</summary>
	[Serializable]
	public class RedeemCodeMessage_ClFe : NetMessage
	{
		public string Code;

		public RedeemCodeMessage_ClFe()
		{
			EMessage = EMessage.RedeemCode;
		}

		public RedeemCodeMessage_ClFe(ulong token, string code) : this()
		{
			Token = token;
			Code = code;
		}
	}
}
