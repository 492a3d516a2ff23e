namespace BrisaTec.Ccg
{
	/// <summary>What the community panel is opened with (and gives back to be reopened as it was): its tab and scroll position.</summary>
	public class CommunityPanelParams
	{
		public const int FollowingTab = 0;
		public const int FollowersTab = 1;

		public int Tab;
		public float ScrollPos = 1f;

		public CommunityPanelParams(int tab, float scrollPos)
		{
			Tab = tab;
			ScrollPos = scrollPos;
		}
	}
}
