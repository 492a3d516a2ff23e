/*
 * Shows one player slot of a challenge match setup: the name, deck and status text, plus one
 * action button whose role depends on the slot. An empty slot offers to invite an ally or
 * challenge an opponent through a player-search dialog, and picking a player sends
 * Challenge2v2Ally or Challenge2v2. An occupied slot offers leave for the local player, which
 * declines the challenge, or kick for other players, which cancels it. Each action disables the
 * button until the next UpdateState call configures it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public class MatchPlayerSlot : MonoBehaviour
	{
		public Text PlayerNameText;
		public Text DeckNameText;

		public ProxyButton Button0;
		public ProxyButton ButtonX;
		public Text StatusText;

		public Color LocalPlayerNameColor = Color.white;
		public Color OtherPlayerNameColor = Color.grey;

		private string _PlayerName;
		public string PlayerName
		{
			get => _PlayerName;
			set
			{
				_PlayerName = value;
				verifySetText(PlayerNameText, _PlayerName);

			}
		}

		private string _DeckName;
		/// <summary>
		/// An empty or null deck name hides the label.
		/// </summary>
		public string DeckName
		{
			get => _DeckName;
			set
			{
				_DeckName = value;
				if (XDebug.Verify(DeckNameText != null))
				{
					DeckNameText.gameObject.SetActive(!string.IsNullOrEmpty(_DeckName));
					DeckNameText.text = _DeckName;
				}
			}
		}

		private void verifySetText(Text textUi, string text)
		{
			if (XDebug.Verify(textUi != null))
			{
				textUi.text = text;
			}
		}

		/// <summary>
		/// The prefab is instantiated under the overlay camera's canvas the first time it is
		/// needed, and that instance is reused afterwards.
		/// </summary>
		public FindPlayerDialog FindPlayerDialogPrefab;
		private FindPlayerDialog findPlayerDialog;

		private void showFindPlayerDialog(string titleText, string buttonText, Action<NameIdPair> onFindPlayerSelected, IEnumerable<FindPlayerDialog.FindPlayerSource> availableSources, FindPlayerDialog.PlayerSelectDelegate selector)
		{
			// Any earlier modal registration of this dialog by this slot is cleared first. A new
			// one is set after showing, and its close action hides the dialog.
			ModalStates.Instance.Clear(ModalState.FindPlayerDialog, this);

			if (XDebug.Verify(OverlayCamera.IsInstantiated) && XDebug.Verify((OverlayCamera.Instance.Canvas != null)))
			{
				// Create the dialog just once

				if (findPlayerDialog == null)
				{
					Transform parent = OverlayCamera.Instance.Canvas.transform;
					// Init runs only when the dialog is created, so later calls reuse the title,
					// button text, callbacks and sources from the first call.
					findPlayerDialog = Instantiate(FindPlayerDialogPrefab, parent, false);
					findPlayerDialog.Init(titleText, buttonText, onFindPlayerSelected, availableSources, selector);
				}

				// Show dialog instance

				findPlayerDialog.Show();
				ModalStates.Instance.Set(ModalState.FindPlayerDialog, this, () => { findPlayerDialog.Hide(); });
			}
		}

		private void onClickSelectAlly()
		{
			var titleText = Localization.Get("FindPlayerDialog_Title");
			var buttonText = Localization.Get("MatchPlayerSlotInvite");
			var list = new List<FindPlayerDialog.FindPlayerSource>() { FindPlayerDialog.FindPlayerSource.Favorite, FindPlayerDialog.FindPlayerSource.Following, FindPlayerDialog.FindPlayerSource.Followers, FindPlayerDialog.FindPlayerSource.Online };
			showFindPlayerDialog(titleText, buttonText, onSelectedAlly, list, findPlayerSelectAlly);
		}

		/// <summary>
		/// Rejects the local account, any account the social manager can't look up, any entry whose
		/// expiry isn't DateTime.MaxValue, and blocked accounts.
		/// </summary>
		private bool isValidOtherPlayer(NameIdPair nameIdPair)
		{
			if (ClientController.Instance.AccountId == nameIdPair.AccountId)
				return false;

			string name;
			DateTime expiry;

			if (!ClientSocialManager.Instance.Lookup(nameIdPair.AccountId, out name, out expiry))
				return false;

			if (expiry != DateTime.MaxValue)
				return false;

			if (ClientSocialManager.Instance.IsBlocking(nameIdPair.AccountId))
				return false;

			return true;
		}

		private bool isValidAlly(NameIdPair nameIdPair)
		{
			if (!isValidOtherPlayer(nameIdPair))
				return false;

			if (ClientSocialManager.Instance.IsChallenging(nameIdPair.AccountId))
				return false;

			return true;
		}

		/// <summary>
		/// Every row stays interactable with no status text. The return value reports whether the
		/// player passes isValidAlly.
		/// </summary>
		private bool findPlayerSelectAlly(NameIdPair player, out bool interactable, out string statusText)
		{
			interactable = true;
			statusText = String.Empty;

			return isValidAlly(player);
		}

		/// <summary>
		/// Clears the dialog's modal state and looks up the chosen account's name and secret. It
		/// then sends the ally challenge and disables the button so the challenge can't be sent
		/// twice before UpdateState re-enables it.
		/// </summary>
		private void onSelectedAlly(NameIdPair nameIdPair)
		{
			ModalStates.Instance.Clear(ModalState.FindPlayerDialog, this);

			string name;
			GUID secret;
			long exp;
			ClientSocialManager.Instance.Lookup(nameIdPair.AccountId, out name, out secret, out exp);

			// Propose to player
			ClientSocialManager.Instance.PerformSocialAction(SocialAction.Challenge2v2Ally, name, nameIdPair.AccountId, secret, DateTime.UtcNow);

			Button0.VerifySetButtonInteractable(false);
		}

		private void onClickSelectChallenger()
		{
			var titleText = Localization.Get("FindPlayerDialog_Title");
			var buttonText = Localization.Get("MatchPlayerSlotChallenge");
			var list = new List<FindPlayerDialog.FindPlayerSource>() { FindPlayerDialog.FindPlayerSource.Favorite, FindPlayerDialog.FindPlayerSource.Following, FindPlayerDialog.FindPlayerSource.Followers, FindPlayerDialog.FindPlayerSource.Online };
			showFindPlayerDialog(titleText, buttonText, onSelectedChallenger, list, findPlayerSelectChallenger);
		}

		private bool isValidChallenger(NameIdPair nameIdPair)
		{
			if (!isValidOtherPlayer(nameIdPair))
				return false;

			if (ClientSocialManager.Instance.IsChallenging(nameIdPair.AccountId))
				return false;

			return true;
		}

		private bool findPlayerSelectChallenger(NameIdPair player, out bool interactable, out string statusText)
		{
			interactable = true;
			statusText = String.Empty;

			return isValidChallenger(player);
		}

		private void onSelectedChallenger(NameIdPair nameIdPair)
		{
			ModalStates.Instance.Clear(ModalState.FindPlayerDialog, this);

			string name;
			GUID secret;
			long exp;
			ClientSocialManager.Instance.Lookup(nameIdPair.AccountId, out name, out secret, out exp);

			// Propose to player
			ClientSocialManager.Instance.PerformSocialAction(SocialAction.Challenge2v2, name, nameIdPair.AccountId, secret, DateTime.UtcNow);

			Button0.VerifySetButtonInteractable(false);
		}

		private void onClickDeclineChallenge(DBID challengerAccountId, DBID slotAccountId, DBID gameId)
		{
			ClientSocialManager.Instance.DeclineChallenge(challengerAccountId);
			Button0.VerifySetButtonInteractable(false);
		}

		/// <summary>
		/// Kicking looks up the slot occupant's name and secret, then cancels the challenge for
		/// that account and game.
		/// </summary>
		private void onClickCancelChallenge(DBID challengerAccountId, DBID slotAccountId, DBID gameId)
		{
			string name;
			GUID secret;
			long exp;
			ClientSocialManager.Instance.Lookup(slotAccountId, out name, out secret, out exp);

			ClientSocialManager.Instance.CancelChallenge(name, slotAccountId, secret, gameId);
			Button0.VerifySetButtonInteractable(false);
		}

		/// <summary>
		/// ButtonX is always hidden, and the status text and name colour are set before the
		/// interactable check, so they update even for slots that can't be used. A slot account
		/// other than DBID.Invalid means the slot is occupied (leave or kick); DBID.Invalid means
		/// it is empty (invite or challenge).
		/// </summary>
		public void UpdateState(bool isInteractable, bool isLocalPlayer, DBID challengerAccountId, DBID slotAccountId, DBID gameId, bool isAlly, string statusText)
		{
			ButtonX.VerifySetButtonActive(false);

			verifySetText(StatusText, statusText);
			PlayerNameText.color = isLocalPlayer ? LocalPlayerNameColor : OtherPlayerNameColor;

			if (!isInteractable)
			{
				Button0.VerifySetButtonActive(false);
				return;
			}

			if (slotAccountId != DBID.Invalid)
			{
				Button0.VerifySetButtonActive(true);
				Button0.VerifySetButtonInteractable(true);
				Button0.VerifySetButtonText(isLocalPlayer ? "MatchPlayerSlotLeave" : "MatchPlayerSlotKick");

				if (isLocalPlayer)
					Button0.VerifySetButtonClickHandler(() => onClickDeclineChallenge(challengerAccountId, slotAccountId, gameId));
				else
					Button0.VerifySetButtonClickHandler(() => onClickCancelChallenge(challengerAccountId, slotAccountId, gameId));
			}
			else
			{
				Button0.VerifySetButtonActive(true);
				Button0.VerifySetButtonInteractable(true);
				Button0.VerifySetButtonText(isAlly ? "MatchPlayerSlotInvite" : "MatchPlayerSlotChallenge");

				if (isAlly)
					Button0.VerifySetButtonClickHandler(onClickSelectAlly);
				else
					Button0.VerifySetButtonClickHandler(onClickSelectChallenger);
			}
		}
	}
}
