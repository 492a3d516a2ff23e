using System;

namespace BrisaTec.Ccg
{
	/// <summary>An action on the player's friends list, done: the action and the other player.</summary>
	[Serializable]
	public class SocialAction_FeCl : NetMessage
	{
		public SocialAction Action;
		public ClientSocialRelation Other;

		public SocialAction_FeCl()
		{
			EMessage = EMessage.SocialAction;
		}
	}
}
