/*
 * A gauntlet scroll-list item with a button, an art image and done, won and lose status icons.
 * Each setter checks its reference with XDebug.Verify and skips the change when it is missing.
 * Activate scrolls the item into view, blinks its highlight, and then runs a callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class GauntletNode : XScrollListItem
	{
		public XButtonExtender Button;
		public RawImage Image;
		public RawImage DoneIcon;
		public RawImage WonIcon;
		public RawImage LoseIcon;

		/// <summary>
		/// Base Init is not called. This sets the list, value and label directly and starts with
		/// the highlight hidden.
		/// </summary>
		public override void Init(XScrollList scrollList, string text, int value)
		{
			this.ScrollList = scrollList;
			Value = value;

			if (Label != null)
			{
				Label.Text = text;
			}

			if (Highlight != null)
			{
				Highlight.Hide(false);
			}
		}

		public override bool Interactable
		{
			get
			{
				if (XDebug.Verify(Button != null))
				{
					return Button.Interactable;
				}

				return false;
			}

			set
			{
				if (XDebug.Verify(Button != null))
				{
					// Base state and button state change together, and only when Button exists, so
					// the two never disagree.
					base.Interactable = value;
					Button.Interactable = value;
				}
			}
		}

		public void SetClickAction(UnityAction action)
		{
			if (XDebug.Verify(Button != null))
			{
				Button.SetClickAction(action);
			}
		}

		public void SetImage(Texture2D texture)
		{
			if (XDebug.Verify(Image != null))
			{
				Image.texture = texture;
			}
		}

		public void SetImage(GUID guid)
		{
			// An invalid GUID or a missing Image skips loading. The UV rect comes from ArtDatabase
			// for the loaded texture.
			if (XDebug.Verify(Image != null && guid != GUID.Invalid))
			{
				Texture2D texture = CardUtil.LoadTexture(guid, ArtTextureQuality.Default);
				if (XDebug.Verify(texture != null))
				{
					Image.texture = texture;
					Image.uvRect = ArtDatabase.Instance.GetUVRect(guid, texture, 1.2f);
				}
			}
		}

		public void SetLabel(string text)
		{
			if (XDebug.Verify(Label != null))
			{
				Label.Text = text;
			}
		}

		public void SetLabelFontSize(int fontSize, int maxFontSize)
		{
			if (XDebug.Verify(Label != null))
			{
				Label.FontSize = fontSize;
				Label.MaxFontSize = maxFontSize;
			}
		}

		public enum IconStyle
		{
			None,
			Done,
			Won,
			Lose,
		}

		/// <summary>
		/// At most one icon ends active. None hides all three.
		/// </summary>
		public void SetIcon(IconStyle iconStyle)
		{
			if (XDebug.Verify(DoneIcon != null))
			{
				DoneIcon.gameObject.SetActive(iconStyle == IconStyle.Done);
			}

			if (XDebug.Verify(LoseIcon != null))
			{
				LoseIcon.gameObject.SetActive(iconStyle == IconStyle.Lose);
			}

			if (XDebug.Verify(WonIcon != null))
			{
				WonIcon.gameObject.SetActive(iconStyle == IconStyle.Won);
			}
		}

		public void Activate(System.Action action)
		{
			if (XDebug.Verify(this.ScrollList != null))
			{
				// The blink begins only after the 0.25-second scroll finishes.
				this.ScrollList.ScrollIntoView(this, duration: 0.25f, action: () =>
				{
					this.updateBlink(4, action);
				});
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			// Hovering highlights the item only while its button is interactable.
			if (Highlight != null && Button != null && Button.Interactable)
			{
				Highlight.Show(false);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			if (Highlight != null)
			{
				Highlight.Hide(false);
			}
		}

		private void updateBlink(int count, System.Action action)
		{
			if (XDebug.Verify(this.Highlight != null))
			{
				// Even counts hide and odd counts show. Starting at 4, the steps hide, show, hide,
				// show, hide at 0.25-second intervals, so the highlight ends hidden and the action
				// runs about one second after the scroll.
				if (count % 2 == 0)
				{
					this.Highlight.Hide(false);
				}
				else
				{
					this.Highlight.Show(false);
				}
			}

			if (count == 0)
			{
				if (XDebug.Verify(action != null))
				{
					action();
				}
			}
			else
			{
				this.DoAfterDelay(0.25f, () => { this.updateBlink(--count, action); });
			}
		}

	}
}
