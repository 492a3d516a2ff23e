/*
 * Drives the page up and page down buttons of a ScrollRect. Awake wires each button to add scroll
 * velocity in its direction. OnScroll ignores its delta and recomputes whether each button should
 * fade in, based on how much content lies beyond the viewport on that side. Horizontal and
 * vertical views share the same methods, which choose the axis from ScrollRect.horizontal.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using System.Diagnostics.CodeAnalysis;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Base class for horizontal and vertical scroll views. Must be used with Unity scroll view as its ScrollRect.
    /// Used to handle scroll up/down button fade state.
    /// </summary>
    public class BaseScrollView : MonoBehaviour
    {
        public ScrollRect ScrollRect;     // set by Unity
        public LerpToggleBase ScrollUpButtonLerpToggle;
        public LerpToggleBase ScrollDownButtonLerpToggle;
        /// <summary>
        /// Distance in UI units the content must be from an end before that end's button turns on.
        /// </summary>
        public float ScrollButtonFadeThreshold = 30f;    // cards, units are UI space size
        public float PageScrollVelocity = 2000f;
        /// <summary>
        /// Upper bound on the magnitude of the velocity that repeated page presses can build up.
        /// </summary>
        public float MaxPageScrollVelocity = 10000f;

        public RectTransform Content { get { return ScrollRect.content; } }

        /// <summary>
        /// A child class must be derived from SlugScrollView<>
        /// </summary>
        public virtual void Awake()
        {
            // Runs only when both toggles and their child Buttons exist; listeners added from
            // script are cleared first, so each button keeps one page handler from this class.
            if (XDebug.Verify(ScrollUpButtonLerpToggle != null && ScrollDownButtonLerpToggle != null))
            {
                var scrollUpButton = ScrollUpButtonLerpToggle.GetComponentInChildren<Button>();
                var scrollDownButton = ScrollDownButtonLerpToggle.GetComponentInChildren<Button>();
                if (XDebug.Verify(scrollUpButton != null && scrollDownButton != null))
                {
                    scrollUpButton.onClick.RemoveAllListeners();
                    scrollUpButton.onClick.AddListener(() => { pageUp(); });
                    scrollDownButton.onClick.RemoveAllListeners();
                    scrollDownButton.onClick.AddListener(() => { pageDown(); });
                }
            }
        }

        public virtual void OnScroll([SuppressMessage("ReSharper", "UnusedParameter.Global")] Vector2 delta)
        {
            updateScrollButtonVisibility();
        }

        /// <summary>
        /// Hides the scroll up/down buttons if the scroll view does not need to scroll up/down, respectively.
        /// </summary>
        private void updateScrollButtonVisibility()
        {
            // Skipped while card zoom is active, leaving both toggles as they were.
            if (!ModalStates.Instance.IsActive(ModalState.CardZoom) && ScrollUpButtonLerpToggle != null && ScrollDownButtonLerpToggle != null)
            {
                if (ScrollRect.horizontal)
                {
                    // Horizontal content moves left with negative x, so with the default threshold
                    // up turns on once x is below -30, and down stays on while the content's right
                    // edge is more than 30 past the viewport's.
                    ScrollUpButtonLerpToggle.IsOn = Content.localPosition.x < -ScrollButtonFadeThreshold;
                    ScrollDownButtonLerpToggle.IsOn = Content.localPosition.x + Content.rect.width >
                                                      ScrollRect.viewport.rect.width + ScrollButtonFadeThreshold;
                }
                else
                {
                    // Vertical example: content height 1000, viewport 400, threshold 30; up is on
                    // when y exceeds 30, and down while y is below 570, that is, while more than
                    // 30 units of content remain below.
                    ScrollUpButtonLerpToggle.IsOn = Content.localPosition.y > ScrollButtonFadeThreshold;
                    ScrollDownButtonLerpToggle.IsOn = Content.localPosition.y <
                                                      Content.rect.height - ScrollRect.viewport.rect.height
                                                      - ScrollButtonFadeThreshold;
                }
            }
        }

        /// <summary>
        /// Sets the scroll velocity of the scroll rect.
        /// </summary>
        /// <param name="velocity"></param>
        private void setScrollRectVelocity(float velocity)
        {
            if (XDebug.Verify(ScrollRect != null))
            {
                if (ScrollRect.horizontal)
                {
                    // Nudges the normalized position off the exact ends 0 and 1 before the
                    // velocity is applied.
                    ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition, 0.001f, 0.999f);
                    ScrollRect.velocity = new Vector2(velocity, 0);
                }
                else
                {
                    ScrollRect.verticalNormalizedPosition = Mathf.Clamp(ScrollRect.verticalNormalizedPosition, 0.001f, 0.999f);
                    ScrollRect.velocity = new Vector2(0, velocity);
                }
            }
        }

        /// <summary>
        /// Velocity that is added when page up/down happens. It is proportional to ScrollRect.viewport. rect.hegiht .
        /// </summary>
        private float pageScrollVelocity
        {
            get
            {
                // Scales with viewport height relative to 500 units: with the default 2000 and a
                // 250-unit viewport this gives 1000. Height is used for horizontal views as well.
                return PageScrollVelocity * ScrollRect.viewport.rect.height / 500.0f;
            }
        }

        private void pageUp()
        {
            if (ScrollRect.horizontal)
            {
                // Keeps the current motion only if it already goes this way, otherwise starts from
                // zero, then adds one page and clamps; e.g. 500 plus 1000 gives 1500, while a
                // current -500 is dropped and the result is 1000.
                float velocity = (ScrollRect.velocity.x > 0 ? ScrollRect.velocity.x : 0) + pageScrollVelocity;
                velocity = XMath.Clamp(velocity, 0f, MaxPageScrollVelocity);
                setScrollRectVelocity(velocity);
            }
            else
            {
                // Vertical page up builds negative velocity: a current -500 with 1000 per page
                // gives -1500, limited to -MaxPageScrollVelocity.
                float velocity = (ScrollRect.velocity.y < 0 ? ScrollRect.velocity.y : 0) - pageScrollVelocity;
                velocity = XMath.Clamp(velocity, -MaxPageScrollVelocity, 0.0f);
                setScrollRectVelocity(velocity);
            }
        }

        private void pageDown()
        {
            if (ScrollRect.horizontal)
            {
                // Mirror of pageUp: horizontal page down builds negative velocity and vertical
                // page down builds positive velocity.
                float velocity = (ScrollRect.velocity.x < 0 ? ScrollRect.velocity.x : 0) - pageScrollVelocity;
                velocity = XMath.Clamp(velocity, -MaxPageScrollVelocity, 0f);
                setScrollRectVelocity(velocity);
            }
            else
            {
                float velocity = (ScrollRect.velocity.y > 0 ? ScrollRect.velocity.y : 0) + pageScrollVelocity;
                velocity = XMath.Clamp(velocity, 0.0f, MaxPageScrollVelocity);
                setScrollRectVelocity(velocity);
            }
        }
    }
}
