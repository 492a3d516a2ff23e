using System;

namespace BrisaTec.Ccg
{
	/// <summary>The code to link an OAuth provider with in the browser.</summary>
	[Serializable]
	public class LinkOAuthProviderBrowserResponse_FeCl : NetMessage
	{
		public string LinkCode;

		public LinkOAuthProviderBrowserResponse_FeCl()
		{
			EMessage = EMessage.LinkOAuthProviderBrowser;
		}
	}
}
