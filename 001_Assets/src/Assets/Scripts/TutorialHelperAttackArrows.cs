namespace BrisaTec.Ccg
{
    using BrisaTec.Util;

    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Used in the tutorial to display multiple attack arrows on a creature to lanes
    /// </summary>
    public class TutorialHelperAttackArrows : TutorialHelperBase
    {
        /// <summary>
        /// One arrow per target, destroyed and rebuilt on every Init.
        /// </summary>
        List<TargetingArrowBase> CombatArrows = new List<TargetingArrowBase>();

        /// <summary>
        /// Target lane plus arrow tint; the single-argument constructor uses the standard targeting
        /// arrow color.
        /// </summary>
        public struct TargetDesc
        {
            public Lane lane;
            public Color color;

            public TargetDesc(Lane _lane)
            {
                lane = _lane;
                color = GameDatabase.Instance.uiData.StandardActionTargetingArrowColor;
            }

            public TargetDesc(Lane _lane, Color _color)
            {
                lane = _lane;
                color = _color;
            }
        }

        /// <summary>
        /// Sets and enables the tooltip to show the arrows
        /// </summary>
        public void ShowArrows()
        {
            foreach (var arrow in CombatArrows)
            {
                var c = arrow.TintColor;
                c.a = 0.65f;
                arrow.TintColor = c;
            }
        }

        /// <summary>
        /// Hides the arrows
        /// </summary>
        public void HideArrows()
        {
            foreach (var arrow in CombatArrows)
            {
                var c = arrow.TintColor;
                c.a = 0f;
                arrow.TintColor = c;
            }
        }

        /// <summary>
        /// Sets tutorial player and targets we should be tracking and initializes the tooltip nad animator components
        /// </summary>
        public void Init(Player tutorialPlayer, Creature creature, TargetDesc[] targets)
        {
            // cleanup old arrows
            foreach (var arrow in CombatArrows)
            {
                // A foreach variable cannot be passed by ref, so it is copied into a local before
                // SafeDestroyGameObject.
                TargetingArrowBase dummyArrow = arrow;
                MonoBehaviourUtil.SafeDestroyGameObject(ref dummyArrow);
            }
            // Cleared only after the loop, so the list never holds destroyed arrows and is not
            // changed while it is being enumerated.
            CombatArrows.Clear();

            gameObject.SetActive(true);

            TutorialPlayer = tutorialPlayer;
            HideTutorial = false;

            // get animator so we can hide it when needed - so you don't get that behind the tooltip effect
            HelperAnimator = GetComponent<Animator>();

            // add new arrows to all of the lanes
            foreach (TargetDesc target in targets)
            {
                // An empty targets array leaves no arrows; a null array throws here.
                Lane lane = target.lane;

                TargetingArrowBase combatArrow = Object.Instantiate<TargetingArrowBase>(GameDatabase.Instance.prefabs.TargetingArrow, transform);
                if (XDebug.Verify(combatArrow != null))
                {
                    combatArrow.Begin(target.color,
                                      ((Component)creature.AnimationRoot).transform,
                                      lane.Transform);
                    CombatArrows.Add(combatArrow);
                }
            }

            // hide by default
            HideArrows();
        }

        void Update()
        {
            bool hideTutorial = false;

            if (SceneSingleton<GameController>.Instance.IsCreatureDragging())
            {
                hideTutorial = true;
            }

            hideTutorial |= HideTutorial;

            // There is no animator step here: arrow alpha is set directly each frame, 0 when
            // hidden and 0.65 otherwise.
            if (hideTutorial)
            {
                HideArrows();
                return;
            }

            // The rest of these only run if we're not hiding things
            ShowArrows();
        }

    }
}
