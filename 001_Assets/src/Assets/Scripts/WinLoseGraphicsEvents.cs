/*
 * Plays the end-of-match presentation: it sets a defeat trigger on the portrait animators of the
 * losing players, spawns a screen-shake effect and forces the full-screen overlay to blur and
 * darken. The three public methods share no state and read the game controller and overlay
 * singletons directly.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class WinLoseGraphicsEvents : MonoBehaviour
    {
        public string PortraitDefeatedTrigger = "Defeated";

        public void TriggerPortraitDefeated(int winningSide)
        {
            for (int i = 0; i < SceneSingleton<GameController>.Instance.SGame.players.Count; i++)
            {
                var player = GameController.GetPlayer(i);

                if (XDebug.Verify(player != null, default(ParamGuard)))
                {
                    // Each player counts as side 1 if hostile to the front player, else 0; a
                    // mismatch with winningSide marks them as losers, so winningSide 0 animates
                    // hostile players.
                    if ((GlobalExt.IsRelationHostile(SceneSingleton<GameController>.Instance.GetRelation(player.Index, SceneSingleton<GameController>.Instance.FrontPlayerIdx)) ? 1 : 0) != winningSide)
                    {
                        var animator = player.Portrait.GetComponent<Animator>();

                        if (XDebug.Verify(animator != null, default(ParamGuard)))
                        {
                            animator.SetTrigger(PortraitDefeatedTrigger);
                        }
                    }
                }
            }
        }
    
        public FxRoot ScreenShakeFxPrefab;

        public void TriggerScreenShake(AnimationEvent animationEvent)
        {
            // Without an assigned prefab the shake is skipped.
            if (ScreenShakeFxPrefab != null)
            {
                FxRoot.PlayFromPrefab(ScreenShakeFxPrefab, new FxParams(), null);
            }
        }

        public void TriggerBlurDarken()
        {
            SceneSingleton<FullScreenOverlay>.Instance.ForceBlur = true;
            SceneSingleton<FullScreenOverlay>.Instance.ForceDarken = true;
            // Darkness uses the first dark alpha level from UI data.
            SceneSingleton<FullScreenOverlay>.Instance.ForceDarkenAlpha = GameDatabase.UiData.DarkAlphaLvl1;
        }
    }
}
