/*
 * Main-menu panel shown when closed beta access is required, created lazily as one shared instance
 * under MainMenu2's load-in panel parent. PanelStackShow creates it if needed, sets the GameDialog
 * modal state and shows it. PanelStackHide clears or suppresses that state and hides the panel.
 * Both buttons pop the panel from MainMenu2, and the access button also returns a site URL from
 * SiteConfig to open.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;

namespace BrisaTec.Ccg
{
    public class ClosedBetaAccessRequiredPanel : XPanel
    {
        private static XPanel instance;

        public ProxyButton GetAccessButton;
        public ProxyButton BackButton;

        protected override void Start()
        {
            base.Start();

            ProxyButton.VerifySetOpenUrl(
                GetAccessButton,
                () =>
                {
                    SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.ClosedBetaAccessRequiredPanel, true);
                    return SiteConfig.Instance.GetWebsiteUrl("/ClosedBeta");
                });

            ProxyButton.VerifySetButtonClickHandler(
                BackButton,
                () =>
                {
                    SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.ClosedBetaAccessRequiredPanel, true);
                });
        }

        /// <summary>
        /// unusedParam is ignored; pushed is passed through to the modal-state setup.
        /// </summary>
        public static void PanelStackShow(bool pushed, bool immediate, object unusedParam)
        {
            // instantiate panel
            if (instance == null)
            {
                instance = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.ClosedBetaAccessRequiredPanel, SceneSingleton<MainMenu2>.Instance.LoadInPanelParent);
            }

            if (XDebug.Verify(instance != null))
            {
                ClientController.SetModalStateForPanel(EPanel.ClosedBetaAccessRequiredPanel, ModalState.GameDialog, instance, pushed);
                instance.Show(immediate);
            }
        }

        public static void PanelStackHide(bool popped, bool immediate)
        {
            if (instance != null)
            {
                ClientController.ClearOrSuppressModalStateForPanel(ModalState.GameDialog, instance, popped);
                if (instance.IsActive())
                {
                    // The transition sound plays only when popped is true and the panel was
                    // active.
                    if (popped)
                    {
                        GlobalSingleton<AudioData>.Instance.UiPanelTransition?.Play2D();
                    }

                    instance.Hide(immediate);
                }
            }
        }
    }
}
