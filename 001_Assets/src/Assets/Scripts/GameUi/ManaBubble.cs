/*
 * Round mana counter for a player's bar: it shows current mana in Text and the maximum in a small
 * ring, and it shows a localized tooltip on hover. SetCount updates both numbers, resizes the ring
 * for one or two digits, and plays a mana-up or mana-down effect when the count changes.
 * UpdateCanBurn drives the Animator's CanBurn flag. Init must run first, since every other method
 * reads manaBar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class ManaBubble : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Ring widths: 30 for maxima up to 9, 45 for 10 and above.
        /// </summary>
        private const float SingleDigitWidth = 30.0f;
        private const float DoubleDigitWidth = 45.0f;

        private static readonly int AnimatorParamCanBurn = Animator.StringToHash("CanBurn");

        public Text Text;
        public Animator Animator;
        public TouchableGraphic touchable;
        public RectTransform MaxRing;
        public Text MaxText;

        public Vector3 Bias;

        private ManaBarBase manaBar;

        /// <summary>
        /// Last values given to SetCount, kept for the change test and the hover tooltip.
        /// </summary>
        private int current;
        private int maximum;

        public void Init(ManaBarBase manaBar)
        {
            this.manaBar = manaBar;

            current = 0;
            if (XDebug.Verify(Text != null))
            {
                Text.text = "0";
            }

            if (XDebug.Verify(touchable != null))
            {
                touchable.SetVisible(false);
                touchable.raycastTarget = manaBar.Owner.IsFrontPlayer;
            }
                        
            if (XDebug.Verify(MaxRing != null))
            {
                // flip it in a 2P game to look correct
                if (!BrisaTec.Util.SceneSingleton<GameController>.Instance.IsFourPlayer && this.manaBar.Controller.IsBackPlayer)
                {
                    MaxRing.anchoredPosition = new Vector2(MaxRing.anchoredPosition.x, Mathf.Abs(MaxRing.anchoredPosition.y));
                }
                
                MaxRing.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, SingleDigitWidth);
            }

            if (XDebug.Verify(MaxText != null))
            {
                MaxText.text = "0";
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
            if (!XDebug.Verify(manaBar != null))
            {
                return;
            }

            // No tooltip appears while the bar is being dragged.
            if (manaBar.IsDragging)
            {
                return;
            }

            TooltipManager<UITooltip>.ShowTooltip(gameObject, Bias,
                (tooltip) =>
                {
                    // The tooltip is formatted with the values from the latest SetCount at the
                    // time it is shown.
                    string text = Localization.GetFormatted("ManaBubbleTooltipFmt", current, maximum);
                    return tooltip.SetValues(text, TextAnchor.MiddleCenter);
                });
        }

        public void OnPointerExit(PointerEventData data)
        {
            if (!GameController.IsGameValid)
            {
                return;
            }

            TooltipManager<UITooltip>.HideTooltip(gameObject);
        }

        /// <summary>
        /// With NotSpecified as the cause, the numbers update silently without any effect.
        /// </summary>
        public void SetCount(ManaBarBase.RefreshCause refreshCause, int curmana, int maxmana)
        {
            // The comparison uses the old count, so it must come before current is overwritten.
            // For example, going from 3 to 5 plays ManaUpFx and going from 5 to 3 plays
            // ManaDownFx.
            if (curmana != current && refreshCause != ManaBarBase.RefreshCause.NotSpecified)
            {
                playManaChangeFx(curmana > current);
            }

            current = curmana;
            maximum = maxmana;

            if (XDebug.Verify(Text != null))
            {
                Text.text = curmana.ToString();
            }

            if (XDebug.Verify(MaxRing != null))
            {
                // flip it in a 2P game to look correct
                if (!BrisaTec.Util.SceneSingleton<GameController>.Instance.IsFourPlayer && manaBar.Controller.IsBackPlayer)
                {
                    MaxRing.anchoredPosition = new Vector2(MaxRing.anchoredPosition.x, Mathf.Abs(MaxRing.anchoredPosition.y));
                }
                
                // For example, maxmana 10 gives width 45 and maxmana 9 gives width 30.
                MaxRing.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxmana > 9 ? DoubleDigitWidth : SingleDigitWidth);
            }

            if (XDebug.Verify(MaxText != null))
            {
                MaxText.text = maxmana.ToString();
            }
        }

        /// <summary>
        /// The flag is true only on the owner's turn while CanBurn holds, and it is false
        /// otherwise.
        /// </summary>
        public void UpdateCanBurn()
        {
            if (XDebug.Verify(Animator != null))
            {
                Animator.SetBool(AnimatorParamCanBurn, manaBar.Owner.IsCurrentTurn && manaBar.Owner.CanBurn);
            }
        }

        private void playManaChangeFx(bool upOrDown)
        {
            // upOrDown true picks the up effect, and false picks the down effect.
            FxRoot prefab = upOrDown ? GlobalSingleton<GameDatabase>.Instance.prefabs.ManaUpFx : GlobalSingleton<GameDatabase>.Instance.prefabs.ManaDownFx;

            FxParams prefabParams = new FxParams(manaBar.Owner);
            FxRoot.PlayFromPrefab(prefab, prefabParams);
        }
    }
}
