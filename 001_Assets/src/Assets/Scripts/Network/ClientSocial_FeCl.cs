using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's friends, challenges and challengers.</summary>
	[Serializable]
	public class ClientSocial_FeCl : NetMessage
	{
		public DBID AccountId;
		public Social Social;

		public ClientSocial_FeCl()
		{
			EMessage = EMessage.SocialAdd;
		}
	}
}
