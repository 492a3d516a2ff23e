using System;

namespace BrisaTec.Ccg
{
	/// <summary>Server to client: something social happened (Type) about another player (Other): a login, a follow, a challenge, ...</summary>
	[Serializable]
	public class SocialNotify_FeCl : NetMessage
	{
		public SocialNotify Type;
		public ClientSocialRelation Other;

		private SocialNotify_FeCl()
		{
		}

		public SocialNotify_FeCl(ulong token, SocialNotify type, ClientSocialRelation other) : base(EMessage.SocialNotify, token)
		{
			Type = type;
			Other = other;
		}
	}
}
