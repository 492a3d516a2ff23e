namespace BrisaTec.Ccg
{
	/// <summary>
	/// What the player profile panel is opened with: whose profile (Id, and the profile when it is already known), the
	/// page and scroll position to show, and whether the panel's history of visited profiles starts again.
	/// </summary>
	public class ShowPlayerProfileParams
	{
		public DBID Id;
		public bool ClearHistory;
		public string Page;
		public float ScrollPos;
		public PlayerProfileData Profile;

		public ShowPlayerProfileParams(DBID id, bool clearHistory, string page, float scrollPos, PlayerProfileData profile)
		{
			Id = id;
			ClearHistory = clearHistory;
			Page = page;
			ScrollPos = scrollPos;
			Profile = profile;
		}

		/// <summary>The profile of a player met in a list (match history, ladder), at the top of the page.</summary>
		public ShowPlayerProfileParams(PlayerEntryContext playerEntry, string page, bool clearHistory = false)
			: this(playerEntry != null ? playerEntry.Id : DBID.Invalid, clearHistory, page, 1.0f, null)
		{
		}
	}
}
