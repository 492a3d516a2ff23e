using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The base of the casual match panels (1v1, 2v2): the rules text, the status of the matchmaking queue with its two
	/// buttons (OkButton: enter, play; CancelButton: cancel, back), and the player's matchmaking preferences. Status
	/// states are queued and each shows for at least its minimum time; the derived panel says which match it queues
	/// for and which texts it shows.
	/// </summary>
	public abstract class CasualBasePanel<T> : XBandPanel<T> where T : CasualBasePanel<T>
	{
		public Text RulesText;
		public Text StatusText;
		public Text TimeText;
		public ProxyButton OkButton;
		public ProxyButton CancelButton;
		public ProxyButton BackButton;
		public GameObject DiscordPanel;
		public ProxyToggle AllowAiMatchToggle;
		public ProxyToggle AllowExpandedWindowToggle;

		protected const string MatchCanceled = "Match_Canceled";
		protected const string EnterQueueButtonText = "ENTER";
		protected const string CancelButtonText = "CANCEL";
		protected const string PlayButtonText = "PLAY";

		private class StatusState
		{
			public string Text;
			public bool Dots;
			public bool ShowTime;
			public bool EnableDiscord;
			public bool EnableMatchmakingPreferences;
			public float MinTime;
			public Action<ProxyButton, ProxyButton> OnActivate;
			public string Button1;
			public UnityAction Action1;
			public string Button2;
			public UnityAction Action2;
		}

		private readonly Queue<StatusState> statusStates = new Queue<StatusState>();
		private float statusUntil;
		private bool showDots;
		private float nextDots;
		private ulong matchToken;

		protected abstract MatchType matchType { get; }
		protected abstract string MatchMakingIntro { get; }
		protected abstract string EnteringQueue { get; }
		protected abstract string LookingForOpponent { get; }
		protected abstract string MatchMakingQueueUpdate { get; }
		protected abstract string MatchOnDeckUpdate { get; }
		protected abstract string MatchOnDeckReady { get; }

		/// <summary>Whether the player is in this panel's matchmaking queue.</summary>
		public virtual bool IsMatchmaking
		{
			get { return ClientController.IsInstantiated && ClientController.Instance.MatchQueueMatchType == matchType; }
		}

		/// <summary>Puts the player in the queue (enterMatchQueue) and shows that.</summary>
		protected abstract void EnterQueue();

		/// <summary>Leaves the panel.</summary>
		protected abstract void clickBackCancel();

		protected virtual void init()
		{
			ProxyButton.VerifySetButtonClickHandler(BackButton, clickBackCancel);
			initPreference(AllowAiMatchToggle, ClientController.Instance.GetPlayerPrefs_AllowAiMatch(matchType),
				allow => ClientController.Instance.SetPlayerPrefs_AllowAiMatch(matchType, allow));
			initPreference(AllowExpandedWindowToggle, ClientController.Instance.GetPlayerPrefs_AllowMatchExpandedWindow(matchType),
				allow => ClientController.Instance.SetPlayerPrefs_AllowMatchExpandedWindow(matchType, allow));
		}

		private static void initPreference(ProxyToggle toggle, bool value, UnityAction<bool> onChanged)
		{
			if (toggle != null)
			{
				toggle.SetValueChanged(null);
				toggle.isOn = value;
				toggle.SetValueChanged(onChanged);
			}
		}

		/// <summary>Enter button: queues for the match once the player has seen today's coin limit warning.</summary>
		protected void clickEnterQueue()
		{
			if (!IsActive())
			{
				return;
			}
			Transform parent = SceneSingleton<MainMenu2>.IsInstantiated ? SceneSingleton<MainMenu2>.Instance.LoadInPanelParent : transform;
			RankedPanel.ShowCoinLimitWarningIfNeeded(matchType, parent, continueAnyway =>
			{
				if (continueAnyway)
				{
					EnterQueue();
				}
			});
		}

		/// <summary>Joins the matchmaking queue; the server's answers go to handler.</summary>
		protected void enterMatchQueue(MatchType type, Action<NetMessage, ResponseTable.CallbackContext> handler)
		{
			matchToken = ClientController.Instance.GetResponseToken();
			ClientController.Instance.RegisterMessageHandler(this, matchToken, handler);
			ClientController.Instance.JoinMatchmakingQueue(type, matchToken, null, DBID.Invalid);
		}

		/// <summary>Keeps listening to the queue's answers (a handler is called once per registration).</summary>
		protected void reregisterMatchHandler(Action<NetMessage, ResponseTable.CallbackContext> handler)
		{
			if (matchToken != 0)
			{
				ClientController.Instance.RegisterMessageHandler(this, matchToken, handler);
			}
		}

		protected void cancelMatch()
		{
			if (IsMatchmaking)
			{
				ClientController.Instance.CancelMatchQueue();
			}
			if (matchToken != 0)
			{
				ClientController.Instance.UnregisterMessageHandler(matchToken);
				matchToken = 0;
			}
		}

		protected void startMatch(ProxyButton button)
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

		/// <summary>Queues a status: its text (a key when localize), dots, the queue time, the Discord panel, the preferences and the buttons.</summary>
		protected void queueStatusState(string statusText, bool localize, bool dots, bool showTime, bool enableDiscord, bool enableMatchmakingPreferences, float minTime, Action<ProxyButton, ProxyButton> onActivate, string button1, UnityAction action1, string button2 = null, UnityAction action2 = null)
		{
			statusStates.Enqueue(new StatusState
			{
				Text = string.IsNullOrEmpty(statusText) ? string.Empty : localize ? Localization.Get(statusText) : statusText,
				Dots = dots,
				ShowTime = showTime,
				EnableDiscord = enableDiscord,
				EnableMatchmakingPreferences = enableMatchmakingPreferences,
				MinTime = minTime,
				OnActivate = onActivate,
				Button1 = button1,
				Action1 = action1,
				Button2 = button2,
				Action2 = action2,
			});
		}

		/// <summary>Shows the next queued status now, whatever time the current one has left.</summary>
		protected void flushStatusStateQueue()
		{
			statusUntil = 0f;
			showNextStatusState();
		}

		protected virtual void Update()
		{
			if (Time.time >= statusUntil)
			{
				showNextStatusState();
			}
			if (showDots && StatusText != null && Time.time >= nextDots)
			{
				string text = StatusText.text;
				StatusText.text = text.EndsWith("...") ? text.Substring(0, text.Length - 3) : text + ".";
				nextDots = Time.time + 0.25f;
			}
			if (TimeText != null && TimeText.gameObject.activeSelf && ClientController.IsInstantiated)
			{
				long milliseconds = ClientController.Instance.IsMatchOnDeck ? ClientController.Instance.MatchOnDeckExpiry : ClientController.Instance.TimeInMatchQueue;
				TimeText.text = TimeSpan.FromMilliseconds(Math.Max(0L, milliseconds)).ToString(@"m\:ss");
			}
		}

		private void showNextStatusState()
		{
			if (statusStates.Count == 0)
			{
				return;
			}
			StatusState state = statusStates.Dequeue();
			if (StatusText != null)
			{
				StatusText.text = state.Text;
			}
			if (TimeText != null)
			{
				TimeText.gameObject.SetActive(state.ShowTime);
			}
			if (DiscordPanel != null)
			{
				DiscordPanel.SetActive(state.EnableDiscord);
			}
			if (AllowAiMatchToggle != null)
			{
				AllowAiMatchToggle.interactable = state.EnableMatchmakingPreferences;
			}
			if (AllowExpandedWindowToggle != null)
			{
				AllowExpandedWindowToggle.interactable = state.EnableMatchmakingPreferences;
			}
			showDots = state.Dots;
			initButton(OkButton, state.Button1, state.Action1);
			initButton(CancelButton, state.Button2, state.Action2);
			if (state.OnActivate != null)
			{
				state.OnActivate(OkButton, CancelButton);
			}
			statusUntil = Time.time + state.MinTime;
		}

		private static void initButton(ProxyButton button, string text, UnityAction action)
		{
			if (button == null)
			{
				return;
			}
			button.gameObject.SetActive(text != null);
			button.Text = text ?? string.Empty;
			button.SetButtonClickHandler(action);
			button.Interactable = action != null;
		}
	}
}
