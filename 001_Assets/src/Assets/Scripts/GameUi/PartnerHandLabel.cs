/*
 * Shows a localized label with the player's name, hidden at startup, then hidden while minimized
 * and shown again when restored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
public class PartnerHandLabel : BrisaTec.Util.XPanel
{
	public Text Text;
	
	public void Init(Player player)
	{
		if (XDebug.Verify(Text != null))
		{
			// The name is set only once here, so later changes to it won't appear.
			Text.text = Localization.GetFormatted("PlayerHandLabel", player.Name);
		}

		// Hide on startup.
		gameObject.SetActive(false);
	}
	
	public void UpdateMinimized(bool minimized) {
		if (minimized) {
			Hide(false);
		} else {
			Show(false);
		}
	}
};
};
