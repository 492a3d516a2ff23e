/*
 * Escape menu that wires its buttons for the current context when enabled, fades itself in and
 * out, and opens the options, missions/achievements and guide submenus. OnEnable picks one of
 * three button layouts: a live match, a game that is not live, or the main menu. ToggleEscapeMenu
 * opens the menu and registers closeMenu with the SettingsMenu modal state, so the modal state
 * tracks whether the menu is open. Each submenu fades the main menu out and brings it back when
 * the submenu closes. Deactivation waits for the fade-out to finish, through handlers on the main
 * canvas group's lerp-complete event.
 */
using System;
using BrisaTec.Util;
using Moona;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace BrisaTec.Ccg
{
	public class EscapeMenu : MonoBehaviour
	{
		#region unity members

        /// <summary>
        /// Fades the boxed container for missions and achievements; snapped to zero on each enable
        /// and turned on by ToggleMissionsPanel.
        /// </summary>
        public LerpToggleCanvasGroup SubmenuParentBoxedCanvas;

        /// <summary>
        /// Parent under which the daily missions and achievement panels are shown.
        /// </summary>
        public Transform SubmenuParentBoxed;

        /// <summary>
        /// Title above the boxed submenu, switched between the missions and achievements titles.
        /// </summary>
        public Text SubmenuBoxedText;

        /// <summary>
        /// Button in the boxed submenu that swaps between daily missions and achievements.
        /// </summary>
        public ProxyButton SubmenuButton;

        /// <summary>
        /// Parent for the options panel and the guide panel.
        /// </summary>
        public Transform SubmenuParent;

        /// <summary>
        /// Turned on at once when the menu shows, but turned off only after the fade-out completes
        /// (see OnGlowsFaded).
        /// </summary>
        public Transform Glows;

		/// <summary>
		/// Main fade for the menu; required, since OnEnable deactivates the object when it is
		/// missing.
		/// </summary>
		public LerpToggleCanvasGroup LerpToggleCanvasGroup;

		/// <summary>
		/// Played when the menu shows; stopped with children and cleared when it hides.
		/// </summary>
		public ParticleSystem[] ParticleSystems;

		public ProxyButton Options;

        public ProxyButton Missions;

		public ProxyButton Concede;

		public ProxyButton Resume;

		public ProxyButton Suspend;

		public ProxyButton Guide;

		/// <summary>
		/// Refreshed on every showMenu call, emptied when no game is valid, and copied to the
		/// clipboard by Update.
		/// </summary>
		public Text MatchId;

        public GuidePanel GuidePrefab;

        /// <summary>
        /// Created the first time ClickGuide runs and reused after that.
        /// </summary>
        private GuidePanel guidePanel; 

		#endregion

        /// <summary>
        /// Show fades in; Hide fades out but leaves the object active while a submenu is open;
        /// HideAndDisable also deactivates the object once the fade-out has finished.
        /// </summary>
        private enum ShowMenuStyle
        {
            Show,
            Hide,
            HideAndDisable
        }

		#region event handlers

		private void OnEnable()
		{
			// Do not allow the escape menu to be turned on unless the correct setup is verified.
			if (!XDebug.Verify(
				LerpToggleCanvasGroup != null))
			{
				// Returning here skips all the button wiring, and showMenu would otherwise
				// dereference the missing canvas group.
				gameObject.SetActive(false);
				return;
			}

            if (XDebug.Verify(
                    SubmenuParentBoxedCanvas != null))
            {
                // The boxed submenu always starts hidden, with no animation, whenever the menu is
                // enabled.
                SubmenuParentBoxedCanvas.SnapTo(.0f);
            }

			// This object can be activated when the menu button is pressed in the MainMenu screen or
			// when the escape key is pressed while playing a match.  Configure the buttons and menu
			// differently depending on whether we're in the MainMenu scene or not.
			if (GameController.IsGameValid)
			{
				ProxyButton.VerifySetButtonClickHandler(Options, ToggleOptionsPanel);
				ProxyButton.VerifySetButtonInteractable(Options, true);

                // In a live match Missions and Concede are active and Suspend is shown only in
                // single player. A game that is not live disables Missions, hides Suspend and
                // turns Concede into a quit button that calls ClickQuit.
                if (SceneSingleton<GameController>.Instance.IsLive)
                {
                    ProxyButton.VerifySetButtonClickHandler(Missions, ToggleMissionsPanel);
                    ProxyButton.VerifySetButtonInteractable(Missions, true);

					Concede.Text = "Concede";
					ProxyButton.VerifySetButtonClickHandler(Concede, ClickConcede);
					ProxyButton.VerifySetButtonInteractable(Concede, true);
					if (SceneSingleton<GameController>.Instance.IsSinglePlayer)
					{
                        ProxyButton.VerifySetButtonActive(Suspend, true);
						ProxyButton.VerifySetButtonClickHandler(Suspend, ClickSuspend);
						ProxyButton.VerifySetButtonInteractable(Suspend, true);
					}
					else
					{
                        ProxyButton.VerifySetButtonActive(Suspend, false);
					}
				}
				else
				{
					ProxyButton.VerifySetButtonClickHandler(Missions, null);
					ProxyButton.VerifySetButtonInteractable(Missions, false);

					ProxyButton.VerifySetButtonInteractable(Suspend, false);
                    ProxyButton.VerifySetButtonActive(Suspend, false);
					Concede.Text = "ExitGame";
					ProxyButton.VerifySetButtonClickHandler(Concede, ClickQuit);
					ProxyButton.VerifySetButtonInteractable(Concede, true);
				}
			}
			else if (XDebug.Verify(
					 SceneSingleton<MainMenu2>.IsInstantiated))
			{
				// In the main menu Missions is hidden, Suspend becomes a quit button and Concede a
				// logout button, which is interactable only while the client is logged in.
				ProxyButton.VerifySetButtonClickHandler(Options, ToggleOptionsPanel);
				ProxyButton.VerifySetButtonInteractable(Options, true);

				ProxyButton.VerifySetButtonActive(Missions, false);

				Suspend.Text = "Menu_Quit";
                ProxyButton.VerifySetButtonActive(Suspend, true);
				ProxyButton.VerifySetButtonClickHandler(Suspend, SceneSingleton<MainMenu2>.Instance.QuitMenuClick);
				ProxyButton.VerifySetButtonInteractable(Suspend, true);

				Concede.Text = "Menu_Logout";
				bool logoutEnabled = SceneSingleton<MainMenu2>.IsInstantiated && GlobalSingleton<ClientController>.Instance.IsLoggedIn;
				ProxyButton.VerifySetButtonClickHandler(Concede, SceneSingleton<MainMenu2>.Instance.OnClickLogoutButton);
				ProxyButton.VerifySetButtonInteractable(Concede, logoutEnabled);
			}

			// Resume and Guide are wired in every branch, including when neither a valid game nor
			// the main menu is found.
			ProxyButton.VerifySetButtonClickHandler(Resume, ToggleEscapeMenu);
			ProxyButton.VerifySetButtonInteractable(Resume, true);

            ProxyButton.VerifySetButtonActive(Guide, true);
            ProxyButton.VerifySetButtonClickHandler(Guide, ClickGuide);
            ProxyButton.VerifySetButtonInteractable(Guide, true);
		}

		/// <summary>
		/// Removes the lerp handlers that can still be subscribed if the object is destroyed in the
		/// middle of a fade.
		/// </summary>
		private void OnDestroy()
		{
			LerpToggleCanvasGroup.OnLerpComplete -= OnHideAndDisable;
			LerpToggleCanvasGroup.OnLerpComplete -= OnGlowsFaded;
		}

		/// <summary>
		/// When the SettingsMenu modal is active, this clears it instead of opening the menu.
		/// Otherwise the menu opens unless the GameEnd modal is active. If the object was inactive,
		/// SetActive(true) runs OnEnable, which rewires the buttons before showMenu fades the menu
		/// in.
		/// </summary>
		public void ToggleEscapeMenu()
		{
			if (ModalStates.Instance.IsActive(ModalState.SettingsMenu))
			{
				// The parameter will be unused for this modal state close action.
				ModalStates.Instance.Clear(ModalState.SettingsMenu, null);
			}
			else if (!ModalStates.Instance.IsActive(ModalState.GameEnd))
			{
				if (ModalStates.Instance.IsActive(ModalState.CardZoom))
				{
					ModalStates.Instance.Clear(ModalState.CardZoom, null);
				}

				gameObject.SetActive(true);
				showMenu(EscapeMenu.ShowMenuStyle.Show);

				ModalStates.Instance.Set(
					ModalState.SettingsMenu,
					null,
					closeMenu);
			}
		}

        /// <summary>
        /// Close action passed to the SettingsMenu modal state: animates the submenus out, then
        /// fades the menu and deactivates it.
        /// </summary>
        private void closeMenu()
        {
            hideSubMenus(immediate:false);
            showMenu(EscapeMenu.ShowMenuStyle.HideAndDisable);
        }

        /// <summary>
        /// Missions and achievements are hidden only while the boxed canvas is on. Options and the
        /// guide are hidden either way. With immediate set, the boxed canvas snaps to zero instead
        /// of fading.
        /// </summary>
        private void hideSubMenus(bool immediate)
        {
            if (SubmenuParentBoxedCanvas.IsOn)
            {
                if (DailyMissionsPanel.Instance != null)
                {
                    DailyMissionsPanel.Instance.Hide(immediate);
                }

                if (AchievementPanel.Instance != null)
                {
                    AchievementPanel.Instance.Hide(immediate);
                }
            }

            if (!immediate)
            {
                SubmenuParentBoxedCanvas.IsOn = false;
            }
            else
            {
                SubmenuParentBoxedCanvas.SnapTo(.0f);
            }

            if (OptionsPanel.Instance != null)
            {
                OptionsPanel.Instance.Hide(immediate);
            }

            if (guidePanel != null)
            {
                guidePanel.Hide(immediate);
            }
        }

        /// <summary>
        /// Drives the particles, the glows and the main fade from a single style value. Both lerp
        /// handlers ignore completions where IsOn is true, so each stays subscribed until a
        /// fade-out actually finishes.
        /// </summary>
        private void showMenu(EscapeMenu.ShowMenuStyle style)
        {
            bool showIt = style == EscapeMenu.ShowMenuStyle.Show;

            if (ParticleSystems != null)
            {
                foreach (ParticleSystem ps in ParticleSystems)
                {
                    if (showIt)
                    {
                        ps.Play();
                    }
                    else
                    {
                        ps.Stop(withChildren: true, stopBehavior: ParticleSystemStopBehavior.StopEmittingAndClear);
                    }
                }
            }

            if (showIt)
            {
                Glows.gameObject.SetActive(true);
            }
            else
            {
                LerpToggleCanvasGroup.AddOnCompleteHandlerAndCallIfComplete(OnGlowsFaded);
            }

            LerpToggleCanvasGroup.IsOn = showIt;

            // Registered after IsOn is set to false, so the completion it waits for is this
            // fade-out.
            if (style == ShowMenuStyle.HideAndDisable)
            {
                LerpToggleCanvasGroup.AddOnCompleteHandlerAndCallIfComplete(OnHideAndDisable);
            }

            // The match id is also copied into the game controller's match id panel, and that
            // panel is shown.
            if (XDebug.Verify(
				MatchId != null))
			{
				if (GameController.IsGameValid)
				{
					MatchId.text = Localization.GetFormatted("MatchId", SceneSingleton<GameController>.Instance.SGame.GameId.GetHostAndIncrementor());

					if (XDebug.Verify(
						SceneSingleton<GameController>.Instance.MatchIdText != null &&
						SceneSingleton<GameController>.Instance.MatchIdPanel != null))
					{
						SceneSingleton<GameController>.Instance.MatchIdText.text = MatchId.text;
						SceneSingleton<GameController>.Instance.MatchIdPanel.Show(false);
					}
				}
				else
				{
					MatchId.text = "";
				}
			}
        }

        /// <summary>
        /// Unsubscribes itself, so the glows are turned off once per hide.
        /// </summary>
        private void OnGlowsFaded(object sender, LerpCompleteArgs args)
        {
            if (!args.IsOn)
            {
                LerpToggleCanvasGroup.OnLerpComplete-= OnGlowsFaded;
                Glows.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// When the fade-out ends, submenus are snapped shut before the object is deactivated. The
        /// match id panel hide, with a delay of 10, is scheduled on every call, including
        /// completions where IsOn is true.
        /// </summary>
        private void OnHideAndDisable(object sender, LerpCompleteArgs args)
        {
            if (!args.IsOn)
            {
                LerpToggleCanvasGroup.OnLerpComplete -= OnHideAndDisable;
                hideSubMenus(true);
                gameObject.SetActive(false);
            }

            if (GameController.IsGameValid &&
                SceneSingleton<GameController>.Instance.MatchIdPanel != null)
            {
                SceneSingleton<GameController>.Instance.MatchIdPanel.HideAfterDelay(10f);
            }
        }

		/// <summary>
		/// Despite the name, this always hides the menu and shows the options panel. The menu
		/// returns through the panel's Closing event.
		/// </summary>
		public void ToggleOptionsPanel()
		{
            showMenu(EscapeMenu.ShowMenuStyle.Hide);
            OptionsPanel.InstantiateAndShow(
                GlobalSingleton<GameDatabase>.Instance.prefabs.OptionsPanel,
                SubmenuParent,
                false);
			OptionsPanel.Instance.Closing += OnOptionsPanelClosing;
		}

		private void OnOptionsPanelClosing(object sender, EventArgs args)
        {
            // Unsubscribing here means each options session restores the menu only once.
            OptionsPanel.Instance.Closing -= OnOptionsPanelClosing;
            showMenu(EscapeMenu.ShowMenuStyle.Show);
		}

		/// <summary>
		/// Fades the main menu out and the boxed container in, then shows daily missions first with
		/// achievements hidden at once. The weekly chest tile is made non-interactable in this
		/// view.
		/// </summary>
		public void ToggleMissionsPanel()
        {
            showMenu(EscapeMenu.ShowMenuStyle.Hide);
            SubmenuParentBoxedCanvas.IsOn = true;

            ProxyButton.VerifySetButtonActive(SubmenuButton, true);
            ProxyButton.VerifySetButtonClickHandler(SubmenuButton, toggleDailyMissionAchievements);

            if (AchievementPanel.IsInstantiated)
            {
                AchievementPanel.Instance.Hide(immediate: true);
            }

            DailyMissionsPanel.Show(SubmenuParentBoxed);
            DailyMissionsPanel.Instance.WeeklyChestMission.TileInteractable = false;
            SubmenuBoxedText.text = Localization.Get("DailyMissionsTitle");
            ProxyButton.VerifySetButtonText(SubmenuButton, "Menu_ShowAchievements");
		}

		/// <summary>
		/// Swaps whichever of the two panels is active for the other, together with the title and
		/// the button label. If neither is active, nothing happens.
		/// </summary>
		private void toggleDailyMissionAchievements()
        {
            if (DailyMissionsPanel.IsInstantiated && DailyMissionsPanel.Instance.IsActive())
            {
                DailyMissionsPanel.Instance.Hide(immediate:false);
                AchievementPanel.Show(SubmenuParentBoxed);
                SubmenuBoxedText.text = Localization.Get("AchievementPanelTitle");
                ProxyButton.VerifySetButtonText(SubmenuButton, "Menu_ShowMissions");
            }
            else if (AchievementPanel.IsInstantiated && AchievementPanel.Instance.IsActive())
            {
                AchievementPanel.Instance.Hide(immediate: false);
                DailyMissionsPanel.Show(SubmenuParentBoxed);
                SubmenuBoxedText.text = Localization.Get("DailyMissionsTitle");
                ProxyButton.VerifySetButtonText(SubmenuButton, "Menu_ShowAchievements");
            }
        }

        /// <summary>
        /// ToggleEscapeMenu runs first; because the menu is open, it clears the SettingsMenu modal
        /// and so closes the menu before the game exits after a fade.
        /// </summary>
        public void ClickQuit()
        {
            ToggleEscapeMenu();
            if (XDebug.Verify(
				SceneSingleton<GameController>.IsInstantiated))
            {
                SceneSingleton<GameController>.Instance.ExitGameAfterFade();
            }
        }

        /// <summary>
        /// Closes the menu, then performs a concede action built from the controller's FrontPlayer
        /// and an index from Localization.GetWeightedIndex("ConcedeEmote"), with delayResults set.
        /// </summary>
        public void ClickConcede()
        {
            ToggleEscapeMenu();

            Player winnerPlayer = SceneSingleton<GameController>.Instance.FrontPlayer;
            uint wonByEmoteIndex = (uint)Localization.GetWeightedIndex("ConcedeEmote");

            GameAction concedeAction = Ccg.GameAction.BuildConcede(winnerPlayer, wonByEmoteIndex);
            GamePerformer.Instance.Perform(winnerPlayer, concedeAction, delayResults:true);
        }

        /// <summary>
        /// Same steps as ClickQuit: close the menu, then exit after a fade.
        /// </summary>
        public void ClickSuspend()
        {
            ToggleEscapeMenu();
            if (XDebug.Verify(
				SceneSingleton<GameController>.IsInstantiated))
            {
                SceneSingleton<GameController>.Instance.ExitGameAfterFade();
            }
        }

        public void ClickGuide()
        {
            if (!(XDebug.Verify(GuidePrefab != null)))
            {
                return;
            }

            // The panel is hidden immediately on creation so its first Show animates from the
            // hidden state. OnClosed is subscribed only here, because the instance is reused.
            if (guidePanel == null)
            {
                guidePanel = Instantiate(GuidePrefab, SubmenuParent);
                guidePanel.Hide(immediate: true);
                guidePanel.OnClosed += () => showMenu(EscapeMenu.ShowMenuStyle.Show);
            }

            guidePanel.Show(immediate: false);
            showMenu(EscapeMenu.ShowMenuStyle.Hide);
        }

        /// <summary>
        /// Resets the animator triggers on every Button under this object.
        /// </summary>
        private void ResetButtons()
        {
            var buttons = GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++)
            {
                ResetButton(buttons[i]);
            }
        }

        /// <summary>
        /// All four triggers are cleared so a stale trigger cannot fire later. With no state given,
        /// the trigger follows interactable: for a disabled button, state becomes disabledTrigger.
        /// </summary>
        private static void ResetButton(Button button, string state = null)
        {
            var animator = button.GetComponent<Animator>();
            if (animator != null)
            {
                animator.ResetTrigger(button.animationTriggers.disabledTrigger);
                animator.ResetTrigger(button.animationTriggers.highlightedTrigger);
                animator.ResetTrigger(button.animationTriggers.normalTrigger);
                animator.ResetTrigger(button.animationTriggers.pressedTrigger);

                if (state == null)
                {
                    state = button.interactable ? button.animationTriggers.normalTrigger : button.animationTriggers.disabledTrigger;
                }

                animator.SetTrigger(state);
            }
        }

        /// <summary>
        /// Ctrl+C logs the match id, copies it to the system clipboard and plays the close sound
        /// when one is set.
        /// </summary>
        private void Update()
        {
            if (InputController.IsControlC)
            {
                if (XDebug.Verify(
                    MatchId != null))
                {
                    XDebug.Log(MatchId.text);
                    GUIUtility.systemCopyBuffer = MatchId.text;
                    GlobalSingleton<AudioData>.Instance.UiOptionsClose?.Play2D();
                }
            }
        }

        #endregion
    }
}
