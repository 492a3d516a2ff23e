/*
 * Drives a dialog box through an Animator: Show sets the portrait and text and raises the "Show"
 * bool, and Hide lowers it. ChangeText stores the pending text and sets the "Change Text" trigger
 * once; OnChangeTextTrigger then copies that text into the label. OnHideTrigger and an immediate
 * Hide both go through onHidden, which deactivates the object and runs the stored hide callback
 * once. Touches on the clickable area are enabled only through ShowAdvanceIndicator, and hiding
 * the indicator disables them again.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class CharacterDialog : MonoBehaviour
    {
        public Animator DialogAnimator;
        public RawImage DialogPortrait;
        public Text DialogText;
        public LerpToggleCanvasGroup AdvanceIndicatorLerp;
        public GameObject ClickableArea;
        private string PendingDialogText;
        private bool ChangeTextTriggered;
        
        /// <summary>
        /// The dialog starts with the indicator hidden and touches disabled.
        /// </summary>
        private void Awake()
        {
            if (XDebug.Verify(AdvanceIndicatorLerp != null))
            {
                AdvanceIndicatorLerp.gameObject.SetActive(false);
            }
            setClickable(false);
        }

        private static readonly int AnimatorParamChangeText = Animator.StringToHash("Change Text");
        private static readonly int AnimatorParamShow = Animator.StringToHash("Show");
        
        public Texture portrait { get { return DialogPortrait ? DialogPortrait.texture : null; } }
        public bool Shown { get; private set; }
        
        public event System.EventHandler OnClickEvent;

        public void SetDuration(float duration)
        {
        }
        
        public void Click()
        {
            if (OnClickEvent != null)
            {
                OnClickEvent(this, System.EventArgs.Empty);
            }
        }

        private void setClickable(bool clickable)
        {
            if (XDebug.Verify(ClickableArea != null))
            {
                TouchableGraphic touchable = ClickableArea.GetComponent<TouchableGraphic>();
                if (XDebug.Verify(touchable != null))
                {
                    touchable.raycastTarget = clickable;
                }
            }
        }
        
        /// <summary>
        /// Calls made before the trigger is handled only overwrite PendingDialogText, so the latest
        /// text wins. For example, ChangeText("A") then ChangeText("B") sets one trigger and shows
        /// "B".
        /// </summary>
        public void ChangeText(string text)
        {
            PendingDialogText = text;
            if (!ChangeTextTriggered)
            {
                DialogAnimator.SetTrigger(AnimatorParamChangeText);
                ChangeTextTriggered = true;
            }
        }

        public void ShowAdvanceIndicator(bool clickable)
        {
            if (XDebug.Verify(AdvanceIndicatorLerp != null))
            {
                // Drops any completion handler left by HideAdvanceIndicator, which would otherwise
                // deactivate the indicator after it is shown again.
                AdvanceIndicatorLerp.ClearOnLerpComplete();
                AdvanceIndicatorLerp.gameObject.SetActive(true);
                AdvanceIndicatorLerp.IsOn = true;
            }
            setClickable(clickable);
        }

        public void HideAdvanceIndicator()
        {
            if (XDebug.Verify(AdvanceIndicatorLerp != null))
            {
                // The object is deactivated only when the fade-out completes, so the fade can
                // still play.
                AdvanceIndicatorLerp.SetIsOnWithComplete(false, (s, a) => AdvanceIndicatorLerp.gameObject.SetActive(false));
            }
            setClickable(false);
        }
        
        public void Show(GUID framing, string text, float duration)
        {
            Texture2D framingTexture = CardUtil.LoadTexture(framing, ArtTextureQuality.Default);
            Rect framingUvRect = ArtDatabase.Instance.GetUVRect(framing, framingTexture);

            Show(framingTexture, framingUvRect, text, duration);
        }

        public void SetPortrait(Texture2D portrait, Rect uvRect)
        {
            if (XDebug.Verify(DialogPortrait != null))
            {
                DialogPortrait.texture = portrait;
                DialogPortrait.uvRect = uvRect;
            }
        }
        
        public void Show(Texture2D portrait, Rect uvRect, string text, float duration)
        {
            SetPortrait(portrait, uvRect);
            
            Show(text, duration);
        }
        
        public void Show(string text, float duration)
        {
            // Verify only reports a failure. The next line drops any pending hide callback, so a
            // stale one cannot run after the dialog is shown again.
            XDebug.Verify(onHideComplete == null);
            onHideComplete = null;
            Shown = true;
            gameObject.SetActive(true);

            if (XDebug.Verify(DialogText != null))
            {
                DialogText.text = text;
            }

            if (XDebug.Verify(DialogAnimator != null))
            {
                // Discards a ChangeText issued before this Show, so the trigger cannot replace the
                // new text.
                PendingDialogText = "";
                DialogAnimator.ResetTrigger(AnimatorParamChangeText);
                ChangeTextTriggered = false;
                DialogAnimator.SetBool(AnimatorParamShow, true);
            }
            
            SetDuration(duration);
        }

        private void OnChangeTextTrigger()
        {
            // Text is applied only while a ChangeText is outstanding. Clearing the flag lets the
            // next ChangeText set a new trigger.
            if (ChangeTextTriggered)
            {
                if (XDebug.Verify(DialogText != null))
                {
                    DialogText.text = PendingDialogText;
                }
                PendingDialogText = "";
                ChangeTextTriggered = false;
            }
        }

        private void OnHideTrigger()
        {
            onHidden();
        }

        private void onHidden()
        {
            gameObject.SetActive(false);
            if (onHideComplete != null)
            {
                // The callback is copied and cleared before it is called, so it can call Show or
                // Hide again, both of which verify that onHideComplete is null.
                System.Action temp = onHideComplete;
                onHideComplete = null;
                temp();
            }
        }
        
        public void Hide(bool immediate = false, System.Action hideComplete = null)
        {
            XDebug.Verify(Shown);
            XDebug.Verify(onHideComplete == null);
            Shown = false;
            
            // An inactive object is treated as already hidden, so completion runs at once instead
            // of waiting for OnHideTrigger.
            if (!gameObject.activeSelf)
            {
                immediate = true;
            }

            onHideComplete = hideComplete;
            DialogAnimator.SetBool(AnimatorParamShow, false);
            if (immediate)
            {
                onHidden();
            }
        }

        private System.Action onHideComplete;
    }
    
}
