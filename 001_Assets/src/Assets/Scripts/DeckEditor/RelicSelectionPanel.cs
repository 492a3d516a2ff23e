/*
 * A modal panel for choosing a deck's two player modifiers, one path card and one power card, from
 * two RelicSelectionScroll lists. InstantiateAndShow builds it under the deck editor's
 * LoadInParent, stores the DeckEditorUi and starts it hidden; Start then wires up the scrolls and
 * buttons, registers the RelicSelection modal state and shows the panel. OK writes the selected
 * pair to the deck editor only if it differs from the deck's current modifiers, and OK and Cancel
 * both close by clearing the modal state. A card can be zoomed to ZoomTarget behind an overlay,
 * pausing scrolling in both lists until the unzoom finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Ccg;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class RelicSelectionPanel : XPanel
    {
        public RelicSelectionScroll PathsScroll; // Path "cards" to the left.
        public RelicSelectionScroll PowersScroll; // Powers "cards" to the right.

        public GameObject ZoomOverlay;

        public Transform ZoomTarget;

        public ProxyButton OkButton;
        public ProxyButton CancelButton;

        public Margin DefaultScrollViewMargin;
        public Vector2 DefaultCardCell;

        public ParticleSystem NewCardVfx;
        public MObject SelectSound;
        public MObject PressSound;
        public MObject ReleaseSound;
        public MObject HoverSound;

        /// <summary>
        /// These read through DeckEditor, which only InstantiateAndShow sets; without it they give
        /// null or false.
        /// </summary>
        public HashSet<GUID> Relics { get { return DeckEditor != null ? DeckEditor.Relics : null; } }
        public Deck Deck { get { return DeckEditor != null ? DeckEditor.Deck : null; } }
        public CardFilters Filter { get { return DeckEditor != null ? DeckEditor.CollectionUi.Filters : null; } }
        public bool AllowPhantom { get { return DeckEditor != null ? DeckEditor.AllowOverInclude : false; } }

        private BaseEditorCard zoomedCard;
        private DeckEditorUi DeckEditor;

        public static RelicSelectionPanel InstantiateAndShow(
            DeckEditorUi deckEditorUi,
            bool immediate = false)
        {
            // Returns null when the editor, its panel prefab or its parent is missing, or when
            // instantiation fails.
            if (!XDebug.Verify(
                deckEditorUi != null &&
                deckEditorUi.RelicSelectionPanelPrefab != null &&
                deckEditorUi.LoadInParent != null,
                ParamGuard.Explicit))
            {
                return null;
            }

            var panel = Instantiate(deckEditorUi.RelicSelectionPanelPrefab, deckEditorUi.LoadInParent);
            if (!XDebug.Verify(panel != null, ParamGuard.Explicit))
            {
                return null;
            }

            panel.DeckEditor = deckEditorUi;
            // Hidden before activation, so Start can bring it in with an animated Show(false).
            panel.Hide(true);
            panel.gameObject.SetActive(true);
            return panel;
        }

        private void init()
        {
            if (XDebug.Verify(PathsScroll != null, ParamGuard.Explicit))
            {
                // Path cards sit on the left and show their selection arrow pointing left; power
                // cards mirror this on the right.
                PathsScroll.Init(this, CardType.Path);
                PathsScroll.PathCardSelectionArrowDirectionFlags =
                    EditorPathCardGraphic.SelectionArrowDirectionFlags.Left;
            }

            if (XDebug.Verify(PowersScroll != null, ParamGuard.Explicit))
            {
                PowersScroll.Init(this, CardType.Power);
                PowersScroll.PathCardSelectionArrowDirectionFlags =
                    EditorPathCardGraphic.SelectionArrowDirectionFlags.Right;
            }

            ProxyButton.VerifySetButtonClickHandler(OkButton, clickOk);
            ProxyButton.VerifySetButtonClickHandler(CancelButton, clickCancel);
        }

        protected override void Start()
        {
            init();

            // Registers the state only once, with Hide as its callback; hide() below clears this
            // state instead of calling Hide directly.
            if (!ModalStates.Instance.IsActive(ModalState.RelicSelection))
            {
                ModalStates.Instance.Set(ModalState.RelicSelection, this, () => Hide());
            }

            if (ZoomOverlay != null)
            {
                ZoomOverlay.SetActive(false);
            }

            Show(false);
        }

        public override void Show(bool immediate = false)
        {
            base.Show(immediate);

            // Each time the panel is shown, both lists recompute their highlighted selection.
            if (XDebug.Verify(PathsScroll != null, ParamGuard.Explicit))
            {
                PathsScroll.RefreshSelection();
            }

            if (XDebug.Verify(PowersScroll != null, ParamGuard.Explicit))
            {
                PowersScroll.RefreshSelection();
            }
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);
        }

        private void hide()
        {
            ModalStates.Instance.Clear(ModalState.RelicSelection);
        }

        /// <summary>
        /// Calls SetPlayerModifiers only when either choice changed, passing path first and power
        /// second: with deck modifiers A and B and selections A and C, the list passed is A then C,
        /// while A and B make no call. The panel closes even when a verification fails.
        /// </summary>
        private void clickOk()
        {
            if (XDebug.Verify(
                PathsScroll.SelectedCard != null &&
                PowersScroll.SelectedCard != null,
                ParamGuard.Explicit))
            {
                if (XDebug.Verify(
                    Deck != null,
                    ParamGuard.Explicit))
                {
                    if (Deck.PathPlayerModifier != PathsScroll.SelectedCard.Guid ||
                        Deck.PowerPlayerModifier != PowersScroll.SelectedCard.Guid)
                    {
                        DeckEditor.SetPlayerModifiers(new List<GUID>()
                        {
                            PathsScroll.SelectedCard.Guid,
                            PowersScroll.SelectedCard.Guid,
                        });
                    }
                }
            }
            hide();
        }

        private void clickCancel()
        {
            hide();
        }

        /// <summary>
        /// Both lists stop scrolling and the overlay appears while the card is zoomed; the card's
        /// current position and lossyScale are captured for the CardZoom callback to unzoom back
        /// to.
        /// </summary>
        public void Zoom(BaseEditorCard baseCard)
        {
            if (baseCard.CanBeZoomed())
            {
                PathsScroll.DisableScrolling();
                PowersScroll.DisableScrolling();
                if (ZoomOverlay != null)
                {
                    ZoomOverlay.SetActive(true);
                }
                zoomedCard = baseCard;
                var origPos = baseCard.transform.position;
                var origScale = baseCard.transform.lossyScale;
                ModalStates.Instance.Set(ModalState.CardZoom, baseCard, () => unzoom(baseCard, origPos, origScale));
                baseCard.SetActive(true);
                baseCard.Zoom(ZoomTarget, null, GameDatabase.Instance.uiData.EditorZoomSpeed, null);
            }
        }

        /// <summary>
        /// Behaves like a wheel-down: unzooms if the card allows, otherwise ends an active gallery.
        /// </summary>
        public void OnClickZoomOverlay()
        {
            if (zoomedCard != null && zoomedCard.CanBeUnzoomed())
                ModalStates.Instance.Clear(ModalState.CardZoom);
            else if (ModalStates.Instance.IsActive(ModalState.Gallery))
                SceneSingleton<GalleryController>.Instance.GalleryEnd();
        }

        private void unzoom(BaseEditorCard card, Vector3 pos, Vector3 sca)
        {
            card.Unzoom(pos, transform.rotation, sca, GameDatabase.Instance.uiData.EditorUnzoomSpeed, (b) => onUnzoomed(card));
        }

        /// <summary>
        /// The card's own container is told first so its zoom state resets. Then the overlay hides,
        /// scrolling comes back, and each list rechecks which card is under the pointer so that
        /// hover matches where the pointer now is.
        /// </summary>
        private void onUnzoomed(BaseEditorCard card)
        {
            card.container.OnUnzoomed(card);
            card.SetActive(false);
            zoomedCard = null;
            if (ZoomOverlay != null)
            {
                ZoomOverlay.SetActive(false);
            }
            PathsScroll.EnableScrolling();
            PathsScroll.RefreshCardUnderPointer();
            PowersScroll.EnableScrolling();
            PowersScroll.RefreshCardUnderPointer();
        }

        /// <summary>
        /// Only wheel-down is handled here; zooming starts through Zoom.
        /// </summary>
        void OnGUI()
        {
            if (Event.current.type == EventType.ScrollWheel)
            {
                if (Input.GetAxis("Mouse ScrollWheel") < 0f)
                {
                    if (zoomedCard != null && zoomedCard.CanBeUnzoomed())
                        ModalStates.Instance.Clear(ModalState.CardZoom);
                    else if (ModalStates.Instance.IsActive(ModalState.Gallery))
                        SceneSingleton<GalleryController>.Instance.GalleryEnd();
                }
            }
        }
    }
}
