using System.Collections.Generic;

using TMPro;

using BrisaTec.Util;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections;
using System;

namespace BrisaTec.Ccg {
	public abstract class BaseCardSlug : MonoBehaviour, IEditorCardContainer, IPointerClickHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler,
		IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler {

		#region Config
		public TextMeshProUGUI Name;
		public RawImage Art;
		public Canvas Canvas;
		public Image Background;
		#endregion Config

		#region Members
		private LerpToggleEditorCard CardLerp;
		private Coroutine DelayedShowCardCoroutine;		///< For delaying when the card is shown
		/// <summary>Card model and all of its tooltips; has an animation to lerp back into the slug</summary>
		public BaseEditorCard Card;
		#endregion Members

		#region Properties
		/// <summary>
		/// Reads through Card, so this throws if Init has not yet assigned a card.
		/// </summary>
		public CardData CardData { get { return Card.CardData; } }
		public bool IsPathSlug {
			get {
				CardData data = CardData;
				// A null CardData counts as not a path slug.
				return data != null && data.UsePathCard;
			}
		}
		public abstract BaseEditorCard InstantiateCard();
		public BaseEditorCard SourceCard { get; set; }
        /// <summary>
        /// Null when there is no source card. Pointer enter and exit then fall back to this slug's
        /// own focus handling.
        /// </summary>
        public IEditorCardContainer Container { get { return SourceCard != null ? SourceCard.container : null; } }
		public ISlugContainer SlugContainer { get; set; }
		
		private Vector3 cardScale = Vector3.one;
		public Vector3 CardScale {
			get {
				return cardScale;
			}
			set {
				cardScale = value;
				// Writes through to the card's transform, so Card must be set first. Init assigns
				// Card before using this.
				Card.transform.localScale = cardScale;
			}
		}

		static private int ShowIdx;

		public abstract float ArtInverseAspectRatio { get; }
		#endregion Properties

		#region Initializers

		/// <summary>Initializes a card slug</summary>
		/// <remarks>
		/// @post	Instantiates the card slug's card under itself initialized to <paramref name="data" />
		/// </remarks>
		/// <param name="data">Card data</param>
		/// <param name="phantom">Whether or not the card should be a phantom card (as opposed to a real card)</param>
		public void Init( CardData data, bool phantom = false ) {
			if( !XDebug.Verify( data != null, default( ParamGuard ), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\BaseCardSlug.cs", 66 ) )
				return;

			BaseEditorCard card = InstantiateCard();
			// Gallery ownership is false whenever no ClientController exists.
			bool galleryBought = GlobalSingleton<ClientController>.IsInstantiated && GlobalSingleton<ClientController>.Instance.AllowGallery( data.guid );
			card.info = new EditorCardInfo( data.guid, 1, true, galleryBought, phantom );
			card.Setup( false, true );

			Init( card );
		}

		public virtual void Init( BaseEditorCard card ) {
			Card = card;

			// The card lives under the slug and stays inactive until the tooltip delay shows it.
			Card.transform.SetParent( transform );
			Card.transform.localRotation = Quaternion.identity;
			CardScale = GameDatabase.Instance.uiData.CardSlugTooltipScale;
			Card.SetActive( false );
			// The slug acts as the container of its own card.
			Card.container = this;

			Name.text = Localization.Get( CardData.name ).ToUpper();

			// Path slugs whose name localizes to empty fall back to the path card type string, but
			// only for default relics.
			if ( IsPathSlug && string.IsNullOrEmpty( Name.text ) ) {
				if ( MTSingleton<CardDatabase>.Instance.Relics.IsDefaultRelic( CardData.guid ) ) {
					Name.text = CardData.LocalizedPathCardTypeString;
				}
			}
			
			// GameObject name, used for the hierarchy.
			name = string.Format( "CardSlug({0})", CardData.name );

			// Without a valid slug, the art keeps its current texture and material.
			if ( CardData.slug.IsValid ) {
				Texture2D slugTexture;
				Vector2 offset;
				Vector2 scale;
				CardUtil.GetSlugTexture( CardData, ArtInverseAspectRatio, out slugTexture, out offset, out scale );

				Art.texture = slugTexture;
				// Each slug gets its own copy of the material, so the texture offset and scale set
				// below don't reach other slugs that share the source material.
				Art.material = new Material( Art.material );
				Art.material.mainTextureOffset = offset;
				Art.material.mainTextureScale = scale;
			}
			// The burn enum value is used as an index, so CardSlugBackgroundMaterials needs an
			// entry for every burn value or this throws. The copy keeps the material per slug.
			Background.material = new Material( GameDatabase.UiData.CardSlugBackgroundMaterials[(int)CardData.burn] );
			CardLerp = GetComponent<LerpToggleEditorCard>();
			if( CardLerp != null ) {
				CardLerp.EditorCard = card;
				CardLerp.OnLerpComplete += OnCardLerpComplete;
			} else
				XDebug.LogWarning( "CardLerp null", default( ParamGuard ), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\BaseCardSlug.cs", 115 );
		}

		protected void onDestroy() {
			if ( Art != null ) {
				DestroyImmediate( Art.material );
				Art.material = null;
			}
			if( CardLerp != null ) {
				CardLerp.OnLerpComplete -= OnCardLerpComplete;
			}
		}

		#endregion	// Initializers

		public void Redraw() {
			if ( Card.IsIdle && CardTooltipCollection.IsTooltipVisible( Card.gameObject ) ) {
				positionCardAndTooltips();
			}
		}

		/// <summary>
		/// Hook for subclasses to change the collider size used for positioning. The base class
		/// leaves it unchanged.
		/// </summary>
		protected virtual void adjustCardSize( ref Vector3 cardSize ) {}

		protected void positionCardAndTooltips() {
			var scale = transform.lossyScale;
			if( XDebug.Verify( Canvas != null, default( ParamGuard ), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\BaseCardSlug.cs", 153 ) ) {
				var rt = Canvas.GetComponent<RectTransform>();
				if( XDebug.Verify( rt != null, default( ParamGuard ), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\BaseCardSlug.cs", 156 ) ) {
					// Turns the slug's world scale into half-extents of its canvas. For lossyScale
					// (0.01, 0.01, 0.01) and sizeDelta (200, 60) this gives (1, 0.3, 0.5). If the
					// canvas or its RectTransform is missing, the raw lossyScale is used instead.
					scale = new Vector3( scale.x * rt.sizeDelta.x, scale.y * rt.sizeDelta.y, 1f ) * 0.5f;
				}
			}
			Vector3 colliderSize = Card.Collider.size;
			adjustCardSize( ref colliderSize );

			var positioningParams = new CardPositioningParams();
			positioningParams.TooltipOffset = new Vector3( 0.02f, 0.02f, 0f );
			positioningParams.ViewportPaddingYpt = 35.0f;
			positioningParams.CardZOffset = -0.5f;

			Card.TooltipPosition = CardPositioning.PositionCard( Card.gameObject, Card.CardData, new SAbilities(), Card.CardData.Energy, true, false,
																 transform.position, scale, new EditorCardPosition( Card ), colliderSize, null, positioningParams );
		}

		protected void resetCanvasMesh( Component obj ) {
			CanvasMesh canvasMesh = obj.gameObject.GetComponent<CanvasMesh>();
			if ( canvasMesh != null ) {
				canvasMesh.Reset();
			}
		}

		protected void resetTypogenicMesh( TypogenicText text ) {
			// Kick the enabled switch to force a calculation of the game object's extents in that frame;
			//  we need this to be fully set next line.
			text.enabled = false;
			text.enabled = true;

			// Force an update to the mesh now, so that get_bounds will return full mesh extents.
			// (note: we need the mesh to be useable for the ui layout that happens later; it would
			//  be nice to communicate directly with that system to see what warnings/messages
			//  it emits later).
			//
			// (by default, EditorCard sets it's overlay typogenic meshes to Lazy rebuild).
			text.RebuildMesh();
		}

		#region Control Interface

		public void OnPointerEnter( PointerEventData eventData ) {
			if ( Container != null ) {
				Container.OnPointerEnter( eventData, SourceCard );
			} else {
				Focus();
			}
		}

		public void OnPointerExit( PointerEventData eventData ) {
			if ( Container != null ) {
				Container.OnPointerExit( eventData, SourceCard );
			} else {
				Unfocus();
			}
		}

		public void OnPointerDown( PointerEventData eventData ) {
			Focus();
		}

		public void OnPointerUp( PointerEventData eventData ) {
		}

		public void OnPointerClick( PointerEventData eventData ) {
			if ( Container != null ) {
				Container.OnPointerClick( eventData, SourceCard );
			}
		}

		public void OnInitializePotentialDrag( PointerEventData eventData ) {
			// A slug container takes precedence over the card's container for all drag events.
			if( SlugContainer != null ) {
				SlugContainer.OnInitializePotentialDrag( eventData, this );
			} else if ( Container != null ) {
				Container.OnInitializePotentialDrag( eventData, SourceCard );
			}
		}

		public void OnBeginDrag( PointerEventData eventData ) {
			if( SlugContainer != null ) {
				SlugContainer.OnBeginDrag( eventData, this );
			} else if ( Container != null ) {
				// Hides this slug's tooltip before the container takes over the card drag.
				Unfocus();
				Container.OnBeginDrag( eventData, SourceCard );
			}
		}

		public void OnDrag( PointerEventData eventData ) {
			if( SlugContainer != null ) {
				SlugContainer.OnDrag( eventData, this );
			} else if ( Container != null ) {
				Container.OnDrag( eventData, SourceCard );
			}
		}

		public void OnEndDrag( PointerEventData eventData ) {
			if( SlugContainer != null ) {
				SlugContainer.OnEndDrag( eventData, this );
			} else if ( Container != null ) {
				Container.OnEndDrag( eventData, SourceCard );
			}
		}

		public void Focus() {
			// A card being dragged by the container suppresses focus, so no tooltip appears
			// mid-drag.
			if ( Container != null && Container.IsDraggingCard ) {
				return;
			}
			if( SlugContainer != null )
				SlugContainer.SetFocusSlug( this );
			// Static counter shared by every slug, bumped on each focus.
			int showidx = ShowIdx++;
			// Only one delayed show is ever pending. Focusing again restarts the delay from zero.
			StopDelayedShowCardCoroutine();
			this.SafeStartSingleCoroutine( ref DelayedShowCardCoroutine, DelayedShowCard( showidx ) );
		}

		public void HideTooltip() {
			StopDelayedShowCardCoroutine();
			if (CardLerp != null) {
				CardLerp.IsOn = false;
				Card.ShowTooltipCollection(false, false);
				// When the lerp already sits at zero, the card is hidden here rather than waiting
				// on OnLerpComplete.
				if (Mathf.Approximately(CardLerp.ConversionProportion, 0f)) {
					OnCardLerpComplete(false);
				}
			}
		}

		public void Unfocus() {
			HideTooltip();
		}

		public void Focus( bool value ) {
			if ( value ) {
				Focus();
			} else {
				Unfocus();
			}
		}

		public bool ContainsPoint( Vector3 point ) {
            var canvas = Canvas.GetComponent<GraphicRaycaster>();
            if( XDebug.Verify( canvas != null, default( ParamGuard ), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\BaseCardSlug.cs", 355 ) ) {
                var event_data = new PointerEventData( EventSystem.current );
                event_data.position = point;
                var results = new List<RaycastResult>();
                canvas.Raycast( event_data, results );
                var result = false;
                foreach( var r in results ) {
                    // Only a hit on the slug's own canvas object counts, not hits on other
                    // graphics found by the raycaster.
                    if( r.gameObject == Canvas.gameObject ) {
                        result = true;
                        break;
                    }
                }
                return result;
            } else
                return false;
		}

		private void OnPointerDown( object sender, EventArgs e ) {
			if ( Card != null && Card.IsIdle ) {
				//Check if we are interacting with this card slug canvas, if not then de-focus it.
				if( !this.ContainsPoint(Input.mousePosition) ) {
					Unfocus();
				}
			}
		}

		#endregion	// Control Interface

		private IEnumerator DelayedShowCard(int showIdx) {
			yield return new WaitForSeconds( GameDatabase.UiData.TooltipDelay );

			// Dragging may have started during the delay, so both drag states are checked again
			// before showing.
			bool result = true;
			if (Container != null && Container.IsDraggingCard) {
				result = false;
			}
			if( SlugContainer != null && SlugContainer.IsDragging ) {
				result = false;
			}
			if (result && CardLerp != null) {
				positionCardAndTooltips();
				Card.SetActive(true);
				Card.ShowTooltipCollection(true, false);
				CardLerp.IsOn = true;
			}
			// Clears the handle so a later stop or single start does not act on a coroutine that
			// has already finished.
			DelayedShowCardCoroutine = null;
		}

		private void OnCardLerpComplete( object sender, LerpCompleteArgs args ) {
			OnCardLerpComplete( args.IsOn );
		}

		private void OnCardLerpComplete( bool isOn ) {
			if( !isOn ) {
				Card.SetActive(false);
			}
		}

		public void StopDelayedShowCardCoroutine() {
			MonoBehaviourUtil.SafeStopCoroutine( this, ref DelayedShowCardCoroutine );
		}

		public override string ToString() {
			string name = "(null)"; GUID guid = GUID.Invalid;
			CardData ccd = CardData;
			if( ccd != null ) {
				name = ccd.name;
				guid = ccd.guid;
			}
			return string.Format( "CardSlug({0}[{1}])", name, guid );
		}

		#region Card Zoom

		/// <param name="onZoom">Called when the card is finished animating back in</param>
		public BaseEditorCard Zoom( Transform zoomTarget, CardInfoPanel cardInfoPanel, float zoomSpeed, Action<BaseEditorCard, bool> onZoom = null ) {
			// Returns null without a source card or card, and callers must handle that.
			if ( SourceCard == null || Card == null ) {
				return null;
			}
			StopDelayedShowCardCoroutine();
			CardLerp.IsOn = true;

			Card.transform.localScale = CardScale;
			positionCardAndTooltips();
			// Sets the card up again before the zoom.
			Card.Setup( false, true );
			Card.Zoom( zoomTarget, cardInfoPanel, zoomSpeed, delegate( bool b ) { if ( onZoom != null ) onZoom( Card, b ); } );

			return Card;
		}

		public void Unzoom() {
			if ( SourceCard != null && Card != null ) {
				if( AnimPath.GetActive(Card.artMesh.gameObject) != null )
					SceneSingleton<GalleryController>.Instance.GalleryEnd();
				
				// Positions the card at slug scale only to read the resting position, then puts
				// the zoomed transform back. Unzoom then animates from where the card is now to
				// that position.
				Vector3 lastPosition = Card.transform.position;
				Vector3 lastScale = Card.transform.localScale;
				Card.transform.localScale = CardScale;

				positionCardAndTooltips();
				Vector3 position = Card.transform.position;
				Card.transform.position = lastPosition;
				Card.transform.localScale = lastScale;

				// Ensure the copy card is not put into the highlighted state (it's moved under the mouse cursor after the animation)
				Card.DisableInteractableHighlight();

				// The target scale is a world scale, the parent's lossy scale times CardScale. A
				// card with no parent uses one.
				Vector3 parentScale = Card.transform.parent != null ? Card.transform.parent.lossyScale : Vector3.one;
				Card.Unzoom( position, transform.rotation, Vector3.Scale( parentScale, CardScale ), GameDatabase.Instance.uiData.EditorUnzoomSpeed, delegate( bool zoomed ) { OnUnzoomed(); } );
			}
		}

		public virtual void OnUnzoomed() {
			Unfocus();
		}

		#endregion

		#region IEditorCardContainer
		/// <summary>
		/// As the container of its own card, the slug offers no selection, dragging, scrolling or
		/// navigation. These members return empty values or do nothing.
		/// </summary>
		public BaseEditorCard SelectedCard {
			get {
				return null;
			}
		}

		public BaseEditorCard LastSelectedCard {
			get {
				return null;
			}
		}

		public bool IsDraggingCard {
			get {
				return false;
			}
		}

		public ParticleSystem NewCardVfx {
			get {
				return null;
			}
		}

		public void Select( BaseEditorCard card ) {
			// do nothing
		}

		public void OnPointerEnter( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnPointerExit( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnPointerClick( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnInitializePotentialDrag( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnBeginDrag( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnDrag( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnEndDrag( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnPointerDown( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public void OnPointerUp( PointerEventData eventData, BaseEditorCard card ) {
			// do nothing
		}

		public bool IsFullyInView( BaseEditorCard card ) {
			// no scrolling
			return false;
		}

		public void ScrollToTarget( BaseEditorCard card, bool instant ) {
			// no scrolling
		}

		public void SetLastSelectedCard( BaseEditorCard card ) {
			// no scrolling or selection
		}

		public BaseEditorCard GetPrevCard( BaseEditorCard card, bool row, bool wrap ) {
			return null;
		}

		public BaseEditorCard GetNextCard( BaseEditorCard card, bool row, bool wrap ) {
			return null;
		}

		public float GetCanvasScaleFactor() {
			//In many of the scenes that use card slugs the slug is also the canvas
			//I wanted to avoid cards in these scenes drag slowly
			//The case where we are not using the slug as the canvas is in the bazaar,
			//however in the bazaar we were using the slugs themselves as they are located
			//under the ui container, hence the id above discerns that they are by design
			//part of the ui, hence we should return 1.0f scale
			return 1.0f;
		}

		/// <summary>
		/// Passes the unzoom on to the source card's container, if there is one.
		/// </summary>
		public void OnUnzoomed(BaseEditorCard card) {
			if(Container != null) {
				Container.OnUnzoomed(SourceCard);
			}
		}

		#endregion
	}

	/// <summary>
	/// Text-build settings for editor cards, with a shared default instance.
	/// </summary>
	public class BuildCardTextDataBaseEditorCard : BuildCardTextDataBase {
		public override bool IsEditor { get { return true; } }

		public static readonly BuildCardTextDataBaseEditorCard DefaultInstance = new BuildCardTextDataBaseEditorCard();
	}

}	// namespace BrisaTec.Ccg
