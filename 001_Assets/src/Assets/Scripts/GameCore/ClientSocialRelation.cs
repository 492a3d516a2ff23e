using System;

namespace BrisaTec.Ccg
{
	/// <summary>Another player as the client's social data knows them: account id and name.</summary>
	[Serializable]
	public class ClientSocialRelation
	{
		/// <summary>
		/// Account id of the other player, paired with their Name.
		/// </summary>
		public DBID AccountId;
		public string Name;
	}
}
