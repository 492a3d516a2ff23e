/*
 * Drives a tutorial hint that draws an attack arrow from a creature toward a lane on the opposing
 * team. Init must run first. It activates the object, creates the arrow once under this transform,
 * aims it from the creature's animation root at CombatArrowTarget, starts it invisible, and sets
 * the lerp toggle to move between the creature and that lane. ShowArrow and HideArrow change only
 * the arrow's alpha, while Update sets the animator's Show flag every frame.
 */
namespace BrisaTec.Ccg {
    using BrisaTec.Util;
    using UnityEngine;

    public class TutorialHelperAttack : TutorialHelperBase
    {
        /// <summary>
        /// Created in Init only when null and reused on later Init calls, so repeated setup re-aims
        /// the same arrow instead of stacking copies.
        /// </summary>
        TargetingArrowBase CombatArrow;

        public Transform CombatArrowTarget;

        public LerpToggleTransform lerpToggleTransform;

        public void ShowArrow()
        {
            if (XDebug.Verify(CombatArrow != null))
            {
                var c = CombatArrow.TintColor;
                // Only alpha changes; the RGB set through Begin is kept, so a shown arrow is still
                // partly transparent at 0.65.
                c.a = 0.65f;
                CombatArrow.TintColor = c;
            }
        }

        public void HideArrow()
        {
            if (XDebug.Verify(CombatArrow != null))
            {
                var c = CombatArrow.TintColor;
                c.a = 0f;
                CombatArrow.TintColor = c;
            }
        }

        public void Init(Player tutorialPlayer, Creature creature, int attackLane)
        {
            gameObject.SetActive(true);

            TutorialPlayer = tutorialPlayer;
            HideTutorial = false;

            HelperAnimator = GetComponent<Animator>();
            if (XDebug.Verify(HelperAnimator != null))
            {
                // Starts hidden; Update takes over the Show parameter from the next frame.
                HelperAnimator.SetBool(AnimatorParamShow, false);
            }

            // set up an attack arrow for the creature
            if (CombatArrow == null)
            {
                CombatArrow = Object.Instantiate<TargetingArrowBase>(GameDatabase.Instance.prefabs.TargetingArrow, transform);
            }

            if (XDebug.Verify(CombatArrow != null && CombatArrowTarget != null))
            {
                CombatArrow.Begin(GameDatabase.Instance.uiData.StandardActionTargetingArrowColor,
                                  ((Component)creature.AnimationRoot).transform,
                                  CombatArrowTarget);
                HideArrow();
            }

            if (XDebug.Verify(lerpToggleTransform != null))
            {
                lerpToggleTransform.PositionOff = ((Component)creature.AnimationRoot).transform.position;
                // The lane is looked up by index on the team of the tutorial player's opponent, so
                // attackLane counts lanes on the opposing side.
                lerpToggleTransform.PositionOn = ((Component)SceneSingleton<GameController>.Instance.GetOppositePlayer(TutorialPlayer.Index).Team.GetLaneByIndex(attackLane)).transform.position;
            }
        }
    
        void Update()
        {
            bool hideTutorial = false;

            // The hint is hidden while any creature is being dragged or while HideTutorial is set;
            // otherwise Show is turned back on each frame.
            if (SceneSingleton<GameController>.Instance.IsCreatureDragging())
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
