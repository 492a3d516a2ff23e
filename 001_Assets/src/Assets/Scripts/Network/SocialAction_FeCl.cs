using System;

namespace BrisaTec.Ccg
{
	/// <summary>An action on the player's friends list.</summary>
	[Serializable]
	public class SocialAction_FeCl : NetMessage
	{
		public SocialAction_FeCl()
		{
			EMessage = EMessage.SocialAction;
		}
	}
}
