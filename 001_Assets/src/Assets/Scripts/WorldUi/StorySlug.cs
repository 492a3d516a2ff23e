/*
 * Shows one story mission as a selectable tile. Init records the mission and its complete and
 * in-progress flags, and loads the mission's framing art into ArtImage. It also shows the check
 * mark for complete missions and marks the tile Invalid when the mission is neither complete nor
 * in progress. Assigning State, Selected or Invalid reruns onUpdateState, which fires one animator
 * trigger, tints the border graphics and picks the art material, with Invalid taking priority over
 * Selected and Selected over Highlighted.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec.Util;
using TMPro;

namespace BrisaTec.Ccg
{
    public class StorySlug : MonoBehaviour, ISlug
    {
        public GameObject GameObject { get { return gameObject; } }
        public Transform Transform { get { return transform; } }

        public Animator animator;
        public Color BorderColorSelected = new Color(0, 0, 0, 0);
        public Color BorderColorHighlight = new Color(0, 0, 0, 0);
        public Color BorderColorNormal = new Color(0, 0, 0, 0);
        public Color BorderColorInvalid = new Color(0, 0, 0, 0);
        public XRawImage ArtImage;
        public Image Check;
        public Graphic Border;
        public Graphic BorderGlow;
        public Graphic BorderGlowInner;
        public Material SelectedMaterial;
        public Material AvailableMaterial;
        public Material UnavailableMaterial;

        private StoryPanel storyPanel;
        private int index;
        private MissionData missionData;
        private bool complete;
        private bool inprogress;

        /// <summary>
        /// Trigger names are hashed once here, so each SetTrigger and ResetTrigger call passes an
        /// int instead of hashing a string.
        /// </summary>
        private static readonly int AnimatorTriggerSelected = Animator.StringToHash("Selected");
        private static readonly int AnimatorTriggerInvalid = Animator.StringToHash("Invalid");
        private static readonly int AnimatorTriggerHighlighted = Animator.StringToHash("Highlighted");
        private static readonly int AnimatorTriggerNormal = Animator.StringToHash("Normal");
        private static readonly int AnimatorTriggerDisabled = Animator.StringToHash("Disabled");

        /// <summary>
        /// Highlighted is not a separate flag; it is read from this state, which starts as Normal.
        /// </summary>
        private SlugState _State = SlugState.Normal;
        private bool Highlighted { get { return _State == SlugState.Highlighted; } }
        /// <summary>
        /// Each setter reruns onUpdateState even when the value is unchanged, so assigning the same
        /// value reapplies the visuals.
        /// </summary>
        public SlugState State { get { return _State; } set { _State = value; onUpdateState(); } }
        private bool _Selected;
        public bool Selected { get { return _Selected; } set { _Selected = value; onUpdateState(); } }
        private bool _Invalid;
        public bool Invalid { get { return _Invalid; } set { _Invalid = value; onUpdateState(); } }
        /// <summary>
        /// Fires one trigger chosen by the same priority as the border colour: Invalid, then
        /// Selected, then Highlighted, then Disabled or Normal from _State. A _State outside those
        /// cases sets no trigger.
        /// </summary>
        private void updateAnimationState()
        {
            // With no animator, or one that is not active and enabled, no triggers are sent;
            // OnEnable reruns this path when the slug is enabled.
            if (animator != null && animator.isActiveAndEnabled)
            {
                // All five triggers are cleared first, so a trigger left unconsumed by an earlier
                // change cannot fire after the new one.
                animator.ResetTrigger(AnimatorTriggerSelected);
                animator.ResetTrigger(AnimatorTriggerInvalid);
                animator.ResetTrigger(AnimatorTriggerDisabled);
                animator.ResetTrigger(AnimatorTriggerNormal);
                animator.ResetTrigger(AnimatorTriggerHighlighted);
                if (Invalid)
                {
                    animator.SetTrigger(AnimatorTriggerInvalid);
                }
                else if (Selected)
                {
                    animator.SetTrigger(AnimatorTriggerSelected);
                }
                else if (Highlighted)
                {
                    animator.SetTrigger(AnimatorTriggerHighlighted);
                }
                else
                {
                    switch (_State)
                    {
                        case SlugState.Disabled:
                            {
                                animator.SetTrigger(AnimatorTriggerDisabled);
                                break;
                            }
                        case SlugState.Normal:
                            {
                                animator.SetTrigger(AnimatorTriggerNormal);
                                break;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Every state setter and OnEnable call this; subclasses may override it.
        /// </summary>
        protected virtual void onUpdateState()
        {
            updateAnimationState();

            Color color;
            if (Invalid)
            {
                color = BorderColorInvalid;
            }
            else if (Selected)
            {
                color = BorderColorSelected;
            }
            else if (Highlighted)
            {
                color = BorderColorHighlight;
            }
            else
            {
                color = BorderColorNormal;
            }
            if (XDebug.Verify(Border != null))
            {
                // Only the RGB of the chosen colour is used and each graphic keeps its own alpha,
                // so a glow at alpha 0.5 stays at 0.5 when the tint changes.
                Border.color = new Color(color.r, color.g, color.b, Border.color.a);
            }
            if (XDebug.Verify(BorderGlow != null))
            {
                BorderGlow.color = new Color(color.r, color.g, color.b, BorderGlow.color.a);
            }
            if (XDebug.Verify(BorderGlowInner != null))
            {
                BorderGlowInner.color = new Color(color.r, color.g, color.b, BorderGlowInner.color.a);
            }

            // Highlighted has no material of its own and falls through to AvailableMaterial.
            if (Invalid)
            {
                ArtImage.material = UnavailableMaterial;
            }
            else if (Selected)
            {
                ArtImage.material = SelectedMaterial;
            }
            else
            {
                ArtImage.material = AvailableMaterial;
            }
        }

        public int Index { get { return index; } }
        public MissionData MissionData { get { return missionData; } }
        public bool Complete { get { return complete; } }
        public bool InProgress { get { return inprogress; } }
        /// <summary>
        /// A mission with both flags false is unavailable, and Init then marks it Invalid.
        /// </summary>
        public bool Available { get { return complete || inprogress; } }
        public void Init(StoryPanel container, int index, MissionData missionData, bool complete, bool inprogress)
        {
            storyPanel = container;
            this.index = index;
            this.missionData = missionData;
            this.complete = complete;
            this.inprogress = inprogress;

            // missionData must be non-null, because its StoryPanelFraming is read here before any
            // check.
            Texture2D tex = CardUtil.LoadTexture(missionData.StoryPanelFraming, ArtTextureQuality.Default);
            if (XDebug.Verify(ArtImage != null))
            {
                var RectTransform = ArtImage.GetComponent<UnityEngine.RectTransform>();
                ArtImage.texture = tex;
                // The UV rect is requested for the image's own aspect ratio, so ArtDatabase can
                // frame the texture for that shape; a 300 by 150 rect passes 2.
                ArtImage.uvRect = ArtDatabase.Instance.GetUVRect(missionData.StoryPanelFraming, tex, RectTransform.rect.width / RectTransform.rect.height, false);
            }

            if (XDebug.Verify(Check != null))
            {
                // The check mark shows only for complete missions, not for in-progress ones.
                Check.gameObject.SetActive(complete);
            }

            // This is set last, after every field is stored, because the Invalid setter
            // immediately runs onUpdateState, which reads them.
            Invalid = !Available;
        }

        private void OnEnable()
        {
            onUpdateState();
        }

        #region IPointerHandlers

        public void OnPointerClick(PointerEventData eventData)
        {
        }
        #endregion IPointerHandlers
    }
}
