/*
 * A puzzle entry in a scroll list. Init binds it to its panel and data, sets the art, lock and
 * check marks, and resets the state to Normal. The State setter decides both the selected mark and
 * the highlight from one value. Pointer enter and exit are passed on to the panel.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A puzzle in the puzzle panel's list: its art, whether it is locked or complete, and its state (normal,
	/// highlighted, selected); the pointer over it highlights it in the panel.
	/// </summary>
	public class PuzzleSlug : XScrollListItem
	{
		public RawImage Art;
		public GameObject Lock;
		public GameObject Check;
		public GameObject SelectedMark;

		private PuzzlePanel panel;
		private SlugState state = SlugState.Normal;

		public PuzzleData Data { get; private set; }
		public bool IsLocked { get; private set; }
		public bool IsComplete { get; private set; }

		public GUID Guid
		{
			// Before Init, or with null data, the slug reports GUID.Invalid.
			get { return Data != null ? Data.guid : GUID.Invalid; }
		}

		public SlugState State
		{
			get { return state; }
			set
			{
				state = value;
				if (SelectedMark != null)
				{
					SelectedMark.SetActive(state == SlugState.Selected);
				}
				if (Highlight != null)
				{
					// Only Highlighted shows the highlight; Selected and Normal both hide it.
					if (state == SlugState.Highlighted)
					{
						Highlight.Show(false);
					}
					else
					{
						Highlight.Hide(false);
					}
				}
			}
		}

		public void Init(PuzzlePanel owner, PuzzleData data, bool unlocked, bool completed)
		{
			panel = owner;
			Data = data;
			IsLocked = !unlocked;
			IsComplete = completed;
			// When the data has no art, the texture stays as it was.
			if (Art != null && data != null && data.art != GUID.Invalid)
			{
				Art.texture = CardUtil.LoadTexture(data.art, ArtTextureQuality.Default);
			}
			if (Lock != null)
			{
				Lock.SetActive(IsLocked);
			}
			if (Check != null)
			{
				Check.SetActive(IsComplete);
			}
			State = SlugState.Normal;
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			// Before Init there is no panel, so the event is ignored.
			if (panel != null)
			{
				panel.OnPointerEnter(this);
			}
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			if (panel != null)
			{
				panel.OnPointerExit(this);
			}
		}
	}
}
