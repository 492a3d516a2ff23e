using System.Collections;
using BrisaTec.Ccg;
using UnityEngine;

namespace BrisaTec.Util
{
	/// <summary>
	/// A panel of the main menu's band, one of each kind: the live one is T.Instance from its Awake to its OnDestroy.
	/// Show takes the parameters the panel is opened with (each kind reads its own). With EnableOffscreenMove a Hide
	/// that is not immediate first slides the panel off the screen's side over MoveTime; PanelHidden tells that the
	/// panel has been hidden and not shown since. InstantiateAndShow makes the panel (once) and shows it as the main
	/// menu's load-in panel, which closes it when that modal state is closed.
	/// </summary>
	public class XBandPanel<T> : XPanel where T : XBandPanel<T>
	{
		public float MoveTime = 0.4f;
		public bool EnableOffscreenMove = true;

		protected static T instance;
		private Vector2 shownPosition;
		private bool hasShownPosition;
		private Coroutine moveCoroutine;

		public static T Instance
		{
			get { return instance; }
		}

		public static bool IsInstantiated
		{
			get { return instance != null; }
		}

		public bool PanelHidden { get; private set; }

		/// <summary>The panel is up: active and not hidden.</summary>
		public bool PanelShown
		{
			get { return !PanelHidden && IsActive(); }
		}

		protected override void Awake()
		{
			base.Awake();
			XDebug.Verify(instance == null || instance == this, "XBandPanel<{0}>: a second instance", typeof(T).Name);
			instance = (T)this;
		}

		protected override void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
			base.OnDestroy();
		}

		protected static bool InstantiateAndShow(EPanel panel, T prefab, Transform parent, bool pushed, bool immediate)
		{
			if (instance == null)
			{
				if (!XDebug.Verify(prefab != null, "XBandPanel<{0}>.InstantiateAndShow: no prefab", typeof(T).Name))
				{
					return false;
				}
				Instantiate(prefab, parent, false);
				if (!XDebug.Verify(instance != null, "XBandPanel<{0}>.InstantiateAndShow: the copy did not wake", typeof(T).Name))
				{
					return false;
				}
			}
			T shown = instance;
			ClientController.SetModalStateForPanel(panel, ModalState.MainMenuLoadInPanel, shown, pushed, () => shown.Hide());
			shown.Show(immediate);
			return true;
		}

		public override void Show(bool immediate = false)
		{
			Show(immediate, null);
		}

		public virtual void Show(bool immediate = false, object param = null)
		{
			MonoBehaviourUtil.SafeStopCoroutine(this, ref moveCoroutine);
			RectTransform rect = RectTransform;
			if (rect != null && hasShownPosition)
			{
				rect.anchoredPosition = shownPosition;
			}
			PanelHidden = false;
			base.Show(immediate);
		}

		public override void Hide(bool immediate = false)
		{
			PanelHidden = true;
			RectTransform rect = RectTransform;
			if (immediate || !EnableOffscreenMove || MoveTime <= 0f || rect == null || !gameObject.activeInHierarchy)
			{
				base.Hide(immediate);
				return;
			}
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref moveCoroutine, moveOffscreen(rect));
		}

		private IEnumerator moveOffscreen(RectTransform rect)
		{
			if (!hasShownPosition)
			{
				shownPosition = rect.anchoredPosition;
				hasShownPosition = true;
			}
			Vector2 offscreen = shownPosition + new Vector2(Screen.width, 0f);
			for (float t = 0f; t < MoveTime; t += Time.deltaTime)
			{
				rect.anchoredPosition = Vector2.Lerp(shownPosition, offscreen, t / MoveTime);
				yield return null;
			}
			rect.anchoredPosition = offscreen;
			moveCoroutine = null;
			base.Hide(true);
		}
	}
}
