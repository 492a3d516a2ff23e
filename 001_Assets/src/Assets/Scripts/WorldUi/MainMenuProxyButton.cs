/*
 * Styles the spawned instance of a proxy button used in the main menu item panels. Once the
 * instance exists and Start has run, setup caches its art and border graphics under Anchor or
 * Anchor/Mask. updateArt then gives each art graphic its own material copy carrying the chosen
 * texture, and colors the borders by the force-selected flag. The selected, cue and locked flags
 * are stored in fields and mirrored into the instance's animator, and OnEnable pushes them again.
 * Setters only store values until Start applies them, and OnDestroy destroys the material copies.
 */
using BrisaTec.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Version of ProxyButton to be used in MainMenuBuffetPanel.
    /// Built for setting arts, label and various states that the prefab supports.
    /// API:
    /// ArtTexture - Texture for the art.
    /// HighlightArtTexture - Highlight texture for the art.
    /// </summary>
    public class MainMenuProxyButton : ProxyButton
    {
        /// <summary>
        /// Colors for the glow and border graphics; the Active ones apply while the button is
        /// force-selected.
        /// </summary>
        public Color InactiveGlowColor = Color.white;
        public Color ActiveGlowColor = Color.white;
        public Color InactiveBorderColor = Color.white;
        public Color ActiveBorderColor = Color.white;

        /// <summary>
        /// Shader property id of _BackTex, looked up once at startup.
        /// </summary>
        private static int sliceMaskedImage_BackTexID = Shader.PropertyToID("_BackTex");
        /// <summary>
        /// Hashed once; the names must match bool parameters on the instance's animator.
        /// </summary>
        private static readonly int AnimatorBoolActive = Animator.StringToHash("Active");
        private static readonly int AnimatorBoolEnableCue = Animator.StringToHash("EnableCue");
        private static readonly int AnimatorBoolLocked = Animator.StringToHash("Locked");

        /// <summary>
        /// Optional override material; when it is set, the art copies are cloned from it instead of
        /// from the graphic's own material.
        /// </summary>
        public Material ArtMaterial;
        
        public Texture2D ArtTexture;
        public Texture2D HighlightArtTexture;
		
        /// <summary>
        /// GUID.Invalid means the Texture2D field is used; a valid GUID makes updateArt load the
        /// texture itself and ignore the field.
        /// </summary>
        GUID ArtGuid = GUID.Invalid;
        float ArtAspectRatio = 1.0f;
        GUID HighlightArtGuid = GUID.Invalid;
        float HighlightArtAspectRatio = 1.0f;

        // Materials found on the object
        Material ArtMaterialOriginal;
        Material DisabledArtMaterialOriginal;
        Material HighlightArtMaterialOriginal;

        // Material instance that is created and applied to the object
        Material ArtMaterialInstance;
        Material DisabledArtMaterialInstance;
        Material HighlightArtMaterialInstance;

        /// <summary>
        /// Set only in Start; until then updateArt returns without doing anything.
        /// </summary>
        bool initialized;
        bool forceSelected;
        bool locked;
        bool enableCue;

        // Art graphics under Anchor
        Graphic ArtDisabled;
        Graphic Art;
        Graphic ArtHighlight;

        // Border graphics under Border
        Graphic BorderGlow;
        Graphic BorderGlowHover;
        Graphic Border;

        // The prefab nests the graphic objects under mask objects sometimes that aren't present in all copies.
        // Look up the art anchors both in the Anchor root and under mask objects.
        public T FindAnchorChild<T> (String childName) where T : MonoBehaviour
        {
            // Looks first for a direct child of Anchor, then under Anchor/Mask; returns null when
            // neither place holds the child or the child lacks a T component.
            Transform anchor = Instance.transform.Find ("Anchor");
            if (!XDebug.Verify (anchor != null)) {
                return null;
            }

            Transform child = anchor.Find (childName);
            if (child == null) {
                anchor = anchor.Find ("Mask");
                if (anchor != null) {
                    child = anchor.Find (childName);
                }
            }
            if (XDebug.Verify (child != null)) {
                return child.GetComponent<T> ();
            }
            return null;
        }

        private void setup()
        {
            // Without a spawned instance there is nothing to search, so the cached graphics keep
            // their earlier values.
            if (!IsInstantiated)
            {
                return;
            }

            var anchorTransform = Instance.transform.Find("Anchor");
            if (!XDebug.Verify(anchorTransform != null))
            {
                // No Anchor control to set with the proper styling.
                // Did we load the right prefab?
                return;
            }
            // A graphic that cannot be found is stored as null, and updateArt later skips it.
            ArtDisabled = FindAnchorChild<Graphic>("ArtDisabled");
            Art = FindAnchorChild<Graphic>("Art");
            ArtHighlight =FindAnchorChild<Graphic>("ArtHighlight");

            BorderGlow = FindAnchorChild<Graphic>("BorderGlow");
            BorderGlowHover = FindAnchorChild<Graphic>("BorderGlowHover");
            Border = FindAnchorChild<Graphic>("Border");
        }

        void Start()
        {
            // Set before updateArt so that textures and flags assigned before Start are applied
            // now.
            initialized = true;
            setup();
            updateArt();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The setters write animator parameters only while the instance is active and enabled,
            // so the stored flags are reapplied here.
            if (Instance != null)
            {
                Instance.animator.SetBool(AnimatorBoolActive, forceSelected);
                Instance.animator.SetBool(AnimatorBoolEnableCue, enableCue);
                Instance.animator.SetBool(AnimatorBoolLocked, locked);
            }
        }

        void OnDestroy()
        {
			MonoBehaviourUtil.SafeDestroyObject(ref ArtMaterialInstance);
			MonoBehaviourUtil.SafeDestroyObject(ref DisabledArtMaterialInstance);
			MonoBehaviourUtil.SafeDestroyObject(ref HighlightArtMaterialInstance);
        }

        public override void RefreshProxyInstance()
        {
            base.RefreshProxyInstance();
            // Graphics are looked up again on the refreshed instance, and the art is reapplied to
            // it.
            setup();
            updateArt();
        }

        public bool IsForceSelected
        {
            get { return forceSelected; }
        }

        public void SetButtonForceSelected(bool value)
        {
            if (IsInstantiated && Instance.isActiveAndEnabled)
            {
                Instance.animator.SetBool(AnimatorBoolActive, value);
            }

            forceSelected = value;
            // Reapplies the art so the border and glow colors follow the new flag; the cue and
            // locked setters leave the art alone.
            updateArt();
        }

        public void SetCueEnabled(bool value)
        {
            if (IsInstantiated && Instance.isActiveAndEnabled)
            {
                Instance.animator.SetBool(AnimatorBoolEnableCue, value);
            }

            enableCue = value;
        }

        public void SetLocked(bool value)
        {
            if (IsInstantiated && Instance.isActiveAndEnabled)
            {
                Instance.animator.SetBool(AnimatorBoolLocked, value);
            }

            locked = value;
        }

        /// <summary>
        /// Sets the art texture directly.
        /// </summary>
        /// <param name="artTexture"></param>
        public void SetArtTexture(Texture2D artTexture)
        {
            // If ArtGuid is still valid, updateArt loads the texture from it, and this field has
            // no visible effect.
            ArtTexture = artTexture;
            updateArt();
        }

        /// <summary>
        /// Sets the highlight art texture directly.
        /// </summary>
        /// <param name="highlightTexture"></param>
        public void SetHighlightArtTexture(Texture2D highlightTexture)
        {
            HighlightArtTexture = highlightTexture;
            updateArt();
        }

        public void SetArtTexture(GUID artGuid, float aspectRatio)
        {
            this.ArtGuid = artGuid;
            this.ArtAspectRatio = aspectRatio;
            updateArt();
        }

        public void SetHighlightArtTexture(GUID artGuid, float aspectRatio)
        {
            this.HighlightArtGuid = artGuid;
            this.HighlightArtAspectRatio = aspectRatio;
            updateArt();
        }

        /// <summary>
        /// Updates the button text, and button art texture, as well as
        /// art resize function.
        /// </summary>
        /// <param name="label"> Which localization string to use for the label.</param>
        /// <param name="artTexture"> Which texture to set on the Art. </param>
        public void UpdateItem(string label, Texture2D artTexture, Texture2D highlightTexture, string tooltip2="", Color tooltip2Color=default(Color), int tooltipFontSize = 14)
        {
            if ( string.IsNullOrEmpty( tooltip2 ) )
            {
                Text = Localization.Get(label);
            }
            else
            {
                // The second line is wrapped in rich-text size and color tags; for example, a red
                // tooltip "New" at size 18 gives the localized label, a line break, then
                // <size=18><color=#FF0000>New</color></size>.
                Text = $"{Localization.Get(label)}\n<size={tooltipFontSize}><color=#{ColorUtility.ToHtmlStringRGB( tooltip2Color )}>{tooltip2}</color></size>";
            }

			// Null textures leave the current art in place.
			if ( artTexture != null )
			{
				SetArtTexture( artTexture );
			}//End if
			if ( highlightTexture != null )
			{
				SetHighlightArtTexture( highlightTexture );
			}//End if
		}//UpdateItem()

		public void SetArtMaterial(Material artMaterial, GUID artGuid, float aspectRatio)
        {
            ArtMaterial = artMaterial;
            this.ArtGuid = artGuid;
            this.ArtAspectRatio = aspectRatio;
            updateArt();
        }

        /// <summary>
        /// Does nothing for graphics that are neither a SliceMaskedImage nor a RawImage.
        /// </summary>
        private static void updateArt(Graphic graphic, Material materialOverride, ref Material materialOriginal, ref Material materialInstance, Texture2D texture, GUID guid, float aspectRatio)
        {
            if (graphic is SliceMaskedImage)
            {
                var sliceMaskedImage = graphic as SliceMaskedImage;
                // The graphic's own material is captured once, before it is replaced, so every
                // later copy is cloned from it and not from the previous copy.
                materialOriginal = (materialOriginal != null ? materialOriginal : sliceMaskedImage.material);
				// The previous copy is destroyed before a new one is made, so each graphic holds
				// at most one copy at a time.
				MonoBehaviourUtil.SafeDestroyObject(ref materialInstance);
                materialInstance = Instantiate(materialOverride != null ? materialOverride : materialOriginal);
                if (guid != GUID.Invalid)
                {
                    // SliceMaskedImage takes the art through the _BackTex property; with a valid
                    // GUID, the texture is set through the art database call instead, which also
                    // receives the aspect ratio.
                    ArtDatabase.Instance.SetMaterialTextureOffsetScale(sliceMaskedImage_BackTexID, materialInstance, texture, guid, aspectRatio);
                }
                else
                {
                    materialInstance.SetTexture(sliceMaskedImage_BackTexID, texture);
                }
                sliceMaskedImage.material = materialInstance;
            }
            else if (graphic is RawImage)
            {
                var rawImage = graphic as RawImage;
                materialOriginal = (materialOriginal != null ? materialOriginal : rawImage.material);
                MonoBehaviourUtil.SafeDestroyObject(ref materialInstance);
                materialInstance = Instantiate(materialOverride != null ? materialOverride : materialOriginal);
                if (guid != GUID.Invalid)
                {
                    ArtDatabase.Instance.SetMaterialOffsetScale(materialInstance, texture, guid, aspectRatio);
                }
                // RawImage gets the texture both as the material's main texture and as its own
                // texture.
                materialInstance.mainTexture = texture;
                rawImage.texture = texture;
                rawImage.material = materialInstance;
            }
        }

        private void updateArt()
        {
            if (!IsInstantiated || !initialized)
            {
                return;
            }
            
            // The disabled art is only updated when Art exists; it shares Art's texture, GUID and
            // aspect ratio but keeps its own material slots.
            if (XDebug.Verify(Art != null))
            {
                Texture2D sourceTexture = ArtTexture;
                if (ArtGuid != GUID.Invalid)
                {
                    sourceTexture = CardUtil.LoadTexture(ArtGuid, ArtTextureQuality.Default);
                }

                updateArt(Art, ArtMaterial, ref ArtMaterialOriginal, ref ArtMaterialInstance, sourceTexture, ArtGuid, ArtAspectRatio);

                if (XDebug.Verify(ArtDisabled != null))
                {
                    updateArt(ArtDisabled, ArtMaterial, ref DisabledArtMaterialOriginal, ref DisabledArtMaterialInstance, sourceTexture, ArtGuid, ArtAspectRatio);
                }
            }

            // Set the highlight art too if it exists
            if (ArtHighlight != null)
            {
                // Highlight art is optional in the prefab and uses its own texture, GUID and
                // aspect ratio.
                Texture2D sourceTexture = HighlightArtTexture;
                if (HighlightArtGuid != GUID.Invalid)
                {
                    sourceTexture = CardUtil.LoadTexture(HighlightArtGuid, ArtTextureQuality.Default);
                }

                updateArt(ArtHighlight, ArtMaterial, ref HighlightArtMaterialOriginal, ref HighlightArtMaterialInstance, sourceTexture, HighlightArtGuid, HighlightArtAspectRatio);
            }

            // Both glow graphics use the glow colors and the border uses the border colors, chosen
            // by forceSelected.
            if (XDebug.Verify(BorderGlow != null))
            {
                BorderGlow.color = forceSelected ? ActiveGlowColor : InactiveGlowColor;
            }

            if (XDebug.Verify(BorderGlowHover != null))
            {
                BorderGlowHover.color = forceSelected ? ActiveGlowColor : InactiveGlowColor;
            }

            if (XDebug.Verify(Border != null))
            {
                Border.color = forceSelected ? ActiveBorderColor : InactiveBorderColor;
            }
        }
    }
}
