/*
 * Lets the player pick a profile portrait from a scroll view and submit it to the client
 * controller. Show re-enables input, wires the scroll view and OK button once, then rebuilds the
 * slugs: unlocked portraits first, with the current one marked, then portraits that are not
 * hidden. Scrolling enables OK only for an unlocked portrait other than the current one. OK marks
 * the choice, sends the change request and disables the panel. Once the request's callback
 * arrives, a coroutine waits half a second, re-enables the panel and pops it from the main menu.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using BrisaTec.Util;
using XDebug = BrisaTec.XDebug;


namespace BrisaTec.Ccg
{
	public class PortraitSelectionUi : XBandPanel<PortraitSelectionUi>
	{
		public PortraitSlug PortraitSlugPrefab;
		public PortraitScrollView PortraitScrollView;
		public ProxyButton OKButton;
		public MObject SelectSound;
		private List<PortraitSlug> portraitSlugs = new List<PortraitSlug>();
		private bool initialized;
		private Coroutine delayedHidePanelCoroutine;


		/// <summary>
		/// Runs its body once per instance, guarded by initialized, so the scroll-changed handler
		/// is subscribed once and never added again on each Show.
		/// </summary>
		private void init()
		{
			if (!initialized)
			{
				if (XDebug.Verify(PortraitScrollView != null))
				{
					PortraitScrollView.AutoSelectOnScroll = false;
					PortraitScrollView.OnCurrentChanged += onCurrentScrollChanged;
					PortraitScrollView.Init(portraitSlugs);
				}
				ProxyButton.VerifySetButtonClickHandler(OKButton, ClickOk);
				initialized = true;
			}
		}


		public override void Show(bool immediate = false, object param = null)
		{
			EnableOffscreenMove = false;
			// Hide and ClickOk switch input off, so every Show turns it back on before rebuilding.
			PortraitScrollView.Interactable = true;
			Interactable = true;
			init();
			initSlugs();
			base.Show(immediate, param);
		}


		public override void Hide(bool immediate = false)
		{
			// Cancels a pending delayed pop so it cannot pop the panel after it has already been
			// hidden.
			MonoBehaviourUtil.SafeStopCoroutine(this, ref delayedHidePanelCoroutine);
			PortraitScrollView.Interactable = false;
			if (immediate == false && PanelHidden == false)
			{
				// The scroll view's hide animation uses the fade time when an XPanelFade is
				// attached, and MoveTime otherwise; it runs only for an animated hide of a visible
				// panel.
				var animationDurationSeconds = MoveTime;
				var canvasGroupFade = GetComponent<XPanelFade>();
				if (canvasGroupFade != null)
				{
					animationDurationSeconds = canvasGroupFade.FadeTime;
				}
				PortraitScrollView.DoHideAnimation(animationDurationSeconds);
			}
			base.Hide(immediate);
		}

		private void popPanel()
		{
			if (SceneSingleton<MainMenu2>.IsInstantiated)
			{
				SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.PortraitSelect);
			}
		}

		private void initSlugs()
		{
			if (!XDebug.Verify(PortraitScrollView != null))
			{
				return;
			}
			PortraitScrollView.Clear();
			var currentPortrait = GlobalSingleton<ClientController>.Instance.Portrait;
			// Shared by both passes, so each portrait GUID gets one slug. For database entries A
			// (unlocked), B (locked, not hidden), A again and C (hidden, locked), pass one adds A,
			// pass two adds B, and the second A and C are skipped.
			var hashSet = new HashSet<GUID>();
			foreach (var playerPortraitData in MTSingleton<WorldDatabase>.Instance.GetPlayerPortraits())
			{
				if (!hashSet.Contains(playerPortraitData.Portrait) &&
					GlobalSingleton<ClientController>.Instance.PlayerData.UnlockedPlayerPortraits.Contains(playerPortraitData.Portrait))
				{
					hashSet.Add(playerPortraitData.Portrait);
					var xbagSlug = PortraitScrollView.AddSlug(PortraitSlugPrefab);
					if (XDebug.Verify(xbagSlug != null))
					{
						xbagSlug.Init(this, playerPortraitData.Portrait, true);
						xbagSlug.Selected = xbagSlug.Art == currentPortrait;
					}
				}
			}
			foreach (var playerPortraitData in MTSingleton<WorldDatabase>.Instance.GetPlayerPortraits())
			{
				if (!hashSet.Contains(playerPortraitData.Portrait) && playerPortraitData.Hidden == false)
				{
					hashSet.Add(playerPortraitData.Portrait);
					var xbagSlug = PortraitScrollView.AddSlug(PortraitSlugPrefab);
					if (XDebug.Verify(xbagSlug != null))
					{
						xbagSlug.Init(this, playerPortraitData.Portrait, false);
					}
				}
			}
			PortraitScrollView.Show(true);
			// FindIndex returns -1 when the current portrait has no slug, and in that case nothing
			// is selected.
			var currentIndex = portraitSlugs.FindIndex(ii => ii.Art == currentPortrait);
			if (currentIndex >= 0)
			{
				PortraitScrollView.Select(currentIndex);
			}
		}

		private void onCurrentScrollChanged()
		{
			var xpanel = PortraitScrollView.CurrentSlug;
			// A missing current slug counts as locked, and the && then short-circuits before
			// xpanel.Art is read.
			var isLocked = xpanel != null ? xpanel.IsLocked : true;
			if (XDebug.Verify(OKButton != null))
			{
				OKButton.Instance.Interactable = !isLocked && xpanel.Art != GlobalSingleton<ClientController>.Instance.Portrait;
			}
		}

		private IEnumerator delayedHidePanel(SetPlayerProfileDataMessage message)
		{
			// When the callback's argument is not a SetPlayerProfileDataMessage, input comes back
			// but the panel stays open.
			if (!XDebug.Verify(message != null))
			{
				Interactable = true;
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
			Interactable = true;
			popPanel();
		}

		private void ClickOk()
		{
			if (XDebug.Verify(PortraitScrollView != null))
			{
				var currentIndex = PortraitScrollView.Current;
				// Current can be out of range, for example when the list is empty, so the click is
				// ignored instead of indexing.
				if (!XDebug.Verify(currentIndex >= 0 && currentIndex < portraitSlugs.Count))
				{
					return;
				}
				var portrait = portraitSlugs[currentIndex].Art;
				foreach (var item in portraitSlugs)
				{
					item.Selected = item.Art == portrait;
				}
				SelectSound?.Play2D();
				// Interactable is turned off only when ChangePlayerProfile returns true. Its
				// callback starts delayedHidePanel through the same coroutine slot that Hide
				// cancels.
				if (GlobalSingleton<ClientController>.Instance.ChangePlayerProfile(portrait, 
					untypedMessage => 
						MonoBehaviourUtil.SafeStartCoroutine(this, ref delayedHidePanelCoroutine,
						delayedHidePanel(untypedMessage as SetPlayerProfileDataMessage))))
				{
					Interactable = false;
				}
			}
		}
	}
}
