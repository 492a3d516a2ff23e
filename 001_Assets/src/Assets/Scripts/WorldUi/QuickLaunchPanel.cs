/*
 * A launch prompt with a title, name, Go button and background art that runs a supplied action
 * when Go is pressed. It starts centred. Showing it while centred schedules a dock after DockTime
 * seconds. Docking reparents it under the QuickDock target and sets the state to Docking; the
 * panel's next move end sets it to Docked. While the pointer is over the panel, or after Go was
 * pressed, preventDock makes every dock attempt reschedule itself for another DockTime.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BrisaTec.Util;
using XDebug = BrisaTec.XDebug;

namespace BrisaTec.Ccg
{
	public class QuickLaunchPanel : XPanel, IPointerEnterHandler, IPointerExitHandler
	{
		public enum EState
		{
			Center,
			Docking,
			Docked
		}

		public float DockTime = 20;
		public float MoveTime = 0.45f;
		public RawImage Background;
		public float BackgroundAspectRatio = 1.8461539f;
		public Text TitleLabel;
		public Text NameLabel;
		public ProxyButton GoButton;
		public RectTransform InTarget;
		public QuickDock DockTarget;
		private Action onGoAction;
		private bool preventDock;
		private Coroutine waitingToDockCoroutine;
		public EState State { get; private set; }
		public bool IsCentered { get { return State == EState.Center; } }

		protected override void Start()
		{
			State = EState.Center;
			base.Start();
			ProxyButton.VerifySetButtonClickHandler(GoButton, onClickGoButton);
		}

		/// <summary>
		/// Title and name are localization keys and are skipped when empty. The button text is set
		/// as given. The background texture is cropped to BackgroundAspectRatio through its UV
		/// rect.
		/// </summary>
		public void update(string title, string name, string button, GUID background, Action action, bool immediate = false)
		{
			if (XDebug.Verify(TitleLabel != null && !string.IsNullOrEmpty(title)))
			{
				TitleLabel.text = Localization.Get(title);
			}
			if (XDebug.Verify(NameLabel != null && !string.IsNullOrEmpty(name)))
			{
				NameLabel.text = Localization.Get(name);
			}
			GoButton.Text = button;
			if (XDebug.Verify(Background != null && background != GUID.Invalid))
			{
				var tex = CardUtil.LoadTexture(background);
				if (tex != null)
				{
					Background.texture = tex;
					Background.uvRect = ArtDatabase.Instance.GetUVRect(background, tex, BackgroundAspectRatio);
				}
			}
			onGoAction = action;
		}

		public void Show(string title, string name, string button, GUID background, Action action, bool immediate = false)
		{
			gameObject.SetActive(true);
			update(title, name, button, background, action);
			base.Show(immediate);
			// Only a centred panel schedules docking, so showing a panel that is already docking
			// or docked starts no timer.
			if (State == EState.Center)
			{
				Dock(true);
			}
		}

		public void Refresh(string title, string name, string button, GUID background, Action action)
		{
			// Refresh updates an inactive panel's contents only when it is next shown.
			if (!IsActive())
			{
				return;
			}
			update(title, name, button, background, action);
		}

		public override void Hide(bool immediate = false)
		{
			base.Hide(immediate);
		}

		public void Dock(bool delayed)
		{
			// Either flag restarts the timer. Shown at t=0, it tries at t=20. If the pointer is
			// over it then, the next try is at t=40.
			if (preventDock | delayed)
			{
				MonoBehaviourUtil.SafeStopCoroutine(this, ref waitingToDockCoroutine);
				waitingToDockCoroutine = MonoBehaviourUtil.DoAfterDelay(this, DockTime, () => Dock(false));
				return;
			}
			if (XDebug.Verify(InTarget != null && DockTarget != null))
			{
				MonoBehaviourUtil.SafeStopCoroutine(this, ref waitingToDockCoroutine);
				State = EState.Docking;
				// Reparenting under the dock changes the dock's children, which is what lays this
				// panel out and moves it into place.
				transform.SetParent(DockTarget.transform);
				GlobalSingleton<AudioData>.Instance.UiNextMissionMove?.Play2D();
			}
		}

		public override void OnMoveEnd()
		{
			// Any move end marks the panel as Docked.
			State = EState.Docked;
			base.OnMoveEnd();
		}

		void onClickGoButton()
		{
			if (onGoAction != null)
			{
				// After Go, docking stays blocked until the pointer leaves the panel.
				preventDock = true;
				onGoAction();
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			preventDock = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			preventDock = false;
		}
	}
}
