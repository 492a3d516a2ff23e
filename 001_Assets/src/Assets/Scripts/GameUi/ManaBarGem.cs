/*
 * Shows one mana gem in the mana bar, tracking a logical state (GemState) and a mana type and
 * turning changes of them into sprite, color and Animator transitions. Init resets the gem to a
 * blank, typeless look. Set then records the new type and state and picks one transition: flare,
 * discharge, recharge, appear, or a direct snap to idle. Each transition plays an Animator state
 * and sets displayState. The public OnEnd methods and idle() return the gem to its resting look.
 * The LerpGem overlay is shown during transitions and hidden again by idle().
 */
using UnityEngine;
using UnityEngine.UI;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class ManaBarGem : MonoBehaviour
    {
        /// <summary>
        /// Logical state kept by the mana bar; Temp gets its own color and glows like Unused.
        /// </summary>
        public enum GemState
        {
            Empty,
            Unused, //gem is not tapped
            Temp,
            Used    //gem is tapped
        }

        /// <summary>
        /// Visual phase the gem is in; Threaten and Set read it to decide whether a new animation
        /// may start.
        /// </summary>
        public enum DisplayState
        {
            Empty,
            Spent,      //instantly snapped to tapped/spent state
            Glow,
            Flare,  //Alt Glow
            Threaten,
            Appear,
            Recharge,   //Gem inactive -> active (Tap Out)
            Discharge,  //Gem active -> inactive (Tap In)
            Die
        }

        private static readonly int AnimatorIdle = Animator.StringToHash("ManaBarGemIdle");
        private static readonly int AnimatorGlow = Animator.StringToHash("ManaBarGemGlowing");
        private static readonly int AnimatorThreaten = Animator.StringToHash("ManaBarGemThreaten");
        private static readonly int AnimatorFlare = Animator.StringToHash("ManaBarGemFlare");
        private static readonly int AnimatorAppear = Animator.StringToHash("ManaBarGemAppear");
        private static readonly int AnimatorRecharge = Animator.StringToHash("ManaBarGemRecharge");
        private static readonly int AnimatorDischarge = Animator.StringToHash("ManaBarGemDischarge");

        public Image Gem;
        public Image Glow;
        public Image LerpGem;
        public ManaType ManaType;
        public GemState State = GemState.Empty;
        public DisplayState displayState = DisplayState.Empty;
        public Animator Animator;

        /// <summary>
        /// Position of this gem in its bar; only used by ToString.
        /// </summary>
        int index;

        /// <summary>
        /// Length in seconds of the glow clip, found in Start; glow() uses it to keep the loop in
        /// step across gems.
        /// </summary>
        float glowLength;

        private ManaBar manaBar;

        /// <summary>
        /// Color the Gem image had when Init ran, reused for the Empty state.
        /// </summary>
        private Color blankColor;

        /// <summary>
        /// Finds the glow clip by hashing each clip name and comparing it with the glow state hash,
        /// so the clip's name must match that state name.
        /// </summary>
        void Start()
        {
            if (XDebug.Verify(Animator != null))
            {
                AnimationClip[] clips = Animator.runtimeAnimatorController.animationClips;
                foreach (AnimationClip clip in clips)
                {
                    if (Animator.StringToHash(clip.name) == AnimatorGlow)
                    {
                        glowLength = clip.length;
                    }
                }
                Animator.Play(AnimatorIdle);
            }

            XDebug.Verify(glowLength > 0.1f);
        }

        /// <summary>
        /// Must run before Set, glow or ToString, since those use manaBar; it also resets the
        /// transform so the gem sits exactly on its parent slot.
        /// </summary>
        public void Init(ManaBar manaBar, int index)
        {
            this.index = index;
            this.manaBar = manaBar;

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            // ManaType.Count serves as "no mana type"; setGem shows the blank sprite for it.
            ManaType = ManaType.Count;
            State = GemState.Empty;

            if (Gem != null)
            {
                // The color is read before the sprite changes, so the prefab's original tint
                // becomes the Empty color.
                blankColor = Gem.color;

                if (XDebug.Verify(GlobalSingleton<GameDatabase>.Instance.uiData.BlankManaGem != null))
                {
                    Gem.sprite = GlobalSingleton<GameDatabase>.Instance.uiData.BlankManaGem;
                    Gem.color = blankColor;
                }
            }

            displayState = DisplayState.Empty;

            if (XDebug.Verify(LerpGem != null))
            {
                LerpGem.gameObject.SetActive(false);
            }
        }

        private void setGemColor(Color color)
        {
            if (Gem != null)
            {
                Gem.color = color;
            }
        }

        /// <summary>
        /// If the type index is past the end of manaSymbols, the sprite is left as it was, but the
        /// color is still set from State.
        /// </summary>
        private void setGem(ManaType manaType)
        {
            if (Gem != null)
            {
                if (manaType == ManaType.Count)
                {
                    Gem.sprite = GlobalSingleton<GameDatabase>.Instance.uiData.BlankManaGem;
                }
                else if ((int)manaType < GlobalSingleton<GameDatabase>.Instance.uiData.manaSymbols.Length)
                {
                    Gem.sprite = GlobalSingleton<GameDatabase>.Instance.uiData.manaSymbols[(int)ManaType];
                }

                switch (State)
                {
                    case GemState.Empty:
                        setGemColor(blankColor);
                        break;
                    case GemState.Unused:
                        setGemColor(GlobalSingleton<GameDatabase>.Instance.uiData.UnspentManaGemColor);
                        break;
                    case GemState.Temp:
                        setGemColor(GlobalSingleton<GameDatabase>.Instance.uiData.TempManaGemColor);
                        break;
                    case GemState.Used:
                        setGemColor(GlobalSingleton<GameDatabase>.Instance.uiData.SpentManaGemColor);
                        break;
                }
            }
        }

        /// <summary>
        /// Multiplying by (1,1,1,alpha) keeps the RGB and scales only alpha; for example, alpha 0
        /// gives a fully transparent overlay.
        /// </summary>
        private void setLerpGem(Color color, float alpha)
        {
            if (XDebug.Verify(LerpGem != null && (int)ManaType < GlobalSingleton<GameDatabase>.Instance.uiData.manaSymbols.Length))
            {
                LerpGem.gameObject.SetActive(true);
                LerpGem.sprite = GlobalSingleton<GameDatabase>.Instance.uiData.manaSymbols[(int)ManaType];
                LerpGem.color = color * new Color(1.0f, 1.0f, 1.0f, alpha);
            }
        }

        /// <summary>
        /// The old type and state are captured before being overwritten, because the branch tests
        /// below compare old with new. The branches are checked in order, so a flare request wins
        /// over every other case.
        /// </summary>
        public void Set(ManaBarBase.RefreshCause refreshCause, ManaType manaType, GemState state, bool flare = false)
        {
            ManaType oldManaType = ManaType;

            ManaType = manaType;

            GemState oldState = State;
            State = state;

            if (flare)
            {
                setFlare();
            }
            else if (refreshCause == ManaBarBase.RefreshCause.PayCost && oldManaType == manaType && oldState == GemState.Unused && state == GemState.Used)
            {
                setGem(ManaType);
                spend();
            }
            else if (refreshCause == ManaBarBase.RefreshCause.Refresh && oldManaType == manaType && oldState == GemState.Used && state == GemState.Unused)
            {
                setGem(ManaType);
                recharge();
            }
            else if (oldState == GemState.Empty && state != GemState.Empty && Gem != null && displayState != DisplayState.Flare)
            {
                setGem(ManaType);
                appear();
            }
            else
            {
                setGem(ManaType);
                idle();
            }
        }

        /// <summary>
        /// The guard covers only the glow sprite and color; the glow animation plays even when the
        /// check fails.
        /// </summary>
        private void glow()
        {
            if (XDebug.Verify(Glow != null && manaBar != null && manaBar.GlowSprite != null && GameDatabase.UiData.ManaGlowColors != null && (int)ManaType < GameDatabase.UiData.ManaGlowColors.Length))
            {
                Glow.sprite = manaBar.GlowSprite;
                Glow.color = GameDatabase.UiData.ManaGlowColors[(int)ManaType];
            }

            float progress = 0;
            // The start phase comes from the global clock, so gems that begin glowing at different
            // moments stay in sync. For example, with a 2 s clip at Time.time 5.5, progress is
            // 1.5/2 = 0.75.
            if (glowLength > 0)
            {
                progress = Time.time % glowLength / glowLength;
            }
            Animator.Play(AnimatorGlow, 0, progress);

            displayState = DisplayState.Glow;
        }

        private void threaten()
        {
            if (XDebug.Verify(Glow != null && manaBar != null && manaBar.GlowSprite != null && GameDatabase.UiData.ManaGlowColors != null && (int)ManaType < GameDatabase.UiData.ManaGlowColors.Length))
            {
                Glow.sprite = manaBar.GlowSprite;
                Glow.color = GameDatabase.UiData.ManaGlowColors[(int)ManaType];
            }

            Animator.Play(AnimatorThreaten);
            displayState = DisplayState.Threaten;
        }

        /// <summary>
        /// Maps State to the matching resting displayState without touching any visuals.
        /// </summary>
        private void setIdleState()
        {
            switch (State)
            {
                case GemState.Empty:
                    displayState = DisplayState.Empty;
                    break;
                case GemState.Used:
                    displayState = DisplayState.Spent;
                    break;
                case GemState.Unused:
                case GemState.Temp:
                    displayState = DisplayState.Glow;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resting look: Empty and Used play the idle clip with the blank or spent color, while
        /// Unused and Temp get their color and go into the glow loop.
        /// </summary>
        private void idle()
        {
            if (XDebug.Verify(LerpGem != null))
            {
                LerpGem.gameObject.SetActive(false);
            }
            setGem(ManaType);

            if (State == GemState.Empty || State == GemState.Used)
            {
                if (State == GemState.Empty)
                {
                    setGemColor(blankColor);
                }
                else
                {
                    setGemColor(GameDatabase.UiData.SpentManaGemColor);
                }

                Animator.Play(AnimatorIdle);
                displayState = State == GemState.Empty ? DisplayState.Empty : DisplayState.Spent;
            }
            else
            {
                if (Gem != null)
                {
                    if (State == GemState.Unused)
                    {
                        setGemColor(GameDatabase.UiData.UnspentManaGemColor);
                    }
                    else if (State == GemState.Temp)
                    {
                        setGemColor(GameDatabase.UiData.TempManaGemColor);
                    }
                }

                glow();
            }
        }

        /// <summary>
        /// Both the Gem and the overlay start fully transparent with the gem's own RGB while the
        /// Appear clip runs; OnEndAppear then hands over to idle.
        /// </summary>
        private void appear()
        {
            if (Gem != null)
            {
                setGemColor(Gem.color * new Color(1.0f, 1.0f, 1.0f, 0.0f));
                setLerpGem(Gem.color, 0.0f);
            }
            if (Glow != null)
            {
                Glow.sprite = manaBar.GlowSprite;
                Glow.color = GameDatabase.UiData.ManaGlowColors[(int)ManaType];
            }

            Animator.Play(AnimatorAppear);
            displayState = DisplayState.Appear;
        }

        public void OnEndAppear()
        {
            idle();
        }

        /// <summary>
        /// The overlay shows the unspent color at full opacity while the Gem is cleared, so the gem
        /// still looks unspent as Discharge plays. OnEndSpend then settles it on the spent look.
        /// </summary>
        void spend()
        {
            if (Glow != null)
            {
                Glow.sprite = manaBar.GlowSprite;
            }

            setLerpGem(GameDatabase.UiData.UnspentManaGemColor, 1.0f);
            if (Gem != null)
            {
                setGemColor(Color.clear);
            }

            Animator.Play(AnimatorDischarge);
            displayState = DisplayState.Discharge;
        }

        /// <summary>
        /// Clears the glow before idle so a Used gem keeps no glow color.
        /// </summary>
        public void OnEndSpend()
        {
            if (Glow != null)
            {
                Glow.color = Color.clear;
            }

            idle();
        }

        /// <summary>
        /// Mirrors spend(): the overlay holds the spent color while the Recharge clip plays.
        /// </summary>
        private void recharge()
        {
            if (Glow != null)
            {
                Glow.sprite = manaBar.GlowSprite;
            }

            setLerpGem(GameDatabase.UiData.SpentManaGemColor, 1.0f);
            if (Gem != null)
            {
                setGemColor(Color.clear);
            }

            Animator.Play(AnimatorRecharge);
            displayState = DisplayState.Recharge;
        }

        /// <summary>
        /// Restores the per-type glow color that recharge left in place before idle() starts the
        /// glow loop.
        /// </summary>
        public void OnEndRecharge()
        {
            if (Glow != null)
            {
                Glow.sprite = manaBar.GlowSprite;
                Glow.color = GameDatabase.UiData.ManaGlowColors[(int)ManaType];
            }

            idle();
        }

        public void Kill(ManaType manaType)
        {
        }

        /// <summary>
        /// Flare sprite and colors come from the owning bar rather than the database, indexed by
        /// the current mana type.
        /// </summary>
        public void setFlare()
        {
            if (XDebug.Verify(Glow != null && manaBar != null && manaBar.FlareSprite != null
                && manaBar.FlareColors != null && (int)ManaType < manaBar.FlareColors.Length))
            {
                Glow.sprite = manaBar.FlareSprite;
                Glow.color = manaBar.FlareColors[(int)ManaType];
            }

            setLerpGem(GlobalSingleton<GameDatabase>.Instance.uiData.UnspentManaGemColor, 0.0f);

            Animator.Play(AnimatorFlare);
            displayState = DisplayState.Flare;
        }

        public void OnEndFlare()
        {
            idle();
        }

        /// <summary>
        /// Threat only starts from Glow and only ends from Threaten, so empty, spent or animating
        /// gems ignore it.
        /// </summary>
        public void Threaten(bool value)
        {
            if (value)
            {
                if (displayState == DisplayState.Glow)
                {
                    threaten();
                }
            }
            else if (displayState == DisplayState.Threaten)
            {
                idle();
            }
        }

        /// <summary>
        /// Reads manaBar.Owner, so this needs Init to have run.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} Mana Gem {1}", manaBar.Owner, index);
        }
    }
}
