/*
 * Shows a line of text over a nine-slice background sized to fit it, and fades both in and out
 * together through two lerp toggles taken from the text and background objects. Init fetches those
 * toggles and must run before FadeIn, FadeOut, Destroy or any OnFade subscription; Start calls it,
 * and the initialized flag makes later calls do nothing. Setting LocalizedText measures the text,
 * places it, resizes and rebuilds the background mesh, then places the background. Changing
 * Alignment re-measures and repositions both without resizing.
 */
using UnityEngine;
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class TextTooltip : MonoBehaviour
	{
		public TypogenicText TypogenicText;
		public Util.NineSliceMesh Background;
		public float BackgroundPadding;

		/// <summary>
		/// Handlers go on the text's lerp only, so they hear when the text fade completes; the
		/// background's lerp has no listener here.
		/// </summary>
		public event EventHandler<LerpCompleteArgs> OnFade
		{
			add { this.TypogenicLerp.OnLerpComplete += value; }
			remove { this.TypogenicLerp.OnLerpComplete -= value; }
		}

		private LerpToggle BackgroundLerp;
		private LerpToggle TypogenicLerp;
		private bool initialized = false;
		private TTextAlignment alignment;

		void Start()
		{
			Init();
		}

		public void Init()
		{
			if(!initialized)
			{
				this.BackgroundLerp = this.Background.gameObject.GetComponent<LerpToggleMesh>();
				this.TypogenicLerp = this.TypogenicText.GetComponent<LerpToggleTypogenic>();

				this.alignment = this.TypogenicText.Alignment;
				// Applies the alignment read back from the text, so the first layout matches what
				// the text already had; this places the background but does not resize it.
				this.onAlignmentChanged();
				initialized = true;
			}
		}

		public void FadeIn()
		{
			this.TypogenicLerp.IsOn = true;
			this.BackgroundLerp.IsOn = true;
		}

		public void FadeOut()
		{
			this.TypogenicLerp.IsOn = false;
			this.BackgroundLerp.IsOn = false;
		}

		public void RefreshVisuals()
		{
			float textWidth;
			float textHeight;
			TypogenicExt.ComputeTypogenicTextSize(this.TypogenicText, out textWidth, out textHeight);
			this.updateTextPosition(textWidth, textHeight);
			this.updateBackgroundSize(textWidth, textHeight);
		}

		public string LocalizedText
		{
			get { return this.TypogenicText.Text; }
			set
			{
				this.TypogenicText.Text = value;
				this.RefreshVisuals();
			}
		}

		public TTextAlignment Alignment
		{
			get { return this.alignment; }
			set
			{
				// An unchanged value skips the re-layout.
				if(this.alignment != value)
				{
					this.alignment = value;
					this.onAlignmentChanged();
				}
			}
		}

		public void Destroy()
		{
			// Drops every OnFade handler from the text lerp before the object goes.
			this.TypogenicLerp.ClearOnLerpComplete();
			Destroy(gameObject);
		}

		private void updateTextPosition(float textWidth, float textHeight)
		{
			switch(this.alignment)
			{
			case TTextAlignment.Left:
				this.TypogenicText.transform.localPosition = new Vector3(this.BackgroundPadding, textHeight / 2, 0);
				break;
			case TTextAlignment.Center:
				this.TypogenicText.transform.localPosition = new Vector3(0, textHeight / 2, 0);
				break;
			case TTextAlignment.Right:
				this.TypogenicText.transform.localPosition = new Vector3(-this.BackgroundPadding, textHeight / 2, 0);
				break;
			}
		}

		private void updateBackgroundPosition()
		{
			float textWidth;
			float textHeight;
			TypogenicExt.ComputeTypogenicTextSize(this.TypogenicText, out textWidth, out textHeight);
			this.updateBackgroundPosition(textWidth, textHeight);
		}

		private void updateBackgroundPosition(float textWidth, float textHeight)
		{
			// Example: text 100 by 20 with padding 5 gives y = -15, and x is 0 for Left, -55 for
			// Center and -110 for Right, against a background 110 by 30.
			float y = -textHeight / 2 - this.BackgroundPadding;
			switch(this.alignment)
			{
			case TTextAlignment.Left:
				this.Background.transform.localPosition = new Vector3(0, y, 0);
				break;
			case TTextAlignment.Center:
				this.Background.transform.localPosition = new Vector3(-textWidth / 2 - this.BackgroundPadding, y, 0);
				break;
			case TTextAlignment.Right:
				this.Background.transform.localPosition = new Vector3(-textWidth - this.BackgroundPadding * 2, y, 0);
				break;
			}
		}

		private void updateBackgroundSize(float textWidth, float textHeight)
		{
			this.Background.Width = textWidth + this.BackgroundPadding * 2;
			this.Background.Height = textHeight + this.BackgroundPadding * 2;
			this.Background.CreateMesh();
			this.updateBackgroundPosition(textWidth, textHeight);
		}

		private void onAlignmentChanged()
		{
			this.TypogenicText.Alignment = this.alignment;
			float textWidth, textHeight;
			TypogenicExt.ComputeTypogenicTextSize(this.TypogenicText, out textWidth, out textHeight);
			this.updateTextPosition(textWidth, textHeight);
			this.updateBackgroundPosition(textWidth, textHeight);
		}
	}
}
