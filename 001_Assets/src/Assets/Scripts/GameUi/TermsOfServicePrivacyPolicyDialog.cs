/*
 * Consent dialog shown before a guest account is made. Start points the two link buttons at the
 * terms and privacy pages built from the site's website URL, then wires Back and Agree. Both
 * handlers close this dialog first. Back returns to the login-or-guest choice, and Agree creates
 * and logs into a guest account.
 */
using BrisaTec.Util;
using UnityEngine.Events;

namespace BrisaTec.Ccg
{
    public class TermsOfServicePrivacyPolicyDialog : XPanel
    {
        public ProxyButton TermsOfService;
        public ProxyButton PrivacyPolicy;

        public ProxyButton BackButton;
        public ProxyButton AgreeButton;

        protected override void Start()
        {
            base.Start();

            // Paths are relative, so both links follow whatever website base SiteConfig holds.
            string termsOfServiceUrl = SiteConfig.Instance.GetWebsiteUrl( "/Legal/TermsOfService" );
            ProxyButton.VerifySetOpenUrl( TermsOfService, termsOfServiceUrl );

            string privacyPolicyUrl = SiteConfig.Instance.GetWebsiteUrl( "/Legal/PrivacyPolicy" );
            ProxyButton.VerifySetOpenUrl( PrivacyPolicy, privacyPolicyUrl );

            ProxyButton.VerifySetButtonClickHandler( BackButton, onBackButtonClicked );
            ProxyButton.VerifySetButtonClickHandler( AgreeButton, onAgreeButtonClicked );
        }

        private void onBackButtonClicked()
        {
            MainMenu2.Instance.PopPanel( EPanel.TermsOfServicePrivacyPolicy, true, false );
            MainMenu2.Instance.ShowPanel( EPanel.LoginOrContinueAsGuest, false, null );
        }

        private void onAgreeButtonClicked()
        {
            MainMenu2.Instance.PopPanel( EPanel.TermsOfServicePrivacyPolicy, true, false );
            MainMenu2.Instance.CreateAndLoginToGuestAccount();
        }
    }
}
