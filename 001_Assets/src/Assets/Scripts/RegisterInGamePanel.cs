/*
 * Runs the in-game account registration form as a single panel that is built from a prefab the
 * first time it is needed and reused after that. Showing the panel registers a modal state with
 * the client controller, and closing that state hides the panel again. Pressing the register
 * button starts a coroutine that shows a cancellable wait panel, fetches the site configuration
 * and then POSTs the form as JSON. A reply carrying user data stores the account id and token and
 * logs in with that token. A reply carrying validation errors fills one error label per field,
 * with all birthday errors merged into one label.
 */
#region Using Statements
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
#endregion
namespace BrisaTec.Ccg {
#region Class RegisterInGamePanel
public class RegisterInGamePanel : XPanel {
#region Public Members
public ProxyInputField EmailInputField;
public ProxyInputField PlayerNameInputField;
public ProxyInputField PasswordInputField;
public ProxyInputField PasswordConfirmInputField;
public ProxyDropdown BirthdayMonthDropdown;
public ProxyInputField BirthdayDayInputField;
public ProxyInputField BirthdayYearInputField;
public ProxyToggle TermsOfServicePrivacyPolicyToggle;
public ProxyToggle IsSignedUpForEmailMarketing;
public ProxyButton RegisterButton;
public ProxyButton TermsOfServiceButton;
public ProxyButton PrivacyPolicyButton;
public Text OverallErrors;
public Text EmailErrors;
public Text PlayerNameErrors;
public Text PasswordErrors;
public Text PasswordConfirmErrors;
public Text BirthdayErrors;
public Text TermsOfServicePrivacyPolicyErrors;
#endregion
#region Fields
private bool initialized = false;
/// <summary>
/// Set once by InstantiateAndShow and never cleared here, so every later call reuses the same
/// panel.
/// </summary>
private static RegisterInGamePanel instance = null;
/// <summary>
/// Extra key that aggregateDobErrors adds to the server's error dictionary to collect the year,
/// month and day messages in one list for BirthdayErrors.
/// </summary>
private const string DobErrors = "dobErrors";
#endregion
#region Properties
public static RegisterInGamePanel Instance { get { return instance; } }
public static bool IsInstantiated { get { return instance != null; } }
#endregion
#region Cont and Des
#endregion
#region Public Methods
/// <summary>
/// Instantiates and initializes only when no instance exists, then shows it; it returns true on
/// every path.
/// </summary>
public static bool InstantiateAndShow(Transform parent, bool pushed, bool immediate)
{
if (IsInstantiated == false)
{
instance = Instantiate<RegisterInGamePanel>(GlobalSingleton<GameDatabase>.Instance.prefabs.RegisterInGamePanel, parent, false);
instance.Initialize();
}
Instance.Show(immediate, pushed);
return true;
}
#endregion
#region Protected Methods
void Initialize()
{
// The initialized flag keeps the click handlers from being attached more than once.
if (initialized == false)
{
ProxyButton.VerifySetButtonClickHandler(RegisterButton, OnRegisterClicked);
// The URL is built when the button is clicked. Without a server site config it shows a
// connect-failed dialog and returns null.
ProxyButton.VerifySetOpenUrl(TermsOfServiceButton, () => WebsiteUrlOrNetworkErrorDialog("/Legal/TermsOfService"));
ProxyButton.VerifySetOpenUrl(PrivacyPolicyButton, () => WebsiteUrlOrNetworkErrorDialog("/Legal/PrivacyPolicy"));
initialized = true;
}
}
string WebsiteUrlOrNetworkErrorDialog(string path)
{
if (SiteConfig.ServerInstance != null)
{
return SiteConfig.Instance.GetWebsiteUrl(path);
}
else
{
GameDialog.ShowOk(Localization.Get("MainMenu_ConnectFailed"));
return null;
}
}
public override void Show(bool immediate = false)
{
}
public void Show(bool immediate, bool pushed)
{
base.Show(immediate);
SetActive(true);
// The close callback hides the panel with popped set to true, so closing through the modal system
// also plays the close sound.
ClientController.SetModalStateForPanel(EPanel.RegisterInGamePanel, ModalState.RegisterInGamePanel, instance, pushed, () => HideIfVisible(true));
}
public void HideIfVisible(bool popped)
{
if (instance != null && instance.IsActive())
{
instance.hide(popped);
}
}
void hide(bool popped)
{
ClientController.ClearOrSuppressModalStateForPanel(ModalState.RegisterInGamePanel, instance, popped);
// The close sound plays only for a popped hide.
if (popped == true)
{
GlobalSingleton<AudioData>.Instance.UiOptionsClose?.Play2D();
}
base.Hide();
}
void OnRegisterClicked()
{
// Runs the coroutine on the ClientController singleton and passes the DoRegisterCoroutine field by
// reference so the helper can track the running coroutine.
MonoBehaviourUtil.SafeStartSingleCoroutine(GlobalSingleton<ClientController>.Instance, ref DoRegisterCoroutine, DoRegister());
}
Coroutine DoRegisterCoroutine;
IEnumerator DoRegister()
{
SceneSingleton<MainMenu2>.Instance.ShowCancelModalPanel(Localization.Get("MainMenu_Registering"), true);
// keepWaiting stays true until the wait panel closes, so the checks below read keepWaiting ==
// false as "the user cancelled".
YieldInstructionBasic cancelYieldInstruction = new YieldInstructionBasic(true);
EventHandler<CancelModalPanelClosedEventArgs> onClosed = null;
onClosed = (object sender, CancelModalPanelClosedEventArgs args) =>
{
// The handler removes itself, so it runs at most once per registration attempt.
CancelModalPanel.Instance.Closed -= onClosed;
cancelYieldInstruction.keepWaiting = false;
};
CancelModalPanel.Instance.Closed += onClosed;
YieldInstructionBasic getSiteConfigYieldInstruction = new YieldInstructionBasic(true);
string siteConfigError = null;
GlobalSingleton<ClientController>.Instance.GetSiteConfig((SiteConfig siteConfig, string error) =>
{
siteConfigError = error;
getSiteConfigYieldInstruction.keepWaiting = false;
});
// Resumes on whichever comes first: the config reply or the cancel.
yield return new AnyYieldInstruction(getSiteConfigYieldInstruction, cancelYieldInstruction);
// Stops if there is no site config or the user cancelled. The error dialog appears only when the
// user did not cancel, which means the config fetch itself failed.
if (SiteConfig.ServerInstance == null || cancelYieldInstruction.keepWaiting == false)
{
ModalStates.Instance.Clear(ModalState.CancelModalPanel);
if (cancelYieldInstruction.keepWaiting == true)
{
GameDialog.ShowOk(Localization.TryLocalize(siteConfigError));
}
yield break;
}
string targetUrl = SiteConfig.Instance.GetWebsiteUrl("/Account/RegisterJsonGame");
using (UnityWebRequest webRequest = new UnityWebRequest(targetUrl))
{
Dictionary<string, object> requestData = new Dictionary<string, object>();
requestData["email"] = EmailInputField.Text;
requestData["userName"] = PlayerNameInputField.Text;
requestData["password"] = PasswordInputField.Text;
requestData["passwordConfirm"] = PasswordConfirmInputField.Text;
FormatBirthdayRequestField(requestData, "dobYear", BirthdayYearInputField.Text);
FormatBirthdayRequestField(requestData, "dobDay", BirthdayDayInputField.Text);
// A month value of 0 leaves dobMonth out of the request.
if (BirthdayMonthDropdown.Value > 0)
{
requestData["dobMonth"] = BirthdayMonthDropdown.Value;
}
requestData["agreeTosEula"] = TermsOfServicePrivacyPolicyToggle.isOn;
requestData["isSignedUpForEmailMarketing"] = IsSignedUpForEmailMarketing.isOn;
string requestBodyData = Json.Write(requestData);
webRequest.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(requestBodyData));
webRequest.uploadHandler.contentType = "application/json";
webRequest.downloadHandler = new DownloadHandlerBuffer();
webRequest.method = UnityWebRequest.kHttpVerbPOST;
UnityWebRequestAsyncOperation webRequestResult = webRequest.SendWebRequest();
// Waits for the request to finish or for the user to cancel, whichever comes first.
yield return new AnyYieldInstruction(YieldInstructionAdapter.Create(webRequestResult), cancelYieldInstruction);
if (webRequest.isNetworkError == true)
{
SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.CancelModalPanel, true, false);
GameDialog.ShowOk(Localization.Get("MainMenu_ConnectFailed"));
yield break;
}
if (webRequest.isHttpError == true)
{
SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.CancelModalPanel, false, false);
// A 404 asks the user to try later, and a 400 carries field validation errors. Any other HTTP
// error shows a generic internal-error dialog.
if (webRequest.responseCode == 404)
{
GameDialog.ShowOk(Localization.Get("MainMenu_TryAgainLater"));
}
else if (webRequest.responseCode == 400)
{
// Failed validation can be displayed specifically on each field
HandleRegisterResponse(webRequest.downloadHandler.text);
}
else
{
GameDialog.ShowOk(Localization.Get("InternalError"));
}
yield break;
}
if (webRequest.isDone == true)
{
// A successful body goes through the same parser as a 400 body, which tells the two apart by their
// keys.
HandleRegisterResponse(webRequest.downloadHandler.text);
}
}
}
/// <summary>
/// A value such as "1990" is sent as the int 1990. A value such as "abc" is sent as the string
/// "abc", so the server reports it. A null or empty value leaves the key out.
/// </summary>
private static void FormatBirthdayRequestField(Dictionary<string, object> requestData, string fieldName, string valueStr)
{
// Dob number fields all have custom validation in C#. If you set them to null, C# will complain about the null being ineligible for int.
// Otherwise, it will interpret it as missing/null/empty.

if (int.TryParse(valueStr, out int dobIntVal))
{
requestData[fieldName] = dobIntVal;
}
else if (string.IsNullOrEmpty(valueStr) == false)
{
requestData[fieldName] = valueStr;
}
}

void HandleRegisterResponse(string responseBody)
{
// Checks first for the success shape (userDataBasic), then for an errors dictionary. Anything else
// logs a warning and shows an internal-error dialog.
if (Json.Parse(responseBody, out Dictionary<string, object> responseRoot, out string err))
{
if (Json.TryGetValue(responseRoot, "userDataBasic", out Dictionary<string, object> userDataBasic, out err))
{
// successful response
if (Json.TryGetValue(userDataBasic, "id", out string accountIdStr, out err)
&& Json.TryGetValue(userDataBasic, "gameLoginToken", out string token, out err)
&& DBID.TryParse(accountIdStr, out DBID dbId))
{
// Both panels are popped before the account id and token are stored and the token login starts.
SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.CancelModalPanel, false, false);
SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.RegisterInGamePanel, false, false);
GlobalSingleton<ClientController>.Instance.RememberMe = true;
GlobalSingleton<ClientController>.Instance.LoginInfo.AccountId = dbId;
GlobalSingleton<ClientController>.Instance.LoginInfo.Token = token;
SceneSingleton<MainMenu2>.Instance.loginWithToken();
return;
}
XDebug.LogWarning($"Register response failed to parse user data: {err}");
GameDialog.ShowOk(Localization.Get("InternalError"));
return;
}
if (Json.TryGetValue(responseRoot, "errors", out Dictionary<string, object> fieldToErrorLists, out err))
{
// error response
XDebug.Log($"Register response: {responseBody}");
// Coalesce DOB field error messages into an omnibus
aggregateDobErrors(fieldToErrorLists, "dobYear");
aggregateDobErrors(fieldToErrorLists, "dobMonth");
aggregateDobErrors(fieldToErrorLists, "dobDay");
// Errors stored under the empty key, which belong to no single field, go to OverallErrors.
UpdateFieldErrors(fieldToErrorLists, "", OverallErrors);
// Every label is rewritten, so a field that no longer has errors loses the text from an earlier
// attempt.
UpdateFieldErrors(fieldToErrorLists, "email", EmailErrors);
UpdateFieldErrors(fieldToErrorLists, "userName", PlayerNameErrors);
UpdateFieldErrors(fieldToErrorLists, "password", PasswordErrors);
UpdateFieldErrors(fieldToErrorLists, "passwordConfirm", PasswordConfirmErrors);
UpdateFieldErrors(fieldToErrorLists, DobErrors, BirthdayErrors);
UpdateFieldErrors(fieldToErrorLists, "agreeTosEula", TermsOfServicePrivacyPolicyErrors);
return;
}
XDebug.LogWarning($"Register response not user data or validation errors: {err}, response body: {responseBody}");
GameDialog.ShowOk(Localization.Get("InternalError"));
return;
}
XDebug.LogWarning($"Register response json parser error: {err}");
GameDialog.ShowOk(Localization.Get("InternalError"));
}
private static void UpdateFieldErrors(Dictionary<string, object> fieldToErrorLists, string fieldName, Text errorText)
{
if (XDebug.Verify(errorText != null))
{
if (Json.TryGetValue(fieldToErrorLists, fieldName, out List<object> errors, out string err))
{
// Each message becomes its own line; for example, two messages for "password" give a two-line
// label.
errorText.text = string.Join(Environment.NewLine, errors.Select(e => e.ToString()).ToArray());
}
else
{
errorText.text = string.Empty;
}
// A label is shown only when it has text.
errorText.gameObject.SetActive(string.IsNullOrEmpty(errorText.text) == false);
}
}
private static void aggregateDobErrors(Dictionary<string, object> fieldToErrorLists, string errorKey)
{
// For example, if dobYear holds ["A"] and dobDay holds ["B"], then after the three calls DobErrors
// holds ["A","B"].
if (Json.TryGetValue(fieldToErrorLists, errorKey, out List<object> dobErrors, out string err))
{
if (Json.TryGetValue(fieldToErrorLists, DobErrors, out List<object> cumulativeList, out err) == false)
{
cumulativeList = new List<object>();
// The new list is stored in the dictionary, so the next DOB key appends to the same list.
fieldToErrorLists[DobErrors] = cumulativeList;
}
cumulativeList.AddRange(dobErrors);
}
}
public void SetActive(bool active)
{
gameObject.SetActive(active);
}
#endregion
#region Properties
#endregion
}
#endregion
}
