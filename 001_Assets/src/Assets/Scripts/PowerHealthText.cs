/*
 * Drives a stat number and its animator from base, current and max values. Callers set the public
 * fields and then call Rebuild. Rebuild updates the text at once but sends animator parameters
 * only after the Animator is initialized; until then it queues a single retry after the next fixed
 * update. rebuild compares a private snapshot of the last values sent against the public ones,
 * sets animator bools only when a state flips, and fires Changed with the delta.
 * HasStealthAndHidden masks the number and forces every flag to false.
 */
using System.Collections;
using BrisaTec.Util;
using TMPro;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class PowerHealthText : MonoBehaviour
    {
        public Animator Animator;
        public TypogenicText Text;
        public int BaseValue;
        // current value *not* taking into account stealth and hidden
        public int CurrentValue;
        public int MaxValue;
        public float AnimationTime;
        public bool HealthChange;
        public bool LifeSupport;
        public bool HasStealthAndHidden;

        /// <summary>
        /// True when the max is above the base, for example base 3 and max 5; always false while
        /// stealthed and hidden.
        /// </summary>
        public bool Buffed
        {
            get
            {
                return !HasStealthAndHidden && MaxValue > BaseValue;
            }
        }

        public bool Debuffed
        {
            get
            {
                return !HasStealthAndHidden && MaxValue < BaseValue;
            }
        }

        /// <summary>
        /// True when the current value is below the max, for example 2 of 5.
        /// </summary>
        public bool Damaged
        {
            get
            {
                return !HasStealthAndHidden && CurrentValue < MaxValue;
            }
        }

        public bool SpecialBuffed { get; set; }

        /// <summary>
        /// Set while a delayed retry is queued, so repeated Rebuild calls before initialization
        /// start only one coroutine.
        /// </summary>
        bool pendingRebuild;
        /// <summary>
        /// Snapshot of the values last sent to the animator. rebuild compares against these so
        /// parameters change only on transitions.
        /// </summary>
        int currentValue;
        bool buffed, debuffed, specialBuffed, damaged, lifeSupport;

        static readonly int ParamBuffed = Animator.StringToHash("Buffed");
        static readonly int ParamDebuffed = Animator.StringToHash("Debuffed");
        static readonly int ParamSpecialBuffed = Animator.StringToHash("SpecialBuff");
        static readonly int ParamLifeSupport = Animator.StringToHash("LifeSupport");
        static readonly int ParamDamaged = Animator.StringToHash("Damaged");
        static readonly int ParamChanged = Animator.StringToHash("Changed");
        static readonly int ParamDelta = Animator.StringToHash("Delta");
        static readonly int ParamCurrentValue = Animator.StringToHash("CurrentValue");
        static readonly int ParamHealthChange = Animator.StringToHash("HealthChange");

        public void Rebuild()
        {
            if (Animator.isInitialized)
            {
                rebuild();
            }
            else if (!pendingRebuild)
            {
                StartCoroutine(rebuildDelayed());
                pendingRebuild = true;
            }

            if (HasStealthAndHidden)
            {
                // if relic is stealthed and hidden then hide the current value so opponent who can't see it can't compute it
                Text.Text = '*'.ToString();
            }
            else
            {
                Text.Text = CurrentValue.ToString();
            }
        }

        void rebuild()
        {
            bool prevSpecialBuffed = specialBuffed;
            bool prevBuffed = buffed;
            bool prevDebuffed = debuffed;
            bool prevDamaged = damaged;
            // The delta is measured against the last value sent. With 5 before and 3 now, Delta is
            // -2 and Changed fires. On the first rebuild the snapshot is 0, so a value of 4 gives
            // +4.
            int delta = CurrentValue - currentValue;
            if (delta != 0)
            {
                Animator.SetInteger(ParamCurrentValue, CurrentValue);
                Animator.SetInteger(ParamDelta, delta);
                Animator.SetTrigger(ParamChanged);
            }
            buffed = Buffed;
            debuffed = Debuffed;
            specialBuffed = SpecialBuffed;
            damaged = Damaged;
            currentValue = CurrentValue;

            if (HealthChange)
            {
                Animator.SetTrigger(ParamHealthChange);
            }
            // HealthChange works as a one-shot request: it is cleared on every rebuild, so its
            // trigger fires once for each time a caller sets it.
            HealthChange = false;

            // Life support is shown only when the value isn't masked, and its bool is written only
            // when that effective state changes.
            var newLifeSupport = LifeSupport && !HasStealthAndHidden;
            if (lifeSupport != newLifeSupport)
            {
                lifeSupport = newLifeSupport;
                Animator.SetBool(ParamLifeSupport, lifeSupport);
            }
            // The previous flags come from the snapshot taken before it was overwritten above, so
            // each bool is set only when its state flips.
            if (!prevDamaged && Damaged)
            {
                Animator.SetBool(ParamDamaged, true);
            }
            else if (prevDamaged && !Damaged)
            {
                Animator.SetBool(ParamDamaged, false);
            }
            if (!prevSpecialBuffed && SpecialBuffed)
            {
                Animator.SetBool(ParamSpecialBuffed, true);
            }
            else if (prevSpecialBuffed && !SpecialBuffed)
            {
                Animator.SetBool(ParamSpecialBuffed, false);
            }

            if (!prevBuffed && Buffed)
            {
                Animator.SetBool(ParamBuffed, true);
            }
            else if (prevBuffed && !Buffed)
            {
                Animator.SetBool(ParamBuffed, false);
            }

            if (!prevDebuffed && Debuffed)
            {
                Animator.SetBool(ParamDebuffed, true);
            }
            else if (prevDebuffed && !Debuffed)
            {
                Animator.SetBool(ParamDebuffed, false);
            }
        }

        IEnumerator rebuildDelayed()
        {
            yield return TempObject.WaitForFixedUpdate;

            // The flag is cleared before Rebuild runs, so another retry can be queued if the
            // Animator is still not initialized.
            pendingRebuild = false;
            Rebuild();
        }
    }
}
