using System.Text;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// The main menu's sign-in panel, shown until the player is signed in: log in with the email and password of an
    /// account of the website, register one (the register panel), or continue as a guest. A guest account saved on this
    /// machine signs in again; with none, the terms of service are agreed to first and a new guest account is made.
    /// </summary>
    public class LoginOrContinueAsGuest : XPanel
    {
        public ProxyInputField EmailInputField;
        public ProxyInputField PasswordInputField;
        public ProxyButton LoginButton;
        public ProxyButton RegisterButton;
        public ProxyButton ContinueAsGuestButton;

        protected override void Start()
        {
            base.Start();

            ProxyButton.VerifySetButtonClickHandler( LoginButton, onLoginButtonClicked );
            ProxyButton.VerifySetButtonClickHandler( RegisterButton, () => MainMenu2.Instance.ShowPanel( EPanel.RegisterInGamePanel ) );
            ProxyButton.VerifySetButtonClickHandler( ContinueAsGuestButton, onContinueAsGuestButtonClicked );
        }

        private void onLoginButtonClicked()
        {
            MainMenu2.Instance.PopPanel( EPanel.LoginOrContinueAsGuest, true, false );
            MainMenu2.Instance.LoginWithPassword( EmailInputField.Text, Encoding.UTF8.GetBytes( PasswordInputField.Text ) );
        }

        private void onContinueAsGuestButtonClicked()
        {
            MainMenu2.Instance.PopPanel( EPanel.LoginOrContinueAsGuest, true, false );

            DBID guestAccount;
            if ( DBID.TryParse( PlayerPrefs.GetString( "GuestAccountId", "" ), out guestAccount ) && guestAccount.IsValid )
            {
                MainMenu2.Instance.LoginToGuestAccount( guestAccount, PlayerPrefs.GetString( "GuestAccountPassword", "" ) );
            }
            else
            {
                MainMenu2.Instance.ShowPanel( EPanel.TermsOfServicePrivacyPolicy, false, null );
            }
        }
    }
}
