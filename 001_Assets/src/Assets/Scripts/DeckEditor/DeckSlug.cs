using BrisaTec.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One deck in the deck manager (or the deck art shown in the art selector and the deck statistics): its name,
	/// cover art, path and power; clicking it is reported to the deck manager.
	/// </summary>
	public class DeckSlug : MonoBehaviour, ISlug, IPointerClickHandler
	{
		#region Config
		public TMP_Text NameText;
		public RawImage ArtImage;
		#endregion Config

		private DeckManager deckManager;
		private SlugState state = SlugState.Normal;
		private bool selected;
		private bool invalid;

		public GameObject GameObject { get { return gameObject; } }
		public Transform Transform { get { return transform; } }

		public DBID Dbid { get; private set; }
		public string DeckName { get; private set; }
		public Color NameColor { get; private set; }
		public GUID DeckArt { get; private set; }
		public Material ArtMaterial { get; private set; }
		public GUID PathCard { get; private set; }
		public GUID PowerCard { get; private set; }
		public uint CardColorFlags { get; private set; }

		public DeckFlags DeckFlags { get; set; }
		public long LastModified { get; set; }
		public long LastUsed { get; set; }
		public bool IsFeatured { get { return (DeckFlags & DeckFlags.Featured) != 0; } }

		public SlugState State { get { return state; } set { state = value; } }
		/// <summary>The deck is the equipped one.</summary>
		public bool Selected { get { return selected; } set { selected = value; } }
		/// <summary>The deck can't be played (not legal, or with phantom cards).</summary>
		public bool Invalid { get { return invalid; } set { invalid = value; } }

		/// <param name="deckManager">Told of clicks on the slug; null where the slug only shows a deck</param>
		public void Init(DeckManager deckManager, DBID dbid, string deckName, Color nameColor, GUID deckArt, Material artMaterial,
			GUID pathCard, GUID powerCard, uint cardColorFlags)
		{
			this.deckManager = deckManager;
			Dbid = dbid;
			DeckName = deckName ?? string.Empty;
			NameColor = nameColor;
			DeckArt = deckArt;
			ArtMaterial = artMaterial;
			PathCard = pathCard;
			PowerCard = powerCard;
			CardColorFlags = cardColorFlags;

			name = string.Format("DeckSlug({0})", DeckName);
			if (NameText != null)
			{
				NameText.text = DeckName;
				NameText.color = nameColor;
			}
			if (ArtImage != null && deckArt != GUID.Invalid)
			{
				Texture2D texture = CardUtil.LoadTexture(deckArt, ArtTextureQuality.Default);
				ArtImage.texture = texture;
				if (texture != null)
				{
					ArtImage.uvRect = ArtDatabase.Instance.GetUVRect(deckArt, texture, 1.0f, false);
				}
				if (artMaterial != null)
				{
					ArtImage.material = artMaterial;
				}
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (deckManager != null)
			{
				deckManager.OnPointerClick(eventData, this);
			}
		}
	}
}
