/*
 * Shows modal text dialogs with up to the prefab's button count through one lazily instantiated
 * instance. It keeps a stack of requests so that a newer dialog covers older ones, and hiding the
 * top restores the one below. Each Show returns an increasing token, or -1 when no instance can be
 * made. Button callbacks receive that token, and Hide(token) removes that entry. The GameDialog
 * modal state is set by the first dialog and cleared when the stack empties, and its end callback
 * deactivates the object.
 */
using BrisaTec.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class GameDialog : MonoBehaviour
	{
		public XPanel Panel;
		public Text Text;
		public ProxyButton[] Buttons;

		/// <summary>
		/// The counter is pre-incremented in show, so the first token is 1. Tokens are never
		/// reused.
		/// </summary>
		private int token = 0;

		private List<Node> stack = new List<Node>();

		private static GameDialog instance = null;

		private class ButtonDesc
		{
			public string Text;
			public Action<int> Action;

			public ButtonDesc(string text, Action<int> action)
			{
				this.Text = text;
				this.Action = action;
			}
		}

		private class Node
		{
			public int Token;
			public string Text;
			public float Opacity;
			public ButtonDesc[] Buttons;

			public Node(int token, string text, float opacity, ButtonDesc[] buttons)
			{
				this.Token = token;
				this.Text = text;
				this.Opacity = opacity;
				this.Buttons = buttons;
			}
		}

		private static bool tryCreateInstance()
		{
			// The instance is created from the database prefab only when none exists in the scene.
			// A missing prefab or a failed instantiation makes every Show return -1.
			if (!instance.ExistsInScene())
			{
				if (!XDebug.Verify(GameDatabase.Instance.prefabs.GameDialog != null))
				{
					return false;
				}

				instance = GameObject.Instantiate<GameDialog>(GameDatabase.Instance.prefabs.GameDialog);

				if (!XDebug.Verify(instance != null))
				{
					return false;
				}
			}

			return true;
		}

		public static int Show(string text, float fAutoDismissSeconds = 0.0f, float opacity = -1.0f)
		{
			if (!tryCreateInstance())
				return -1;
			return instance.show(text, fAutoDismissSeconds, opacity);
		}

		public static int Show(string text, string button1text, Action<int> button1action = null, float autoHideDelay = 0.0f, float opacity = -1.0f)
		{
			if (!tryCreateInstance())
				return -1;
			return instance.show(text, autoHideDelay, opacity, new ButtonDesc[] { new ButtonDesc(button1text, button1action) });
		}

		/// <summary>fAutoDismiss2Seconds: button 2 is pressed after that time; fAutoDismissSeconds: the dialog is hidden after that time.</summary>
		public static int Show(string text, string button1text, Action<int> button1action, string button2text, Action<int> button2action = null, float opacity = -1.0f, float fAutoDismiss2Seconds = 0.0f, float fAutoDismissSeconds = 0.0f)
		{
			if (!tryCreateInstance())
				return -1;
			// fAutoDismiss2Seconds becomes show's auto-hide delay, which presses the last visible
			// button, here the second. fAutoDismissSeconds separately schedules a plain Hide of
			// this token.
			int tok = instance.show(text, fAutoDismiss2Seconds, opacity, new ButtonDesc[] { new ButtonDesc(button1text, button1action), new ButtonDesc(button2text, button2action) });
			if (fAutoDismissSeconds > 0.0f)
				instance.DoAfterDelay(fAutoDismissSeconds, () => Hide(tok));
			return tok;
		}

		public static int Show(string text, string button1text, Action<int> button1action, string button2text, Action<int> button2action, string button3text, Action<int> button3action = null, float opacity = -1.0f, float autoHideDelay = 0.0f)
		{
			if (!tryCreateInstance())
				return -1;
			return instance.show(text, autoHideDelay, opacity, new ButtonDesc[] { new ButtonDesc(button1text, button1action), new ButtonDesc(button2text, button2action), new ButtonDesc(button3text, button3action) });
		}

		public static int ShowOk(string text, Action onOk = null)
		{
			// With no onOk the button only hides its own dialog. Otherwise the dialog is hidden
			// before onOk runs, so onOk may open a new dialog.
			Action<int> onOkWrapper = Hide;
			if (onOk != null)
			{
				onOkWrapper = delegate (int token)
				{
					GameDialog.Hide(token);
					onOk();
				};
			}

			return GameDialog.Show(text, Localization.Get("OK"), onOkWrapper);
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
			int index = stack.FindIndex(delegate (Node node) { return node.Token == token; });
			if (index >= 0)
			{
				stack.RemoveAt(index);

				// The display is only rebuilt when the removed entry was the top and something
				// remains below. With stack [1,2,3], hiding 3 gives index 2 >= count 2 and shows
				// node 2, while hiding 2 leaves node 3 on screen.
				if (index >= stack.Count && index > 0)
				{
					setup(stack[index - 1]);
				}
			}

			// This also runs for an unknown token, so Hide on an empty stack still hides the panel
			// and clears the modal state.
			if (stack.Count <= 0)
			{
				if (XDebug.Verify(Panel != null))
				{
					Panel.Hide(false);
				}

				ModalStates.Instance.Clear(ModalState.GameDialog, null);
			}
		}

		private void setup(Node node)
		{
			if (XDebug.Verify(Text != null))
			{
				Text.text = node.Text;

				// An opacity of zero or less keeps the panel's current alpha and changes only its
				// text.
				if (XDebug.Verify(Panel != null) && node.Opacity > 0.0f)
				{
					Panel.ImageColor = new Color(Panel.ImageColor.r, Panel.ImageColor.g, Panel.ImageColor.b, node.Opacity);
				}
			}

			XDebug.Verify(node.Buttons == null || node.Buttons.Length <= Buttons.Length);
			{
				if (node.Buttons != null)
				{
					for (int i = 0; i < node.Buttons.Length; i++)
					{
						if (XDebug.Verify(Buttons[i] != null))
						{
							Buttons[i].gameObject.SetActive(true);
							Buttons[i].Text = node.Buttons[i].Text;
							if (node.Buttons[i].Action != null)
							{
								Action<int> action = node.Buttons[i].Action;
								// The closure captures the node, so the action is always called
								// with this dialog's token even after newer dialogs are pushed.
								ProxyButton.VerifySetButtonClickHandler(Buttons[i], delegate () { action(node.Token); });
							}
							else
							{
								// A button without an action just hides its own dialog.
								int tok = node.Token;
								ProxyButton.VerifySetButtonClickHandler(Buttons[i], delegate () { defaultButtonClick(tok); });
							}
						}
					}
				}

				// Unused slots are deactivated and lose their handlers, so a later dialog with
				// fewer buttons cannot fire stale callbacks.
				for (int i = node.Buttons == null ? 0 : node.Buttons.Length; i < Buttons.Length; i++)
				{
					if (XDebug.Verify(Buttons[i] != null))
					{
						Buttons[i].gameObject.SetActive(false);
						ProxyButton.VerifySetButtonClickHandler(Buttons[i], null);
					}
				}
			}
		}

		private int show(string text, float autoHideDelay, float opacity, ButtonDesc[] buttons = null)
		{
			this.token++;
			this.gameObject.SetActive(true);

			// The modal state is set only once for the whole stack. onModalEnd deactivates the
			// object when that state ends.
			if (!ModalStates.Instance.IsActive(ModalState.GameDialog))
			{
				ModalStates.Instance.Set(ModalState.GameDialog, null, onModalEnd);
			}

			Node node = new Node(this.token, text, opacity, buttons);
			stack.Add(node);

			setup(node);

			if (XDebug.Verify(Panel != null))
			{
				Panel.Show(false);
			}

			if (autoHideDelay > 0.0f)
			{
				// The coroutine captures this token, so the delay acts on this dialog even if
				// others are pushed meanwhile.
				StartCoroutine(hideAfterDelay(autoHideDelay, this.token));
			}

			GlobalSingleton<AudioData>.Instance.UiNotificationHigh?.Play2D();

			return this.token;
		}

		private IEnumerator hideAfterDelay(float delay, int tok)
		{
			yield return new WaitForSeconds(delay);

			bool clicked = false;
			// Scanning slots from the end presses the last active button, but only when the dialog
			// is still on top, because the slots show the top dialog's buttons.
			bool isTop = stack.Count > 0 && stack[stack.Count - 1].Token == tok;
			for (int i = Buttons.Length - 1; isTop && i >= 0; i--)
			{
				if (Buttons[i].gameObject.activeSelf)
				{
					Buttons[i].Instance.OnPointerClick(null);
					clicked = true;
					break;
				}
			}

			if (!clicked)
			{
				// under a newer dialog: its own last button is pressed, as the top one's would be
				Node node = stack.Find(delegate (Node n) { return n.Token == tok; });
				// When the entry has no buttons or its last button has no action, or the entry is
				// already gone, the fallback is Hide, which is harmless for a removed token.
				ButtonDesc last = node != null && node.Buttons != null && node.Buttons.Length > 0 ? node.Buttons[node.Buttons.Length - 1] : null;
				if (last != null && last.Action != null)
				{
					last.Action(tok);
				}
				else
				{
					Hide(tok);
				}
			}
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
