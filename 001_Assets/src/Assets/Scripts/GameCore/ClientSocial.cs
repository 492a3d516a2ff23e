using System;

namespace BrisaTec.Ccg
{
	/// <summary>The default filter and order of the player lists of the social panels (friends, followers, finding players).</summary>
	public static class ClientSocial
	{
		/// <summary>A name passes when it holds the filter text (any case); an empty filter passes every name.</summary>
		public static bool DefaultNameFilter(string name, string filterText)
		{
			if (string.IsNullOrEmpty(filterText))
			{
				return true;
			}
			return name != null && name.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>Favorites first, then those online most recently, then by name.</summary>
		public static int DefaultSortFriend(ClientSocialFriend a, ClientSocialFriend b)
		{
			if (a.IsFavorite != b.IsFavorite)
			{
				return a.IsFavorite ? -1 : 1;
			}
			int online = b.LastOnline.CompareTo(a.LastOnline);
			if (online != 0)
			{
				return online;
			}
			return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
