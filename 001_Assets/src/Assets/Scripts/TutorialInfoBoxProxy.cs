/*
 * Configures an instantiated TutorialInfoBox from serialized fields. Once the base class creates
 * the instance, the alignment, the localized text for TextKey and the arrow direction are copied
 * onto it.
 */
namespace BrisaTec.Ccg
{
    using BrisaTec.Util;

    using UnityEngine;

    /// <summary>
    /// Proxy for a tutorial info box prefab.
    /// </summary>
    public class TutorialInfoBoxProxy : ProxyPrefabBase<TutorialInfoBox>
    {
        public string TextKey;

        public TextAlignment Alignment = TextAlignment.Center;

        public TutorialHintInfoArrow ArrowDir;

        protected override void InitializeInstance(GameObject proxyInstance)
        {
            base.InitializeInstance(proxyInstance);

            updateInstanceProps();
        }

        /// <summary>
        /// Does nothing until an instance exists.
        /// </summary>
        private void updateInstanceProps()
        {
            if (IsInstantiated)
            {
                Instance.Alignment = Alignment;
                Instance.Text = Localization.Get(TextKey);
                Instance.SetActiveArrows(ArrowDir);
            }
        }
    }
}
