using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>The portrait reward: shows the art of the portrait won.</summary>
	public class RewardsControllerPortrait : MonoBehaviour
	{
		public RawImage PortraitImage;

		public GUID Portrait { get; private set; }

		public void SetPortrait(GUID portrait)
		{
			Portrait = portrait;
			if (XDebug.Verify(PortraitImage != null, "RewardsControllerPortrait: no image"))
			{
				PortraitImage.texture = CardUtil.LoadTexture(portrait, ArtTextureQuality.Default);
			}
		}
	}
}
