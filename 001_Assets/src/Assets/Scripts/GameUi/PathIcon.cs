using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
[RequireComponent(typeof(Button))]
public class PathIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Transform	CardTooltipTarget = null;
	public Text			Text = null;
	
	/// <summary>
	/// The assets folder that stores all the path icons
	/// </summary>
	public const string SpriteSheetPath = "Sprites/pathicons";
	/// <summary>
	/// The sprites suffix that we add to a given path to get the regular size path icon.
	/// E.g. a path with icon 'booster' will require a sprite named 'booster_normal'
	/// </summary>
	public const string NormalSuffix = "_normal";
	/// <summary>
	/// The sprites suffix that we add to a given path to get the larger 'hover' path icon.
	/// E.g. a path with icon 'booster' will require a sprite named 'booster_hover'
	/// </summary>
	public const string HoverSuffix = "_hover";
	
	private Player player = null;
	private Image image = null;
	private Sprite normal = null;
	private Sprite hover = null;
	private PathCard tooltipPathCard = null;

	private PathCard PathCard
	{
		get
		{
			if (player == null || player.Path == null) return null;
			return player.Path.Card as PathCard;
		}
	}

	public RectTransform PointerHitRect
	{
		get { return image != null ? image.rectTransform : null; }
	}

	public void Init(Player player)
	{
		this.player = player;
		gameObject.SetActive(false);

		XDebug.Verify((image = GetComponentInChildren<UnityEngine.UI.Image>()) != null);
		
		if (XDebug.Verify(Text != null))
		{
			Text.text = "";
		}
	}
	
	public void InitTooltipCard(PathCard card)
	{
		if (!XDebug.Verify(CardTooltipTarget != null))
		{
			return;
		}
		
		// Keep the old card.
		if (tooltipPathCard == null && card != null) {
			tooltipPathCard = card;
			
			// Init the tooltip card.
			// Parent the tooltip card to the tooltip target.
			tooltipPathCard.transform.SetParent(CardTooltipTarget);
			tooltipPathCard.transform.localPosition = Vector3.zero;
			tooltipPathCard.transform.localRotation = Quaternion.identity;
			tooltipPathCard.transform.localScale = Vector3.one;
			tooltipPathCard.gameObject.SetActive(false);
		}

		if (card != null) {
			SetIcon (card.CardGuid);
		}
	}

	public virtual void OnDestroy() {
		CardTooltipController.Hide(this , true);
	}
	
	/// <summary>
	/// Loads the icon associated with the given path.
	/// </summary>
	/// <param name="cardGuid">Card GUID.</param>
	/// <param name="suffix">Suffix used to select the desired icon.</param>
	/// <returns>The icon.</returns>
	public static Sprite LoadIcon(GUID cardGuid, string suffix)
	{
		// Try to load the icon.
		RelicData data = CardDatabase.Instance.Relics.GetRelicData(cardGuid);
		if (XDebug.Verify(data != null) && !string.IsNullOrEmpty(data.icon))
		{
			UnityEngine.Object[] sprites = GlobalSingleton<AssetBundleLoader>.Instance.LoadAssetWithSubAssets(PathIcon.SpriteSheetPath);
			string imagePath = data.icon + suffix;
			return Array.Find(sprites, s => String.Compare(s.name, imagePath, true) == 0) as Sprite;
		}
		return null;
	}
	
	public void SetIcon(GUID cardGuid)
	{
		if (!XDebug.Verify(player != null))
		{
			this.gameObject.SetActive(false);
			return;
		}
		
		//Check special cases when we see a default path (newly created or added invaid path guid).
		if (cardGuid == GUID.Invalid || CardDatabase.Instance.Relics.IsDefaultRelic(cardGuid))
		{
			this.gameObject.SetActive(false);
			return;
		}
		
		// Find the icon sprites to use and enable the GameObject.
		normal = LoadIcon(cardGuid, NormalSuffix);
		hover = LoadIcon(cardGuid, HoverSuffix);
		if (XDebug.Verify(normal != null && hover != null && image != null))
		{
			image.sprite = normal;
			this.gameObject.SetActive(true);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}
	
	private void ShowCardTooltip(bool show, bool delay = true, bool lerp = true)
	{
		CardTooltipController.Hide(this, lerp);

		PathCard path = this.PathCard;
		if (show && path != null)
		{
			if (delay)
			{
				CardTooltipController.ShowDelayed(this, CardTooltipTarget, path);
			}
			else
			{
				CardTooltipController.Show(this, CardTooltipTarget, path, true);
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (XDebug.Verify(image != null && hover != null ))
		{
			image.sprite = hover;
		}

		//Never show the tooltip for the default relic
		PathCard path = PathCard;
		if( path != null && !CardDatabase.Instance.Relics.IsDefaultRelic(path.CardGuid) ) 
			ShowCardTooltip(true);
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		if (XDebug.Verify(image != null && normal != null ))
		{
			image.sprite = normal;
		}

		//Never show the tooltip for the default relic
		PathCard path = PathCard;
		if( path != null && !CardDatabase.Instance.Relics.IsDefaultRelic(path.CardGuid) ) 
			ShowCardTooltip(false);
	}
}
}
