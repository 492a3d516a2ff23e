/*
 * Options panel that binds each configured audio channel's slider and mute toggle to
 * SettingsController, plus a closed-caption toggle and a restore-defaults button. init runs at
 * Start: it drops misconfigured entries, loads current values and registers listeners that push
 * user changes straight to the controller. restoreVolumeDefaults reloads the widgets from the
 * controller with ignoreChanges set, so the reload is not written back. Save is called only when
 * the panel is hidden.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    public class OptionsAudioPanel : XPanel
    {
        /// <summary>
        /// Inspector-configured pairing of one audio channel with its slider object and mute
        /// toggle. Slider is found at runtime and is not serialized.
        /// </summary>
        [System.Serializable]
        public class AudioSetting
        {
            public GameObject SliderObject;
            public ProxyToggle Toggle;
            public SettingsController.EAudio AudioEnum;
            [System.NonSerialized] public Slider Slider;
        }

        public List<AudioSetting> Settings = new List<AudioSetting>();

        public Toggle ClosedCaptionToggle;

        public ProxyButton RestoreDefaultsButton;

        private bool ignoreChanges;

        protected override void Start()
        {
            init();
        }

        private void init()
        {
            // Iterating backwards lets RemoveAt drop a bad entry without skipping the next one.
            // Removed entries stay out of Settings, so later restores skip them too.
            for (int i = Settings.Count - 1; i >= 0; i--)
            {
                AudioSetting setting = Settings[i];

                if (!XDebug.Verify(setting != null && setting.SliderObject != null && setting.Toggle != null))
                {
                    Settings.RemoveAt(i);
                    continue;
                }

                // Initialize the volume sliders
                setting.Slider = setting.SliderObject.GetComponentInChildrenCreateProxies<Slider>();
                // An entry with no Slider is dropped, because restore and the listeners
                // dereference it.
                if (!XDebug.Verify(setting.Slider != null))
                {
                    Settings.RemoveAt(i);
                    continue;
                }
            
                // Initialize the slider label
                Text label = setting.SliderObject.GetComponentInChildren<Text>();
                if (XDebug.Verify(label != null))
                {
                    label.text = Localization.Get(SettingsController.GetAudioSliderName(setting.AudioEnum));
                }
            
                // Initialize the volume slider value and interactable
                setting.Slider.value = GlobalSingleton<SettingsController>.Instance.GetVolume(setting.AudioEnum, false);
                // A muted channel's slider is disabled.
                setting.Slider.interactable = !GlobalSingleton<SettingsController>.Instance.GetMute(setting.AudioEnum);

                // setting is declared inside the loop, so each listener captures its own entry.
                setting.Slider.onValueChanged.AddListener(value => onVolumeSliderChanged(setting, value));
            
                // Initialize the toggle value and register for returns
                setting.Toggle.isOn = GlobalSingleton<SettingsController>.Instance.GetMute(setting.AudioEnum);
                // Registered after isOn is assigned, so loading the initial value does not call
                // SetMute.
                setting.Toggle.SetValueChanged(value => onMuteToggleChanged(setting, value));
            }

            if (XDebug.Verify(ClosedCaptionToggle != null))
            {
                // Only the initial value is loaded here; this class adds no listener for this
                // toggle.
                ClosedCaptionToggle.isOn = GlobalSingleton<SettingsController>.Instance.ClosedCaption;
            }

            if (XDebug.Verify(RestoreDefaultsButton != null))
            {
                RestoreDefaultsButton.Events.onSelect.AddListener(x => restoreVolumeDefaults());
            }
        }

        private void restoreVolumeDefaults()
        {
            GlobalSingleton<SettingsController>.Instance.RestoreVolumeDefaults();

            // Setting a slider's value raises onValueChanged, which would otherwise write each
            // value back through SetVolume; the flag makes both handlers return early.
            ignoreChanges = true;
            for (int i = Settings.Count - 1; i >= 0; i--)
            {
                AudioSetting setting = Settings[i];
                setting.Slider.value = GlobalSingleton<SettingsController>.Instance.GetVolume(setting.AudioEnum, false);
                setting.Slider.interactable = !GlobalSingleton<SettingsController>.Instance.GetMute(setting.AudioEnum);
                setting.Toggle.isOn = GlobalSingleton<SettingsController>.Instance.GetMute(setting.AudioEnum);
            }
            ignoreChanges = false;
        }

        public override void Hide(bool immediate = false)
        {
            // Volume and mute take effect as they change, and Save runs here before the panel
            // hides.
            applySettings();
            base.Hide(immediate);
        }

        private void applySettings()
        {
            GlobalSingleton<SettingsController>.Instance.Save();
        }
        
        private void onVolumeSliderChanged(AudioSetting setting, float value)
        {
            if (ignoreChanges)
            {
                return;
            }

            GlobalSingleton<SettingsController>.Instance.SetVolume(setting.AudioEnum, value);
        }

        private void onMuteToggleChanged(AudioSetting setting, bool value)
        {
            if (ignoreChanges)
            {
                return;
            }

            GlobalSingleton<SettingsController>.Instance.SetMute(setting.AudioEnum, value);
            
            ignoreChanges = true;
            setting.Slider.interactable = !value;
            ignoreChanges = false;
        }
    }
}
