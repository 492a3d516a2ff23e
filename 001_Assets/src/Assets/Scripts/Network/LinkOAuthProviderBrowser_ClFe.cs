using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for a code to link an OAuth provider to the account from the browser.</summary>
	[Serializable]
	public class LinkOAuthProviderBrowser_ClFe : NetMessage
	{
		public LinkOAuthProviderBrowser_ClFe()
		{
			EMessage = EMessage.LinkOAuthProviderBrowser;
		}

		public LinkOAuthProviderBrowser_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}
