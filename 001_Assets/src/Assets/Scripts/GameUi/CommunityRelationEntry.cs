/*
 * Builds the menu-button behaviour that the community list's entries share. setContextMenu wires
 * the button, which then opens the panel's SocialContextMenu for this entry's account. The entry's
 * choices either open that player's profile in MainMenu2 or send a social action through
 * ClientSocialManager. Showing the menu requires a CommunityPanel instance with a ContextMenu.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player in the community panel's lists: account id and name, and the context menu that its menu button opens
	/// (the player's profile, unfollow, block).
	/// </summary>
	public class CommunityRelationEntry : MonoBehaviour
	{
		public DBID AccountId;
		public Text Name;
		public Button MenuButton;

		protected void setContextMenu()
		{
			if (MenuButton == null)
			{
				return;
			}
			// Clearing first means repeated calls leave a single handler. Any other listener on
			// the button is also removed.
			MenuButton.onClick.RemoveAllListeners();
			MenuButton.onClick.AddListener(showContextMenu);
		}

		private void showContextMenu()
		{
			if (!XDebug.Verify(CommunityPanel.IsInstantiated && CommunityPanel.Instance.ContextMenu != null))
			{
				return;
			}
			// The name comes from whatever the Text shows now, or is empty when there is no Text.
			var relation = new ClientSocialRelation { AccountId = AccountId, Name = Name != null ? Name.text : string.Empty };
			// Each item holds a label, the action to run and a flag. Profile's flag is true only
			// while a MainMenu2 exists, and the other two are always true.
			var items = new List<STuple<string, Action<ClientSocialRelation>, bool>>
			{
				new STuple<string, Action<ClientSocialRelation>, bool>(Localization.Get("SocialMenu_Profile"), showProfile, SceneSingleton<MainMenu2>.IsInstantiated),
				new STuple<string, Action<ClientSocialRelation>, bool>(Localization.Get("SocialMenu_Unfollow"), r => perform(SocialAction.Unfollow, r), true),
				new STuple<string, Action<ClientSocialRelation>, bool>(Localization.Get("SocialMenu_Block"), r => perform(SocialAction.Block, r), true),
			};
			CommunityPanel.Instance.ContextMenu.Show(transform.position, relation, items);
		}

		private static void showProfile(ClientSocialRelation relation)
		{
			SceneSingleton<MainMenu2>.Instance.ShowPanel(EPanel.PlayerProfileDetails, false, new ShowPlayerProfileParams(relation.AccountId, false, null, 1f, null));
		}

		private static void perform(SocialAction action, ClientSocialRelation relation)
		{
			// Social actions for a player carry no GUID and are stamped with the current UTC time.
			ClientSocialManager.Instance.PerformSocialAction(action, relation.Name, relation.AccountId, GUID.Invalid, DateTime.UtcNow);
		}
	}
}
