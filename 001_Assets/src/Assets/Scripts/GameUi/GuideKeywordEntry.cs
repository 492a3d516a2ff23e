/*
 * Fills a guide keyword row with a name, description and icon. For players at level 10 or above,
 * it shows a footer toggle when the ability has tooltip text. Toggle changes are stored per
 * ability GUID through ClientController, and the toggle's hover tooltip shows the localized
 * MouseOver string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class GuideKeywordEntry : MonoBehaviour
	{
		public TMP_Text Name;
		public TMP_Text Description;
		public Image Icon;

		public RectTransform Footer;

		public ProxyToggle Toggle;
		public MouseOver MouseOver;

		private GUID abilityGuid;

		public void Init(string name, string description, Sprite icon, GUID abilityGuid)
		{
			this.abilityGuid = abilityGuid;

			// An empty name or description leaves the previous text in place.
			if (XDebug.Verify(Name != null && !string.IsNullOrEmpty(name)))
			{
				Name.text = name;
			}

			if (XDebug.Verify(Description != null && !string.IsNullOrEmpty(description)))
			{
				Description.text = description;
			}

			if (XDebug.Verify(Icon != null))
			{
				Icon.sprite = icon;
				// The icon is disabled when no sprite is given.
				Icon.enabled = Icon.sprite != null;
			}

			if (XDebug.Verify(Footer != null))
			{
				bool showFooter = false;
				// The footer needs a valid GUID, an existing ClientController and level 10 or
				// above. Otherwise it stays hidden.
				if (abilityGuid != GUID.Invalid &&
					ClientController.IsInstantiated &&
					ClientController.Instance.PlayerLevel >= 10)
				{
					CardAbilityData cardAbilityData = CardAbilityDatabase.Instance.GetCardAbilityData(abilityGuid);
					if (XDebug.Verify(cardAbilityData != null))
					{
						showFooter = !string.IsNullOrEmpty(cardAbilityData.tooltip);
					}
				}

				MonoBehaviourUtil.SetGameObjectActive(Footer, showFooter);
				if (showFooter)
				{
					if (XDebug.Verify(Toggle != null))
					{
						// The toggle starts from the saved preference before the handler is
						// attached.
						Toggle.isOn = ClientController.Instance.GetShowAbilityTooltip(abilityGuid);
						Toggle.SetValueChanged(onClickToggle);
					}

					if (XDebug.Verify(MouseOver != null))
					{
						MouseOver.PopulateValues = setToggleMouseOver;
					}
				}
			}
		}

		private void onClickToggle(bool value)
		{
			ClientController.Instance.SetShowAbilityTooltip(abilityGuid, value);
		}

		private void setToggleMouseOver(UITooltip tooltip)
		{
			// Without a tooltip nothing is set. An empty MouseOverString is only reported and
			// leaves the tooltip unchanged.
			if (tooltip != null)
			{
				if (XDebug.Verify(!string.IsNullOrEmpty(MouseOver.MouseOverString)))
				{
					tooltip.SetValues(Localization.Get(MouseOver.MouseOverString), TextAnchor.MiddleCenter);
				}
			}
		}
	}
}
