/*
 * Shows a player's health on a portrait and delays the main number until a damage or heal
 * animation has had time to play. ShowHealthEffect stores the new value in pendingHealth, and
 * UpdatePendingHealth later writes it through SetHealth. That write happens when another caller
 * invokes UpdatePendingHealth, after a two-second fallback coroutine, or at once when no animator
 * is assigned. int.MaxValue in pendingHealth means nothing is waiting.
 */
using System.Collections;
using BrisaTec.Util;
using TMPro;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class PortraitHealth : MonoBehaviour
    {
        public TextMeshProUGUI healthText;
        public Animator healthAnimator;
        public TextMeshProUGUI floatingHealthText;

        public Player Player { get; private set; }

        /// <summary>
        /// A health value of exactly int.MaxValue could not be told apart from "nothing pending"
        /// and would never be written.
        /// </summary>
        int pendingHealth = int.MaxValue;
        Coroutine pendingHealthSafetyRoutine;

        public void Init(Player player)
        {
            Player = player;

            SetHealth(Player.CurHealth);
        }

        public void ShowHealthEffect(int newHealth, int healthDelta)
        {
            // Any value still waiting from an earlier effect is written first, so the text steps
            // through each value before the new one is stored.
            UpdatePendingHealth();
            pendingHealth = newHealth;
            // Restarting the fallback timer on each effect means the stored value is written at
            // the latest two seconds after the most recent call.
            this.SafeStartSingleCoroutine(ref pendingHealthSafetyRoutine, DelayedUpdatePendingHealth());

            // A delta of zero counts as damage for the animation but gets the default
            // floating-text material. For example, 0 plays "Damage" with the default material, and
            // +3 plays "Heal" with the up material.
            var damage = healthDelta <= 0;
            if (XDebug.Verify(healthAnimator != null))
            {
                healthAnimator.SetTrigger(damage ? "Damage" : "Heal");
            }
            else
            {
                // Without an animator nothing would play, so the value is applied immediately.
                UpdatePendingHealth();
            }

            if (XDebug.Verify(floatingHealthText != null))
            {
                floatingHealthText.text = newHealth.ToString();
                floatingHealthText.fontSharedMaterial = (healthDelta > 0) ? GameDatabase.UiData.FloatingHealthTextMaterialUp :
                                                        (healthDelta < 0) ? GameDatabase.UiData.FloatingHealthTextMaterialDown : 
                                                                            GameDatabase.UiData.FloatingHealthTextMaterialDefault;
            }
        }

        public void SetHealth(int health)
        {
            if (XDebug.Verify(healthText != null))
            {
                healthText.text = health.ToString();
            }

            if (Player.BurnHealthIndicator != null)
            {
                Player.BurnHealthIndicator.SetHealthText(health);
            }
        }

        IEnumerator DelayedUpdatePendingHealth()
        {
            yield return new WaitForSeconds(2f);

            UpdatePendingHealth();
        }

        public void UpdatePendingHealth()
        {
            // Stopping the fallback here keeps the coroutine from applying the same value a second
            // time after an early flush.
            this.SafeStopCoroutine(ref pendingHealthSafetyRoutine);

            if (pendingHealth != int.MaxValue)
            {
                SetHealth(pendingHealth);
                pendingHealth = int.MaxValue;
            }
        }
    }
}
