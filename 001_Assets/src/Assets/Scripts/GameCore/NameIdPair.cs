using System;

namespace BrisaTec.Ccg
{
	/// <summary>A player found or chosen: account id and name.</summary>
	[Serializable]
	public class NameIdPair
	{
		public DBID AccountId;
		public string Name;

		public NameIdPair()
		{
		}

		public NameIdPair(DBID accountId, string name)
		{
			AccountId = accountId;
			Name = name;
		}
	}
}
