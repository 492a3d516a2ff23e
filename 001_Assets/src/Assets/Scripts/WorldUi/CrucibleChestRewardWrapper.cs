/*
 * Shows one chest reward as a label with its quantity plus an animator that plays a hide animation
 * on request. OnAnimated forwards to the callback given to Initialize, and OnHidden destroys the
 * wrapper's object.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class CrucibleChestRewardWrapper : MonoBehaviour
    {
        private static readonly int animatorParamHide = Animator.StringToHash("Hide");

        public Transform       Reward;
        public TypogenicText   Text;
        public Animator        Animator;
        private System.Action onAnimated;

        public void Initialize(Transform reward, string text, int quantity, System.Action onAnimated)
        {
            Reward        = reward;
            // Example: label "Gold" with quantity 50 gives "Gold×50"; a quantity of exactly 1
            // shows the bare label.
            Text.Text     = quantity != 1 ? $"{text}×{quantity}" : text;
            this.onAnimated = onAnimated;
        }

        public void Hide()
        {
            // Only fires the trigger; the object stays alive until OnHidden runs.
            if (XDebug.Verify(Animator != null))
            {
                Animator.SetTrigger(animatorParamHide);
            }
        }

        public void OnAnimated()
        {
            if (onAnimated != null)
            {
                onAnimated();
            }
        }

        public void OnHidden()
        {
            Destroy(gameObject);
        }
    }
}
