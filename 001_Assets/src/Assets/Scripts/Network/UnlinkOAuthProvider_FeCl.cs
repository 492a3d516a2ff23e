using System;

namespace BrisaTec.Ccg
{
	/// <summary>An OAuth provider unlinked from the account.</summary>
	[Serializable]
	public class UnlinkOAuthProvider_FeCl : NetMessage
	{
		public OAuthProvider OAuthProvider;

		public UnlinkOAuthProvider_FeCl()
		{
			EMessage = EMessage.UnlinkOAuthProvider;
		}
	}
}
