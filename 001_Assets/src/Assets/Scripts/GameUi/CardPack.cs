using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>A card pack given as a reward: its art, shown and hidden through its LerpToggleBase; AnimatedHidden tells when it is hidden.</summary>
	public class CardPack : MonoBehaviour
	{
		public RawImage Art;
		public LerpToggleBase LerpToggle;

		public event EventHandler AnimatedHidden;

		public void Initialize(GUID pack)
		{
			if (Art != null && pack != GUID.Invalid)
			{
				Art.texture = CardUtil.LoadTexture(pack, ArtTextureQuality.Default);
			}
		}

		public void AnimateShow()
		{
			gameObject.SetActive(true);
			if (LerpToggle != null)
			{
				LerpToggle.IsOn = true;
			}
		}

		public void AnimateHide()
		{
			if (LerpToggle == null)
			{
				onHidden(this, null);
				return;
			}
			LerpToggle.SetIsOnWithComplete(false, onHidden);
		}

		private void onHidden(object sender, LerpCompleteArgs args)
		{
			if (AnimatedHidden != null)
			{
				AnimatedHidden(this, EventArgs.Empty);
			}
		}
	}
}
