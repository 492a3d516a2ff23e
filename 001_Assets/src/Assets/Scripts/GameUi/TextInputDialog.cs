/*
 * Shows one shared text-entry dialog built from a config holding the prompt, initial text, input
 * limits and buttons. The static Show lazily instantiates the prefab. The instance then stamps the
 * config with a fresh token, claims the GameDialog modal state, fills in the prompt and input,
 * binds the configured buttons and hides the unused ones. Hide closes the panel and clears the
 * modal state. Ending an edit with Enter or Submit acts as a click on the first button.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	#region Configs

	public class TextInputDialogConfig
	{
		public const bool IsInputSelectedInitiallyDefault = true;

		public string Prompt;
		public List<ButtonConfig> ButtonConfigs = new List<ButtonConfig>();
		public string InputInitialValue;
		/// <summary>
		/// 0 leaves the InputField without a character limit.
		/// </summary>
		public int InputCharacterLimit = 0;
		public InputField.OnValidateInput InputCharValidate;
		public bool IsInputSelectedInitially = IsInputSelectedInitiallyDefault;

		/// <summary>
		/// Written by Show; the AddCancelButton handler reads it at click time, so it uses the
		/// token from the latest Show of this config.
		/// </summary>
		public int Token;

		public void AddCancelButton()
		{
			ButtonConfigs.Add(new ButtonConfig
			{
				ButtonText = Localization.Get("Cancel"),
				OnClick = () => { TextInputDialog.Hide(Token); }
			});
		}
	}

	public class ButtonConfig
	{
		public string ButtonText;
		public Action OnClick;
	}

	#endregion


	public class TextInputDialog : MonoBehaviour
	{
		public XPanel Panel;
		public Text Text;
		public ProxyButton[] Buttons;
		public ProxyInputField Input;


		private int token;

		private static TextInputDialog instance;
		public static TextInputDialog Instance
		{
			get { return instance; }
		}


		/// <summary>
		/// Reuses the instance while it still exists in the scene; otherwise instantiates the
		/// database prefab, returning false if the prefab or the instantiated copy is missing.
		/// </summary>
		private static bool tryCreateInstance()
		{
			if (!instance.ExistsInScene())
			{
				var instantiator = GlobalSingleton<GameDatabase>.Instance.prefabs.TextInputDialog;
				if (!XDebug.Verify(instantiator != null))
				{
					return false;
				}

				instance = Instantiate(instantiator);
				if (!XDebug.Verify(instance != null))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the token for this showing, or -1 when no instance could be made.
		/// </summary>
		public static int Show(TextInputDialogConfig config)
		{
			if (!tryCreateInstance())
			{
				return -1;
			}

			return instance.show(config);
		}

		private int show(TextInputDialogConfig config)
		{
			int newToken;
			// The counter increases on this instance, so each showing gets a new value, starting
			// at 1.
			config.Token = newToken = ++token;

			gameObject.SetActive(true);

			// Claims the modal state only if it is not already active, so a second Show while the
			// dialog is open keeps the existing modal state and its onModalEnd.
			if (!ModalStates.Instance.IsActive(ModalState.GameDialog))
			{
				ModalStates.Instance.Set(ModalState.GameDialog, null, onModalEnd);
			}

			if (XDebug.Verify(Text != null))
			{
				Text.text = config.Prompt;
			}

			if (XDebug.Verify(Input != null))
			{
				Input.Instance.text = config.InputInitialValue;
				Input.Instance.characterLimit = config.InputCharacterLimit;
				Input.Instance.onValidateInput = config.InputCharValidate;

				var verifyOnEndEdit = new UnityEngine.Events.UnityAction<string>(value =>
				{
					// onEndEdit also fires when focus is lost, so the key check limits submission
					// to Enter or Submit.
					if (UnityEngine.Input.GetKeyDown(KeyCode.Return) || UnityEngine.Input.GetButtonDown("Submit"))
					{
						var pointerData = new PointerEventData(EventSystem.current);
						Buttons[0].Instance.OnPointerClick(pointerData);
					}
				});

				// Drops listeners from earlier showings so one Enter triggers a single click.
				Input.Instance.onEndEdit.RemoveAllListeners();
				Input.Instance.onEndEdit.AddListener(verifyOnEndEdit);

				if (config.IsInputSelectedInitially)
				{
					UiNavigation.SetCurrent(Input.Instance);
				}
			}

			XDebug.Verify(config.ButtonConfigs == null || config.ButtonConfigs.Count <= Buttons.Length);
			if (config.ButtonConfigs != null)
			{
				for (int i = 0; i < config.ButtonConfigs.Count; i++)
				{
					if (XDebug.Verify(Buttons[i] != null))
					{
						Buttons[i].gameObject.SetActive(true);
						Buttons[i].Text = config.ButtonConfigs[i].ButtonText;

						if (config.ButtonConfigs[i].OnClick != null)
						{
							var f = config.ButtonConfigs[i].OnClick;
							ProxyButton.VerifySetButtonClickHandler(Buttons[i], () => { f(); });
						}
						else
						{
							// Captures the current token so the default handler hides this
							// showing.
							var tok = token;
							ProxyButton.VerifySetButtonClickHandler(Buttons[i], () => { defaultButtonClick(tok); });
						}
					}
				}
			}

			// Buttons beyond the configured count are hidden and lose their handler; with null
			// configs, every button is.
			for (int i = config.ButtonConfigs == null ? 0 : config.ButtonConfigs.Count; i < Buttons.Length; i++)
			{
				if (XDebug.Verify(Buttons[i] != null))
				{
					Buttons[i].gameObject.SetActive(false);
					ProxyButton.VerifySetButtonClickHandler(Buttons[i], null);
				}
			}

			if (XDebug.Verify(Panel != null))
			{
				Panel.Show(false);
			}

			return newToken;
		}

		public static void Hide(int token)
		{
			if (instance != null)
			{
				instance.hide(token);
			}
		}

		private void hide(int token)
		{
			if (XDebug.Verify(Panel != null))
			{
				Panel.Hide(false);
			}

			// Releases the GameDialog state that show claimed, passing onModalEnd when it did.
			ModalStates.Instance.Clear(ModalState.GameDialog, null);
		}

		private void defaultButtonClick(int tok)
		{
			Hide(tok);
		}

		private void onModalEnd()
		{
			gameObject.SetActive(false);
		}
	}
}
