/*
 * Shows a tutorial hint for burning a card. It uses a display-only copy of the given card, placed
 * under a BurnCardTarget child of the lerp toggle's transform, that can fade in, fade out and show
 * a burn threat. Init must run first: it builds the copy once, then reinitialises it on every call
 * and leaves it at alpha 0. OnAnimationStart moves the toggle's off position to the matching card
 * in the tutorial player's hand. Update drives the animator's Show flag, hiding while the selected
 * card is dragged or HideTutorial is set.
 */
namespace BrisaTec.Ccg {
    using BrisaTec.Util;
    using UnityEngine;
    using UnityEngine.UI;


    public class TutorialHelperBurn : TutorialHelperBase
    {
        /// <summary>
        /// Stays null until Init finds BurnCardTarget, and Update does nothing while it is null.
        /// </summary>
        Card BurnHelperCard;

        public LerpToggleTransform lerpToggleTransform;

        /// <summary>
        /// Linear scan of the hand by GUID; returns the first match, or null when the hand holds no
        /// such card.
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
        /// When a matching hand card exists, its position becomes the off endpoint. The toggle then
        /// snaps to its current proportion, so the hint's position updates at once to the new
        /// endpoint. With no match, nothing changes.
        /// </summary>
        void OnAnimationStart()
        {
            var matchingCardInHand = findMatchingCardInHand(BurnHelperCard.CardGuid);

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
            if (XDebug.Verify(BurnHelperCard != null))
            {
                BurnHelperCard.ShowCard(0.65f, true);
            }
        }

        public void HideCard()
        {
            if (XDebug.Verify(BurnHelperCard != null))
            {
                BurnHelperCard.ThreatenBurn(false);
                BurnHelperCard.ShowCard(0f, true);
            }
        }
        
        /// <summary>
        /// Takes effect only while IsCardShown reports true, so a call after HideCard or Burn
        /// leaves the threat off.
        /// </summary>
        public void BurnThreaten()
        {
            if (XDebug.Verify(BurnHelperCard != null) && BurnHelperCard.IsCardShown)
            {
                BurnHelperCard.ThreatenBurn(true);
            }
        }

        /// <summary>
        /// Same steps as HideCard: clears the threat and fades the copy to alpha 0.
        /// </summary>
        public void Burn()
        {
            if (XDebug.Verify(BurnHelperCard != null))
            {
                BurnHelperCard.ThreatenBurn(false);
                BurnHelperCard.ShowCard(0f, true);
            }
        }

        public void Init(Player tutorialPlayer, CardData cardData)
        {
            gameObject.SetActive(true);

            TutorialPlayer = tutorialPlayer;
            HideTutorial = false;

            HelperAnimator = GetComponent<Animator>();
            if (XDebug.Verify(HelperAnimator != null))
            {
                HelperAnimator.SetBool(AnimatorParamShow, false);
            }
            
            if (XDebug.Verify(lerpToggleTransform != null))
            {
                // Transform.Find looks up the name among direct children of the lerp toggle's
                // transform, or along a slash-separated path.
                Transform burnCardTarget = lerpToggleTransform.transform.Find("BurnCardTarget");

                if (XDebug.Verify(burnCardTarget != null))
                {
                    if (BurnHelperCard == null)
                    {
                        BurnHelperCard = Card.Instantiate(cardData);
                        BurnHelperCard.transform.position = burnCardTarget.position;
                        BurnHelperCard.transform.rotation = burnCardTarget.rotation;
                        BurnHelperCard.transform.SetParent(burnCardTarget);
                        // Reads localScale after SetParent and multiplies x and y by the target's
                        // localScale, fixing z at 1. For example, a read of (2, 2, 2) under a
                        // target of (0.5, 0.5, 1) becomes (1, 1, 1).
                        BurnHelperCard.transform.localScale = new Vector3(BurnHelperCard.transform.localScale.x * burnCardTarget.transform.localScale.x,
                                                                    BurnHelperCard.transform.localScale.y * burnCardTarget.transform.localScale.y,
                                                                    1);
                    }

                    uint allRevealedFlags = SceneSingleton<GameController>.Instance.SGame.AllPlayersRevealedFlags;
                    // Runs on every Init, including when the copy is reused, so an existing copy
                    // takes on the new cardData.
                    BurnHelperCard.Init(IID.Invalid, cardData, BurnState.Available, 0, CardFlags.None, allRevealedFlags, allRevealedFlags, false, false);
                    BurnHelperCard.SetDisplayOnly(null);
                    BurnHelperCard.SetLayer(gameObject.layer);
                    BurnHelperCard.SetActive(true);
                    BurnHelperCard.ShowCard(0f, false);
                    // 0.7 seconds for the copy's own fades in ShowCard and HideCard.
                    BurnHelperCard.LerpToggle.TransitionSec = 0.7f;

                    if (XDebug.Verify(lerpToggleTransform != null))
                    {
                        // Both endpoints start at the target, so the toggle stays in place until
                        // OnAnimationStart replaces PositionOff with the hand card's position.
                        lerpToggleTransform.PositionOff = burnCardTarget.position;
                        lerpToggleTransform.PositionOn = burnCardTarget.position;
                    }
                }
            }
        }
    
        void Update()
        {
            if (BurnHelperCard != null)
            {
                bool hideTutorial = false;

                // Only a selected Card that is Dragging hides the hint; any other selected object
                // leaves it shown.
                Card selectedCard = TutorialPlayer.SelectionController.SelectedObject as Card;
                if (selectedCard != null && selectedCard.Dragging)
                {
                    hideTutorial = true;
                }

                hideTutorial |= HideTutorial;

                if (HelperAnimator != null)
                {
                    HelperAnimator.SetBool(AnimatorParamShow, !hideTutorial);
                }
            }
        }

    }
}
