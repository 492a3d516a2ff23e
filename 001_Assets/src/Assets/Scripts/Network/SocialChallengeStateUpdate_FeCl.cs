using System;

namespace BrisaTec.Ccg
{
	/// <summary>A change to a challenge between friends.</summary>
	[Serializable]
	public class SocialChallengeStateUpdate_FeCl : NetMessage
	{
		public SocialChallengeStateUpdate_FeCl()
		{
			EMessage = EMessage.SocialChallengeUpdate;
		}
	}
}
