using System;

namespace BrisaTec.Ccg
{
	/// <summary>Server to client: something social happened (Type) about another player (Other): a login, a follow, a challenge, ...</summary>
	[Serializable]
	public class SocialNotify_FeCl : NetMessage
	{
		public SocialNotify Type;
		public ClientSocialRelation Other;

		public SocialNotify_FeCl()
		{
			EMessage = EMessage.SocialNotify;
		}

		public SocialNotify_FeCl(ulong token, SocialNotify type, ClientSocialRelation other) : this()
		{
			Token = token;
			Type = type;
			Other = other;
		}
	}
}
