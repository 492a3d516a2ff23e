using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
#if UNITY_EDITOR
#endif // #if UNITY_EDITOR

namespace BrisaTec.Ccg
{
    public class WelcomePanel : XPanel
    {
        public Text Text;
        public Text OptionTextA;
        public Text OptionTextB;
        public Text OptionTextC;
        public Text OptionTextD;
        public ProxyButton ButtonA;
        public ProxyButton ButtonB;
        public ProxyButton ButtonC;
        public ProxyButton ButtonD;
        public Animator Animator;

        public static bool IsInstantiated
        {
            get { return instance != null; }
        }

        public static WelcomePanel Instance
        {
            get { return instance; }
        }


        protected override void Awake() 
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        protected override void Start() 
        {
            init();
            instance.Show(false);
            Stage = WelcomeStage.Init;
            GlobalSingleton<ClientController>.Instance.SendIntroSurveyResponse(Stage, null);
            setupCurrentStage();
        }

        /// <summary>
        /// Destroy the instance singleton
        /// </summary>
        protected override void OnDestroy()
        {
            instance = null;
        }

        private void init()
        {
            ProxyButton.VerifySetButtonClickHandler(ButtonA, () => clickButton(0));
            ProxyButton.VerifySetButtonClickHandler(ButtonB, () => clickButton(1));
            ProxyButton.VerifySetButtonClickHandler(ButtonC, () => clickButton(2));
            ProxyButton.VerifySetButtonClickHandler(ButtonD, () => clickButton(3));
        }

        public static bool InstantiateAndShow(WelcomePanel prefab, Transform parent, bool pushed, bool immediate = false)
        {
            // detect if the instance already exists
            if (instance != null)
            {
                ClientController.SetModalStateForPanel(EPanel.Welcome, ModalState.WelcomePanel, null, pushed, null);
                instance.Show(immediate);
                return true;
            }

            if (!XDebug.Verify((prefab != null) && (parent != null)))
            {
                return false;
            }

            // create the new panel
            instance = Instantiate<WelcomePanel>(prefab, parent.transform);
            if (!XDebug.Verify(instance != null))
            {
                return false;
            }

            instance.Hide(true);
            instance.gameObject.SetActive(true);
            ClientController.SetModalStateForPanel(EPanel.Welcome, ModalState.WelcomePanel, null, pushed, null);
            return true;
        }

        public void Hide(bool popped, bool immediate)
        {
            ClientController.ClearOrSuppressModalStateForPanel(ModalState.WelcomePanel, null, popped);
            Hide(immediate);
        }

        private void hide()
        {
            if (MainMenu2.IsInstantiated) 
            {
                MainMenu2.Instance.PopPanel(EPanel.Welcome, false, false);

                if (MainMenu2.Instance.ShouldStartStory001Immediately)
                {
                    MainMenu2.Instance.BeginStory001();
                }
                else
                {
                    MainMenu2.Instance.ShowPlayerProfileAndMainMenu();
                }
            }
        }

        private void onStageComplete()
        {
            advanceStage();
        }

        private void advanceStage()
        {
            switch (Stage)
            {
                case WelcomeStage.Init:
                    Stage = WelcomeStage.EarlyAccess;
                    break;
                case WelcomeStage.EarlyAccess:
                    Stage = WelcomeStage.Begin;
                    break;
                case WelcomeStage.Begin:
                    Stage = WelcomeStage.Hearth;
                    break;
                case WelcomeStage.Hearth:
                    Stage = WelcomeStage.Magic;
                    break;
                case WelcomeStage.Magic:
                    Stage = WelcomeStage.End;
                    break;
                case WelcomeStage.End:
                    Stage = WelcomeStage.Close;
                    break;
            }

            setupCurrentStage();
        }

        private void setupCurrentStage()
        {
            switch (Stage)
            {
                case WelcomeStage.Init:
                    Animator.SetBool(AnimatorBoolShowAxol, false);
                    Animator.SetBool(AnimatorBoolShowSapo, false);
                    Animator.SetBool(AnimatorBoolShowQuestion, false);
                    break;
                case WelcomeStage.EarlyAccess:
                    Text.text = Localization.Get("MainMenu_WelcomeQuestionEarlyAccess");
                    updateButtonText();
                    Animator.SetBool(AnimatorBoolShowAxol, true);
                    Animator.SetBool(AnimatorBoolShowQuestion, true);
                    break;
                case WelcomeStage.Begin:
                    Text.text = Localization.Get("MainMenu_WelcomeQuestionIntro");
                    updateButtonText();
                    Animator.SetBool(AnimatorBoolShowAxol, true);
                    Animator.SetBool(AnimatorBoolShowQuestion, true);
                    break;
                case WelcomeStage.Hearth:
                    Text.text = Localization.Get("MainMenu_WelcomeQuestionHearth");
                    updateButtonText();
                    break;
                case WelcomeStage.Magic:
                    Text.text = Localization.Get("MainMenu_WelcomeQuestionMagic");
                    updateButtonText();
                    Animator.SetBool(AnimatorBoolShowAxol, false);
                    Animator.SetBool(AnimatorBoolShowSapo, true);
                    break;
                case WelcomeStage.End:
                    Text.text = Localization.Get("MainMenu_WelcomeQuestionEnd");
                    updateButtonText();
                    Animator.SetBool(AnimatorBoolShowAxol, true);
                    Animator.SetBool(AnimatorBoolShowSapo, false);
                    break;
                case WelcomeStage.Close:
                    Animator.SetBool(AnimatorBoolShowAxol, false);
                    Animator.SetBool(AnimatorBoolShowSapo, false);
                    Animator.SetBool(AnimatorBoolShowQuestion, false);
                    Animator.SetTrigger(AnimatorTriggerClose);
                    break;
            }
        }

        private void updateButtonText()
        {
            OptionTextA.text = Localization.Get(getButtonTextKey(0));
            OptionTextB.text = Localization.Get(getButtonTextKey(1));
            OptionTextC.text = Localization.Get(getButtonTextKey(2));
            OptionTextD.text = Localization.Get(getButtonTextKey(3));
        }

        private string getButtonTextKey(int buttonIndex)
        {
            switch (Stage)
            {
                case WelcomeStage.EarlyAccess:
                    switch (buttonIndex)
                    {
                        case 0:
                            return "MainMenu_WelcomeQuestionEarlyAccessA";
                        case 1:
                            return "MainMenu_WelcomeQuestionEarlyAccessB";
                        case 2:
                            return "MainMenu_WelcomeQuestionEarlyAccessC";
                        case 3:
                            return "MainMenu_WelcomeQuestionEarlyAccessD";
                        default:
                            XDebug.LogWarning("Survey stage: {0} unhandled button index: {1}", Stage, buttonIndex);
                            return null;
                    }
                case WelcomeStage.Begin:
                    switch (buttonIndex)
                    {
                        case 0:
                            return "MainMenu_WelcomeQuestionIntroA";
                        case 1:
                            return "MainMenu_WelcomeQuestionIntroB";
                        case 2:
                            return "MainMenu_WelcomeQuestionIntroC";
                        case 3:
                            return "MainMenu_WelcomeQuestionIntroD";
                        default:
                            XDebug.LogWarning("Survey stage: {0} unhandled button index: {1}", Stage, buttonIndex);
                            return null;
                    }
                case WelcomeStage.Hearth:
                    switch (buttonIndex)
                    {
                        case 0:
                            return "MainMenu_WelcomeQuestionHearthA";
                        case 1:
                            return "MainMenu_WelcomeQuestionHearthB";
                        case 2:
                            return "MainMenu_WelcomeQuestionHearthC";
                        case 3:
                            return "MainMenu_WelcomeQuestionHearthD";
                        default:
                            XDebug.LogWarning("Survey stage: {0} unhandled button index: {1}", Stage, buttonIndex);
                            return null;
                    }
                case WelcomeStage.Magic:
                    switch (buttonIndex)
                    {
                        case 0:
                            return "MainMenu_WelcomeQuestionMagicA";
                        case 1:
                            return "MainMenu_WelcomeQuestionMagicB";
                        case 2:
                            return "MainMenu_WelcomeQuestionMagicC";
                        case 3:
                            return "MainMenu_WelcomeQuestionMagicD";
                        default:
                            XDebug.LogWarning("Survey stage: {0} unhandled button index: {1}", Stage, buttonIndex);
                            return null;
                    }
                case WelcomeStage.End:
                    switch (buttonIndex)
                    {
                        case 0:
                            return "MainMenu_WelcomeQuestionEndA";
                        case 1:
                            return "MainMenu_WelcomeQuestionEndB";
                        case 2:
                            return "MainMenu_WelcomeQuestionEndC";
                        case 3:
                            return "MainMenu_WelcomeQuestionEndD";
                        default:
                            XDebug.LogWarning("Survey stage: {0} unhandled button index: {1}", Stage, buttonIndex);
                            return null;
                    }
                default:
                    XDebug.LogWarning("Unhandled survey stage: {0}", Stage);
                    return null;
            }
        }

        private void clickButton(int button)
        {
            GlobalSingleton<ClientController>.Instance.SendIntroSurveyResponse(Stage, getButtonTextKey(button));

            switch (Stage)
            {
                case WelcomeStage.Hearth:
                    switch (button)
                    {
                        case 0:
                            playedHearthstone = false;
                            break;
                        case 1:
                            playedHearthstone = true;
                            break;
                        case 2:
                            playedHearthstone = true;
                            break;
                        case 3:
                            playedHearthstone = true;
                            break;
                    }
                    break;
                case WelcomeStage.Magic:
                    switch (button)
                    {
                        case 0:
                            playedMagic = false;
                            break;
                        case 1:
                            playedMagic = false;
                            break;
                        case 2:
                            playedMagic = true;
                            break;
                        case 3:
                            playedMagic = true;
                            break;
                    }
                    break;
                case WelcomeStage.End:
                    sendResults();
                    break;
            }

            Animator.SetTrigger(AnimatorTriggerAdvance);
        }

        private void sendResults()
        {
            GameDifficulty difficulty = !playedHearthstone && !playedMagic ? GameDifficulty.Easy : GameDifficulty.Normal;
            GlobalSingleton<ClientController>.Instance.SetDifficulty(difficulty);
            GlobalSingleton<ClientController>.Instance.SetPlayerSurvey(new PlayerSurvey()
            {
                PlayedHearthstone = playedHearthstone,
                PlayedMagicTheGathering = playedMagic
            });
        }

        private static readonly int AnimatorTriggerAdvance = Animator.StringToHash("Advance");
        private static readonly int AnimatorBoolShowAxol = Animator.StringToHash("Show Axol");
        private static readonly int AnimatorBoolShowSapo = Animator.StringToHash("Show Sapo");
        private static readonly int AnimatorBoolShowQuestion = Animator.StringToHash("Show Question");
        private static readonly int AnimatorTriggerClose = Animator.StringToHash("Close");
        private WelcomeStage Stage;
        private bool playedHearthstone;
        private bool playedMagic;
        private static WelcomePanel instance;
    }
}
