/*
 * Shows one reward from a player level reward row in one of three modes: an icon with a formatted
 * count, an icon alone, or a portrait texture. Each setup method hides the other modes' visuals,
 * stores the owning slug and the reward's index, and sets the LayoutElement minimum width from the
 * panel's count or no-count width. The Panel property reads through that stored slug, so a setup
 * call has to run before Panel, hover or exit are used. On hover, the stored index is resolved
 * back to the reward, and a tooltip is chosen by reward type. On exit, the tooltip under the
 * panel's tooltip parent is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class PlayerLevelSlugReward :
        MonoBehaviour,
        UnityEngine.EventSystems.IPointerEnterHandler,
        UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// Shown only in portrait mode. The hover handler for portrait rewards also reuses the
        /// texture already on this image.
        /// </summary>
        public UnityEngine.UI.RawImage Portrait;
        /// <summary>
        /// Image used by the icon-only mode. The other two modes hide it.
        /// </summary>
        public UnityEngine.UI.Image Icon2;
        /// <summary>
        /// Image used by the counted mode, next to the count text.
        /// </summary>
        public UnityEngine.UI.Image Icon;
        /// <summary>
        /// Background behind the count. It is tinted with the caller's socket color and shown only
        /// in counted mode.
        /// </summary>
        public UnityEngine.UI.Image CountSocket;
        public UnityEngine.UI.Text Count;

        /// <summary>
        /// Reads through the stored slug. Before any setup method has stored one, the slug is null
        /// and this access throws.
        /// </summary>
        public PlayerProfileDetailsPanel Panel
        {
            get
            {
                return this.slug.Panel;
            }
        }

        /// <summary>
        /// Counted mode. If any required part is missing, the whole element is deactivated and
        /// false is returned before slug and index are stored. Any earlier slug and index stay in
        /// place.
        /// </summary>
        public bool SetReward(BaseRewardSlug slug, int rewardIndex, Sprite icon, int value, Color rewardSocketColor, bool gray)
        {
            if (!XDebug.Verify(Icon != null && Count != null && CountSocket != null && icon != null))
            {
                this.gameObject.SetActive(false);
                return false;
            }

            this.slug = slug;
            this.rewardIndex = rewardIndex;

            // Portrait and Icon2 are hidden only when both are assigned. If either is missing,
            // both keep whatever state they had.
            if (XDebug.Verify(Portrait != null && Icon2 != null))
            {
                this.Portrait.gameObject.SetActive(false);
                this.Icon2.gameObject.SetActive(false);
            }

            this.gameObject.SetActive(true);
            this.CountSocket.gameObject.SetActive(true);
            this.CountSocket.color = rewardSocketColor;
            // The value is shown as a localized formatted number. The stored reward is not read
            // here, so the caller must pass a value that matches the reward at rewardIndex.
            this.Count.text = Localization.GetFormattedNumber(value);
            this.Icon.gameObject.SetActive(true);
            this.Icon.sprite = icon;
            // Gray dims the icon to mark the reward state. White leaves the sprite's own colors
            // unchanged.
            this.Icon.color = (gray ? Color.gray : Color.white);

            // The counted width is used so the row leaves room for the count. A missing panel or
            // LayoutElement leaves the previous minimum width in place.
            if (XDebug.Verify(this.Panel != null))
            {
                LayoutElement layout = this.GetComponent<LayoutElement>();
                if (XDebug.Verify(layout != null))
                {
                    layout.minWidth = this.Panel.RewardWidthCount;
                }
            }

            return true;
        }

        // for Set Icon only, no Count
        public bool SetReward(BaseRewardSlug slug, int rewardIndex, Sprite icon, bool gray)
        {
            // Unlike the counted mode, this mode needs only Icon2 and the sprite. Count and
            // CountSocket may be unassigned.
            if (!XDebug.Verify(Icon2 != null && icon != null))
            {
                this.gameObject.SetActive(false);
                return false;
            }

            this.slug = slug;
            this.rewardIndex = rewardIndex;

            // The three other visuals are hidden together only when all three are assigned, so one
            // missing reference leaves the rest as they were.
            if (XDebug.Verify(Portrait != null && CountSocket != null && Icon != null))
            {
                this.Icon.gameObject.SetActive(false);
                this.Portrait.gameObject.SetActive(false);
                this.CountSocket.gameObject.SetActive(false);
            }

            this.gameObject.SetActive(true);
            this.Icon2.gameObject.SetActive(true);
            this.Icon2.sprite = icon;
            this.Icon2.color = (gray ? Color.gray : Color.white);

            if (XDebug.Verify(this.Panel != null))
            {
                LayoutElement layout = this.GetComponent<LayoutElement>();
                if (XDebug.Verify(layout != null))
                {
                    // Uses the no-count width, the same width as portrait mode.
                    layout.minWidth = this.Panel.RewardWidthNoCount;
                }
            }

            return true;
        }

        /// <summary>
        /// Portrait mode. An invalid GUID or a missing Portrait returns false without deactivating
        /// the element, unlike the other two setup methods.
        /// </summary>
        public bool SetPortraitReward(BaseRewardSlug slug, int rewardIndex, GUID guid, bool gray)
        {
            if (!XDebug.Verify(Portrait != null && guid != GUID.Invalid))
            {
                return false;
            }

            // Slug and index are stored before the texture load. If the load then fails, the
            // element keeps this new reward, but its icons and Portrait are already hidden.
            this.slug = slug;
            this.rewardIndex = rewardIndex;

            if (XDebug.Verify(CountSocket != null && Icon != null && Icon2 != null))
            {
                this.CountSocket.gameObject.SetActive(false);
                this.Icon.gameObject.SetActive(false);
                this.Icon2.gameObject.SetActive(false);
            }

            // The texture is loaded synchronously at default quality from the GUID. A null result
            // hides Portrait and reports failure.
            Texture2D texture = CardUtil.LoadTexture(guid, ArtTextureQuality.Default);
            if (!XDebug.Verify(texture != null))
            {
                this.Portrait.gameObject.SetActive(false);
                return false;
            }

            this.gameObject.SetActive(true);
            this.Portrait.gameObject.SetActive(true);
            this.Portrait.texture = texture;
            // Gray tints the portrait by multiplying with the texture, the same way the icon modes
            // do.
            this.Portrait.color = (gray ? Color.gray : Color.white);

            if (XDebug.Verify(this.Panel != null))
            {
                LayoutElement layout = this.GetComponent<LayoutElement>();
                if (XDebug.Verify(layout != null))
                {
                    layout.minWidth = this.Panel.RewardWidthNoCount;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the reward from the stored slug and index, not from what the element displays.
        /// This means the tooltip follows the slug's current reward list. Every branch places the
        /// tooltip 150 units to the right of this element, converted into the tooltip parent's
        /// space, and passes a short string key alongside the prefab.
        /// </summary>
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            PlayerProfileDetailsPanel panel = this.Panel;
            if (!XDebug.Verify(panel != null && panel.TooltipParent != null))
            {
                return;
            }

            Rewards.Reward reward = this.getReward();
            if (!XDebug.Verify(reward != null))
            {
                return;
            }

            // The element must sit on a RectTransform so its on-screen point can be mapped through
            // the main camera.
            RectTransform myTransform = ((Transform)(this.transform)).GetComponent<RectTransform>();
            if (!XDebug.Verify(myTransform != null))
            {
                return;
            }

            switch (reward.type)
            {
                // Gold reads its amount from the integer field. For example, 500 becomes the
                // "reward_tooltip_coins" text formatted with 500.
                case Rewards.Type.Gold:
                    {
                        if (!XDebug.Verify(panel.prefabRewardCoinTooltip != null))
                        {
                            return;
                        }
                        int amount = reward.value.iValue;
                        // This same 150-unit horizontal offset is repeated in each case. Changing
                        // the spacing means editing every branch.
                        Vector2 offset = new Vector2(150.0f, 0.0f);
                        Vector2 pos = Geometry.TransformPoint(myTransform, Camera.main, offset, panel.TooltipParent);
                        TooltipManager<UITooltip>.ShowTooltip(
                            panel.TooltipParent.gameObject, pos, panel.prefabRewardCoinTooltip, "coin", tooltip => tooltip.SetValues(Localization.GetFormatted("reward_tooltip_coins", amount))
                        );
                    }
                    break;

                // Essence follows the Gold pattern, with its own prefab and localization key.
                case Rewards.Type.Essence:
                    {
                        if (!XDebug.Verify(panel.prefabRewardEssenceTooltip != null))
                        {
                            return;
                        }
                        int amount = reward.value.iValue;
                        Vector2 offset = new Vector2(150.0f, 0.0f);
                        Vector2 pos = Geometry.TransformPoint(myTransform, Camera.main, offset, panel.TooltipParent);
                        TooltipManager<UITooltip>.ShowTooltip(
                            panel.TooltipParent.gameObject, pos, panel.prefabRewardEssenceTooltip, "essence", tooltip => tooltip.SetValues(Localization.GetFormatted("reward_tooltip_essence", amount))
                        );
                    }
                    break;

                // The packed value holds the item GUID in its unsigned field and the quantity in
                // its integer field. A quantity of zero or less, or an item that is not a booster,
                // produces no tooltip.
                case Rewards.Type.Item:
                    {
                        GUID guid = new GUID(reward.value.ulValue);
                        int count = reward.value.iValue;

                        if (count <= 0)
                        {
                            break;
                        }
                        else if (Item.IsBooster(guid))
                        {
                            if (!XDebug.Verify(panel.prefabRewardPackTooltip != null))
                            {
                                return;
                            }
                            Vector2 offset = new Vector2(150.0f, 0.0f);
                            Vector2 pos = Geometry.TransformPoint(myTransform, Camera.main, offset, panel.TooltipParent);
                            TooltipManager<UITooltip>.ShowTooltip(
                                panel.TooltipParent.gameObject, pos, panel.prefabRewardPackTooltip, "pack",
                                tooltip => tooltip.SetValues(Localization.GetFormatted((count == 1) ? "reward_tooltip_pack" : "reward_tooltip_packs", count))
                            );
                        }
                    }
                    break;

                // The reward's GUID must name a card whose type is Path or Power. Any other card
                // type, or no card data at all, shows nothing.
                case Rewards.Type.PlayerModifier:
                    {
                        if (!XDebug.Verify(panel.prefabRewardRelicTooltip != null))
                        {
                            return;
                        }
                        GUID cardGuid = new GUID(reward.value.ulValue);
                        if (!XDebug.Verify(cardGuid != GUID.Invalid))
                        {
                            return;
                        }
                        CardData relicData = MTSingleton<CardDatabase>.Instance.GetCardData(cardGuid);
                        if (!XDebug.Verify(relicData != null && (relicData.type == CardType.Path || relicData.type == CardType.Power)))
                        {
                            return;
                        }
                        // The icon is loaded with the "_normal" suffix and is captured by the
                        // tooltip callback. If no sprite loads, no tooltip is shown.
                        Sprite icon = PathIcon.LoadIcon(cardGuid, "_normal");
                        if (!XDebug.Verify(icon != null))
                        {
                            return;
                        }
                        Vector2 offset = new Vector2(150.0f, 0.0f);
                        Vector2 pos = Geometry.TransformPoint(myTransform, Camera.main, offset, panel.TooltipParent);
                        TooltipManager<UITooltip>.ShowTooltip(
                            panel.TooltipParent.gameObject, pos, panel.prefabRewardRelicTooltip, "relic",
                            tooltip =>
                        {
                            // The callback's bool result reports whether the tooltip was filled.
                            // If the prefab's component is not a RewardTooltip, it returns false.
                            RewardTooltip rewardTooltip = tooltip as RewardTooltip;
                            if (!XDebug.Verify(rewardTooltip != null))
                            {
                                return false;
                            }
                            // The key picks Path or Power wording, and the card's name is
                            // localized before it is formatted in.
                            string key = (relicData.type == CardType.Path) ? "reward_tooltip_path" : "reward_tooltip_power";
                            string locName = Localization.Get(relicData.name);
                            return rewardTooltip.SetValues(icon, Localization.GetFormatted(key, locName));
                        }
                        );
                    }
                    break;

                case Rewards.Type.Portrait:
                    {
                        // Requires Portrait to be active, which only SetPortraitReward does. A
                        // portrait reward set up in an icon mode gets no tooltip here.
                        if (!XDebug.Verify(this.Portrait.gameObject.activeSelf && panel.prefabRewardPortraitTooltip != null))
                        {
                            return;
                        }
                        GUID guid = new GUID(reward.value.ulValue);
                        PlayerPortraitData portraitData = MTSingleton<WorldDatabase>.Instance.GetPlayerPortrait(guid);
                        if (!XDebug.Verify(portraitData != null && !string.IsNullOrEmpty((string)portraitData.Name)))
                        {
                            return;
                        }
                        Vector2 offset = new Vector2(150.0f, 0.0f);
                        Vector2 pos = Geometry.TransformPoint(myTransform, Camera.main, offset, panel.TooltipParent);
                        TooltipManager<UITooltip>.ShowTooltip(
                            panel.TooltipParent.gameObject, pos, panel.prefabRewardPortraitTooltip, "portrait", tooltip => 
                        {
                            RewardTooltipRaw rewardTooltip = tooltip as RewardTooltipRaw;
                            if (!XDebug.Verify(rewardTooltip != null))
                            {
                                return false;
                            }
                            // The tooltip reuses the texture already on Portrait instead of
                            // loading it again from the GUID.
                            return rewardTooltip.SetValues(this.Portrait.texture, Localization.GetFormatted("reward_tooltip_portrait", Localization.Get(portraitData.Name)));
                        }
                        );
                    }
                    break;

                // The cardback must have both a name and a file before the tooltip is shown.
                case Rewards.Type.Cardback:
                    {
                        if (!XDebug.Verify(panel.prefabRewardCardbackTooltip != null))
                        {
                            return;
                        }
                        GUID guid = new GUID(reward.value.ulValue);
                        CardbackData cardbackData = MTSingleton<WorldDatabase>.Instance.GetCardback(guid);
                        if (!XDebug.Verify(cardbackData != null && !string.IsNullOrEmpty((string)cardbackData.Name) && !string.IsNullOrEmpty((string)cardbackData.File)))
                        {
                            return;
                        }
                        Vector2 offset = new Vector2(150.0f, 0.0f);
                        Vector2 pos = Geometry.TransformPoint(myTransform, Camera.main, offset, panel.TooltipParent);
                        TooltipManager<UITooltip>.ShowTooltip(
                            panel.TooltipParent.gameObject, pos, panel.prefabRewardCardbackTooltip, "cardback", tooltip => 
                        {
                            RewardTooltipRaw rewardTooltip = tooltip as RewardTooltipRaw;
                            if (!XDebug.Verify(rewardTooltip != null))
                            {
                                return false;
                            }
                            // The texture is loaded inside the callback, so each time the tooltip
                            // is filled it loads the file again.
                            Texture2D tex = CardUtil.LoadTexture(cardbackData.File, ArtTextureQuality.Default);
                            // Background cardbacks use the material key. Every other cardback type
                            // uses the trim key.
                            string key = (cardbackData.Type == CardbackType.Background) ? "reward_tooltip_material" : "reward_tooltip_trim";
                            return rewardTooltip.SetValues(tex, Localization.GetFormatted(key, Localization.Get(cardbackData.Name)));
                        }
                        );
                    }
                    break;

                // Set and rarity come from unpacking the reward. The displayed count is the
                // integer field, which must lie between 0 and 4 inclusive.
                case Rewards.Type.ScheduledWildCard:
                    {
                        if (!XDebug.Verify(panel.prefabRewardWildTooltip != null))
                        {
                            return;
                        }
                        CardSet set;
                        CardRarity rarity;
                        int count = reward.value.iValue;
                        int unpackedCount;
                        if (!XDebug.Verify(Rewards.UnpackScheduledWildCard(reward, out set, out rarity, out unpackedCount) &&
                            count >= 0 && count <= 4))
                        {
                            return;
                        }
                        Vector2 offset = new Vector2(150.0f, 0.0f);
                        Vector2 pos = Geometry.TransformPoint(myTransform, Camera.main, offset, panel.TooltipParent);
                        TooltipManager<UITooltip>.ShowTooltip(
                            panel.TooltipParent.gameObject, pos, panel.prefabRewardWildTooltip, "wild", tooltip =>
                        {
                            RewardTooltip rewardTooltip = tooltip as RewardTooltip;
                            if (!XDebug.Verify(rewardTooltip != null))
                            {
                                return false;
                            }
                            // The icon is looked up by set and rarity with the Clear mana type.
                            Sprite icon = GlobalSingleton<GameDatabase>.Instance.GetWildCardIcon(set, rarity, ManaType.Clear);
                            string key = (count == 1) ? "reward_tooltip_wild" : "reward_tooltip_wilds";
                            // The rarity's numeric value builds the key. For example, a rarity
                            // cast to 2 gives "Rarity2".
                            string locRarity = Localization.Get("Rarity" + (int)rarity);
                            return rewardTooltip.SetValues(icon, Localization.GetFormatted(key, locRarity, count));
                        }
                        );
                    }
                    break;

                default:
                    {
                        // Reward types without a tooltip branch are only logged.
                        XDebug.Log(string.Format("OnPointerEnter: {0}", reward.type));
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides by tooltip parent, not by key, so whichever tooltip is shown there is removed.
        /// </summary>
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!XDebug.Verify(this.Panel != null && this.Panel.TooltipParent != null))
            {
                return;
            }

            TooltipManager<UITooltip>.HideTooltip(this.Panel.TooltipParent.gameObject);
        }

        /// <summary>
        /// Returns null, rather than throwing, when no slug is stored or the index is out of range.
        /// For example, with 3 rewards, only indexes 0 to 2 resolve.
        /// </summary>
        private Rewards.Reward getReward()
        {
            if (!XDebug.Verify(slug != null))
            {
                return null;
            }

            Rewards rewards = slug.LevelRewards;
            if (!XDebug.Verify(rewards != null && rewardIndex >= 0 && rewardIndex < rewards.Count))
            {
                return null;
            }

            return rewards[rewardIndex];
        }

        /// <summary>
        /// Owning slug, set by each setup method. Hover and exit reach the panel and the reward
        /// list through it.
        /// </summary>
        private BaseRewardSlug slug;
        /// <summary>
        /// Position of this element's reward in the slug's LevelRewards list. It is checked against
        /// the list's count each time the reward is resolved.
        /// </summary>
        private int rewardIndex;
    }
}
