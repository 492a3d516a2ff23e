/*
 * The two-versus-two casual matchmaking panel. While shown, it listens to the client's matchmaking
 * events and, for each TwoHG event, queues status states in the base class's status queue: the
 * intro, looking for opponents, match on deck, or cancelled. A match on deck is readied at once
 * when the client allows it. Entering the queue registers matchResponseFromServer under a response
 * token; it registers itself again after each answer and cancels on an error.
 */
namespace BrisaTec.Ccg
{
	/// <summary>The casual two-versus-two panel: enters the TwoHG match queue and follows it.</summary>
	public class Casual2v2Panel : CasualBasePanel<Casual2v2Panel>
	{
		protected override MatchType matchType => MatchType.TwoHG;

		protected override string MatchMakingIntro => "CasualMenu_Intro2v2";
		protected override string EnteringQueue => "Match_EnteringQueue";
		protected override string LookingForOpponent => "Match_Looking";
		protected override string MatchMakingQueueUpdate => "CasualMenu_QueueUpdate2v2";
		protected override string MatchOnDeckUpdate => "Match_OnDeckUpdate";
		protected override string MatchOnDeckReady => "Match_OnDeckReady";

		/// <summary>The band's places: the player's own, the ally's (invite a friend) and the opponents' (challenge players).</summary>
		public MatchPlayerSlot[] PlayerSlots = new MatchPlayerSlot[0];

		protected override void Awake()
		{
			base.Awake();
			init();
			for (int i = 0; i < PlayerSlots.Length; i++)
			{
				PlayerSlots[i].UpdateState(i > 0, i == 0, DBID.Invalid, DBID.Invalid, DBID.Invalid, i == 1, string.Empty);
			}
		}

		public override void Show(bool immediate, object param = null)
		{
			base.Show(immediate, param);
			// Removing before adding keeps a repeated Show from subscribing the handler twice;
			// removing an absent handler does nothing.
			ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
			ClientController.Instance.OnMatchMakingDataChanged += onMatchMakingDataChanged;
			// This drops the minimum time left on the shown status, so the state queued just below
			// is not held back by an old one.
			flushStatusStateQueue();
			// the panel may be shown again over a queue under way: it shows the matchmaking as it stands
			onMatchMakingDataChanged(ClientController.MatchMakingEvent.StatusUpdate, matchType);
		}

		public override void Hide(bool immediate = false)
		{
			base.Hide(immediate);
			// The client may already be gone here, for example at shutdown, so Instance is only
			// touched while it exists.
			if (ClientController.IsInstantiated)
			{
				ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (ClientController.IsInstantiated)
			{
				ClientController.Instance.OnMatchMakingDataChanged -= onMatchMakingDataChanged;
			}
		}

		// The queue's news for the 2v2 match (a challenge's too): the status and buttons, the match on deck accepted at once
		// while the panel waits for it.
		private void onMatchMakingDataChanged(ClientController.MatchMakingEvent matchMakingEvent, MatchType eventMatchType)
		{
			// The client raises events for every match type, so events for other types are left to
			// their panels.
			if (eventMatchType != matchType)
			{
				return;
			}
			switch (matchMakingEvent)
			{
				case ClientController.MatchMakingEvent.ReturnToQueue:
				case ClientController.MatchMakingEvent.Cancelled:
					// The 0.5 s minimum keeps the cancelled text up before the state queued after
					// the switch replaces it.
					queueStatusState(MatchCanceled, true, false, false, false, true, 0.5f, null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
					break;
				case ClientController.MatchMakingEvent.MatchOnDeck:
					// Readying only when not already ready keeps MatchReady from being sent again
					// on later on-deck events.
					if (IsMatchmaking && IsActive() && ClientController.Instance.MatchAllowAutoReady && !ClientController.Instance.MatchLocalPlayerReady)
					{
						ClientController.Instance.MatchReady(true);
					}
					break;
			}
			if (IsMatchmaking && ClientController.Instance.IsMatchOnDeck)
			{
				UnityEngine.Events.UnityAction enqueueAction = null;
				// With no action the Play button is disabled, so it can only be clicked until the
				// local player is ready.
				if (!ClientController.Instance.MatchLocalPlayerReady)
				{
					enqueueAction = () => startMatch(OkButton);
				}
				// This is already localized and formatted, for example with 1 ready of 4 players,
				// so it is queued with localize false.
				string message = Localization.GetFormatted(ClientController.Instance.MatchLocalPlayerReady ? MatchOnDeckReady : MatchOnDeckUpdate,
					ClientController.Instance.MatchReadyCount, ClientController.Instance.MatchPlayerCount);
				queueStatusState(message, false, false, true, false, false, 0.25f, null, PlayButtonText, enqueueAction, CancelButtonText, cancelMatch);
			}
			else if (IsMatchmaking && ClientController.Instance.InMatchQueue)
			{
				queueStatusState(LookingForOpponent, true, false, true, true, true, 0.25f, null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
			}
			else
			{
				// Enter goes through clickEnterQueue and the coin limit warning; a null second
				// button hides Cancel.
				queueStatusState(MatchMakingIntro, true, false, false, false, true, 0f, null, EnterQueueButtonText, clickEnterQueue, null, null);
			}
		}

		protected override void EnterQueue()
		{
			enterMatchQueue(matchType, matchResponseFromServer);
			queueStatusState(EnteringQueue, true, false, true, true, true, 1f, null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
		}

		protected override void clickBackCancel()
		{
			MainMenu2.Instance.PopPanel(EPanel.Casual2v2, false);
		}

		private void matchResponseFromServer(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
		{
			// On an error, the queue is left and the token is dropped. Otherwise the handler
			// registers again, because each registration gets only one answer.
			if (untypedResponse.EMessage == EMessage.Error)
			{
				cancelMatch();
				return;
			}
			reregisterMatchHandler(matchResponseFromServer);
		}
	}
}
