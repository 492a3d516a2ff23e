using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Casual 1v1 matchmaking panel. Its queue status UI is rebuilt from ClientController on every
	/// matchmaking callback for MatchType.Versus.
	/// </summary>
	public class Casual1v1Panel : CasualBasePanel<Casual1v1Panel>
	{
		private const string Rules = "1v1Rules";

		protected override MatchType matchType => MatchType.Versus;

		public override bool IsMatchmaking
		{
			get
			{
				// This is false while a queue of any other match type runs, so this panel ignores
				// matchmaking started elsewhere.
				return ClientController.IsInstantiated && ClientController.Instance.MatchQueueMatchType == matchType;
			}
		}

		protected override string MatchMakingIntro => "CasualMenu_Intro1v1";
		protected override string EnteringQueue => "Match_EnteringQueue";
		protected override string LookingForOpponent => "Match_Looking";
		protected override string MatchMakingQueueUpdate => "CasualMenu_QueueUpdate1v1";
		protected override string MatchOnDeckUpdate => "Match_OnDeckUpdate";
		protected override string MatchOnDeckReady => "Match_OnDeckReady";

		protected override void Awake()
		{
			base.Awake();

			init();
		}

		public override void Show(bool immediate, object param = null)
		{
			base.Show(immediate, param);

			updateRulesText();

			// Remove before add, so repeated Show calls without a Hide in between still leave
			// exactly one subscription. Removing a handler that is not subscribed does nothing.
			ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
			ClientController.Instance.OnMatchMakingDataChanged += onMatchMakingDataChanged;

			flushStatusStateQueue();

			// Call onMatchmakingChanged to update the UI - we may be entering the panel from a PopPanel call - 
			//	in which case we want to update the UI to reflect the match making data at the last callback
			onMatchMakingDataChanged(ClientController.MatchMakingEvent.StatusUpdate, matchType);
		}

		public override void Hide(bool immediate = false)
		{
			base.Hide(immediate);

			if (ClientController.IsInstantiated) // may be null on app quit
			{
				ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (ClientController.IsInstantiated) // may be null on app quit
			{
				ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
			}
		}

		protected override void init()
		{
			base.init();

			updateRulesText();
		}

		void updateRulesText()
		{
			if (XDebug.Verify(RulesText != null))
			{
				var gameSettings = StandaloneSettingsHandle.Instance.ServerSettings.GameSettings;
				var uiData = GameDatabase.UiData;

				// This is called once with true and once with false, filling the win fields and
				// then the lose fields.
				BaseGameMode.GetRewardsPreview(StandaloneSettingsHandle.Instance.ServerSettings, matchType, ClientController.Instance.PlayerData, true,
					out int winCappedScore, out bool winEmblems, out int winMaxScore, out int winEmblemCount, out int winCardCount);
				var winEmblemColor = winEmblems ? uiData.UiCostHighlightColor : uiData.UiCostLowlightColor;

				var winEmblemString = winEmblemCount > 0 ? Localization.GetFormatted("RulesEmblem20", winEmblemCount) : "";
				// A card line shows for any count of zero or more, but an emblem line only for a
				// count above zero. Both card lines format against DailyWinRewards.
				var winCardString = winCardCount >= 0 ? Localization.GetFormatted("RulesSingleCard20", winCardCount, gameSettings.DailyWinRewards) : "";

				BaseGameMode.GetRewardsPreview(StandaloneSettingsHandle.Instance.ServerSettings, matchType, ClientController.Instance.PlayerData, false,
					out int loseCappedScore, out bool loseEmblems, out int loseMaxScore, out int loseEmblemCount, out int loseCardCount);
				var loseEmblemColor = loseEmblems ? uiData.UiCostHighlightColor : uiData.UiCostLowlightColor;

				var loseEmblemString = loseEmblemCount > 0 ? Localization.GetFormatted("RulesEmblem20", loseEmblemCount) : "";
				var loseCardString = loseCardCount >= 0 ? Localization.GetFormatted("RulesSingleCard20", loseCardCount, gameSettings.DailyWinRewards) : "";

				// The Rules string takes its arguments in this order: win max, win capped and win
				// colour, then the same three for a loss, then the win emblem, win card, loss
				// emblem and loss card lines.
				RulesText.text = Localization.GetFormatted(Rules, winMaxScore, winCappedScore, winEmblemColor.ToHtmlColorString(), loseMaxScore, loseCappedScore, loseEmblemColor.ToHtmlColorString(),
					winEmblemString, winCardString, loseEmblemString, loseCardString);
			}
		}

		protected override void EnterQueue()
		{
			enterMatchQueue(matchType, matchResponseFromServer);

			queueStatusState(EnteringQueue,
				true, false, true,
				true, true, 1f,
				null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
		}

		protected override void clickBackCancel()
		{
			MainMenu2.Instance.PopPanel(Ccg.EPanel.Casual1v1, false);
		}

		// This callback fires from ClientController whenever we receive any matchmaking-related updates from the server.  Update the UI accordingly.
		protected void onMatchMakingDataChanged(ClientController.MatchMakingEvent matchMakingEvent, MatchType eventMatchType)
		{
			if (eventMatchType != matchType)
			{
				// matchmaking events can also be used for constructed matches;
				// we only care about the 1v1 matchType here and will ignore all others
				return;
			}

			switch (matchMakingEvent)
			{
				case ClientController.MatchMakingEvent.ReturnToQueue:
				case ClientController.MatchMakingEvent.Cancelled:
				{
					queueStatusState(MatchCanceled,
						true, false, false,
						false, true, 0.5f,
						null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
					break;
				}
				case ClientController.MatchMakingEvent.MatchOnDeck:
				{
					// The MatchLocalPlayerReady check keeps later MatchOnDeck events from sending
					// ready a second time.
					if (IsMatchmaking && IsActive() && ClientController.Instance.MatchAllowAutoReady && !ClientController.Instance.MatchLocalPlayerReady)
					{
						ClientController.Instance.MatchReady(true); // auto-ready, because we're still sitting in the construct/casual matchmaking panel waiting to get into a match
					}
					break;
				}
			}

			// This runs after the switch for every event, so the Cancelled state queued above is
			// followed by whichever state the current ClientController flags select.
			if (IsMatchmaking && ClientController.Instance.IsMatchOnDeck)
			{
				// We're on deck and waiting to confirm one way or the other
				UnityAction enqueueAction = null;

				if (!ClientController.Instance.MatchLocalPlayerReady) // if not ready yet, this button will be an 'enter match' button
				{
					// This stays null once the local player is ready, so the play button then has
					// no action.
					enqueueAction = () => startMatch(OkButton);
				}

				string message = Localization.GetFormatted((ClientController.Instance.MatchLocalPlayerReady ? MatchOnDeckReady : MatchOnDeckUpdate),
					ClientController.Instance.MatchReadyCount, ClientController.Instance.MatchPlayerCount);

				queueStatusState(message,
					false, false, true,
					false, false, 0.25f,
					null, PlayButtonText, enqueueAction, CancelButtonText, cancelMatch);
			}
			else if (IsMatchmaking && ClientController.Instance.InMatchQueue)
			{
				queueStatusState(LookingForOpponent,
					true, false, true,
					true, true, 0.25f,
					null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
			}
			else
			{
				queueStatusState(MatchMakingIntro,
					true, false, false,
					false, true, 0f,
					null, EnterQueueButtonText, clickEnterQueue, null, null);
			}
		}

		private void matchResponseFromServer(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
		{
			if (untypedResponse.EMessage == EMessage.Error)
			{
				cancelMatch(); // could not enter queue for some reason; reset UI
				return;
			}

			// Keep the response handler registered - we still need to listen for matchConnectRequest responses!
			reregisterMatchHandler(matchResponseFromServer);
		}
	}
}
