/*
 * Wraps a RectTransform UI object with show, hide, toggle, fade and move operations, plus size,
 * alpha and coordinate helpers. Visibility goes through an optional XPanelFade on the same object,
 * which animates Alpha and calls back into OnFadeBegin and OnFadeEnd. Movement goes the same way
 * through an XPanelMove that is added on first use and calls OnMoveBegin and OnMoveEnd. Without a
 * fade component, Show and Hide just switch the GameObject on or off. Alpha and Interactable act
 * on a CanvasGroup, and a delayed hide runs as a coroutine whose handle the show and immediate
 * hide paths pass to a stop helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BrisaTec.Util
{
    [RequireComponent (typeof (RectTransform))]	//So that this script can only be attached to RectTransform gameObjects
    public class XPanel : UIBehaviour
    {
        /// <summary>
        /// Handle of the pending HideAfterDelay coroutine, passed by reference to the start and
        /// stop helpers so that showing or immediately hiding the panel can cancel a hide that is
        /// still waiting.
        /// </summary>
        private Coroutine delayedHideCoroutine;

        //public perhapsly protected member sets
        public bool DisableInteractableDuringFade = true;

        public virtual void OnMoveBegin() { }
        public virtual void OnMoveEnd() { }
        public virtual void OnFadeBegin() { }
        /// <summary>
        /// XPanelFade calls this when every timed or zero-time fade finishes; an override that
        /// skips the base call also skips OnFadeEndAction.
        /// </summary>
        public virtual void OnFadeEnd()
        {
            if (OnFadeEndAction != null) OnFadeEndAction();
        }

        /// <summary>
        /// Holds a single action, so assigning it replaces any earlier one instead of adding to it.
        /// </summary>
        public Action OnFadeEndAction { get; set; }	//For some specific cases, the OnFadeEnd callback are replaced by this member.

        //*********************************U3D support RectTransform functions*******************************************
        public RectTransform	RectTransform			{ get { return GetComponent<RectTransform>(); } }

        //***********************************Visibility & Interaction************************************
        public virtual bool Interactable
        {
            get
            {
                // The panel counts as interactable only when both flags are set, and the setter
                // always writes both together; without a CanvasGroup the getter reports false and
                // the setter does nothing.
                var canvasGroup = GetComponent<CanvasGroup>();
                if (XDebug.Verify (canvasGroup != null))
                    return canvasGroup.interactable && canvasGroup.blocksRaycasts;
                return false;
            }
            set
            {
                CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.interactable = value;
                    canvasGroup.blocksRaycasts = value;
                }
            }
        }

        //This function overrides the "activeSelf" property of GameObject. Because the return object shoud work almost like "activeSelf", we do overiding here.
        public override bool IsActive()
        {
            // During a fade-out the GameObject stays active until alpha reaches zero, so this
            // reports where the fade is heading instead: fading in counts as active and fading out
            // as inactive.
            XPanelFade fade = GetComponent<XPanelFade>();
            if (fade != null)
            {
                if (fade.FadingIn) return true;
                if (fade.FadingOut) return false;
            }
            return gameObject.activeSelf;
        }

        //This function has some differences with gameObject.acitve/DeactiveSelf feature:
        //1. Reset the "alpha" property to 1f
        //2. The execution of fade-in animation
        public virtual void Show(bool immediate = false)
        {
            // The pending delayed hide is stopped first so it cannot hide the panel after it has
            // been shown. Activation comes before the fade because components on an inactive
            // object get no Update, so the fade could never advance.
            MonoBehaviourUtil.SafeStopCoroutine(this, ref delayedHideCoroutine);
            gameObject.SetActive (true);
            XPanelFade fade = GetComponent<XPanelFade>();
            if (fade != null)
            {
                // An expected origin of 0 lets FadeTo shorten the fade for a panel that is already
                // partly visible: from alpha 0.5 with FadeTime 0.3, it takes 0.15s. Passing 0 for
                // an immediate show snaps alpha straight to 1.
                fade.FadeTo (1f, 0f, immediate ? 0f : fade.FadeTime);
            }
        }

        //This function has some differences with gameObject.acitve/DeactiveSelf feature:
        //1. Reset the "alpha" property to 0f
        //2. The execution of fade-out animation
        public virtual void Hide (bool immediate = false)
        {
            Hide(null, immediate);
        }

        public virtual void Hide(Action onEndAction, bool immediate = false)
        {
            XPanelFade fade = GetComponent<XPanelFade>();
            float fadetime = 0f;
            // An immediate hide, or a panel without a fade component, passes a zero fade time,
            // which the overload below handles by deactivating the object at once.
            if (!immediate && fade != null)
            {
                fadetime = fade.FadeTime;
            }
            Hide(onEndAction, fadetime);
        }

        public virtual void Hide(float fadeTime)
        {
            Hide(null, fadeTime);
        }

        public virtual void Hide(Action onEndAction, float fadeTime)
        {
            XPanelFade fade = GetComponent<XPanelFade>();
            if (fade != null)
            {
                // Fades toward 0 from an expected origin of 1. onEndAction runs when the fade
                // ends, or right away when there is no fade component.
                fade.FadeTo(0f, 1f, fadeTime, onEndAction);
            }
            else if (onEndAction != null)
            {
                onEndAction();
            }
            // A zero-time hide, or a panel with no fade component, is deactivated here directly
            // and its pending delayed hide is stopped. A timed fade is left to deactivate the
            // object itself once alpha reaches zero, if its DisableOnFadeOut is set.
            if (fade == null || XMath.Approximately(fadeTime, 0f))
            {
                MonoBehaviourUtil.SafeStopCoroutine(this, ref delayedHideCoroutine);
                gameObject.SetActive (false);
            }
        }

        /// <summary>
        /// When the delay ends, the panel hides with the normal animated fade, not an immediate
        /// one.
        /// </summary>
        public void HideAfterDelay(float delay)
        {
            MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref delayedHideCoroutine, delayedHide(delay));
        }

        private IEnumerator delayedHide(float delay)
        {
            yield return new WaitForSeconds(delay);
            Hide(false);
        }

        /// <summary>
        /// alphaBegin is only the expected origin used to scale the duration; the fade always
        /// starts from the current alpha. A negative fadeTime, the default, means the component's
        /// FadeTime is used. Without a fade component, alpha is left unchanged and endAction runs
        /// at once.
        /// </summary>
        public void Fade(float alphaBegin, float alphaEnd, Action endAction = null, float fadeTime = -1f)
        {
            XPanelFade fade = GetComponent<XPanelFade>();
            if (fade != null)
            {
                fade.FadeTo(alphaEnd, alphaBegin, fadeTime >= 0f ? fadeTime : fade.FadeTime, endAction);
            }
            else if (endAction != null)
            {
                endAction();
            }
        }

        /// <summary>
        /// Returns true only on the paths that call Show. A fade-out in progress is turned back
        /// into a show and returns straight away.
        /// </summary>
        public virtual bool Toggle()
        {
            bool show = false;
            XPanelFade fade = GetComponent<XPanelFade>();
            if (fade != null)
            {
                // A fade-in in progress is hidden here, and the activeSelf check below still runs
                // afterwards, because a fading-out object stays active.
                if (fade.FadingIn)
                {
                    Hide(false); // FadingIn interrupt: hide
                }
                else if (fade.FadingOut)
                {
                    Show(false); // FadingOut interrupt: show
                    return true;
                }
            }
            if (gameObject.activeSelf)
            {
                Hide (false);
            }
            else
            {
                Show (false);
                show = true;
            }
            return show;
        }
        
        //***************************Surporting on normal animation fashion:  Move***************************
        public Vector2 AnchoredPosition
        {
            //If these RectTransfrom & XPanel components doesn't exist, just warn with error message without exception,
            //because major devs can't judge from the function name that this object is RectTransfrom instead of traditional transform.
            get
            {
                RectTransform rt = GetComponent<RectTransform>();
                // A missing RectTransform gives Vector2.zero on read, and a write is ignored.
                if (XDebug.Verify(rt != null))
                {
                    return rt.anchoredPosition;
                }
                return Vector2.zero;
            }
            set
            {
                RectTransform rt = GetComponent<RectTransform>();
                if(XDebug.Verify(rt != null))
                {
                    rt.anchoredPosition = value;
                }
            }
        }

        /// <summary>
        /// Adds XPanelMove on first use. The time is scaled by the share of the distance still
        /// left: with expected origin (0,0), target (100,0), current position (50,0) and 1s, the
        /// move takes 0.5s.
        /// </summary>
        public void MoveTo(Vector2 target, Vector2 expectedOrigin, float animationTime)      //animationTime parameter is for  testing
        {
            XPanelMove move = GetComponent<XPanelMove>();
            if (!move)
            {
                move = gameObject.AddComponent<XPanelMove>();
            }
            if (XDebug.Verify(move != null))
            {
                move.MoveTo(target, expectedOrigin, animationTime);
            }
        }

        /// <summary>
        /// The duration comes from the distance divided by velocity, in anchored units per second:
        /// 200 units at 400 takes 0.5s.
        /// </summary>
        public void MoveTo(Vector2 target, float velocity)
        {
            XPanelMove move = GetComponent<XPanelMove>();
            if (!move)
            {
                move = gameObject.AddComponent<XPanelMove>();
            }
            if (XDebug.Verify(move != null))
            {
                move.MoveTo(target, velocity);
            }
        }

        /// <summary>
        /// Leaves the panel where it currently is, with no snap to the target. OnMoveEnd fires only
        /// if a move was actually running.
        /// </summary>
        public void StopMovement()
        {
            XPanelMove move = GetComponent<XPanelMove>();
            if(move != null)
            {
                move.StopMovement();
            }
        }

        public float Height
        {
            get
            {
                // The getter reads the laid-out rect height, but the setter writes sizeDelta.y.
                // These agree only when the vertical anchors coincide, because with stretched
                // anchors sizeDelta is an offset from the span between the anchors.
                RectTransform rt = GetComponent<RectTransform>();
                if (XDebug.Verify (rt != null))
                {
                    return rt.rect.height;
                }
                return 0f;
            }
            set
            {
                RectTransform rt = GetComponent<RectTransform>();
                if (XDebug.Verify(rt != null))
                {
                    rt.sizeDelta = new Vector2 (rt.sizeDelta.x, value);
                }
            }
        }

        public float Width
        {
            get
            {
                // The same split as Height applies here: rect width on read, sizeDelta.x on write.
                RectTransform rt = GetComponent<RectTransform>();
                if (XDebug.Verify (rt != null))
                {
                    return rt.rect.width;
                }
                return 0f;
            }
            set
            {
                RectTransform rt = GetComponent<RectTransform>();
                if(XDebug.Verify(rt != null))
                {
                    rt.sizeDelta = new Vector2 (value, rt.sizeDelta.y);
                }
            }
        }

        public float Alpha
        {
            get
            {
                // Without a CanvasGroup, alpha is taken from activeSelf as 1 or 0, and writes are
                // ignored.
                CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
                if (!XDebug.Verify (canvasGroup != null))
                {
                    if (gameObject.activeSelf)
                    {
                        return 1f;
                    }
                    else
                    {
                        return 0f;
                    }
                }
                return canvasGroup.alpha;
            }

            set
            {
                CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
                if (!XDebug.Verify (canvasGroup != null))
                {
                    return;
                }
                // Interaction changes only when alpha crosses full opacity: 1 to 0.9 disables it,
                // 0.9 to 1 enables it, and 0.5 to 0.3 leaves the flags alone, so an Interactable
                // value set mid-fade is kept.
                if (DisableInteractableDuringFade)
                {
                    if(canvasGroup.alpha >= 1f && value < 1f)
                    {
                        canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
                    }
                    else if(value >= 1f && canvasGroup.alpha < 1f)
                    {
                        canvasGroup.interactable = canvasGroup.blocksRaycasts = true;
                    }
                }
                canvasGroup.alpha = value;
            }
        }
        
        public Color ImageColor
        {
            get
            {
                // Without an Image component, the getter returns black and the setter is ignored.
                var image = GetComponent<Image>();
                if (image != null)
                {
                    return image.color;
                }
                return Color.black;
            }
            set
            {
                var image = GetComponent<Image>();
                if (image != null)
                {
                    image.color = value;
                }
            }
        }

        //This function can defer taking action to the moment next physics frame, which is often needed after down Play.
        public void DoNextFrame(Action action)
        {
            // The coroutine runs on this panel, so deactivating the panel before the wait ends
            // stops it and the action never runs.
            StartCoroutine(doNextFrame(action));
        }

        private IEnumerator doNextFrame(Action action)
        {
			yield return TempObject.WaitForFixedUpdate;
            action();
        }

        //This function identifies the corresponding point in the canvas space, for special effect artistic interaction.
        public static Vector2 WorldToCanvasPosition (Vector3 worldPos, Canvas canvas)
        {
            // Each missing piece (canvas, camera or canvas RectTransform) fails the check and
            // gives Vector2.zero.
            if (!XDebug.Verify (canvas != null))
                return Vector2.zero;
            Camera camera = canvas.worldCamera;
            if (!XDebug.Verify (camera != null))
                return Vector2.zero;
            RectTransform rectTransform = canvas.GetComponent<RectTransform>();
            if (!XDebug.Verify (rectTransform != null))
                return Vector2.zero;
            // The viewport range 0..1 is shifted to be centred on the canvas and then scaled by
            // the canvas size: viewport (0.75, 0.5) on an 800x600 canvas gives (200, 0).
            Vector2 viewpotPoint = camera.WorldToViewportPoint(worldPos);
            return new Vector2((viewpotPoint.x - 0.5f) * rectTransform.rect.width, 
                               (viewpotPoint.y - 0.5f) * rectTransform.rect.height);
        }

        //This function identifies the point in the world space which has a distance to camera in the canvase screey point,for special effect artistic interaction.
        public static Vector3 CanvasToWorldPoint (Vector2 canvasPos, Canvas canvas, float dist)
        {
            if (!XDebug.Verify (canvas != null))
                return Vector2.zero;
            Camera camera = canvas.worldCamera;
            if (!XDebug.Verify (camera != null))
                return Vector2.zero;
            RectTransform rectTransform = canvas.GetComponent<RectTransform>();
            if (!XDebug.Verify (rectTransform != null))
                return Vector2.zero;
            // This is the inverse mapping: (200, 0) on 800x600 gives viewport (0.75, 0.5). The
            // point returned lies dist units along the camera ray, measured from the ray's origin.
            Vector2 viewpotPoint = new Vector2(canvasPos.x / rectTransform.rect.width + 0.5f, 
                                               canvasPos.y / rectTransform.rect.height + 0.5f);
            Ray ray = camera.ViewportPointToRay(viewpotPoint);
            return ray.origin + ray.direction * dist;
        }
        
        //This is a vefification encapsulation that handles button related state switch.
        public static bool VerifySetButtonClickHandler(Button button, UnityAction clickHandler)
        {
            if (XDebug.Verify (button != null))
            {
                // Clearing the listeners first means repeated calls leave one script-added handler
                // instead of stacking them. A null button is left untouched, and the method
                // returns false.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(clickHandler);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
