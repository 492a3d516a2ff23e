/*
 * Developer options panel holding inspector references to cheat and test controls; of these, only
 * the login-on-disk toggle is wired in this class. Show syncs that toggle from ClientController
 * and registers a listener that writes user changes back.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class OptionsDevPanel : XPanel
	{
		public InputField AddGoldField;
		public Button AddGoldButton;
		public InputField AddEssenceField;
		public Button AddEssenceButton;
		public InputField AddExpField;
		public Button AddExpButton;
		public Button GrantAllCardsButton;
		public Button ClearPlayerDataButton;
		public InputField DailyMissionSetName;
		public InputField DailyMissionSetIndex;
		public Button DailyMissionSetButton;
		public InputField DailyMissionSetProgressName;
		public InputField DailyMissionSetProgressValue;
		public Button DailyMissionSetProgressButton;
		public InputField DailyMissionTimerDelta;
		public Button DailyMissionTimerButton;
		public InputField EmblemSetInputField;
        public Button EmblemSetButton;
        public Button WeeklyChestCooldownResetButton;

		public Toggle LoginOnDiskToggle;
		public Button DevMenuButton;
        public ProxyInputField GrantPurchaseOptionInputField;
        public ProxyButton GrantPurchaseOptionButton;
        
        public override void Show(bool immediate = false)
		{
			base.Show(immediate);
            
            if (XDebug.Verify(LoginOnDiskToggle != null))
            {
	            // On the first Show the value is assigned before any listener exists, so loading
	            // it does not call SetLoginOnDisk.
	            LoginOnDiskToggle.isOn = GlobalSingleton<ClientController>.Instance.LoginOnDisk;
                LoginOnDiskToggle.onValueChanged.AddListener(value => GlobalSingleton<ClientController>.Instance.SetLoginOnDisk(value));
            }
        }

		public override void Hide(bool immediate = false)
		{
			base.Hide(immediate);
		}
	}
}
