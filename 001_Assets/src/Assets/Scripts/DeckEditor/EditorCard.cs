using System;
using BrisaTec.Util;
using TMPro;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The card shown in the deck editor and the collection: the card with its count plate, the pips that show how
	/// many copies are in the deck (and how many of them are phantoms), the "new" effect and the gallery button.
	/// </summary>
	public class EditorCard : BaseEditorCard
	{
		#region Config
		public GameObject CountPlate;
		public TMP_Text CountText;
		public GameObject[] Pips;
		public GameObject[] PhantomPips;
		public GameObject NewVfx;
		public GameObject GalleryButton;
		public Renderer Cardback;
		#endregion Config

		/// <summary>Called with true when the gallery (the card's full art) opens, false when it closes.</summary>
		public Action<bool> OnGalleryFn;

		public uint CountHighlighted { get; private set; }
		public uint CountPhantomHighlighted { get; private set; }

		public uint Count
		{
			get { return info != null ? info.Count : 0; }
			set { if (XDebug.Verify(info != null)) info.Count = value; }
		}

		public bool IsNew
		{
			get { return info != null && info.isNew; }
			set { if (XDebug.Verify(info != null)) info.isNew = value; }
		}

		public override void Setup(bool refresh, bool force = false)
		{
			base.Setup(refresh, force);
			if (info == null)
			{
				return;
			}
			SetupCountPlate();
			SetupNewVfx();
			SetupGalleryButton();
		}

		#region Count
		/// <summary>Shows the count plate with <paramref name="count"/>.</summary>
		public void ShowCount(uint count)
		{
			SetupCount(count);
			if (CountPlate != null)
			{
				CountPlate.SetActive(true);
			}
		}

		public void HideCount()
		{
			if (CountPlate != null)
			{
				CountPlate.SetActive(false);
			}
		}

		public void SetupCount(uint count)
		{
			Count = count;
			SetupCountPlate();
		}

		/// <summary>Writes <see cref="Count"/> on the count plate.</summary>
		public void SetupCountPlate()
		{
			if (CountText != null)
			{
				CountText.text = string.Format("x{0}", Count);
			}
		}

		/// <summary>Sets the pips: <paramref name="count"/> shown, the last <paramref name="phantomHighlighted"/> of the first
		/// <paramref name="highlighted"/> shown as phantoms.</summary>
		public void SetupPipCount(uint count, uint highlighted, uint phantomHighlighted)
		{
			CountHighlighted = Math.Min(highlighted, count);
			CountPhantomHighlighted = Math.Min(phantomHighlighted, CountHighlighted);
			uint real = CountHighlighted - CountPhantomHighlighted;
			setPips(Pips, count, count);
			setPips(PhantomPips, count, CountHighlighted, real);
		}

		public void ShowPipCount(uint count, uint highlighted, uint phantomHighlighted)
		{
			SetupCount(count);
			SetupPipCount(count, highlighted, phantomHighlighted);
		}

		private static void setPips(GameObject[] pips, uint count, uint lit, uint first = 0)
		{
			if (pips == null)
			{
				return;
			}
			for (int i = 0; i < pips.Length; ++i)
			{
				if (pips[i] != null)
				{
					pips[i].SetActive(i < count && i >= first && i < lit);
				}
			}
		}
		#endregion Count

		public void SetupNewVfx()
		{
			if (NewVfx != null)
			{
				NewVfx.SetActive(IsNew && IsOwned);
			}
		}

		public void SetupGalleryButton()
		{
			if (GalleryButton != null)
			{
				GalleryButton.SetActive(AllowGallery);
			}
		}

		public void SetupCardback(DeckCardback cardback)
		{
			if (Cardback != null)
			{
				CardUtil.SetupCardback(cardback, Cardback);
			}
		}
	}
}
