/*
 * A container holds up to two zoomed cards: a main card in slot 0, parented to this transform, and
 * an alt card in slot 1, parented to AltZoomTarget. SetMain and SetAlt detach the current occupant
 * and attach a new card through SetVisualContainer with index 0 or 1. AddVisual and RemoveVisual
 * keep the MainZoom and AltZoom properties in step with parenting. Logical membership and
 * selection members do nothing. A click with both cards zoomed swaps them, Unzoom releases both,
 * and gallery callbacks toggle click capture and the alt card's display.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
    public class ZoomTarget : MonoBehaviour, IPointerClickHandler, ICardContainer
    {
        /// <summary>
        /// Its active state is what ClickEnabled reports and what EnableClick toggles.
        /// </summary>
        public GameObject modalSelectionCanvas;
        public Transform AltZoomTarget;
        /// <summary>
        /// Alternative anchor used by GetMainCardPosition for Path and Power cards.
        /// </summary>
        public Transform PathTarget;
        public BaseCard MainZoom { get; set; }
        public BaseCard AltZoom { get; set; }

        // ICardContainer
        Transform ICardContainer.transform { get { return this.transform; } }

        public Transform PlaceholderParent
        {
            get
            {
                return transform;
            }
        }

        public void Start()
        {
            // Callbacks are registered only when GalleryController.IsInstantiated passes
            // XDebug.Verify, and they replace any callbacks set before.
            if (XDebug.Verify(GalleryController.IsInstantiated))
            {
                GalleryController.Instance.OnEnabledCallback = onGalleryEnabled;
                GalleryController.Instance.OnDisabledCallback = onGalleryDisabled;
            }
        }

        // ICardContainer
        public void AddLogical(BaseCard card)
        {
        }

        // ICardContainer
        public void RemoveLogical(BaseCard card)
        {
        }

        // ICardContainer
        public void AddVisual(BaseCard card, int index)
        {
            // Index 0 fills the main slot; any other index, such as 1 or 2, fills the alt slot.
            if (index == 0)
            {
                MainZoom = card;
                card.transform.SetParent(transform);
            }
            else
            {
                AltZoom = card;
                card.transform.SetParent(AltZoomTarget);
            }
        }

        // ICardContainer
        public void RemoveVisual(BaseCard card)
        {
            // Both slots are checked, so a card held in either one, or in both, is cleared.
            if (MainZoom == card)
            {
                MainZoom = null;
            }

            if (AltZoom == card)
            {
                AltZoom = null;
            }

            // The card is unparented only while it still exists.
            if (!card.IsDestroyed)
            {
                card.transform.SetParent(null);
            }
        }

        // ICardContainer
        public void Select(BaseCard card, SelectionController selector)
        {
        }

        // ICardContainer
        public void Unselect(BaseCard card, SelectionController selector)
        {
        }


        // ICardContainer
        public bool SelectNext(int dir)
        {
            return false;
        }

        // ICardContainer
        public int LogicalIndex(BaseCard card)
        {
            return -1;
        }

        // ICardContainer
        public int VisualIndex(BaseCard card)
        {
            // Mirrors the mapping in AddVisual; -1 means the card is held in neither slot.
            if (MainZoom == card)
            {
                return 0;
            }

            if (AltZoom == card)
            {
                return 1;
            }

            return -1;
        }

        // ICardContainer
        public void GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            // Any card that is not the main card, even one not held here, gets the alt position.
            if (MainZoom == card)
            {
                GetMainCardPosition(out pos, out rot, out sca);
            }
            else
            {
                GetAltCardPosition(out pos, out rot, out sca);
            }
        }

        public void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            GetCardPosition(placeholder.card, out pos, out rot, out sca);
        }

        // ICardContainer
        // This D.C. is likely obsolete, now.  See: BaseCard.MainUnzoom(), BaseCard.AltUnzoom().
        public void Unzoom(BaseCard card)
        {
            XDebug.LogError("Unzoom() not implemented for ZoomTarget");
        }

        public void GetMainCardPosition(out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            // Path and Power main cards go to PathTarget when it is assigned; otherwise they fall
            // back to this transform.
            if ((MainZoom != null) && ((MainZoom.CardType == CardType.Path) || (MainZoom.CardType == CardType.Power)))
            {
                if (PathTarget != null)
                {
                    getCardPosition(PathTarget, out pos, out rot, out sca);
                    return;
                }
            }

            getCardPosition(transform, out pos, out rot, out sca); 
        }

        public void GetAltCardPosition(out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            getCardPosition(AltZoomTarget, out pos, out rot, out sca);
        }

        public void getCardPosition(Transform target, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            pos = target.position;
            rot = target.rotation;
            // Scale is always reported as 1, whatever the target's scale is.
            sca = new Vector3(1, 1, 1);
        }

        public void SetMain(BaseCard card)
        {
            // The current main card is released before the new one is attached at index 0.
            if (MainZoom != null)
            {
                MainZoom.SetVisualContainer(null, 0);
            }

            if (card != null)
            {
                card.SetVisualContainer(this, 0);
            }
        }

        public void SetAlt(BaseCard card)
        {
            if (AltZoom != null)
            {
                AltZoom.SetVisualContainer(null, 0);
            }

            if (card != null)
            {
                card.SetVisualContainer(this, 1);
            }
        }

        public bool ClickEnabled
        {
            get
            {
                return modalSelectionCanvas != null && modalSelectionCanvas.gameObject.activeSelf;
            }
        }

        public void EnableClick(bool active)
        {
            if (modalSelectionCanvas != null)
            {
                modalSelectionCanvas.gameObject.SetActive(active);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The swap runs only when both slots are filled and each card is zoomed in its own
            // role.
            if ((MainZoom != null) && MainZoom.Zoomed && (AltZoom != null) && AltZoom.AltZoomed)
            {
                if (!XDebug.Verify(MainZoom != null && AltZoom != null))
                {
                    return;
                }

                // Both cards are kept in locals before the slots are cleared, then reattached
                // crosswise. With main A and alt B, the result is main B and alt A, and the front
                // player selects B.
                BaseCard card1 = MainZoom;
                BaseCard card2 = AltZoom;

                SetMain(null);
                SetAlt(null);

                SetMain(card2);
                SetAlt(card1);

                card2.SwapToMainZoom();
                card1.SwapToAltZoom();
                SelectionController.FrontPlayer.Select(card2, true);
            }
        }

        public void OnUnzoom(BaseCard card)
        {
            // Turns off clicking on the shared GameController.ZoomTarget rather than on this
            // instance.
            GameController.ZoomTarget.EnableClick(false);
        }

        public void Unzoom()
        {
            if (MainZoom != null)
            {
                // The card is kept in a local because it is detached first and MainUnzoom is
                // called on it afterward.
                BaseCard card = MainZoom;
                SetMain(null);
                card.MainUnzoom();
            }

            if (AltZoom != null)
            {
                BaseCard card = AltZoom;
                SetAlt(null);
                card.AltUnzoom();
            }
            
            if (GameController.IsInstantiated)
            {
                // The zoom hint is disabled only when a GameController exists.
                ZoomHint hint = GameController.Instance.Hints.GetHintControl<ZoomHint>();
                if (hint != null)
                {
                    hint.Disable();
                }
            }
        }

        private void onGalleryEnabled()
        {
            // While the gallery is open, clicks are not captured and the alt card is shown with
            // ShowCard(0, true).
            EnableClick(false);

            if (AltZoom != null && XDebug.Verify(AltZoom.gameObject != null))
            {
                AltZoom.ShowCard(0, true);
            }
        }

        private void onGalleryDisabled()
        {
            // On close, click capture returns only when both slots are filled, since the swap
            // needs two cards.
            if (MainZoom != null && AltZoom != null)
            {
                EnableClick(true);
            }

            if (AltZoom != null && XDebug.Verify(AltZoom.gameObject != null))
            {
                AltZoom.ShowCard(1, true);
            }
        }
    }
}
