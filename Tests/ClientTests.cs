/*
 * Drives the game client through its start and sign-in flows with xUnit, then checks its state,
 * its panel stack and the texts on its panels and dialogs. The stand-alone test starts the first
 * scene itself and steps the engine loop frame by frame. The online tests create a ServerHost and
 * use TestHost helpers to start a client against it, click buttons and run frames until a
 * condition holds. Each online scenario is passed as a delegate to TestHost.Faults, and the test
 * asserts that the collection it returns is empty. The engine loop is reset when each test
 * instance is built and again before every restart of the client within a test.
 */
using System;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using Xunit;

// The client's start and signing in, as the program starts them: stand-alone, or online against the game
// server's stand-in started in-process.
public class ClientTests : IDisposable
{
	/// <summary>
	/// Set only by the online tests. The stand-alone test leaves it null, which the
	/// null-conditional call in Dispose allows for.
	/// </summary>
	private ServerHost server;

	/// <summary>
	/// xUnit builds a new instance for each test, so every test begins right after its own
	/// EngineLoop.Reset.
	/// </summary>
	public ClientTests()
	{
		EngineLoop.Reset();
	}

	/// <summary>
	/// xUnit calls this after each test. The host is disposed only when the test created one.
	/// </summary>
	public void Dispose()
	{
		server?.Dispose();
	}

	/// <summary>
	/// Searches the main menu's children, inactive ones included because of the true argument, so a
	/// hidden panel is still found. MainMenu2.Instance must already be set, so this is called only
	/// after a start has reached the main menu.
	/// </summary>
	private static T Panel<T>() where T : Component
	{
		return MainMenu2.Instance.GetComponentInChildren<T>(true);
	}

	[Fact]
	public void ClientStartsStandAloneWithTheLocalPlayerAndLoadsTheMainMenuOnItsPlayPanel()
	{
		// Prepares the data folder named "Start" before the first scene starts. The assertions
		// below show that the true argument gives a stand-alone start.
		TestHost.FreshData("Start");
		var client = Program.StartFirstScene(true);
		// Steps ten frames of 1/60 s each, about 0.17 s of engine time, directly rather than
		// through TestHost.Run. The menu must load and show its play panel within those frames.
		for (int frame = 0; frame < 10; ++frame)
		{
			EngineLoop.Step(1f / 60f);
		}

		Assert.True(client.IsStandAlone);
		Assert.Equal(ConnectionState.StandAlone, client.ConnectionState);
		Assert.True(client.HasPlayerData);
		Assert.NotEmpty(client.DeckList.Decks);
		Assert.True(client.IsCurrentScene("MainMenu2"));
		Assert.False(client.IsSceneChanging);
		Assert.True(client.PanelStack.Contains(EPanel.PlayMenu));
		Assert.False(client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
		var play = Panel<PlayBuffetPanel>();
		Assert.True(play.PanelShown);
		Assert.Equal(8, play.ItemContainer.childCount);
		Assert.Equal("Play", play.InfoTitle.text);
	}

	[Fact]
	public void NewGuestAgreesToTheTermsGetsAnAccountAndTheMainMenuShowsItsDataFromTheServer()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.StartOnlineClient("SignInNewGuest", server);
			Assert.False(client.IsStandAlone);
			// An online start has no player data until sign-in, unlike the stand-alone start
			// above.
			Assert.False(client.HasPlayerData);
			var signIn = Panel<LoginOrContinueAsGuest>();
			// Reads the labels through MenusTests.Label and compares them in the order log in,
			// register, continue as guest.
			Assert.Equal(new[] { "Log in", "Register", "Continue as guest" }, new[] { signIn.LoginButton, signIn.RegisterButton, signIn.ContinueAsGuestButton }.Select(MenusTests.Label));
			TestHost.SignInAsNewGuest(client);

			Assert.True(client.IsLoggedIn);
			Assert.StartsWith("Guest", client.PlayerName);
			Assert.True(client.PlayerData.IsGuestAccount);
			// The account id stored under GuestAccountId in PlayerPrefs must equal the id the
			// client reports after the guest signs in.
			Assert.Equal(PlayerPrefs.GetString("GuestAccountId"), client.AccountId.ToString());
			// The new guest's collection and decks are compared with the default player save by
			// count only, not item by item.
			PlayerSaveData defaultPlayer = PlayerSaveData.LoadDefaultPlayer();
			Assert.Equal(defaultPlayer.collection.Count, client.Collection.Count);
			Assert.Equal(defaultPlayer.decks.Count, client.DeckList.Decks.Count);
			Assert.True(Panel<PlayBuffetPanel>().PanelShown);
			Assert.False(client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
		}));
	}

	// The player's choice is the start's: after a stand-alone start on the same data folder, the online start holds no
	// stand-alone player and signs in.
	[Fact]
	public void OnlineStartAfterAStandAloneStartOnTheSameDataFolderSignsIn()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			// Both starts use the same data folder name. The online start passes keep: true, and
			// the assertions after it show that no stand-alone player carried over.
			TestHost.FreshData("StandAloneThenOnline");
			TestHost.StartStandAloneClient();
			// Resets between the two starts so that the online client begins on a fresh engine
			// loop within the same test.
			EngineLoop.Reset();
			var client = TestHost.StartOnlineClient("StandAloneThenOnline", server, keep: true);
			Assert.False(client.IsStandAlone || client.HasPlayerData);
			Assert.NotEqual(ConnectionState.StandAlone, client.ConnectionState);
			TestHost.SignInAsNewGuest(client);

			Assert.True(client.IsLoggedIn);
			Assert.StartsWith("Guest", client.PlayerName);
		}));
	}

	[Fact]
	public void SignedOutAndRestartedTheSameGuestSignsInAgainWithItsSavedCredentials()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("SignInAgain", server);
			// Kept so it can be compared with the account after the restart.
			DBID account = client.AccountId;
			// the Log out button of one's own profile (the player's bar's portrait)
			TestHost.Click(Panel<PlayerProfilePanel>().PortraitButton);
			// The portrait click only opens the details panel, so this waits until the panel
			// exists and its Log out button is active before clicking it.
			TestHost.Run(() => PlayerProfileDetailsPanel.Instance != null && PlayerProfileDetailsPanel.Instance.LogoutButton.gameObject.activeInHierarchy);
			TestHost.Click(PlayerProfileDetailsPanel.Instance.LogoutButton);
			Assert.NotEqual(ConnectionState.StandAlone, client.ConnectionState);
			Assert.False(client.HasPlayerData);
			Assert.True(client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));

			EngineLoop.Reset();
			// Uses the same data folder name as the first sign-in. The account must come back
			// unchanged, and the terms panel must not be pushed again.
			client = TestHost.SignInAgain("SignInAgain", server);

			Assert.True(client.IsLoggedIn);
			Assert.Equal(account, client.AccountId);
			Assert.False(client.PanelStack.Contains(EPanel.TermsOfServicePrivacyPolicy));
		}));
	}

	[Fact]
	public void DroppedConnectionReconnectsWithItsTokenAndARequestSentMeanwhileIsAnswered()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("Reconnect", server);
			// the ping's answer counts the players on line; a recent one lets a dropped connection reconnect
			TestHost.Run(() => client.LastReportedPlayerCount == 1);
			// Taken before the drop, because the client must hold a different token after it
			// reconnects.
			ulong token = client.ReconnectToken;
			ReconnectResponseMessage reconnected = null;
			// Subscribed before the drop so that the reconnect response is captured.
			client.OnReconnectSuccess += message => reconnected = message;

			// The link request is made right after the connection drops. Its callback arriving
			// shows that a request made while disconnected is still answered once the client has
			// reconnected.
			client.DropConnection();
			XResult<string> linkCode = null;
			client.LinkOAuthBrowser(result => linkCode = result);
			TestHost.Run(() => linkCode != null);

			Assert.NotNull(reconnected);
			Assert.True(client.IsLoggedIn);
			Assert.NotEqual(token, client.ReconnectToken);
			Assert.True(linkCode.Success);
			Assert.False(string.IsNullOrEmpty(linkCode.Result));
		}));
	}

	[Fact]
	public void GuestSignInWithAWrongPasswordIsRefused()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("WrongPassword", server);

			EngineLoop.Reset();
			// Uses the same folder name as the guest that has just signed in.
			client = TestHost.StartOnlineClient("WrongPassword", server, keep: true);
			// Overwrites the saved guest password after the restart and before Continue as guest
			// is clicked, so that sign-in sends the wrong password.
			PlayerPrefs.SetString("GuestAccountPassword", "wrong");
			TestHost.Click(Panel<LoginOrContinueAsGuest>().ContinueAsGuestButton);
			// Waits for ConnectFailed rather than for a panel change. The sign-in panel must stay
			// on the stack, and a dialog shows the refusal.
			TestHost.Run(() => client.ConnectionState == ConnectionState.ConnectFailed);

			Assert.False(client.IsLoggedIn);
			Assert.False(client.HasPlayerData);
			Assert.True(client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
			Assert.Equal("The account or its password is wrong.", UnityEngine.Object.FindObjectOfType<GameDialog>().Text.text);
		}));
	}

	// The sign-in panel's Register opens the register panel, whose fields are filled and its Register clicked.
	private static RegisterInGamePanel Register(string email, string name, string password, string confirmation, bool agreed)
	{
		// The register panel is looked up after the click. Its input fields are set directly, with
		// no typing, and the panel is returned so callers can read its error texts.
		TestHost.Click(Panel<LoginOrContinueAsGuest>().RegisterButton);
		var register = Panel<RegisterInGamePanel>();
		register.EmailInputField.Text = email;
		register.PlayerNameInputField.Text = name;
		register.PasswordInputField.Text = password;
		register.PasswordConfirmInputField.Text = confirmation;
		// A false value lets a caller check the error for the terms not being agreed.
		register.TermsOfServicePrivacyPolicyToggle.isOn = agreed;
		TestHost.Click(register.RegisterButton);
		return register;
	}

	// Logs in on the sign-in panel with the email and password.
	private static void LogIn(string email, string password)
	{
		var signIn = Panel<LoginOrContinueAsGuest>();
		signIn.EmailInputField.Text = email;
		signIn.PasswordInputField.Text = password;
		TestHost.Click(signIn.LoginButton);
	}

	private static void RunUntilSignedIn(ClientController client)
	{
		// The register and log-in tests call this after their click. It waits until player data
		// has arrived and the play menu is on the panel stack.
		TestHost.Run(() => client.HasPlayerData && client.PanelStack.Contains(EPanel.PlayMenu));
	}

	[Fact]
	public void RegisterRefusesTheFieldsInErrorWithTheirErrorsThenSignsInTheNewAccountWhoseNameTheProfileShows()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.StartOnlineClient("Register", server);
			RegisterInGamePanel register = Register("ada@example.com", "Ada", "secret1", "secret2", false);
			// Only the confirmation error's text is waited for. The terms error is read right
			// after it, and the email and password errors must stay inactive because those fields
			// are valid.
			TestHost.Run(() => register.PasswordConfirmErrors.text != string.Empty);

			Assert.True(client.PanelStack.Contains(EPanel.RegisterInGamePanel));
			Assert.Equal("The password and its confirmation differ.", register.PasswordConfirmErrors.text);
			Assert.Equal("Agree to the terms of service and privacy policy to register.", register.TermsOfServicePrivacyPolicyErrors.text);
			Assert.False(register.EmailErrors.gameObject.activeSelf || register.PasswordErrors.gameObject.activeSelf);
			Assert.False(client.HasPlayerData);

			// Corrects the two wrong fields on the same panel and clicks Register again, this time
			// expecting a sign-in.
			register.PasswordConfirmInputField.Text = "secret1";
			register.TermsOfServicePrivacyPolicyToggle.isOn = true;
			TestHost.Click(register.RegisterButton);
			RunUntilSignedIn(client);
			TestHost.Click(Panel<PlayerProfilePanel>().PortraitButton);
			// The name field fills in after the details panel opens, so the test waits for it
			// before comparing.
			TestHost.Run(() => PlayerProfileDetailsPanel.Instance.NameField.text != string.Empty);

			Assert.Equal("Ada", PlayerProfileDetailsPanel.Instance.NameField.text);
			Assert.False(client.PlayerData.IsGuestAccount);
			Assert.False(client.PanelStack.Contains(EPanel.RegisterInGamePanel));
		}));
	}

	// On a new start of the program on another data folder: a wrong password is refused, the right one signs in to the
	// account; on another, registering the email again is refused, and so is registering with empty fields.
	[Fact]
	public void RegisteredAccountIsReachedFromAnotherDataFolderWithItsEmailAndPasswordButNotWithAWrongOneNorRegisteredAgainNorWithEmptyFields()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			// This test uses three data folder names: one to register, one to log in, and one to
			// try registering again.
			var client = TestHost.StartOnlineClient("RegisterFirst", server);
			Register("bea@example.com", "Bea", "secret", "secret", true);
			RunUntilSignedIn(client);
			DBID account = client.AccountId;

			// Resets before each new start within the test.
			EngineLoop.Reset();
			client = TestHost.StartOnlineClient("LogInElsewhere", server);
			LogIn("bea@example.com", "wrong");
			TestHost.Run(() => client.ConnectionState == ConnectionState.ConnectFailed);
			Assert.False(client.HasPlayerData);
			Assert.True(client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
			Assert.Equal("The account or its password is wrong.", UnityEngine.Object.FindObjectOfType<GameDialog>().Text.text);

			// The second log-in happens on the same panel after the refusal, with no restart.
			LogIn("bea@example.com", "secret");
			RunUntilSignedIn(client);
			Assert.Equal(account, client.AccountId);
			Assert.Equal("Bea", client.PlayerName);

			EngineLoop.Reset();
			client = TestHost.StartOnlineClient("RegisterAgain", server);
			// This email differs from the registered one only in letter case, so its refusal shows
			// that the email check ignores case.
			RegisterInGamePanel register = Register("BEA@example.com", "Bea2", "other", "other", true);
			TestHost.Run(() => register.EmailErrors.text != string.Empty);
			Assert.Equal("This email is already registered.", register.EmailErrors.text);
			Assert.False(client.HasPlayerData);
			// every field emptied, the terms still agreed: each empty field's error, and nobody signed in
			Array.ForEach(new[] { register.EmailInputField, register.PlayerNameInputField, register.PasswordInputField, register.PasswordConfirmInputField }, field => field.Text = string.Empty);
			TestHost.Click(register.RegisterButton);
			// Waits on the password error. The email, player name and password errors are
			// compared, but the confirmation error is not.
			TestHost.Run(() => register.PasswordErrors.text != string.Empty);
			Assert.Equal(new[] { "Enter an email.", "Enter a player name.", "Enter a password." }, new[] { register.EmailErrors.text, register.PlayerNameErrors.text, register.PasswordErrors.text });
			Assert.False(client.HasPlayerData);
		}));
	}

	[Fact]
	public void GuestLinksItsAccountFromTheProfilesObvaBexButtonOnceItGivesAPasswordAndLaterSignsInToItWithThatEmailAndPassword()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("Link", server);
			DBID account = client.AccountId;
			TestHost.Click(Panel<PlayerProfilePanel>().PortraitButton);
			var details = PlayerProfileDetailsPanel.Instance;
			// shown, the profile's link buttons work once it has a link code
			TestHost.Run(() => details.NameField.text != string.Empty && details.LinkToObvaBexButton.Interactable);
			TestHost.Click(details.LinkToObvaBexButton);
			// The link panel is looked up after the click. Both its active flag and its place on
			// the panel stack are checked.
			var link = Panel<LinkRegisterRhinoAccountPanel>();
			Assert.True(link.gameObject.activeSelf && client.PanelStack.Contains(EPanel.LinkRegisterRhinoAccountPanel));
			link.EmailInputField.Text = "cid@example.com";
			// with no password, refused: the panel stays
			TestHost.Click(link.LinkButton);
			// Waits for the game dialog's modal state before reading its text.
			TestHost.Run(() => ModalStates.Instance.IsActive(ModalState.GameDialog));
			Assert.Equal("Enter an email and a password.", UnityEngine.Object.FindObjectOfType<GameDialog>().Text.text);
			Assert.True(client.PanelStack.Contains(EPanel.LinkRegisterRhinoAccountPanel));
			// Clicks the dialog's first button before the password is filled in and Link is
			// clicked again.
			TestHost.Click(UnityEngine.Object.FindObjectOfType<GameDialog>().Buttons[0]);
			link.PasswordInputField.Text = "secret";
			TestHost.Click(link.LinkButton);
			// Waits for the link panel to leave the stack. A dialog then confirms the link, and
			// the profile's link button is relabelled and made non-interactable.
			TestHost.Run(() => !client.PanelStack.Contains(EPanel.LinkRegisterRhinoAccountPanel));

			Assert.Equal("Your account is linked.", UnityEngine.Object.FindObjectOfType<GameDialog>().Text.text);
			Assert.Equal("Linked to ObvaBex", details.LinkToObvaBexButton.GetComponentInChildren<UnityEngine.UI.Text>(true).text);
			Assert.False(details.LinkToObvaBexButton.Interactable);

			// Logs out from the details panel that is still open, then logs in with the linked
			// email and password on the same client. The account id must still be the guest's, and
			// the account must no longer be a guest account.
			TestHost.Click(details.LogoutButton);
			LogIn("cid@example.com", "secret");
			RunUntilSignedIn(client);
			Assert.Equal(account, client.AccountId);
			Assert.False(client.PlayerData.IsGuestAccount);
		}));
	}
}
