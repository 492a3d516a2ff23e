/*
 * Invisible hover area over the mana bar that shows a localized tooltip saying whether the owner
 * can still burn. Init stores the bar and, at first, makes the area hit-testable only for the
 * front player.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class ManaBarTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public TouchableGraphic touchable;
        public Vector3 Bias;

        ManaBarBase ManaBar;
        
        /// <summary>
        /// Must run before any pointer event, since OnPointerEnter reads ManaBar.
        /// </summary>
        public void Init(ManaBarBase manaBar)
        {
            this.ManaBar = manaBar;

            if (XDebug.Verify(touchable != null))
            {
                touchable.SetVisible(false);
                touchable.raycastTarget = manaBar.Owner.IsFrontPlayer;
            }
        }

        public void EnableRaycast(bool value)
        {
            if (XDebug.Verify(touchable != null))
            {
                touchable.raycastTarget = value;
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            if (!XDebug.Verify(ManaBar != null))
            {
                return;
            }
            
            // Hovering while the bar is dragged fails the check and shows no tooltip.
            if (!XDebug.Verify(!ManaBar.IsDragging))
            {
                return;
            }

            TooltipManager<UITooltip>.ShowTooltip(gameObject, Bias,
                (tooltip) =>
                {
                    string text = "ManaBarTooltip_CanBurn";
                    if (!ManaBar.Owner.CanBurn)
                    {
                        text = "ManaBarTooltip_AlreadyBurned";
                    }

                    return tooltip.SetValues(Localization.Get(text), TextAnchor.MiddleCenter);
                });
        }

        /// <summary>
        /// Returns early when the game is no longer valid, so no tooltip is hidden then.
        /// </summary>
        public void OnPointerExit(PointerEventData data)
        {
            if (!GameController.IsGameValid)
            {
                return;
            }

            TooltipManager<UITooltip>.HideTooltip(gameObject);
        }
    }
}
