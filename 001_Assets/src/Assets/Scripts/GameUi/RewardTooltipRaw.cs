using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>A reward's tooltip with the reward's picture (a texture: a portrait, a card back) beside its text.</summary>
	public class RewardTooltipRaw : UITooltip
	{
		public RawImage Icon;

		public bool SetValues(Texture texture, string text)
		{
			if (XDebug.Verify(Icon != null))
			{
				Icon.texture = texture;
			}
			return SetValues(text, TextAnchor.MiddleLeft);
		}
	}
}
