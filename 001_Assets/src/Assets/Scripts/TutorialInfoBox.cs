/*
 * Wraps a tutorial text box. It reads and writes the alignment and text of the first child Text
 * component, toggles four directional arrows under a Layout child, and fades the box through a
 * LerpToggleCanvasGroup on the same object. Each member looks its component up on every call
 * instead of caching it. Text that is written passes through TutorialController.ConvertToRichText,
 * and reading returns that converted string as stored.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    public class TutorialInfoBox : MonoBehaviour
    {
        private void Awake()
        {
        }

        private void Start()
        {
        }

        /// <summary>
        /// Collapses the nine TextAnchor values into left, center or right by their horizontal
        /// column. A missing Text or an unmatched anchor yields Center.
        /// </summary>
        public TextAlignment Alignment
        {
            get
            {
                Text t = GetComponentInChildren<Text>();
                if (XDebug.Verify(t != null))
                {
                    switch (t.alignment)
                    {
                        case TextAnchor.UpperLeft:
                        case TextAnchor.MiddleLeft:
                        case TextAnchor.LowerLeft:
                            return TextAlignment.Left;

                        case TextAnchor.UpperCenter:
                        case TextAnchor.MiddleCenter:
                        case TextAnchor.LowerCenter:
                            return TextAlignment.Center;

                        case TextAnchor.UpperRight:
                        case TextAnchor.MiddleRight:
                        case TextAnchor.LowerRight:
                            return TextAlignment.Right;
                    }
                }
                return TextAlignment.Center;
            }

            // Setting always uses the middle row, so an UpperLeft anchor that reads as Left is
            // written back as MiddleLeft.
            set
            {
                Text t = GetComponentInChildren<Text>();
                if (XDebug.Verify(t != null))
                {
                    switch (value)
                    {
                        case TextAlignment.Left:
                            t.alignment = TextAnchor.MiddleLeft;
                            break;
                        case TextAlignment.Center:
                            t.alignment = TextAnchor.MiddleCenter;
                            break;
                        case TextAlignment.Right:
                            t.alignment = TextAnchor.MiddleRight;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps one direction onto the four-flag overload; a value outside the five handled cases
        /// changes nothing.
        /// </summary>
        public void SetActiveArrows(TutorialHintInfoArrow arrowDir)
        {
            switch (arrowDir)
            {
                case TutorialHintInfoArrow.None:
                    SetActiveArrows(false, false, false, false); break;
                case TutorialHintInfoArrow.Up:
                    SetActiveArrows(true, false, false, false); break;
                case TutorialHintInfoArrow.Down:
                    SetActiveArrows(false, true, false, false); break;
                case TutorialHintInfoArrow.Left:
                    SetActiveArrows(false, false, true, false); break;
                case TutorialHintInfoArrow.Right:
                    SetActiveArrows(false, false, false, true); break;
            }
        }
        /// <summary>
        /// Expects a Layout child holding ArrowUp, ArrowDown, ArrowLeft and ArrowRight.
        /// Transform.Find returns null for a missing name, and the following access then throws.
        /// </summary>
        public void SetActiveArrows(bool upArrow, bool downArrow, bool leftArrow, bool rightArrow)
        {
            var layout = transform.Find("Layout");

            var up = layout.Find("ArrowUp");
            var down = layout.Find("ArrowDown");
            var left = layout.Find("ArrowLeft");
            var right = layout.Find("ArrowRight");

            up.gameObject.SetActive(upArrow);
            down.gameObject.SetActive(downArrow);
            left.gameObject.SetActive(leftArrow);
            right.gameObject.SetActive(rightArrow);
        }

        public string Text
        {
            get
            {
                Text t = GetComponentInChildren<Text>();
                if (XDebug.Verify(t != null))
                {
                    return t.text;
                }
                // An empty string is returned when there is no Text child.
                return string.Empty;
            }

            set
            {
                Text t = GetComponentInChildren<Text>();
                if (XDebug.Verify(t != null))
                {
                    t.text = TutorialController.ConvertToRichText(value);                    
                }
            }
        }

        public void Show (float delay = 0f)
        {
            LerpToggleCanvasGroup lerpToggle = GetComponent<LerpToggleCanvasGroup>();
            if (XDebug.Verify(lerpToggle != null))
            {
                // Snaps fully off first, so every Show replays the fade from zero even if the box
                // was already visible.
                lerpToggle.SnapTo(0f);
                if (delay == 0f)
                {
                    lerpToggle.IsOn = true;
                }
                else
                {
                    // With a nonzero delay, the box stays at zero until the callback scheduled
                    // through MonoBehaviourUtil.DoAfterDelay on lerpToggle sets IsOn.
                    MonoBehaviourUtil.DoAfterDelay(lerpToggle, delay, () =>
                    {
                        lerpToggle.IsOn = true;
                    });
                }
            }
        }

        public void Hide(System.Action onComplete = null)
        {
            LerpToggleCanvasGroup lerpToggle = GetComponent<LerpToggleCanvasGroup>();
            if (XDebug.Verify(lerpToggle != null))
            {
                // onComplete runs after the fade-out when the box is on, or at once when it is
                // already off. If the component is missing, it never runs.
                if (lerpToggle.IsOn)
                {
                    lerpToggle.SetIsOnWithComplete(false, (s, a) => { onComplete?.Invoke(); });
                }
                else if (onComplete != null)
                {
                    onComplete();
                }

            }
        }

    }
}
