using System;

namespace BrisaTec.Ccg
{
	/// <summary>Looks for players whose name holds the filter (any case), on line ones only when asked.</summary>
	[Serializable]
	public class SocialFindPlayer_ClFe : NetMessage
	{
		public string Filter;
		public int MaxResults;
		public bool OnlineOnly;

		public SocialFindPlayer_ClFe()
		{
			EMessage = EMessage.SocialFindPlayer;
		}

		public SocialFindPlayer_ClFe(ulong token, string filter, int maxResults, bool onlineOnly) : this()
		{
			Token = token;
			Filter = filter;
			MaxResults = maxResults;
			OnlineOnly = onlineOnly;
		}
	}
}
