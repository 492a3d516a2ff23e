using System;

namespace BrisaTec.Ccg
{
	/// <summary>An OAuth provider linked from the browser.</summary>
	[Serializable]
	public class LinkOAuthProviderBrowserLinked_FeCl : NetMessage
	{
		public OAuthProvider OAuthProvider;

		public LinkOAuthProviderBrowserLinked_FeCl()
		{
			EMessage = EMessage.LinkOAuthProviderBrowserLinked;
		}
	}
}
