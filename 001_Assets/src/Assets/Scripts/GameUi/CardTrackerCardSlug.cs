/*
 * Renders one card row in the card tracker and forwards pointer enter, exit and click events to
 * the owning CardTracker, which Init must set first. UpdateData is the single entry point. It
 * rebuilds the name, mana cost, gem icons, rarity bar, burn color and slug art only when the
 * CardData reference changes. On every call it reapplies the gray-dependent colors, the count
 * label and the status pips. The row owns a private copy of the art material, which is created on
 * the first update and destroyed in OnDestroy.
 */
using BrisaTec.Util;
using Moona;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    public class CardTrackerCardSlug : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public Color PipColorAvailable = Color.white;
        public Color PipColorBurnt = Color.white;
        public Color PipColorUnavailable = Color.white;
        public Color PipColorHidden = Color.white;
        public Color TextColorAvailable = Color.white;
        public Color TextColorUnavailable = Color.white;

        public RawImage Art;
        public Image BurnColor;
        public Image ManaGem;
        public Image Border;
        public Image Rarity;
        public Text ManaCost;
        public Text Name;
        public Text CardCount;

        public List<Graphic> StatusPips = new List<Graphic>();

        private CardTracker cardTracker;
        private List<Image> manaGems;

        /// <summary>
        /// Per-row copy of Art's material, so the offset, scale and _Grayscale changes below stay
        /// local to this row; it is freed in OnDestroy.
        /// </summary>
        private Material artMaterialInstance;
        public CardData CardData { get; private set; }
        public float ArtInverseAspectRatio { get { return GlobalSingleton<GameDatabase>.Instance.uiData.SlugArtInverseAspectRatio; } }

        private void OnDestroy()
        {
            GameObjectUtil.SafeDestroyMaterial(ref artMaterialInstance);
        }

        public void Init(CardTracker cardTracker)
        {
            this.cardTracker = cardTracker;
        }

        public void UpdateData(CardData data, bool gray, uint count, uint burnedCount, uint totalCount)
        {
            // Static card content is rebuilt only when a different CardData arrives; the gray,
            // count and pip state after this block is reapplied on every call.
            if (CardData != data)
            {
                CardData = data;

                // hook up text
                if (XDebug.Verify(Name != null))
                {
                    Name.text = Localization.Get(CardData.name).ToUpper();
                }
                if (XDebug.Verify(ManaCost != null))
                {
                    ManaCost.text = CardData.ConvertedManaCost.ToString();
                }
                if (XDebug.Verify(ManaGem != null))
                {
                    // The prefab's ManaGem becomes the first entry of the pool; extra gems are
                    // cloned beside it under the same parent and kept for later cards.
                    if (manaGems == null)
                    {
                        manaGems = new List<Image>();
                        manaGems.Add(ManaGem);
                    }

                    int totalGems = CardData.TotalGemCost;
                    if (totalGems <= 0)
                    {
                        foreach (Image gem in manaGems)
                        {
                            gem.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // The pool only grows, so a row that once showed five gems keeps five
                        // Images and hides the unused ones further down.
                        while (manaGems.Count < totalGems)
                        {
                            manaGems.Add((Image)Instantiate(ManaGem, ManaGem.transform.parent, false));
                        }

                        int gemIndex = 0;

                        // Gems are laid out color by color over cost indices 0 to 5, each using
                        // manaSymbols[i]; for example, costs {2,0,1,0,0,0} give two gems of symbol
                        // 0 and then one of symbol 2. The sum of GetCost over these indices must
                        // not exceed the pool size, which was grown to TotalGemCost.
                        for (int i = 0; i < 6; ++i)
                        {
                            for (int gem = 0, n = CardData.GetCost(i); gem < n; ++gem)
                            {
                                Image pushGem = manaGems[gemIndex++];
                                pushGem.sprite = GlobalSingleton<GameDatabase>.Instance.uiData.manaSymbols[i];
                                pushGem.gameObject.SetActive(true);
                            }
                        }

                        for (; gemIndex < manaGems.Count; gemIndex++)
                        {
                            manaGems[gemIndex].gameObject.SetActive(false);
                        }
                    }
                }

                if ( XDebug.Verify(Rarity!=null) )
                {
                    Rarity.sprite = GlobalSingleton<GameDatabase>.Instance.uiData.SlugRarityBar[ (int) CardData.rarity ];
                }

                // change color
                BurnColor.color = GlobalSingleton<GameDatabase>.Instance.uiData.BurnCircleColor[(int)CardData.burn];

                // print the art
                if (artMaterialInstance == null)
                {
                    artMaterialInstance = (Material)Instantiate(Art.material);
                    Art.material = artMaterialInstance;
                }

                // Without a valid slug, the previous texture and UV window stay in place.
                if (CardData.slug.IsValid)
                {
                    Texture2D tex;
                    Vector2 offset;
                    Vector2 scale;

                    CardUtil.GetSlugTexture(CardData, ArtInverseAspectRatio, out tex, out offset, out scale);
                    Art.texture = tex;
                    Art.material.mainTextureOffset = offset;
                    Art.material.mainTextureScale = scale;
                }
            }

            if (XDebug.Verify(Name != null))
            {
                // When gray is true this selects TextColorAvailable; the same flag sets _Grayscale
                // to 0 and the border to white below.
                Name.color = gray ? TextColorAvailable : TextColorUnavailable;
            }

            if (XDebug.Verify(CardCount != null))
            {
                // The numeric label appears only above four copies; at four or fewer, the pips
                // alone show the count.
                CardCount.gameObject.SetActive(count > 4);
                CardCount.text = count.ToString();
            }

            // only gray art
            if (artMaterialInstance != null)
            {
                artMaterialInstance.SetFloat("_Grayscale", gray ? 0 : 1);
            }

            if (XDebug.Verify(Border != null))
            {
                Border.color = gray ? Color.white : Color.gray;
            }

            // Pips split into bands: the first count - burnedCount are available, the next
            // burnedCount are burnt, then unavailable up to totalCount, and the rest are hidden.
            // With count 3, burnedCount 1, totalCount 4 and six pips: pips 0 and 1 are available,
            // 2 is burnt, 3 is unavailable, and 4 and 5 are hidden.
            for (int i = 0; i < StatusPips.Count; i++)
            {
                Graphic p = StatusPips[i];
                if (XDebug.Verify(p != null))
                {
                    if (i < count - burnedCount)
                    {
                        p.color = PipColorAvailable;
                        p.gameObject.SetActive(true);
                    }
                    else if (i < count)
                    {
                        p.color = PipColorBurnt;
                        p.gameObject.SetActive(true);
                    }
                    else if (i < totalCount)
                    {
                        p.color = PipColorUnavailable;
                        p.gameObject.SetActive(true);
                    }
                    else
                    {
                        p.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (XDebug.Verify(cardTracker != null))
            {
                cardTracker.OnPointerEnter(this);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit is ignored while no game is valid, whereas enter and click are forwarded
            // regardless.
            if (!GameController.IsGameValid) return;

            if (XDebug.Verify(cardTracker != null))
            {
                cardTracker.OnPointerExit(this);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (XDebug.Verify(cardTracker != null))
            {
                cardTracker.OnPointerClick(this);
            }
        }
    }
}
