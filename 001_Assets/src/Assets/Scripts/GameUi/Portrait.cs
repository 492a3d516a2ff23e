using System;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player's portrait: the art, the health shown on it (with the last change), the hit and disconnected effects,
	/// the turn indicator, the path icon and the player's context menu. SetupArt puts a portrait's art in an image.
	/// </summary>
	public class Portrait : MonoBehaviour
	{
		public RawImage portraitImage;
		public Text HealthText;
		public Text HealthDeltaText;
		public GameObject HitFx;
		public GameObject DisconnectedEffect;
		public Text DisconnectedTimeText;
		public FxRoot TurnIndicatorFx;
		public PathIcon pathIcon;
		public XScrollList ContextMenu;
		/// <summary>Whether the portrait is drawn above the game's overlay (targeting a player over it).</summary>
		public bool IsAboveOverlay;

		public PathIcon PathIcon
		{
			get { return pathIcon; }
		}

		public static void SetupArt(RawImage image, GUID portrait)
		{
			if (XDebug.Verify(image != null, "Portrait.SetupArt: no image") && portrait != GUID.Invalid)
			{
				image.texture = CardUtil.LoadTexture(portrait, ArtTextureQuality.Default);
			}
		}

		public void Init(Player owner)
		{
			if (owner != null && HealthText != null)
			{
				HealthText.text = owner.CurHealth.ToString();
			}
			ShowDisconnectedEffect(true, 0f);
		}

		public void ShowDamageEffect(int health, int healthDelta)
		{
			if (HealthText != null)
			{
				HealthText.text = health.ToString();
			}
			if (HealthDeltaText != null)
			{
				HealthDeltaText.text = healthDelta > 0 ? "+" + healthDelta : healthDelta.ToString();
				HealthDeltaText.gameObject.SetActive(healthDelta != 0);
			}
		}

		/// <summary>Plays the hit effect again from its start.</summary>
		public void ShowHitFx()
		{
			if (HitFx != null)
			{
				HitFx.SetActive(false);
				HitFx.SetActive(true);
			}
		}

		/// <summary>Shows, while the player is disconnected, the seconds left before they lose the game.</summary>
		public void ShowDisconnectedEffect(bool isConnected, float gracePeriodRemaining)
		{
			if (DisconnectedEffect != null)
			{
				DisconnectedEffect.SetActive(!isConnected);
			}
			if (DisconnectedTimeText != null)
			{
				DisconnectedTimeText.text = isConnected ? string.Empty : ((int)Math.Ceiling(gracePeriodRemaining)).ToString();
			}
		}
	}
}
