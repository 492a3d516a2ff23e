/*
 * Sends the two-factor code as an int, so a code typed as 012345 arrives as 12345.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The two-factor code of a login.</summary>
	[Serializable]
	public class LoginWithTwoFactorMessage : NetMessage
	{
		public int Code;

		public LoginWithTwoFactorMessage()
		{
			EMessage = EMessage.LoginWithTwoFactor;
		}

		public LoginWithTwoFactorMessage(int code) : this()
		{
			Code = code;
		}
	}
}
