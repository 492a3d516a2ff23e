using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The community panel of the main menu's band: the players the local player follows (or who follow them), one
	/// CommunityFriendEntry each, with the favorite icons and the context menu the entries use. One at a time: Show
	/// makes it under a parent the first time.
	/// </summary>
	public class CommunityPanel : XPanel
	{
		public CommunityFriendEntry FriendEntryPrefab;
		public Transform Content;
		public ScrollRect Scroll;
		public Sprite FavoriteOn;
		public Sprite FavoriteOff;
		public SocialContextMenu ContextMenu;

		private static CommunityPanel instance;
		private readonly List<CommunityFriendEntry> entries = new List<CommunityFriendEntry>();
		private int tab = CommunityPanelParams.FollowingTab;

		public static CommunityPanel Instance
		{
			get { return instance; }
		}

		public static bool IsInstantiated
		{
			get { return instance != null; }
		}

		public static void Show(CommunityPanel prefab, Transform parent, CommunityPanelParams panelParams)
		{
			if (instance == null)
			{
				if (!XDebug.Verify(prefab != null, "CommunityPanel.Show: no prefab"))
				{
					return;
				}
				instance = Instantiate(prefab, parent, false);
			}
			if (panelParams != null)
			{
				instance.tab = panelParams.Tab;
			}
			instance.Show(false);
			instance.Refresh();
			if (panelParams != null && instance.Scroll != null)
			{
				instance.Scroll.verticalNormalizedPosition = panelParams.ScrollPos;
			}
		}

		public CommunityPanelParams GetPanelParams()
		{
			return new CommunityPanelParams(tab, Scroll != null ? Scroll.verticalNormalizedPosition : 1f);
		}

		protected override void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
			base.OnDestroy();
		}

		/// <summary>Lists the friends of the open tab again, from the player's social data.</summary>
		public void Refresh()
		{
			foreach (var entry in entries)
			{
				Destroy(entry.gameObject);
			}
			entries.Clear();
			var social = ClientController.Instance.Social;
			if (social == null || !XDebug.Verify(FriendEntryPrefab != null && Content != null))
			{
				return;
			}
			var friends = new List<ClientSocialFriend>();
			if (tab == CommunityPanelParams.FollowersTab)
			{
				social.GetFollowersData(friends, name => true, ClientSocial.DefaultSortFriend);
			}
			else
			{
				social.GetFollowingData(friends, name => true, ClientSocial.DefaultSortFriend);
			}
			foreach (var friend in friends)
			{
				CommunityFriendEntry entry = Instantiate(FriendEntryPrefab, Content, false);
				entry.SetData(friend, tab == CommunityPanelParams.FollowingTab);
				entries.Add(entry);
			}
		}
	}
}
