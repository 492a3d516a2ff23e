/*
 * Button for one casting choice in CastingChoicePanel: Init fills its label and icon from the
 * panel's Lookup entry and routes clicks to the callback with that choice, and disabling the
 * button removes the handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using UnityEngine.Events;

namespace BrisaTec.Ccg
{
	public class CastingChoiceButton : MonoBehaviour
    {
        public ProxyButton ProxyButton;

        public Image Icon;

        public XButton Button
        {
            get
            {
                return ProxyButton.Instance;
            }
        }

		public void Init(CastingChoicePanel panel, CastingChoice option, Action<CastingChoice> callback)
        {
            if (!XDebug.Verify(panel!=null && panel.Lookup != null && ProxyButton != null && callback != null))
                return;

            gameObject.SetActive(true);

            CastingChoicePanel.ChoiceData data = panel.Lookup[option];

            // Left and Right have no string key, so they show only an icon with empty text.
            ProxyButton.Text = !string.IsNullOrEmpty(data.StringKey) ? Localization.Get(data.StringKey) : "";
            if (XDebug.Verify(Icon != null) )
            {
                // A null sprite, such as one getIconByName failed to find, hides the icon.
                Icon.gameObject.SetActive(data.Icon != null);
                if (data.Icon != null)
                {
                    Icon.sprite = data.Icon;
                    Icon.color = data.Color;
                }
            }

            // The lambda captures this button's option, so each button reports its own choice.
            ProxyButton.SetButtonClickHandler( () => callback(option) );
        }

        public void OnDisable()
        {
            if (XDebug.Verify(ProxyButton != null))
                ProxyButton.SetButtonClickHandler(null);
        }
    }
}
