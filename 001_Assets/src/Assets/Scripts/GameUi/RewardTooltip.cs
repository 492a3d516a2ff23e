using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>A reward's tooltip with the reward's icon (a sprite: a pack, a wild card, a relic) beside its text.</summary>
	public class RewardTooltip : UITooltip
	{
		public Image Icon;

		public bool SetValues(Sprite icon, string text)
		{
			if (XDebug.Verify(Icon != null))
			{
				Icon.sprite = icon;
			}
			return SetValues(text, TextAnchor.MiddleLeft);
		}
	}
}
