/*
 * Logs in with an OAuth provider, sending the provider's user id, its code and the client's
 * platform string under EMessage.LoginWithOAuth. No constructor sets Token, so it stays 0.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Logs in with an OAuth provider's code.</summary>
	[Serializable]
	public class LoginWithOAuth_ClFe : NetMessage
	{
		public OAuthProvider OAuthProvider;
		public string OAuthUserId;
		public string Code;
		public string Platform;

		public LoginWithOAuth_ClFe()
		{
			EMessage = EMessage.LoginWithOAuth;
		}

		public LoginWithOAuth_ClFe(OAuthProvider oauthProvider, string oauthUserId, string code, string platform) : this()
		{
			OAuthProvider = oauthProvider;
			OAuthUserId = oauthUserId;
			Code = code;
			Platform = platform;
		}
	}
}
