/*
 * Shows an optional sprite icon and optional text on a UI component that receives pointer enter,
 * exit and click events, whose handlers have empty bodies and so react to nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
    public class VisualHistoryCardBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public Image Icon;
        public Text Text;

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Each part is switched independently: a null argument deactivates that part's object,
        /// while a non-null one activates it and assigns the value, so passing only a sprite hides
        /// the text.
        /// </summary>
        public void SetIconOrText(Sprite icon, string text)
        {
            if (icon != null && XDebug.Verify(Icon != null))
            {
                Icon.SetGameObjectActive(true);
                Icon.sprite = icon;
            }
            else
            {
                Icon.SetGameObjectActive(false);
            }

            // Only null hides the label here; any non-null string activates it.
            if (text != null && XDebug.Verify(Text != null))
            {
                Text.SetGameObjectActive(true);
                Text.text = text;
            }
            else
            {
                Text.SetGameObjectActive(false);
            }
        }
    }
}
