using System;

namespace BrisaTec.Ccg
{
	/// <summary>Links an OAuth provider to the account with the provider's code.</summary>
	[Serializable]
	public class LinkOAuthProvider_ClFe : NetMessage
	{
		public OAuthProvider OAuthProvider;
		public string Code;

		public LinkOAuthProvider_ClFe()
		{
			EMessage = EMessage.LinkOAuthProvider;
		}

		public LinkOAuthProvider_ClFe(ulong token, OAuthProvider oauthProvider, string code) : this()
		{
			Token = token;
			OAuthProvider = oauthProvider;
			Code = code;
		}
	}
}
