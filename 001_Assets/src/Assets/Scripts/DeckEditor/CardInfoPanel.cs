/*
 * Shows a card's detail panel in the deck editor, placed beside a zoomed card on a canvas, with
 * set and rarity, formatted lore, the illustrator credit and a favorite button. Init clears the
 * panel, stores the card data, fills the text through RefreshText, sets up an optional crafting
 * panel and then places both panels with SetPositionsRelativeToCard. Show, Hide and FadeInOut
 * drive a lerp toggle and a glow, and pass the same call on to the crafting panel when one is set.
 * The Enabled flag, set during positioning, decides whether Show reveals or hides the panel.
 * RepositionCardZoom moves a card's world position when the canvas is too narrow for a panel on
 * both sides of it.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class CardInfoPanel : XPanel, IRefreshText
	{
		public Text SetAndRarityText;
		public Image SetAndRarityIcon;

		public Text LoreText;
		public Text IllustratorText;

		public LerpToggleBase LerpToggle;
		public CanvasGroup CanvasGroup;

		public Canvas Canvas;
		public float Margin;

		public TouchableBorder Glow;

		public Button FavoriteButton;
		public Sprite FavoriteOn;
		public Sprite FavoriteOff;

		public CraftingPanel CraftingPanel { get { return craftingPanel; } }
		private CraftingPanel craftingPanel;
		private CardData cardData;

		public bool OverlapsTooltips { get; set; }
		public bool Enabled { get; set; }

		public int DefaultLoreFontSize = 20;
		public int DefaultLoreParagraphSpacing = 10;
        
		protected override void Start()
		{
			base.Start();

			// Interactable reads and writes this cached group, so it depends on Start having run
			// on an object that has the component.
			XDebug.Verify(( CanvasGroup = GetComponent<CanvasGroup>() ) != null, ParamGuard.NotZeroOrNull);
		}

		private string getRarityString( CardRarity rarity )
		{
			// Falls back to the "Rarity0" localization key when the database has no entry for the
			// rarity.
			string rarityStr = "Rarity0";
			RarityData rarityData = MTSingleton<WorldDatabase>.Instance.GetRarityData( rarity );
			if (XDebug.Verify( rarityData != null, ParamGuard.NotZeroOrNull ))
				rarityStr = rarityData.name;
			return Localization.Get( rarityStr );
		}

		public void Clear()
		{
			if ( Glow != null ) Glow.gameObject.SetActive(false);
            
			// Clearing the completion callback first stops an earlier fade-out from deactivating
			// the panel after it is reused.
			if (XDebug.Verify(this.LerpToggle != null, ParamGuard.NotZero))
			{
				this.LerpToggle.ClearOnLerpComplete();
				this.LerpToggle.SnapTo(0);
			}

			this.gameObject.SetActive(false);

			if (this.CraftingPanel != null)
				this.CraftingPanel.Clear();
		}

		public void Init( EditorCard card, bool craftingMode, CraftingPanel craftingPanel, Action<EditorCard> updateFn )
		{
			if ( !XDebug.Verify(card != null && card.CardData != null, ParamGuard.Standard) ) return;

			Clear();
            
			cardData = card.CardData;

			this.craftingPanel = craftingPanel;

			// The rarity enum value is used directly as the array index, so the symbol array must
			// follow the enum's order.
			Sprite rarity = GameDatabase.Instance.uiData.raritySymbols[ (int)cardData.rarity ];
			if ( XDebug.Verify( SetAndRarityIcon != null && rarity != null, ParamGuard.Standard ) )
				SetAndRarityIcon.sprite = rarity;

			if ( XDebug.Verify( FavoriteButton != null, ParamGuard.NotZeroOrNull ) )
			{
				// Only owned cards get the button. Listeners are removed before one is added so
				// that repeated Init calls do not stack handlers. A card that is already the
				// favorite gets a disabled button with no listener.
				FavoriteButton.gameObject.SetActive( card.IsOwned );
				if (card.IsOwned)
				{
					bool isFavorite = ClientController.Instance.FavoriteCard == card.Guid;
					setFavoriteIcon( isFavorite );

					FavoriteButton.onClick.RemoveAllListeners();
					FavoriteButton.interactable = !isFavorite;
					if (!isFavorite)
						FavoriteButton.onClick.AddListener( () => { onClickFavorite(); } );
				}
			}

			RefreshText();

			if ( craftingPanel != null )
				craftingPanel.Init( this, card, updateFn );

			SetPositionsRelativeToCard( card, craftingMode, craftingPanel );
		}

		private void setFavoriteIcon( bool isFavorite )
		{
			Image image = FavoriteButton.image;
			if ( image != null ) image.sprite = ( isFavorite ? FavoriteOn : FavoriteOff );
		}

		private void onClickFavorite()
		{
			// Ignores the click when the card is already the favorite.
			if (!XDebug.Verify( cardData != null && ClientController.Instance.FavoriteCard != cardData.guid, ParamGuard.Standard ))
				return;

			// Disabling the button and dropping its listener before the request goes out stops a
			// second click from sending another request.
			FavoriteButton.interactable = false;
			FavoriteButton.onClick.RemoveAllListeners();

			// The reply lights the icon only when the option is "favcard" and the returned guid
			// matches the card still shown. The button stays disabled either way.
			ulong id = ClientController.Instance.RegisterMessageHandler( this, (NetMessage umsg, ResponseTable.CallbackContext tok ) =>
				{
					SetOptionMessage message = umsg as SetOptionMessage;
					if (XDebug.Verify(message != null && !string.IsNullOrEmpty(message.Option) && string.Compare(message.Option, "favcard") == 0, ParamGuard.Standard))
					{
						GUID guid = new GUID( (ulong)message.Value );
						if ( XDebug.Verify(cardData != null, ParamGuard.Standard) && ( cardData.guid == guid ) )
							setFavoriteIcon( true );
					}
				} );

			// In standalone mode the handler is registered but no message is sent.
			if ( !ClientController.Instance.IsStandAlone )
				ClientController.Instance.Send( new SetOptionMessage( id, "favcard", (long)cardData.guid.value ) );
		}

		public void RefreshText()
		{
			if (cardData != null)
			{
				string setAndRarityFormat = Localization.Get("CardSetAndRarityFormat");
				string set = CardSetData.GetSetString(cardData.set);
				string rarity = getRarityString(cardData.rarity);

				if ( XDebug.Verify( SetAndRarityText != null && !string.IsNullOrEmpty(setAndRarityFormat)
					&& !string.IsNullOrEmpty(set) && !string.IsNullOrEmpty(rarity), ParamGuard.Standard ) )
				{
					SetAndRarityText.text = string.Format(setAndRarityFormat, set, rarity);
				}

				if (XDebug.Verify( LoreText != null, ParamGuard.Standard ) )
					LoreText.text = formatLoreText(cardData.lore);

				ArtData artData = ArtDatabase.Instance.GetArtDataFromFraming( cardData.art, cardData.name );
				
				string illustratedBy = Localization.Get("IllustratedBy");
				// The credit is written only when the localized artist name is non-empty.
				// Otherwise the text keeps whatever it showed before.
				if ( XDebug.Verify( IllustratorText != null && artData != null && !string.IsNullOrEmpty(illustratedBy), ParamGuard.Standard ) )
				{
					string artist = !string.IsNullOrEmpty( artData.artist ) ? Localization.Get( artData.artist ) : string.Empty;
					if ( !string.IsNullOrEmpty( artist ) )
						IllustratorText.text = string.Format( illustratedBy, artist );
				}
			}
		}

		/// <summary>
		/// Wraps each line of the localized lore in a font-size tag and follows it with a small
		/// spacer line. With sizes 20 and 10, "A\nB" becomes
		/// "&lt;size=20&gt;A&lt;/size&gt;\n&lt;size=10&gt;
		/// &lt;/size&gt;\n&lt;size=20&gt;B&lt;/size&gt;". An empty line yields only the spacer, and
		/// the last line gets no spacer.
		/// </summary>
		private string formatLoreText( string key )
		{
			if (string.IsNullOrEmpty(key)) return "";
			string lore = Localization.Get(key);
			if (string.IsNullOrEmpty(lore)) return "";

			StringBuilder builder = new StringBuilder();
			int i = 0;
			while (i < lore.Length)
			{
				int index = lore.IndexOf("\n", i);
				if (index < 0) break;

				if (index > i)
				{
					builder.AppendFormat("<size={0}>", DefaultLoreFontSize);// By the 'start', the 'new line processed', the 'end' sequence: [ \n<size=10> </size>\n ], it shifts to new paragraph.
					builder.Append(lore.Substring(i, index - i));
					builder.AppendFormat("</size>\n<size={0}> </size>\n", DefaultLoreParagraphSpacing);
				}
				else
				{
					builder.AppendFormat("<size={0}> </size>\n", DefaultLoreParagraphSpacing);
				}
				i = index + 1;
			}
			if (i < lore.Length)
			{
				builder.AppendFormat("<size={0}>", DefaultLoreFontSize);
				builder.Append(lore.Substring(i, lore.Length - i));
				builder.Append("</size>");
			}

			return builder.ToString();
		}

		public override void Show( bool immediate = false )
		{
			// With Enabled the panel activates and lerps in. Otherwise it lerps out and
			// deactivates only when the lerp completes. Either branch clears any pending
			// completion so an older deactivation cannot fire.
			if (Enabled)
			{
				this.gameObject.SetActive(true);
				this.LerpToggle.ClearOnLerpComplete();
				this.LerpToggle.IsOn = true;
				if (Glow != null) Glow.gameObject.SetActive(true);
			}
			else
			{
				this.LerpToggle.ClearOnLerpComplete();
				this.LerpToggle.SetIsOnWithComplete(false, (object s, LerpCompleteArgs a) =>
				{
					this.gameObject.SetActive(false);
				});
				if (Glow != null) Glow.gameObject.SetActive(false);
			}

			if (this.CraftingPanel != null)
				this.CraftingPanel.Show( immediate );
		}

		public void FadeInOut(bool fadeIn)
		{
			// A fade-in is ignored while disabled, but a fade-out is always applied. Unlike Show,
			// this never activates or deactivates the GameObject.
			if ((!Enabled) && fadeIn)
				return;

			if (Glow != null) Glow.gameObject.SetActive(fadeIn);

			if (XDebug.Verify(this.LerpToggle != null, ParamGuard.Standard))
				this.LerpToggle.IsOn = fadeIn;

			if (this.CraftingPanel != null)
				this.CraftingPanel.FadeInOut(fadeIn);
		}

		public override void Hide( bool immediate = false )
		{
			if (Glow != null) Glow.gameObject.SetActive(false);

			if (XDebug.Verify(this.LerpToggle != null, ParamGuard.Standard))
			{
				this.LerpToggle.ClearOnLerpComplete();
				// With immediate the panel snaps closed and deactivates at once. Otherwise
				// deactivation waits for the fade-out lerp to finish.
				if (immediate)
				{
					this.LerpToggle.SnapTo(0f);
					this.gameObject.SetActive(false);
				}
				else
				{
					this.LerpToggle.SetIsOnWithComplete(false, (object s, LerpCompleteArgs a) =>
					{
						this.gameObject.SetActive(false);
					});
				}
			}

			if (this.CraftingPanel != null)
				this.CraftingPanel.Hide( immediate );
		}

		public override bool Interactable
		{
			get { return CanvasGroup.interactable; }
			set { CanvasGroup.interactable = value; }
		}

		public void SetPositionsRelativeToCard( EditorCard card, bool craftingMode, CraftingPanel craftingPanel )
		{
			if ( !XDebug.Verify( card != null, ParamGuard.Standard ) ) return;
			if ( !XDebug.Verify( Canvas != null, ParamGuard.Standard ) ) return;

			RectTransform canvasRect = Canvas.GetComponent<RectTransform>();
			if ( !XDebug.Verify( canvasRect != null, ParamGuard.NotZeroOrNull ) ) return;

#region Calculate Display Offset
			// The corner offset is in card space, so it is scaled by the card's world scale.
			// Negating x mirrors it to the card's left corner.
			Vector3 cardSpaceOffset = GameDatabase.Instance.uiData.TooltipCardCorner;
			float spacing = GameDatabase.Instance.uiData.CardTooltipSpacingFullZoom;

			cardSpaceOffset.Scale( card.transform.lossyScale );

			Vector2 newPosition = WorldToCanvasPosition( card.transform.position + (card.transform.rotation * new Vector3( -cardSpaceOffset.x, cardSpaceOffset.y, cardSpaceOffset.z )), Canvas );
			newPosition += new Vector2( -spacing, 0 );

			float left = (float)(newPosition.x - Width);
			// The canvas origin is taken as its centre. For example, a canvas 1920 wide with
			// Margin 20 gives minLeft -940, so a corner at x -600 with Width 400 gives left -1000
			// and the panel goes on the right.
			float minLeft = -canvasRect.rect.width / 2 + this.Margin;

			OverlapsTooltips = false;
			Enabled = true;

			if ( left >= minLeft ) // Show on left
			{
				// AnchoredPosition is the panel centre, so half the size is offset to line the
				// panel's top edge up with the card corner.
				newPosition += new Vector2( -Width / 2, -Height / 2 );
				this.AnchoredPosition = newPosition;
			}
			else // Show on right
			{
				newPosition = WorldToCanvasPosition( card.transform.position + (card.transform.rotation * cardSpaceOffset), Canvas );
				newPosition += new Vector2( spacing, 0 );

				newPosition += new Vector2( Width / 2, -Height / 2 );
				this.AnchoredPosition = newPosition;

				// On the right the panel can cover the card's tooltips. It is then disabled unless
				// crafting mode is on.
				OverlapsTooltips = card.HasTooltipCollection;
				Enabled = !OverlapsTooltips | craftingMode;
			}
#endregion
			if ( craftingPanel != null )
			{
				craftingPanel.OverlapsTooltips = this.OverlapsTooltips;
				craftingPanel.Enabled = this.Enabled;
				// The crafting panel sits directly below this one: down half this panel's height,
				// then its own spacing, then half its own height.
				craftingPanel.AnchoredPosition = newPosition + new Vector2( 0f, -Height / 2 - craftingPanel.Spacing - craftingPanel.Height / 2 );
			}
		}

		public bool RepositionCardZoom( ref Vector3 position, Quaternion rotation, Vector3 lossyScale )
		{
			if (!XDebug.Verify(Canvas != null, ParamGuard.Standard)) return false;

			RectTransform canvasRect = Canvas.GetComponent<RectTransform>();
			if (!XDebug.Verify(canvasRect != null, ParamGuard.NotZeroOrNull)) return false;

			Camera camera = Canvas.worldCamera;
			if (!XDebug.Verify(camera != null, ParamGuard.NotZeroOrNull)) return false;

			float spacing = GameDatabase.Instance.uiData.CardTooltipSpacingFullZoom;
			Vector3 cardSpaceOffset = GameDatabase.Instance.uiData.TooltipCardCorner;
			cardSpaceOffset.Scale(lossyScale);
			Vector3 tooltipCornerPosition = position + (rotation * cardSpaceOffset);
			Vector3 mirroredPosition = position + (rotation * new Vector3( -cardSpaceOffset.x, cardSpaceOffset.y, cardSpaceOffset.z ));
			Vector2 canvasTooltipPosition = WorldToCanvasPosition( tooltipCornerPosition, Canvas );
			Vector2 canvasMirroredPosition = WorldToCanvasPosition( mirroredPosition, Canvas );
			float currentSpacing = canvasTooltipPosition.x - canvasMirroredPosition.x;
			// The method returns false when the card plus spacing, Width and Margin on both sides
			// fits. For example, card width 500, spacing 20, Width 400 and Margin 20 need 1380,
			// which fits within 1920.
			if ( ( currentSpacing + ( spacing + Width + this.Margin ) * 2 ) <= canvasRect.rect.width )
				return false;

			float adjustWidth = currentSpacing + spacing + Width;
			Vector2 canvasPosition = WorldToCanvasPosition( position, Canvas );
			// Centres the card and a single panel on its right together. With card width 500,
			// spacing 20 and Width 400, adjustWidth is 920 and x is -210, so the pair spans -460
			// to 460.
			canvasPosition.x = -adjustWidth / 2 + currentSpacing / 2;
			// The camera distance is kept so that converting back to world space leaves the card
			// at the same depth. The canvas y is unchanged.
			float distance = ( camera.transform.position - position ).magnitude;
			position = CanvasToWorldPoint( canvasPosition, Canvas, distance );

			return true;
		}
	}
}
