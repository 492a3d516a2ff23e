/*
 * A portrait entry in the portrait selection, held by a SlugScrollView through ISlug. Init sets
 * its art and lock, and the Selected flag switches the selected mark.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>A player portrait in the portrait selection: its art, whether the player has it, whether it is the one in use.</summary>
	public class PortraitSlug : MonoBehaviour, ISlug
	{
		public RawImage ArtImage;
		public GameObject Lock;
		public GameObject SelectedMark;
		public GUID Art = GUID.Invalid;
		public bool IsLocked;

		private SlugState state = SlugState.Normal;
		private bool selected;

		public GameObject GameObject
		{
			get { return gameObject; }
		}

		public Transform Transform
		{
			get { return transform; }
		}

		public SlugState State
		{
			get { return state; }
			// State is only stored; unlike Selected, changing it shows nothing.
			set { state = value; }
		}

		public bool Selected
		{
			get { return selected; }
			set
			{
				selected = value;
				// SelectedMark may be null; the flag is still kept.
				if (SelectedMark != null)
				{
					SelectedMark.SetActive(value);
				}
			}
		}

		public bool Invalid { get; set; }

		public void Init(PortraitSelectionUi selectionUi, GUID portrait, bool unlocked)
		{
			Art = portrait;
			// IsLocked is the inverse of the unlocked flag, and the Lock object is shown to match
			// it.
			IsLocked = !unlocked;
			if (ArtImage != null)
			{
				ArtImage.texture = CardUtil.LoadTexture(portrait, ArtTextureQuality.Default);
			}
			if (Lock != null)
			{
				Lock.SetActive(IsLocked);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
		}
	}
}
