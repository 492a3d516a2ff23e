/*
 * Drives a matchmaking status panel: callers push status messages into a queue, and Update
 * releases them one at a time. Each released message stays on screen for at least its minimum
 * display time before the next one replaces it. A released message sets the main text, the timer's
 * visibility, the animated trailing dots, and the label and handler of both buttons. Init must run
 * before ShowIntro or any matchmaking event, so that the enter, back and cancel callbacks exist.
 * OnMatchMakingDataChanged maps the ClientController's matchmaking state to intro, looking,
 * canceled or on-deck messages, and Update refreshes the dots and queue timer every quarter
 * second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public class MatchPanel : XPanel
	{

		public Text Text;
		public Text TimeText;
		public ProxyButton Button0;
		public ProxyButton Button1;

		public GameObject DiscordPanel;

		public Text DiscordText;
		public XButton DiscordButton;

		public ProxyGameObject LoadingTipsProxy;
		private LoadingTipsController LoadingTipsController;


		public ProxyToggle AllowAiMatchToggle;
		public ProxyToggle AllowExpandedWindowToggle;
		public Text SelectedDeckText;

		public Text ErrorText;

		private MatchType matchType;

		private UnityAction clickEnterQueueAction;
		private UnityAction clickBackAction;
		private UnityAction clickCancelAction;

		/// <summary>
		/// Localization key for the intro text. ShowIntro stores it so that
		/// OnMatchMakingDataChanged can fall back to it when not matchmaking.
		/// </summary>
		private string MatchIntro;

		/// <summary>
		/// Localization keys resolved when a status is queued. The two on-deck keys are used as
		/// format strings that take the ready count and the player count.
		/// </summary>
		private const string MatchEnteringQueue = "Match_EnteringQueue";
		private const string MatchLooking = "Match_Looking";
		private const string MatchOnDeckUpdate = "Match_OnDeckUpdate";
		private const string MatchOnDeckReady = "Match_OnDeckReady";

		protected const string MatchCanceled = "Match_Canceled";

		/// <summary>
		/// Button labels, assigned as-is to the buttons' Text.
		/// </summary>
		protected const string BackButtonText = "BACK";
		protected const string CancelButtonText = "CANCEL";
		protected const string EnterQueueButtonText = "ENTER";
		protected const string PlayButtonText = "PLAY";


		/// <summary>
		/// Both buttons start hidden and the texts start empty until Update releases the first
		/// queued message.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// The loading tips controller is fetched once here. SetDiscordPanelActive needs it to
			// show or hide the tips.
			if (XDebug.Verify(LoadingTipsProxy != null)) LoadingTipsController = LoadingTipsProxy.Instance.GetComponent<LoadingTipsController>();

			Button0.VerifySetButtonClickHandler(onButtonClick);

			DiscordButton.VerifySetOpenUrl("https://discord.gg/example");
			DiscordText.VerifySetText(Localization.Get("DiscordText"));

			Text.VerifySetText(string.Empty);
			ErrorText.VerifySetText(string.Empty);

			Button0.VerifySetButtonActive(false);
			Button1.VerifySetButtonActive(false);
		}

		private string messageText;
		private UnityAction onButtonClickAction;

		// Queue pending messages so that they can be
		// 1. Rate limited to update frequency
		// 2. Incorporate minimum display time

		private Queue<Pending> pendingMessages = new Queue<Pending>();

		/// <summary>
		/// Messages are not shown at once. They wait in pendingMessages until updatePendingMessages
		/// releases them. A null text fails the Verify check and nothing is queued.
		/// </summary>
		public void SetMessageText(string text, float minTimeToDisplay, bool showDots, bool showTime, string button0Text=null, UnityAction onButton0Click=null, string button1Text=null, UnityAction onButton1Click=null)
		{
			if (XDebug.Verify(text != null))
			{
				pendingMessages.Enqueue(new Pending(text, minTimeToDisplay, showDots, showTime, button0Text, onButton0Click, button1Text, onButton1Click));
			}
		}

		

		

		/// <summary>
		/// Snapshot of one status message and its button setup. A null Button0Text or Button1Text
		/// hides that button when the message is released.
		/// </summary>
		private class Pending
		{
			public bool ShowDots;
			public bool ShowTime;
			public string MessageText;
			public string Button0Text;
			public UnityAction OnButton0Click;
			public string Button1Text;
			public UnityAction OnButton1Click;

			public float MinTimeToDisplay;

			public Pending(string message, float minTimeToDisplay, bool showDots, bool showTime, string button0, UnityAction onClick0, string button1 = null, UnityAction onClick1 = null)
			{
				ShowDots = showDots;
				ShowTime = showTime;
				MessageText = message;
				MinTimeToDisplay = minTimeToDisplay;
				Button0Text = button0;
				OnButton0Click = onClick0;
				Button1Text = button1;
				OnButton1Click = onClick1;
			}
		}

		public void SetErrorText(string text)
		{
			ErrorText.VerifySetText(text);
		}

		/// <summary>
		/// UpdateInterval throttles the dots and timer refresh in Update. pendingTime is the
		/// Time.time before which the current message must stay on screen.
		/// </summary>
		private const float UpdateInterval = 0.25f;
		private float nextUpdate;
		private float pendingTime;
		private const float PendingBuffer = 0.5f;
		private bool showDots;

		/// <summary>
		/// Pending messages are checked every frame, but the dots and timer advance only once
		/// nextUpdate has passed, which is at most four times a second.
		/// </summary>
		protected void Update()
		{
			updatePendingMessages();

			if (Time.time > nextUpdate)
			{

				updateStatusDots();
				updateStatusTime();

				nextUpdate = Time.time + UpdateInterval;
			}
		}


		/// <summary>
		/// A non-null label shows the button. With a null action the button stays visible but not
		/// interactable, as the ENTER button does while queued. A null label hides the button and
		/// removes its handler.
		/// </summary>
		private void initButton(ProxyButton button, string text, UnityAction action)
		{
			

			if (button != null)
			{
				if (text != null)
				{
					button.Text = text;
					button.VerifySetButtonActive(true);
					button.VerifySetButtonClickHandler(action);
					button.VerifySetButtonInteractable(action != null);
				}
				else
				{
					button.Text = "";
					button.VerifySetButtonActive(false);
					button.VerifySetButtonClickHandler(null);
				}
			}
		}

		/// <summary>
		/// Only one message is released per call, so a backlog drains at no more than one message
		/// per frame.
		/// </summary>
		private void updatePendingMessages()
		{
			float now = Time.time;

			// Check for time to change messages
			if (pendingMessages.Count > 0 && now >= pendingTime)
			{
				Pending nextMessage = pendingMessages.Dequeue();

				// A message equal to the current one, ignoring case, gets no hold time, so
				// repeated identical updates never keep newer ones waiting.
				float showForTime = nextMessage.MinTimeToDisplay;
				if (messageText != null && String.Compare(messageText, nextMessage.MessageText, true) == 0)
					showForTime = 0.0f;

				messageText = nextMessage.MessageText;
				if (Text != null)
					Text.text = messageText;

				if (XDebug.Verify(TimeText != null)) TimeText.gameObject.SetActive(nextMessage.ShowTime);

				showDots = nextMessage.ShowDots;

				initButton(Button0, nextMessage.Button0Text, nextMessage.OnButton0Click);
				initButton(Button1, nextMessage.Button1Text, nextMessage.OnButton1Click);

				// Example: a message with MinTimeToDisplay 0.5 released at 10.0 s keeps anything
				// queued after it waiting until 10.5 s.
				pendingTime = now + showForTime;
			}
		}

		private void updateStatusDots()
		{
			if (!showDots)
				return;

			if (XDebug.Verify(Text != null))
			{
				// Update "..."
				string text = Text.text;
				// Cycles the dots. "Looking..." becomes "Looking." by dropping two characters,
				// then gains one per call ("Looking..", "Looking...") and repeats.
				Text.text = text.EndsWith("...") ? text.Substring(0, text.Length - 2) : text + ".";
			}
		}

		private void updateStatusTime()
		{
			// While a match is on deck, the countdown to its expiry is shown; otherwise the time
			// spent in the queue is shown.
			long milliseconds =
				ClientController.Instance.IsMatchOnDeck ?
				ClientController.Instance.MatchOnDeckExpiry :
				ClientController.Instance.TimeInMatchQueue;
			setTimeText(milliseconds);
		}

		/// <summary>
		/// The match-selected deck is used only when requested and valid; otherwise the equipped
		/// deck is used. Returns true whenever some deck id was found, even when the text reports
		/// it unusable or unnamed. A false return with empty text means no deck at all.
		/// </summary>
		public static bool GetSelectedDeckText(bool useMatchSelectedDeckId, out string text)
		{
			var deckId = useMatchSelectedDeckId ? ClientController.Instance.MatchSelectedDeckId : DBID.Invalid;
			if (!deckId.IsValid && ClientController.Instance.EquippedDigest != null)
				deckId = ClientController.Instance.EquippedDigest.Dbid;

			if (deckId.IsValid)
			{
				var name = ClientController.Instance.DeckList.GetDeckName(deckId);
				if (string.IsNullOrEmpty(name) || !ClientController.Instance.IsDeckUsable(deckId))
					text = Localization.Get("Match_SelectedDeckInvalid");
				else
					text = Localization.GetFormatted("Match_SelectedDeck", name);
				return true;
			}
			else
			{
				text = string.Empty;
				return false;
			}
		}

		public void SetSelectedDeckText(string text)
		{
			// Empty or null text hides the label instead of showing a blank.
			MonoBehaviourUtil.SetGameObjectActive(SelectedDeckText, !string.IsNullOrEmpty(text));
			SelectedDeckText.VerifySetText(text ?? string.Empty);
		}

		void setTimeText(long milliseconds)
		{
			// Acts only while TimeText is active. Once a negative value hides it, it stays hidden
			// until a released message with ShowTime turns it back on.
			if (XDebug.Verify(TimeText != null) && TimeText.gameObject.activeSelf)
			{
				if (milliseconds < 0)
				{
					TimeText.gameObject.SetActive(false);
				}
				else
				{
					// Example: 75000 ms gives "1:15", while 3725000 ms has one hour and gives
					// "1:02:05".
					TimeSpan t = TimeSpan.FromMilliseconds(milliseconds);
					string format = "m:ss";
					if (t.Hours > 0)
						format = "H:mm:ss";
					// The TimeSpan's ticks become a DateTime so that a custom date format string
					// can render them.
					DateTime d = new DateTime(t.Ticks);
					TimeText.text = d.ToString(format);
				}
			}
		}

		/// <summary>
		/// Must be called before ShowIntro, because the intro's ENTER button uses the
		/// clickEnterQueueAction built here.
		/// </summary>
		public void Init(MatchType matchType, System.Action clickEnterQueue, System.Action clickBack, System.Action clickCancel, bool allowAiMatch, bool allowExpandedWindow)
		{
			AllowAiMatchToggle.VerifySetActive(allowAiMatch);
			if (XDebug.Verify(AllowAiMatchToggle != null))
			{
				// The change handler is detached while isOn is loaded from the stored preference
				// for this match type, then attached again so that later toggles write back under
				// the same match type.
				AllowAiMatchToggle.SetValueChanged(null);
				AllowAiMatchToggle.isOn = ClientController.Instance.GetPlayerPrefs_AllowAiMatch(matchType);
				AllowAiMatchToggle.SetValueChanged((bool allow) => { ClientController.Instance.SetPlayerPrefs_AllowAiMatch(matchType, allow); });
			}

			AllowExpandedWindowToggle.VerifySetActive(allowExpandedWindow);
			if (XDebug.Verify(AllowExpandedWindowToggle != null))
			{
				AllowExpandedWindowToggle.SetValueChanged(null);
				AllowExpandedWindowToggle.isOn = ClientController.Instance.GetPlayerPrefs_AllowMatchExpandedWindow(matchType);
				AllowExpandedWindowToggle.SetValueChanged((bool allow) => { ClientController.Instance.SetPlayerPrefs_AllowMatchExpandedWindow(matchType, allow); });
			}

			this.matchType = matchType;

			if (clickEnterQueue != null)
			{
				// Entering the queue first queues the entering message: dots off, timer and
				// Discord panel on, preferences locked, held at least 1 s. CANCEL is live and
				// ENTER is shown but disabled. The caller's callback runs after that.
				clickEnterQueueAction = () =>
				{
					queueStatusState(MatchEnteringQueue, true, false, true, true, false, 1.0f, null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
					clickEnterQueue?.Invoke();
				};
			}
			else
				clickEnterQueueAction = null;

			if (clickBack != null)
			{
				clickBackAction = () =>
				{
					clickBack?.Invoke();
				};
			}
			else
				clickBackAction = null;

			if (clickCancel != null)
			{
				clickCancelAction = () =>
				{
					clickCancel?.Invoke();
				};
			}
			else
				clickCancelAction = null;
		}

		public override void Show(bool immediate = false)
		{
			base.Show(immediate);
			// Resetting the hold lets the first queued message appear on the next frame instead of
			// waiting out an earlier hold time.
			pendingTime = 0;
		}

		// This will be shown until new status info is supplied
		public void ShowIntro(string matchIntro = null)
		{
			// Clearing the queue and the hold time makes the intro replace any backlog
			// immediately. The intro stays until a new status is queued.
			pendingMessages.Clear();
			pendingTime = 0;

			MatchIntro = matchIntro;

			queueStatusState(MatchIntro, true, false, false, false, true, 0.0f, null, EnterQueueButtonText, clickEnterQueueAction);
		}

		/// <summary>
		/// button1/action1 form the primary pair and land on Button1. button2/action2 (CANCEL when
		/// given) land on Button0, because SetMessageText takes the Button0 arguments first. The
		/// preference toggles and the Discord panel change right away, while the text and buttons
		/// wait in the queue.
		/// </summary>
		private void queueStatusState(string statusText, bool localize, bool dots, bool showTime, bool enableDiscord, bool enableMatchmakingPreferences, float minTime, Action<ProxyButton, ProxyButton> onActivate, string button1, UnityAction action1, string button2 = null, UnityAction action2 = null)
		{
			AllowAiMatchToggle.VerifySetInteractable(enableMatchmakingPreferences);
			AllowExpandedWindowToggle.VerifySetInteractable(enableMatchmakingPreferences);

			// Configure the description text
			string text = !string.IsNullOrEmpty(statusText) ?
				localize ? Localization.Get(statusText) : statusText :
				string.Empty;
			SetMessageText(text, minTime, dots, showTime, button2, action2, button1, action1);

			SetDiscordPanelActive(enableDiscord);

			// Refreshes the timer now rather than waiting for Update's next tick.
			if (showTime)
				updateStatusTime();
		}

		/// <summary>
		/// Readies the local player only while a match is on deck. The button is then disabled, so
		/// a second click can't send another ready.
		/// </summary>
		private void startMatch(ProxyButton button)
		{
			if (ClientController.Instance.IsMatchOnDeck)
			{
				ClientController.Instance.MatchReady(true);

				if (button != null)
				{
					button.Instance.interactable = false;
				}
			}
		}

		private void cancelMatch()
		{
			clickCancelAction?.Invoke();
		}


		/// <summary>
		/// The switch handles one-off events, and the block after it always queues a state message
		/// as well. So on cancel, Match_Canceled shows for at least 0.5 s before the state-derived
		/// message replaces it.
		/// </summary>
		public void OnMatchMakingDataChanged(ClientController.MatchMakingEvent matchMakingEvent, bool isMatchmaking)
		{
			switch (matchMakingEvent)
			{
				case ClientController.MatchMakingEvent.ReturnToQueue:
				case ClientController.MatchMakingEvent.Cancelled:
					queueStatusState(MatchCanceled, true, false, false, false, false, 0.5f, null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
					break;
				case ClientController.MatchMakingEvent.MatchOnDeck:
					// Auto-ready fires only when the panel is active, auto-ready is allowed, and
					// the local player hasn't readied yet, so repeated events don't resend it.
					if (isMatchmaking && IsActive() && ClientController.Instance.MatchAllowAutoReady && !ClientController.Instance.MatchLocalPlayerReady)
					{
						ClientController.Instance.MatchReady(true);
					}
					break;
			}

			if (isMatchmaking && ClientController.Instance.IsMatchOnDeck)
			{
				UnityAction action1 = null;
				// PLAY has an action only until the local player is ready; afterwards it stays
				// visible but disabled.
				if (!ClientController.Instance.MatchLocalPlayerReady)
					action1 = () => { startMatch(Button0); };

				// Example: with 1 of 2 players ready, the chosen key is formatted with 1 and 2.
				// The text is already localized, which is why localize is false in the call below.
				var text = Localization.GetFormatted(
					ClientController.Instance.MatchLocalPlayerReady ? MatchOnDeckReady : MatchOnDeckUpdate,
					ClientController.Instance.MatchReadyCount, ClientController.Instance.MatchPlayerCount);
				queueStatusState(text, false, false, true, false, false, UpdateInterval, null, PlayButtonText, action1, CancelButtonText, cancelMatch);
			}
			else if (isMatchmaking && ClientController.Instance.InMatchQueue)
			{
				queueStatusState(MatchLooking, true, false, true, true, true, UpdateInterval, null, EnterQueueButtonText, null, CancelButtonText, cancelMatch);
			}
			else
			{
				queueStatusState(MatchIntro, true, false, false, false, true, 0.0f, null, EnterQueueButtonText, clickEnterQueueAction);
			}
		}

		private void onButtonClick()
		{
			if (onButtonClickAction != null)
			{
				onButtonClickAction();
			}
			else
			{
				Hide();
			}
		}

		public void SetButtonInteractable(bool value)
		{
			Button0.VerifySetButtonInteractable(value);
		}

		/// <summary>
		/// The loading tips follow the Discord panel and are toggled only when their current state
		/// differs.
		/// </summary>
		public void SetDiscordPanelActive(bool active)
		{
			if (XDebug.Verify(DiscordPanel!=null))
			{
				DiscordPanel.SetActive(active);
			}

			if (XDebug.Verify(LoadingTipsController != null))
			{
				if( active != LoadingTipsController.IsShowing)
				{
					if (active)
						LoadingTipsController.ShowLoadingTips();
					else
						LoadingTipsController.HideLoadingTips();
				}
			}
		}

	}
}
