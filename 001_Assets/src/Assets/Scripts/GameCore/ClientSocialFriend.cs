using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player the local player follows or is followed by: portrait, social flags (favorite, blocked), when last online
	/// (DateTime.MaxValue while online) and the game they are in (GameId, MatchType).
	/// </summary>
	[Serializable]
	public class ClientSocialFriend : ClientSocialRelation
	{
		public GUID Pic;
		public SocialFlags Flags;
		public DateTime LastOnline;
		public DBID GameId;
		public MatchType MatchType;

		public bool IsFavorite
		{
			get { return (Flags & SocialFlags.Favorite) != 0; }
		}
	}
}
