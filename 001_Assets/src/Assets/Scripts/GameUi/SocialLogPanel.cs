/*
 * Shows a single panel that lists social notifications as log entries. Show either reactivates the
 * existing Instance or instantiates the prefab and runs initialize. initialize empties Content and
 * replays ClientSocialManager's stored notifications through AddNotification. AddNotification
 * turns each notification type into an entry that addEntry builds from a chosen prefab and
 * localized format string, recording it in entries under the notification's Token so
 * RemoveNotification can later find and destroy it by that ticket. Entries for incoming challenges
 * and for friends entering a game get a button action through setButtonBehavior.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg 
{
	public class SocialLogPanel: XPanel
	{
		/// <summary>
		/// Passed to the input field as its character limit in initialize.
		/// </summary>
		public const int	InputLimit = 100;
		
		/// <summary>
		/// Goes through Unity's overloaded null comparison, so a destroyed panel counts as not
		/// instantiated.
		/// </summary>
		public static bool IsInstantiated { get { return Instance != null; } }
		public static SocialLogPanel Instance = null;
		
		public static SocialLogPanel Show(SocialLogPanel prefab, Transform parent)		
		{
			// On the reuse path, an existing panel is reactivated and faded in without running
			// initialize again, so its current entries are kept. On first use the prefab is
			// required, and a null prefab returns null and leaves Instance unset.
			if(Instance.ExistsInScene()) 
			{
				Instance.SetActive(true);
				Instance.CanvasGroupLerpToggle.IsOn = true;
			}
			else
			{
				if(!XDebug.Verify(prefab != null)) 
					return null; 

				// Passing false keeps the prefab's local position, rotation and scale under the
				// new parent.
				Instance = GameObject.Instantiate<SocialLogPanel>(prefab, parent, false);
				Instance.SetActive(true);
				
				Instance.initialize();

				if(XDebug.Verify(Instance.CanvasGroupLerpToggle != null)) 
					Instance.CanvasGroupLerpToggle.IsOn = true;
			}
			
			return Instance;
		}

		//-------SECTION:MONOBEHVIOUR--------//
		private void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		/// <summary>
		/// Prepares a freshly created panel: it clears Content, rebuilds one entry per notification
		/// ClientSocialManager already holds, in the order it enumerates them, then configures the
		/// input field. Each missing link is skipped on its own, so a panel without an input field
		/// still lists notifications.
		/// </summary>
		void initialize()
		{
			if(XDebug.Verify(ScrollView != null)) 
				InputNormalizer.Normalize(ScrollView, 1.0f);

			if(XDebug.Verify(Content != null))
			{
				Content.DestroyChildren();
				
				if(ClientSocialManager.IsInstantiated)
				{
					var notifications = ClientSocialManager.Instance.Notifications;
					if(notifications != null)
					{
						foreach(var iter in notifications)
						{
							AddNotification(iter.Data, iter.Time);
						}

						// Zero is the bottom of a ScrollRect's vertical range, so the view jumps
						// to the bottom of the rebuilt list.
						ScrollView.verticalNormalizedPosition = 0;
					}
				}
			}

			if(XDebug.Verify(InputField != null))
			{
				InputField.Instance.InputField.keyboardType = TouchScreenKeyboardType.Default;
				InputField.Instance.InputField.caretColor = Color.white;
				InputField.Instance.characterLimit = InputLimit;
			
				InputField.Instance.onValidateInput = inputValidate;
				// Listeners are cleared first so the field ends up calling only inputEnd, whatever
				// end-edit handlers it had before.
				InputField.Instance.onEndEdit.RemoveAllListeners();
				InputField.Instance.onEndEdit.AddListener(inputEnd);
			}
		}

		public void UpdateData()
		{
		}

		/// <summary>
		/// Holds every entry made by addEntry, in creation order; RemoveNotification searches it by
		/// Ticket.
		/// </summary>
		[SerializeField]
		List<SocialLogEntry> entries = new List<SocialLogEntry>();

		/// <summary>
		/// Instantiates prefab under Content, stamps it with the ticket and type, and fills its
		/// text by formatting the localized string with the relation's Name. When a link is missing
		/// or the name is empty, it creates nothing and returns null, and callers pass that null on
		/// to setButtonBehavior, which then does nothing. Each insert also gives the scroll view an
		/// upward velocity of 250.
		/// </summary>
		SocialLogEntry addEntry(ulong ticket, SocialLogEntry prefab, 
								SocialNotify notifyType, string formatStr, 
								ClientSocialRelation csr)
		{
			if(!XDebug.Verify(ScrollView != null && Content != null && prefab != null && csr != null && (false == string.IsNullOrEmpty(csr.Name) ) ))
				return null;

			var instance = GameObject.Instantiate<SocialLogEntry>(prefab, Content);
			if(!XDebug.Verify(instance != null && instance.Text != null))
				return null;

			instance.transform.localRotation = Quaternion.identity;  //idk why this is needed, but sometimes instances get rotated @ 0,0,20..
			instance.Ticket = ticket;
			instance.Type = notifyType;
			instance.Text.text = Localization.GetFormatted(formatStr, csr.Name);
			
			entries.Add(instance);
			ScrollView.velocity = new Vector2(0f, 250f);

			return instance;
		}
		
		SocialLogEntry addActionEntry(ulong ticket, SocialNotify notifyType, string formatStr, ClientSocialRelation csr)
		{ 
			return addEntry(ticket, ActionPrefab, notifyType, formatStr, csr); 
		}
				
		/// <summary>
		/// Replaces whatever click handlers the entry's button had with one that runs
		/// onClickAction. A null entry, button or action leaves the button untouched.
		/// </summary>
		void setButtonBehavior(SocialLogEntry entry, Action onClickAction)
		{
			if(!XDebug.Verify(entry != null && entry.Button != null && onClickAction != null))
				return;

			entry.Button.onClick.RemoveAllListeners();
			entry.Button.onClick.AddListener(() => { onClickAction(); }); //update parameters at click time
		}
		
		/// <summary>
		/// Chooses a prefab and localization key for each notification type. An incoming event from
		/// an account the user is blocking is dropped by break. A failed cast to
		/// ClientSocialFriend, a missing prefab or a missing format string returns at once. In each
		/// of these cases no entry is made. Outgoing events such as Follow or Challenge1v1 are not
		/// checked against blocking.
		/// </summary>
		public void AddNotification(SocialNotify_FeCl notification, DateTime time)
		{
			if(!XDebug.Verify(Content != null))
				return;

			switch(notification.Type)
			{
				case SocialNotify.Follow: addActionEntry(notification.Token, SocialNotify.Follow, "SocialNotify_Following", notification.Other); break;
				case SocialNotify.Unfollow: addActionEntry(notification.Token, SocialNotify.Unfollow, "SocialNotify_Unfollowing", notification.Other); break;
				case SocialNotify.FollowedBy: 
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;

					addActionEntry(notification.Token, SocialNotify.FollowedBy, "SocialNotify_FollowedBy", notification.Other);
				break;
				
				case SocialNotify.Block: addActionEntry(notification.Token, SocialNotify.Block, "SocialNotify_Blocking", notification.Other); break;
				case SocialNotify.Unblock: addActionEntry(notification.Token, SocialNotify.Unblock, "SocialNotify_Unblocking", notification.Other); break;

				case SocialNotify.Favorite: addActionEntry(notification.Token, SocialNotify.Favorite, "SocialNotify_Favoriting", notification.Other); break;
				case SocialNotify.Unfavorite: addActionEntry(notification.Token, SocialNotify.Unfavorite, "SocialNotify_Unfavoriting", notification.Other); break;

				case SocialNotify.Login:
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;

					addEntry(notification.Token, LoginPrefab, SocialNotify.Login, "SocialNotify_Login", notification.Other);
				break;

				case SocialNotify.Logout:
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;


					addEntry(notification.Token, LogoutPrefab, SocialNotify.Logout, "SocialNotify_Logout", notification.Other);
					break;
				case SocialNotify.EnterGame:
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;

					var friendOther = notification.Other as ClientSocialFriend;
					if(!XDebug.Verify(friendOther != null))
						return;

					var match_prefab = getEnterGamePrefab(friendOther.MatchType);
					if(!XDebug.Verify(match_prefab != null))
						return;

					var formatStr = SocialNotification.GetMatchTypeFormatString("SocialNotify_EnterGame", friendOther.MatchType);
					if(!XDebug.Verify(formatStr != null))
						return;

					var entry = addEntry(notification.Token, match_prefab, SocialNotify.EnterGame, formatStr, friendOther);					
					// The id is copied into a local before the lambda captures it, so the button
					// watches the match of the friend this entry was made for.
					var accountId = friendOther.AccountId;
					setButtonBehavior(entry, ()=> { ClientSocialManager.Instance.WatchMatch(accountId); });

				break;

				case SocialNotify.ExitGame:
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;

					addEntry(notification.Token, LogoutPrefab, SocialNotify.ExitGame, "SocialNotify_ExitGame", notification.Other);
				break;

				case SocialNotify.Challenge1v1:
					var other1v1 = notification.Other as ClientSocialFriend;
					if(!XDebug.Verify(other1v1 != null))
						return;

					addEntry(notification.Token, LoginPrefab, SocialNotify.Challenge1v1, "SocialNotify_Challenge1v1", other1v1);

				break;
				
				case SocialNotify.Challenged1v1By:
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;

					var challenged_friend = notification.Other as ClientSocialFriend;
					if(!XDebug.Verify(challenged_friend != null))
						return;
					
					// This entry is tagged Challenge1v1 rather than Challenged1v1By, and its
					// button calls AcceptChallenge with this friend's id.
					var e_1v1 = addEntry(notification.Token, ChallengePrefab, SocialNotify.Challenge1v1, "SocialNotify_Challenged1v1By", challenged_friend);
					var other_id = challenged_friend.AccountId;
					setButtonBehavior(e_1v1, ()=> { ClientSocialManager.Instance.AcceptChallenge(other_id); });
				break;
					
					//for frontend, 2v2 and 2v2Ally challenges should be same, since it is to said account
					//they may select ally or enemy team as their side
					//but no matter what, accepting challenge starts a 2v2, so same problem..
					//so, they share exact same handling (diff color) + string txt (diff based off teamtype)
				case SocialNotify.Challenged2v2By:
				case SocialNotify.Challenged2v2AllyBy:
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;
					
					var challenged2v2_friend = notification.Other as ClientSocialFriend;
					if(!XDebug.Verify(challenged2v2_friend != null))
						return;

					// Challenged2v2AllyBy selects the Ally key; Challenged2v2By selects the plain
					// key. Both are tagged Challenge2v2.
					var str_2v2 = notification.Type == SocialNotify.Challenged2v2AllyBy ? "SocialNotify_Challenged2v2AllyBy" : "SocialNotify_Challenged2v2By";
					var e_2v2 = addEntry(notification.Token, ChallengePrefab, SocialNotify.Challenge2v2, str_2v2, challenged2v2_friend);
					var other2v2_id = challenged2v2_friend.AccountId;
					setButtonBehavior(e_2v2, ()=> { ClientSocialManager.Instance.AcceptChallenge(other2v2_id); });
				break;

				case SocialNotify.CancelChallenge:
					var other_cancel = notification.Other as ClientSocialFriend; //diff string
					if(!XDebug.Verify(other_cancel != null))
						return;

					addEntry(notification.Token, LoginPrefab, SocialNotify.CancelChallenge, "SocialNotify_CancelChallenge", other_cancel);
				break;

				case SocialNotify.CancelChallengeBy:
					if(ClientSocialManager.Instance.IsBlocking(notification.Other.AccountId)) 
						break;

					var other_cancelBy = notification.Other as ClientSocialFriend;
					if(!XDebug.Verify(other_cancelBy != null))
						return;

					addEntry(notification.Token, LoginPrefab, SocialNotify.CancelChallengeBy, "SocialNotify_CancelChallengeBy", other_cancelBy);
				break;

				case SocialNotify.DeclineChallengeBy:
					var other_decline = notification.Other as ClientSocialFriend;
					if(!XDebug.Verify(other_decline != null))
						return;

					addEntry(notification.Token, LogoutPrefab, SocialNotify.DeclineChallengeBy, "SocialNotify_DeclineChallengeBy", other_decline);
				break;
				
				case SocialNotify.AcceptChallengeBy:
					var other_accept = notification.Other as ClientSocialFriend;
					if(!XDebug.Verify(other_accept != null))
						return;

					addEntry(notification.Token, LogoutPrefab, SocialNotify.AcceptChallengeBy, "SocialNotify_AcceptChallengeBy", other_accept);
				break;

				// These types are known but produce neither an entry nor an error, unlike an
				// unknown type, which reaches default and is logged.
				case SocialNotify.SpectatorEnter:
				case SocialNotify.SpectatorLeave:
				case SocialNotify.Challenge2v2:
				case SocialNotify.Challenge2v2Ally:
				case SocialNotify.BeginChallenge:
				case SocialNotify.BeginChallengeBy:
				case SocialNotify.ChallengePending:
				case SocialNotify.MatchInQueue:
				case SocialNotify.MatchOnDeck:
				break;

				default:
					XDebug.LogError("Unhandled SocialNotify: {0}", notification.Type);
				break;
			}
		}

		/// <summary>
		/// Removes the first entry with the given ticket from entries, then destroys its object; an
		/// unknown ticket does nothing. If several entries share a ticket, each call removes only
		/// one of them.
		/// </summary>
		public void RemoveNotification(ulong ticket)
		{
			if(!XDebug.Verify(Content != null && entries != null))
				return;
			
			//entry is ptr deep, but interior ref to obj is deep-then-shallow. may still be null, but is a safe operation
			//also, the order has no reason to be indexed the same as feCl's notif.DataLog[<->] but use a list anyway
			var matchedIndex = entries.FindIndex((SocialLogEntry entry) => entry.Ticket == ticket);
			if(matchedIndex < 0 || matchedIndex >= entries.Count)
				return;
			
			var matchedEntry = entries[matchedIndex];
			if(XDebug.Verify(matchedEntry != null))
			{
				entries.RemoveAt(matchedIndex);
				matchedEntry.transform.SetParent(null); //must orphan before destory (undefined by unity if not done..)
				Destroy(matchedEntry.gameObject);
			}
		}

		//----SECTION:INPUTFIELD----//
		char inputValidate(string text, int charIndex, char inchar)
		{	
			// Returns every typed character unchanged, so only the character limit restricts
			// input.
			return inchar; 
		}

		void inputEnd(string value)
		{
			if(!XDebug.Verify(InputField != null))
				return;

			// End-edit also fires when focus is lost; the field is cleared only when Return or
			// Submit was pressed this frame, so clicking away keeps the typed text.
			if(Input.GetKeyDown(KeyCode.Return) || Input.GetButtonDown("Submit"))
			{
				InputField.Instance.text = "";
			}
		}

		/// <summary>
		/// Every listed match type maps to FightingPrefab. None and any other value give null,
		/// which makes the EnterGame branch of AddNotification return without an entry.
		/// </summary>
		public SocialLogEntry getEnterGamePrefab(MatchType matchType)
		{
			switch(matchType)
			{
			case MatchType.Demo: 
				return FightingPrefab;
				
			case MatchType.Story: 
				return FightingPrefab;

			case MatchType.Practice: 
				return FightingPrefab;

			case MatchType.Brawl: 
				return FightingPrefab;

			case MatchType.Gauntlet: 
				return FightingPrefab;

			case MatchType.Versus: 
				return FightingPrefab;

			case MatchType.Ranked: 
				return FightingPrefab;

			case MatchType.Arena: 
				return FightingPrefab;

			case MatchType.TwoHG: 
				return FightingPrefab;
				
			case MatchType.Puzzle: 
				return FightingPrefab;
				
			case MatchType.Trials: 
				return FightingPrefab;

			case MatchType.None: 
			default:
				return null;
			}
		}
		
		//--------SECTION:ASSETS--------//
		
		//-----------LINK-----------//
		public LerpToggleBase 		CanvasGroupLerpToggle;
		
		/// <summary>
		/// addEntry sets its velocity on each insert, and initialize moves it to the bottom after
		/// rebuilding.
		/// </summary>
		public ScrollRect 			ScrollView;
		/// <summary>
		/// Parent of every entry; initialize destroys all of its children before rebuilding.
		/// </summary>
		public RectTransform 		Content;
		
		//----type prefabs----//
		public SocialLogEntry 		ActionPrefab;
		/// <summary>
		/// Besides Login, this prefab also shows Challenge1v1, CancelChallenge and
		/// CancelChallengeBy entries.
		/// </summary>
		public SocialLogEntry 		LoginPrefab;
		/// <summary>
		/// Also used for ExitGame, DeclineChallengeBy and AcceptChallengeBy entries.
		/// </summary>
		public SocialLogEntry 		LogoutPrefab;
		/// <summary>
		/// Returned by getEnterGamePrefab for every match type it lists.
		/// </summary>
		public SocialLogEntry 		FightingPrefab;
		/// <summary>
		/// Used for incoming 1v1 and 2v2 challenges, the entries whose button accepts the
		/// challenge.
		/// </summary>
		public SocialLogEntry 		ChallengePrefab;
		public SocialLogEntry 		FightMePrefab;
		
		public SocialLogEntry 		InEmojiPrefab;
		public SocialLogEntry 		OutEmojiPrefab;
		
		/// <summary>
		/// Its wrapped Instance is configured in initialize and emptied by inputEnd.
		/// </summary>
		public ProxyInputField 		InputField;
		
		public SocialContextMenu	ContextMenu;
	}
}
