/*
 * Shows a tutorial hint for casting a card onto a lane. It uses a display-only copy of the card,
 * placed under a CastCardTarget transform beneath this object, while a lerp toggle moves from its
 * own position toward the target lane. Init must run first: it builds the copy once and
 * reinitialises it on every call at alpha 0. OnAnimationStart shifts the off endpoint to the
 * matching card in the tutorial player's hand. Update hides the hint while a selected card is
 * dragged, while targeting is in progress, or while HideTutorial is set.
 */
namespace BrisaTec.Ccg {
    using BrisaTec.Util;
    using UnityEngine;
    using UnityEngine.UI;

    public class TutorialHelperCastCard : TutorialHelperBase
    {
        /// <summary>
        /// Built once in Init and reused afterwards; stays null until CastCardTarget is found.
        /// </summary>
        Card HelperCard;

        public LerpToggleTransform lerpToggleTransform;


        /// <summary>
        /// Returns the first hand card with the same GUID, or null.
        /// </summary>
        protected Card findMatchingCardInHand(GUID cardGuid)
        {
            foreach (var handCard in TutorialPlayer.Hand.Cards)
            {
                if (handCard.CardGuid == cardGuid)
                {
                    return handCard;
                }
            }
            return null;
        }

        /// <summary>
        /// With a match, the hand card's position becomes the off endpoint and the toggle snaps to
        /// its current proportion so its position updates at once.
        /// </summary>
        void OnAnimationStart()
        {
            var matchingCardInHand = findMatchingCardInHand(HelperCard.CardGuid);

            if (matchingCardInHand != null)
            {
                if (XDebug.Verify(lerpToggleTransform != null))
                {
                    lerpToggleTransform.PositionOff = matchingCardInHand.transform.position;
                    lerpToggleTransform.SnapTo(lerpToggleTransform.ConversionProportion);
                }
            }
        }


        public void ShowCard()
        {
            if (XDebug.Verify(HelperCard != null))
            {
                HelperCard.ShowCard(0.65f, true);
            }
        }

        public void HideCard()
        {
            if (XDebug.Verify(HelperCard != null))
            {
                // Only fades to alpha 0; no burn threat is touched here.
                HelperCard.ShowCard(0f, true);
            }
        }

        public void Init(Player tutorialPlayer, CardData cardData, Lane targetLane)
        {
            gameObject.SetActive(true);

            TutorialPlayer = tutorialPlayer;
            HideTutorial = false;

            HelperAnimator = GetComponent<Animator>();
            if (XDebug.Verify(HelperAnimator != null))
            {
                HelperAnimator.SetBool(AnimatorParamShow, false);
            }

            // The target is found by name starting from this object's transform, not from the lerp
            // toggle's.
            Transform cardTarget = GameObjectUtil.FindTransform(transform, "CastCardTarget");

            if (XDebug.Verify(cardTarget != null))
            {
                if (HelperCard == null)
                {
                    HelperCard = Card.Instantiate(cardData);
                    HelperCard.transform.position = cardTarget.position;
                    HelperCard.transform.rotation = cardTarget.rotation;
                    HelperCard.transform.SetParent(cardTarget);
                    HelperCard.transform.localScale = new Vector3(HelperCard.transform.localScale.x * cardTarget.transform.localScale.x,
                                                                HelperCard.transform.localScale.y * cardTarget.transform.localScale.y,
                                                                1);
                }

                uint allRevealedFlags = SceneSingleton<GameController>.Instance.SGame.AllPlayersRevealedFlags;
                HelperCard.Init(IID.Invalid, cardData, BurnState.Available, 0, CardFlags.None, allRevealedFlags, allRevealedFlags, false, false);
                HelperCard.SetDisplayOnly(null);
                HelperCard.SetLayer(gameObject.layer);
                HelperCard.SetActive(true);
                HelperCard.ShowCard(0f, false);
                HelperCard.LerpToggle.TransitionSec = 0.7f;

                if (XDebug.Verify(lerpToggleTransform != null))
                {
                    // The off endpoint is the toggle's own position at Init time until
                    // OnAnimationStart replaces it; the on endpoint is the target lane's position.
                    lerpToggleTransform.PositionOff = lerpToggleTransform.transform.position;
                    lerpToggleTransform.PositionOn = targetLane.transform.position;
                }
            }
        }
    
        void Update()
        {
            if (HelperCard != null)
            {
                bool hideTutorial = false;

                Card selectedCard = TutorialPlayer.SelectionController.SelectedObject as Card;
                if (selectedCard != null && selectedCard.Dragging)
                {
                    hideTutorial = true;
                }

                // Also hides while the TargetingController reports IsTargeting.
                if (SceneSingleton<TargetingController>.Instance.IsTargeting)
                {
                    hideTutorial = true;
                }

                hideTutorial |= HideTutorial;

                if (HelperAnimator)
                {
                    HelperAnimator.SetBool(AnimatorParamShow, !hideTutorial);
                }
            }
        }

    }
}
