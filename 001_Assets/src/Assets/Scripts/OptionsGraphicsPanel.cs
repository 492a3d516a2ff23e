/*
 * Lets the player pick a screen resolution and windowed mode, and toggles graphics quality
 * settings held by QualitySettingsManager. The dropdown is rebuilt on every Show from
 * Screen.resolutions, deduplicated and sorted largest first, plus the current window size if it is
 * not already listed. Two flags record unapplied dropdown and Windowed changes, and together they
 * enable the Apply button. Apply goes through a confirm dialog, switches the resolution, then asks
 * the player to keep it. Yes stores it in PlayerPrefs; No restores the previous screen. Handlers
 * are wired once from Start via init; quality toggles take effect immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	// panel to display options for game
	public partial class OptionsGraphicsPanel : XPanel
	{
		public RectTransform ResolutionPanel;
        public Dropdown ResolutionDropdown;
        public ProxyButton ResolutionApplyButton;
		public ProxyToggle WindowedToggle;
		public ProxyToggle AntiAliasingToggle;
		public ProxyToggle AnisotropicToggle;
		public ProxyToggle ShadowsEnabledToggle;
		public ProxyToggle ShadowQualityToggle;
		public ProxyToggle SoftParticlesToggle;
		public ProxyToggle HighDefinitionToggle;
		public ProxyToggle ShowFPSToggle;
		public ProxyToggle ThrottleFramerateToggle;
		public ScrollRect OptionsScroll;
        
        [DllImport("UxTheme.dll")]
        extern static int GetThemeSysSize(System.IntPtr htheme, int iSizeId);

		/// <summary>
		/// Backs the dropdown index for index: option i shows resolutions[i].
		/// </summary>
		List<XResolution> resolutions = new List<XResolution>();

		/// <summary>
		/// resolutionChanged is set by any dropdown change. windowedChanged is set when the toggle
		/// disagrees with Screen.fullScreen. Both are reset by populateResolutions.
		/// </summary>
		bool resolutionChanged;
		bool windowedChanged;

		// component overrides

		protected override void Start()
		{
			// Wires every handler once; later Show calls only repopulate the resolution list.
			init();
		}
		
		// public methods

		public override void Show(bool immediate = false)
		{
			base.Show(immediate);

			populateResolutions();
		}

		// private methods

		void updateResolutionApplyButton()
		{
			// An entry whose AllowFullScreen is false forces Windowed on and locks it. Other
			// entries unlock it without changing its value. An index past the list skips this
			// rule.
			if (ResolutionDropdown != null && ResolutionDropdown.value < resolutions.Count)
			{
				if (!resolutions[ResolutionDropdown.value].AllowFullScreen)
				{
					WindowedToggle.isOn = true;
					WindowedToggle.interactable = false;
				}
				else
				{
					WindowedToggle.interactable = true;
				}
			}

			ProxyButton.VerifySetButtonInteractable(ResolutionApplyButton, resolutionChanged || windowedChanged);
		}

		void populateResolutions()
		{
			// Reopening the panel discards any unapplied selection state.
			resolutionChanged = false;
            windowedChanged = false;
			
			if (!XDebug.Verify(ResolutionDropdown != null && WindowedToggle != null))
				return;

			resolutions.Clear();
			
			// ResolutionDropDown list is sorted by resolution size, first by width and then height, largest first
			foreach (Resolution resolution in Screen.resolutions)
			{
				// find the insert position; exclude this one if an equal option already exists
				int i;
				// Keeps the list in descending order of width, then height. For example, with
				// [1920x1080, 1280x720] and a new 1600x900, i=0 continues because 1920 > 1600,
				// then i=1 breaks because 1280 < 1600. The new entry is inserted at 1.
				for (i = 0 ; i < resolutions.Count; i++)
				{
					if (resolutions[i].Width <= resolution.width) 
					{
						if (resolutions[i].Width < resolution.width) 
							break;
						
						if (resolutions[i].Height <= resolution.height) 
						{
							if (resolutions[i].Height < resolution.height) 
								break;
							
							// -1 marks an exact width and height match, such as the same size at
							// another refresh rate, so the entry is skipped.
							i = -1;
							break;
						}
					}
				}
				
				if (i >= 0) // no equal resolution exists, so include this one
					resolutions.Insert(i, new XResolution(resolution.width, resolution.height, allowFullScreen: true));
			}
			
			// lets not let special resolutions from the initial default windowed resolution hang around
			for (int i = resolutions.Count-1 ; i > 0 ; i--)
			{
				// Walks backward so RemoveAt does not shift entries not yet visited, and stops
				// before index 0, so the first entry is always kept. Widths under 640 are dropped
				// unless they equal the current screen size; 600x400 survives only while the
				// screen is 600x400.
				if (resolutions[i].Width < 640)
				{
					if ((resolutions[i].Width != Screen.width) || (resolutions[i].Height != Screen.height))					
						resolutions.RemoveAt(i);
				}
			}

			// add window size in windowed mode
			int width = Screen.width;
			int height = Screen.height;
			bool fullscreen = Screen.fullScreen;
			
			if (!fullscreen)
			{
                // In windowed mode, the left and top borders from GetWindowBorders are added, but
                // only on an axis smaller than the desktop. For example, a 1280-wide window on a
                // 1920-wide desktop with an 8-pixel left border is looked up as 1288 wide.
                int leftWindowBorder, topWindowBorder;
                GetWindowBorders(out leftWindowBorder, out topWindowBorder);
				
				// += here solves option not existing problem in windowed mode after returning from playing a match on low resolution e.g. 640x480
				if (width < Screen.currentResolution.width) 
					width += leftWindowBorder;
				
				if (height < Screen.currentResolution.height) 
					height += topWindowBorder;
			}
			
			// add window size if not found among the above
			bool found = false;
			foreach (XResolution res in resolutions)
			{
				if ((res.Width == width) && (res.Height == height))
				{
					found = true;
					break;
				}
			}
			
			// A size not already listed goes to the top with AllowFullScreen equal to the current
			// fullscreen state. Selecting a size added while windowed therefore keeps Windowed
			// locked on.
			if (!found)
				resolutions.Insert(0, new XResolution(width, height, fullscreen));
			
			ResolutionDropdown.ClearOptions();

			List<Dropdown.OptionData> resolutionOptions = new List<Dropdown.OptionData>();
			for (int i = 0 ; i < resolutions.Count ; i++)
				resolutionOptions.AddOption(Localization.GetFormatted("ResolutionFmt", resolutions[i].Width, resolutions[i].Height));

			ResolutionDropdown.AddOptions(resolutionOptions);
			// Selects by matching the formatted label for Screen.width by Screen.height, in the
			// same format used to build the options.
			ResolutionDropdown.SetValue(Localization.GetFormatted("ResolutionFmt", Screen.width, Screen.height));

			// Any handler call this triggers recomputes windowedChanged against Screen.fullScreen,
			// which this value matches, so the flag stays false.
			WindowedToggle.isOn = !Screen.fullScreen;
			
			updateResolutionApplyButton();
		}
		
		void applyResolutionChange(int width, int height, bool fullscreen)
		{
			// save current screen parameters
			int prevWidth = Screen.width;
			int prevHeight = Screen.height;
			bool prevFullscreen = Screen.fullScreen;
			
			if (!fullscreen)
			{
				int leftWindowBorder, topWindowBorder;
				GetWindowBorders(out leftWindowBorder, out topWindowBorder);

				// For a windowed request as large as the desktop on an axis, that axis's border is
				// subtracted before SetResolution.
				if (width >= Screen.currentResolution.width)
					width -= leftWindowBorder;
				
				if (height >= Screen.currentResolution.height)
					height -= topWindowBorder;
			}
			
			// set to new resolution, show Yes/No dialog, persist settings if Yes
			PlayerPrefs.SetInt("ResolutionPending", 1);		// flag in case we hang or crash after a moment
			
			Screen.SetResolution(width, height, fullscreen);
			
			GameDialog.Show(Localization.Get("AcceptResolutionPrompt"), Localization.Get("Yes"), (tok) =>
			{
				// Yes saves the size as "width,height" and fullscreen as 1 or 0, then reopens the
				// panel against the new screen state.
				PlayerPrefs.SetString("Resolution", string.Format("{0},{1}", width, height));
				PlayerPrefs.SetInt("FullScreen", fullscreen ? 1 : 0);
				PlayerPrefs.DeleteKey("ResolutionPending");

				GameDialog.Hide(tok);
				Show(immediate: false);
			}, Localization.Get("No"), (tok) =>
			{
				// revert resolution change
				Screen.SetResolution(prevWidth, prevHeight, prevFullscreen);
				PlayerPrefs.DeleteKey("ResolutionPending");

				GameDialog.Hide(tok);
				Show(immediate: false);
			}, fAutoDismissSeconds: -1.0f, fAutoDismiss2Seconds: 10);
			
			// hide this panel behind 'AcceptResolutionPrompt'
			Hide(immediate:false);
		}
		
		void onApplyResolutionChange()
		{
			// Returns at once when neither flag is set.
			if (!resolutionChanged && !windowedChanged)
				return;
			
			// nothing to do if drop-down resolution is the same as current resolution and windowed is the same as current windowed
			bool changeResolution = false;
			// Used only to carry the chosen width and height into the dialog callback.
			Resolution newResolution = new Resolution();
			if (resolutions != null && ResolutionDropdown.value >= 0 && ResolutionDropdown.value < resolutions.Count)
			{
				XResolution resolution = resolutions[ResolutionDropdown.value];
				// Counts as a change if the size differs or Windowed disagrees with
				// Screen.fullScreen. On a fullscreen 1920x1080 screen, choosing 1920x1080 with
				// Windowed ticked is a change; reselecting it unticked is not.
				if (resolution.Width != Screen.width || resolution.Height != Screen.height || WindowedToggle.isOn != !Screen.fullScreen)
				{
					newResolution.width = resolution.Width;
					newResolution.height = resolution.Height;
					changeResolution = true;
				}
			}
			
			if (changeResolution)
			{
				GameDialog.Show(Localization.Get("ChangeResolutionPrompt"), Localization.Get("Yes"), (tok) =>
				{
					GameDialog.Hide(tok);

					// Fullscreen is taken from the toggle as it stands when Yes is clicked.
					applyResolutionChange(newResolution.width, newResolution.height, !WindowedToggle.isOn);
				}, Localization.Get("No"), (tok) => 
				{
					GameDialog.Hide(tok);
					Show(immediate:false);
				});

				// The panel hides behind the confirm dialog. No reopens it; Yes moves on to
				// applyResolutionChange.
				Hide(immediate:false);
			}
		}
		
		void init()
		{
			populateResolutions();
			
			if (XDebug.Verify(ResolutionDropdown != null))
			{
                // need to hook up 'value changed' event, and also update the resolution Apply button
				ResolutionDropdown.onValueChanged.AddListener((int val) => {
					// Any selection, even of the original entry, sets the flag;
					// onApplyResolutionChange compares against the real screen before acting.
					resolutionChanged = true;
					updateResolutionApplyButton();
				});

                // make sure resolutions dropdown is on the same layer as the canvas it is drawn on; by default, it will be on the layer 'Overlay'
                // which causes it to hide behind Image backgrounds drawn on the regular layers
                Canvas uiCanvas = ResolutionDropdown.template.GetComponent<Canvas>();
                if (XDebug.Verify(uiCanvas != null))
                {
                    // get that layer from the parent canvas of this panel
                    Canvas myCanvas = GetComponentInParent<Canvas>();
                    if (XDebug.Verify(myCanvas != null))
                    {
                        uiCanvas.gameObject.layer = myCanvas.gameObject.layer;
                        uiCanvas.sortingLayerID = myCanvas.sortingLayerID;
                    }
                }
			}
			
			if (XDebug.Verify(WindowedToggle != null))
			{
				WindowedToggle.SetValueChanged((bool val) => {
					// True only while the toggle disagrees with the current mode, so toggling
					// twice clears it again.
					windowedChanged = (WindowedToggle.isOn != !Screen.fullScreen);
					updateResolutionApplyButton();
				});
			}

			ProxyButton.VerifySetButtonClickHandler(ResolutionApplyButton, onApplyResolutionChange);

			if (XDebug.Verify(AntiAliasingToggle != null))
			{
				AntiAliasingToggle.SetValueChanged((value) => {
					onGraphicsAntiAliasingChanged(value);
				});
				AntiAliasingToggle.isOn = (QualitySettingsManager.Instance.AntiAliasLevel == AntiAliasLevelT.MSAAx4);
				AntiAliasingToggle.interactable = true;
			}

			if (XDebug.Verify(AnisotropicToggle != null))
			{
				AnisotropicToggle.SetValueChanged((value) => {
					onGraphicsAnisotropicChanged(value);
				});
				AnisotropicToggle.isOn = (QualitySettingsManager.Instance.AnisoLevel == AnisoLevelT.ForceOn);
				AnisotropicToggle.interactable = true;
			}

			if (XDebug.Verify(ShadowsEnabledToggle != null))
			{
				ShadowsEnabledToggle.isOn = (QualitySettingsManager.Instance.ShadowQuality != ShadowQualityT.Disabled);
				ShadowsEnabledToggle.interactable = true;
				ShadowsEnabledToggle.SetValueChanged((value) => {
					onGraphicsShadowEnabledChanged(value);
				});
			}

			if (XDebug.Verify(ShadowQualityToggle != null))
			{
				ShadowQualityToggle.isOn = (QualitySettingsManager.Instance.ShadowQuality == ShadowQualityT.High);
				// Shadow quality can be chosen only while shadows are enabled.
				ShadowQualityToggle.interactable = (QualitySettingsManager.Instance.ShadowQuality != ShadowQualityT.Disabled);
				ShadowQualityToggle.SetValueChanged((value) => {
					onGraphicsShadowQualityChanged(value);
				});							
			}
				
			if (XDebug.Verify(SoftParticlesToggle != null))
			{
				SoftParticlesToggle.SetValueChanged((value) => {
					onGraphicsSoftParticlesChanged(value);
				});
				SoftParticlesToggle.isOn = QualitySettingsManager.Instance.SoftParticles;
				SoftParticlesToggle.interactable = true;
			}

			if (XDebug.Verify(HighDefinitionToggle != null))
			{
				HighDefinitionToggle.SetValueChanged((value) => {
					onGraphicsHighDefinitionChanged(value);
				});
				HighDefinitionToggle.isOn = (QualitySettingsManager.Instance.DpiLevel == DpiLevelT.High);

				// Hidden and disabled when IsNativeResolutionAtStandardDpi returns true.
				bool toggleActive = !QualitySettingsManager.IsNativeResolutionAtStandardDpi();
				HighDefinitionToggle.interactable = toggleActive;
				HighDefinitionToggle.gameObject.SetActive(toggleActive);
			}

			if (XDebug.Verify(ShowFPSToggle != null))
			{
				ShowFPSToggle.SetValueChanged((value) => {
					onGraphicsShowFPSChanged(value);
				});
				// Without a PerformanceTracker instance the toggle starts off, and its handler
				// ignores changes.
				ShowFPSToggle.isOn = (GlobalSingleton<PerformanceTracker>.IsInstantiated ? GlobalSingleton<PerformanceTracker>.Instance.IsVisible() : false);
				ShowFPSToggle.interactable = true;
				ShowFPSToggle.gameObject.SetActive(true);
			}

			if (XDebug.Verify(ThrottleFramerateToggle != null))
			{
				// The throttle toggle is always hidden.
				ThrottleFramerateToggle.gameObject.SetActive(false);
			}
		}

		void onGraphicsAntiAliasingChanged(bool value)
		{
			QualitySettingsManager.Instance.AntiAliasLevel = value ? AntiAliasLevelT.MSAAx4 : AntiAliasLevelT.Disabled;
		}

		void onGraphicsAnisotropicChanged(bool value)
		{
			QualitySettingsManager.Instance.AnisoLevel = value ? AnisoLevelT.ForceOn : AnisoLevelT.Disabled;
		}

		void onGraphicsShadowEnabledChanged(bool value)
		{
			// The quality toggle is cleared before ShadowQuality is assigned, so any Low written
			// by its handler is overwritten by Disabled below. Turning shadows on always starts at
			// Low.
			if (ShadowQualityToggle.isOn && !value)
				ShadowQualityToggle.isOn = false;
			
			ShadowQualityToggle.interactable = value;
			
			QualitySettingsManager.Instance.ShadowQuality = value ? ShadowQualityT.Low : ShadowQualityT.Disabled;
			
			// A running match is told to pick up the new shadow setting.
			if (SceneSingleton<GameController>.IsInstantiated)
				SceneSingleton<GameController>.Instance.ChangedShadowQuality();
		}

		void onGraphicsShadowQualityChanged(bool value)
		{
			QualitySettingsManager.Instance.ShadowQuality = value ? ShadowQualityT.High : ShadowQualityT.Low;
			
			if (SceneSingleton<GameController>.IsInstantiated)
				SceneSingleton<GameController>.Instance.ChangedShadowQuality();
		}

		void onGraphicsSoftParticlesChanged(bool value)
		{
			QualitySettingsManager.Instance.SoftParticles = value;
		}

		void onGraphicsHighDefinitionChanged(bool value)
		{
			if (XDebug.Verify(HighDefinitionToggle != null))
				QualitySettingsManager.Instance.DpiLevel = HighDefinitionToggle.isOn ? DpiLevelT.High : DpiLevelT.Standard;
		}

		void onGraphicsShowFPSChanged(bool value)
		{
			if (XDebug.Verify(ShowFPSToggle != null) && GlobalSingleton<PerformanceTracker>.IsInstantiated)
				GlobalSingleton<PerformanceTracker>.Instance.SetVisible(value);
		}

		/// <summary>
		/// One dropdown entry. AllowFullScreen is false only for a window size added while
		/// windowed.
		/// </summary>
		struct XResolution
	    {
	        public int Width;
	        public int Height;
	        public bool AllowFullScreen;
	
	        public XResolution(int width, int height, bool allowFullScreen)
	        {
	            Width = width;
	            Height = height;
	            AllowFullScreen = allowFullScreen;
	        }
	    }
	}	
}
