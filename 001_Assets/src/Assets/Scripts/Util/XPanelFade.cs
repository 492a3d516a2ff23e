/*
 * Animates a panel's CanvasGroup alpha toward a target over time, and reports the start and end to
 * the XPanel on the same object. FadeTo stores TargetAlpha and an end time, then enables the
 * component. Update moves Alpha so it arrives exactly at the end time, then disables itself, snaps
 * to the target, runs the stored end action and calls OnFadeEnd. Setting Alpha also switches the
 * GameObject on or off, depending on DisableOnFadeOut.
 */
using System;
using UnityEngine;

namespace BrisaTec.Util
{
    public class XPanelFade : MonoBehaviour
    {
        public float TargetAlpha { get; set; }
        public float FadeTime = 0.3f;
        public bool DisableOnFadeOut = true;

        /// <summary>
        /// A value of -1 means idle; Fading is true only while this is positive.
        /// </summary>
        private float	endTime	= -1f;
        private Action endAction;

        public bool Fading	    { get { return endTime > 0f; } }
        public bool FadingIn    { get { return Fading && TargetAlpha > Alpha; } }
        public bool FadingOut   { get { return Fading && TargetAlpha < Alpha; } }
        public float Alpha
        {
            get
            {
                var panel = GetComponent<XPanel>();
                if (panel != null) return panel.Alpha;
                return gameObject.activeSelf ? 1f : 0f;
            }
            set
            {
                var panel = GetComponent<XPanel>();
                if (panel != null)
                {
                    panel.Alpha = value;
                }
                // With DisableOnFadeOut set, an alpha of exactly zero deactivates the object, and
                // any other value activates it.
                bool shouldActive = value != 0f || !DisableOnFadeOut;
                gameObject.SetActive(shouldActive);
            }
        }

        public void Update()
        {
            if (Time.time < endTime)
            {
                // Each frame closes a fraction of the remaining gap equal to dt divided by the
                // time that was left before this frame, which gives linear progress: with 0.1s
                // left and dt 0.02, the factor is 0.2.
                float factor = XMath.Clamp(Time.deltaTime / (endTime - Time.time + Time.deltaTime), 0f, 1f);
                Alpha = XMath.Lerp(Alpha, TargetAlpha, factor);
            }
            else
            {
                // endTime is cleared before the callbacks, so Fading is false while they run, and
                // a FadeTo called from them can start a new fade that re-enables the component.
                endTime = -1f;
                this.enabled = false;
                Alpha = TargetAlpha;
                doEndAction();
                var panel = GetComponent<XPanel>();
                if (panel != null) panel.OnFadeEnd();
            }
        }

        private void doEndAction()
        {
            if (endAction != null)
            {
                endAction();
                // Cleared after running, so each action runs at most once.
                endAction = null;
            }
        }

        /// <summary>
        /// Returns true when alpha is already at the target: it snaps and leaves nothing to
        /// animate.
        /// </summary>
        public bool setTargetAlpha(float alpha)
        {
            if (XMath.Approximately(Alpha, alpha))
            {
                Alpha = TargetAlpha = alpha;
                return true;
            }
            TargetAlpha = alpha;
            return false;
        }

        private void fadeBegin(float animationTime)
        {
            endTime = Time.time + animationTime;
            this.enabled = true;
            var panel = GetComponent<XPanel>();
            if (panel != null) panel.OnFadeBegin();
        }
        
        /// <summary>
        /// If the time is specified, always animating at the specified expected time rather than the given origin.
        /// </summary>
        public bool FadeTo(float target, float expectedOrigin, float animationTime, Action endAction = null)
        {
            // This replaces the stored action of any unfinished fade, and that earlier action
            // never runs.
            this.endAction = endAction;
            var panel = GetComponent<XPanel>();
            if (!XDebug.Verify (panel != null))
            {
                doEndAction();
                return true;
            }
            
            // A zero or negative time finishes at once, still wrapped in OnFadeBegin and
            // OnFadeEnd.
            if (animationTime <= 0f)
            {
                panel.OnFadeBegin();
                endTime = -1f;
                this.enabled = false;
                Alpha = TargetAlpha = target;
                doEndAction();
                panel.OnFadeEnd();
                return true;
            }

            // When alpha is already at the target, the end action runs but the panel's fade
            // callbacks do not.
            if (setTargetAlpha(target))
            {
                doEndAction();
                return true;
            }

            // Hiding from alpha 0.4 gives distNew -1 and distOld -0.4, so 0.3s becomes 0.12s.
            float distNew = target - expectedOrigin;
            float distOld = target - panel.Alpha;
            if(!XMath.Approximately(distNew, distOld))
            {
                animationTime *= distOld / distNew;
            }
            fadeBegin(animationTime);
            return false;
        }

        /// <summary>
        /// If the fade velocity is specified, fade time is dynamically decided by distance.
        /// </summary>		
        public bool FadeTo(float target, float velocity, Action endAction)
        {
            this.endAction = endAction;
            if (!XDebug.Verify (GetComponent<XPanel>() != null))
            {
                doEndAction();
                return true;
            }

            // A velocity of 0.01 or less fails the check and finishes at once without animating,
            // although TargetAlpha has already been set.
            if (setTargetAlpha(target) || !XDebug.Verify (velocity > 0.01f))
            {
                doEndAction();
                return true;
            }
            // Going from 0.2 to 1 at velocity 2 takes 0.4s.
            float animationTime = Mathf.Abs(target - Alpha) / velocity;
            fadeBegin(animationTime);
            return false;
        }
    }
}
