/*
 * Builds and serves the game's loot tables, and opens booster packs with them. Init loads the
 * database from the LootTableDb JSON resource and registers it as the pending singleton instance.
 * PostProcess then adds generated tables to ByGuid: one per card set and rarity for booster picks,
 * one single-card table per eligible card, and relic entries in the random unowned relic table. It
 * then post-processes every table. The static OpenPack uses the singleton's tables to pick the
 * core booster table or its special variant, generate cards, and sometimes swap a card for its
 * wildcard. CardSetRarityToGuid and BoosterItemGuidToCardSetRarity encode and decode a set and
 * rarity inside the generated table GUIDs.
 */
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class LootTableDatabase : MTSingleton<LootTableDatabase>, ISingleton
    {
        [OmitFromChecksum] public const string Filename = "LootTableDb";

        /// <summary>
        /// Get returns null for any of these GUIDs that has no table in ByGuid. For
        /// CoreBoosterTable that makes OpenPack fail, and for RandomUnownedRelicTable it skips
        /// relic filling. PostProcess verifies only that CoreBoosterTable is not GUID.Invalid.
        /// </summary>
        public GUID CoreBoosterTable;
        public GUID CoreBoosterTableSpecial;
        public GUID RandomPortraitTable;
        public GUID RandomUnownedPortraitTable;
        public GUID RandomCardbackTable;
        public GUID RandomUnownedCardbackTable;
        public GUID RandomUnownedRelicTable;

        /// <summary>
        /// Holds every table keyed by its GUID, whether loaded or generated. Generated tables are
        /// added with Dictionary.Add, so a generated GUID that collides with one already present
        /// throws instead of overwriting.
        /// </summary>
        public readonly Dictionary<GUID, LootTable> ByGuid = new Dictionary<GUID, LootTable>();

        public List<GUID> DailyRewardsTable = new List<GUID>();

        //=============================================

        public ISingleton Init()
        {
            // Works on a freshly loaded object rather than on this instance. That object is
            // registered as pending before its PostProcess runs and is then returned, so the
            // generated tables live on it.
            LootTableDatabase ltdb = Json.FromJsonResouceFile<LootTableDatabase>(Filename, true, Json.OptionFlags.PerformVersioning);
            MTSingleton<LootTableDatabase>.setPendingInstance(ltdb);
            ltdb.PostProcess();
            return ltdb;
        }

        /// <summary>
        /// Hidden cards are out, the four listed playable types are in, and every other listed
        /// type, Wild included, is out. A CardType missing from both lists logs an error and is
        /// excluded until it is given a case here.
        /// </summary>
        private bool ShouldIncludeCardInSetAndRarityLootTables(CardData card)
        {
            if (card.Hide)
                return false;

            // guard against new card types being added without proper review
            switch (card.type)
            {
                //included
                case CardType.Creature:
                case CardType.Spell:
                case CardType.LaneEnchantment:
                case CardType.Artifact:
                    return true;

                //excluded
                case CardType.Wild:
                case CardType.Item:
                case CardType.Brand:
                case CardType.Path:
                case CardType.Power:
                case CardType.Player:
                    return false;

                default:
                    XDebug.LogError("Unhandled card type {0} in loot table generation.", card.type);
                    return false;
            }
        }

        /// <summary>
        /// Differs from ShouldIncludeCardInSetAndRarityLootTables only in accepting Wild. Wild
        /// cards therefore get single-card tables but never appear in the set and rarity booster
        /// tables.
        /// </summary>
        private bool IsValidIndividualCard(CardData card)
        {
            if (card.Hide)
                return false;

            // guard against new card types being added without proper review
            var type = card.type;
            switch (type)
            {
                //included
                case CardType.Creature:
                case CardType.Spell:
                case CardType.LaneEnchantment:
                case CardType.Artifact:
                case CardType.Wild:
                    return true;

                //excluded
                case CardType.Item:
                case CardType.Brand:
                case CardType.Path:
                case CardType.Power:
                case CardType.Player:
                    return false;

                default:
                    XDebug.LogError("Unhandled card type {0} in loot table generation.", type);
                    return false;
            }
        }

        void PostProcess()
        {
            XDebug.Verify(CoreBoosterTable != GUID.Invalid, "LootTableDb: Invalid GUID for CoreBoosterTable");

            // Build the set-specific rarity loot tables that pick a card proportional to its BoosterWeight.
            var set_rarity_booster_tables = new Dictionary<STuple<CardSet, CardRarity>, LootTable>();

            // Walks every card in CardDatabase once. A single card can feed both its set and
            // rarity table and its own single-card table.
            foreach (var card in MTSingleton<CardDatabase>.Instance.byguid.Values)
            {
                if (ShouldIncludeCardInSetAndRarityLootTables(card))
                {
                    var key = STuple.Create(card.set, card.rarity);
                    LootTable tbl;
                    // The first card seen for a given set and rarity creates that table. Epic gets
                    // a UniqueCardLootTable and every other rarity a StandardLootTable. The new
                    // table is registered in both the local map and ByGuid.
                    if (!set_rarity_booster_tables.TryGetValue(key, out tbl))
                    {
                        tbl = (card.rarity != CardRarity.Epic) ? (LootTable)new StandardLootTable() : new UniqueCardLootTable();

                        // Example: set 2 and rarity 3 give ((2 << 4) | 3) = 35, plus
                        // Item.CardSetRarityBase. BoosterItemGuidToCardSetRarity decodes this back
                        // to set 2 and rarity 3.
                        tbl.Guid = CardSetRarityToGuid(card.set, card.rarity);
                        tbl.Name = $"{card.set}{card.rarity}";
                        tbl.PickOneEntries = new List<LootTableEntry>();

                        set_rarity_booster_tables.Add(key, tbl);

                        ByGuid.Add(tbl.Guid, tbl);
                    }

                    var entry = new LootTableEntry();
                    entry.Guid = card.guid;
                    entry.QuantityMin = 1;
                    entry.QuantityMax = 1;
                    entry.Weight = card.BoosterWeight;
                    tbl.PickOneEntries.Add(entry);
                }

                // Build individual card  loot tables for all eligible cards
                if (IsValidIndividualCard(card))
                {
                    // These tables are keyed by SwapBytes of the card's guid value rather than by
                    // the card guid itself. The one card goes into PickAllEntries with a quantity
                    // of exactly one.
                    var tbl = new StandardLootTable
                              { Guid = new GUID(card.guid.value.SwapBytes())
                              , Name = $"CardSingle{card.name}"
                              , PickAllEntries = new List<LootTableEntry>()
                              };

                    var entry = new LootTableEntry();
                    entry.Guid = card.guid;
                    entry.QuantityMin = 1;
                    entry.QuantityMax = 1;
                    entry.Weight = card.BoosterWeight;
                    tbl.PickAllEntries.Add(entry);

                    ByGuid.Add(tbl.Guid, tbl);
                }
            }

            // Runs after all generated entries are in place, so each table is post-processed with
            // its full contents. The relic table is filled afterwards and therefore gets a second
            // PostProcess call once its entries are added.
            foreach (var tbl in ByGuid.Values)
                tbl.PostProcess();

            // Update the RandomUnownedRelicTable with all the user-unlockable relics
            var relicByGuidLookupTable = MTSingleton<CardDatabase>.Instance.Relics.ByCardGuid;
            // If RandomUnownedRelicTable has no table, Verify fails and no relics are added.
            // Otherwise every relic key in Relics.ByCardGuid that is not a default relic is
            // appended with a quantity of one.
            var tblRandomRelics = Get(RandomUnownedRelicTable);
            if (XDebug.Verify(tblRandomRelics != null))
            {
                foreach (var relicCardId in relicByGuidLookupTable.Keys)
                {
                    // Filter out relics that the user starts with
                    if (MTSingleton<CardDatabase>.Instance.Relics.IsDefaultRelic(relicCardId))
                        continue;                    
                    
                    var entry = new LootTableEntry();
                    entry.Guid = relicCardId;
                    entry.QuantityMin = 1;
                    entry.QuantityMax = 1;
                    entry.Weight = 1; // All relics should have an equal chance of showing up
                    tblRandomRelics.PickOneEntries.Add(entry);
                }

                tblRandomRelics.PostProcess();
            }
        }

        private static GUID CardSetRarityToGuid(CardSet set, CardRarity rarity)
        {
            // The set goes into the bits above the low four and the rarity into the low four,
            // before the base is added. A rarity value above 15 would overlap the set bits and not
            // decode back.
            return new GUID((((ulong)set << 4) | ((ulong)rarity)) + (ulong)Item.CardSetRarityBase);
        }

        /// <summary>
        /// Reverses CardSetRarityToGuid. Outside [base, base + 1000) it returns false with the
        /// outputs left at Core and Common. For an enum value that is not defined, it returns false
        /// with the decoded values already written.
        /// </summary>
        public static bool BoosterItemGuidToCardSetRarity(GUID guid, out CardSet set, out CardRarity rarity)
        {
            set = CardSet.Core;
            rarity = CardRarity.Common;

            if (!XDebug.Verify(guid.value >= Item.CardSetRarityBase.value))
                return false;
            if (!XDebug.Verify(guid.value < (Item.CardSetRarityBase.value + 1000ul)))
                return false;

            // offset into the range of "custom" booster opening loot tables where GUIDs were generated based on
            // the shifted card set id and the card rarity id.
            var val = guid.value - Item.CardSetRarityBase.value;

            // Example: an offset of 35 decodes to set 2 via (35 >> 4) & 0xFF and to rarity 3 via
            // 35 & 0xF.
            set = (CardSet)((val >> 4) & 0xFF);
            rarity = (CardRarity)(val & 0xF);

            if (!XDebug.Verify(System.Enum.IsDefined(typeof(CardSet), set)))
                return false;
            if (!XDebug.Verify(System.Enum.IsDefined(typeof(CardRarity), rarity)))
                return false;

            return true;
        }

        //=============================================

        public LootTable Get(GUID guid)
        {
            // Returns null when ByGuid holds no table under this GUID. Callers in this class check
            // for that null.
            LootTable lootTable;
            ByGuid.TryGetValue(guid, out lootTable);
            return lootTable;
        }

        /// <summary>
        /// Open a booster pack using the corresponding loot table and return a guid list of the items generated.
        /// </summary>
        /// <param name="rng">This is optional.  If not supplied, a Rng seeded based on the item database id.</param>
        public static List<GUID> OpenPack(IServerSettings serverSettings, IPlayerData playerData, DBID itemDbid, GUID itemGuid, out string lootTableName, int karma = 0, IRng rng = null)
        {
            // If we weren't given a Rng, just seed one off of the itemDbid, which should be unique and can be
            // re-generated each time in case a caller wants to reverse-engineer the loot
            // in some way.
            if (rng == null)
                rng = new Rng((uint)itemDbid.value);

            // Only Item.CoreBoosterPack maps to a table here. Any other item GUID leaves lootTable
            // null, so the call logs, sets lootTableName to "none" and returns null. The rng is
            // drawn in a fixed order: the special check, then table generation, then the per-card
            // wildcard checks. So a given seed with the same data and settings yields the same
            // draws.
            LootTable lootTable = null;

            var ret = new List<GUID>();

            if (itemGuid == Item.CoreBoosterPack)
            {
                // The special table replaces the core one only when CoreBoosterTableSpecial is
                // set, serverSettings is present with SpecialBoosterChance of at least 100, and
                // GenerateInt(SpecialBoosterChance) returns zero. Without server settings no rng
                // value is drawn for this check. If the special GUID has no table, the core table
                // stays.
                lootTable = MTSingleton<LootTableDatabase>.Instance.Get(MTSingleton<LootTableDatabase>.Instance.CoreBoosterTable);

                // check for specials
                if (MTSingleton<LootTableDatabase>.Instance.CoreBoosterTableSpecial != GUID.Invalid &&
                    serverSettings != null && serverSettings.SpecialBoosterChance >= 100 &&
                    rng.GenerateInt(serverSettings.SpecialBoosterChance) == 0)
                {
                    XDebug.Log(
                        $"Opened a special pack! AccountId={playerData.AccountId}; Name={playerData.Name};"
                    );

                    var specialBoosterLootTable = MTSingleton<LootTableDatabase>.Instance.Get(MTSingleton<LootTableDatabase>.Instance.CoreBoosterTableSpecial);
                    if (specialBoosterLootTable != null)
                        lootTable = specialBoosterLootTable;
                }
            }

            if (!XDebug.Verify(lootTable != null))
            {
                XDebug.LogError("Failed to get loot table for item Dbid:{0:x}", itemDbid);
                lootTableName = "none";
                return null;
            }

            // Set before generation, so the later failure returns still report which table was
            // used.
            lootTableName = lootTable.Name;

            var generatedItems = new List<Item>();

            // Indexed by the integer value of a card's rarity. Null server settings disable
            // wildcard swaps. The HashSet handed to GenerateItems starts empty on every call.
            var overrideBoosterRarityOdds = serverSettings != null ? serverSettings.WildCardBoosterChance : null;
            if (!XDebug.Verify(lootTable.GenerateItems(generatedItems, serverSettings, playerData, rng, new HashSet<GUID>()) ==
                LootTableResult.Success))
            {
                return null;
            }

            // An unknown card or a quantity other than exactly one aborts the whole pack with
            // null, and any cards already collected are discarded.
            foreach (var item in generatedItems)
            {
                var cdata = MTSingleton<CardDatabase>.Instance.GetCardData(item.ItemTypeGuid);
                if (!XDebug.Verify(cdata != null))
                {
                    XDebug.LogWarning("Opening pack Dbid:{0:x} generated unknown card guid:{1:x}", itemDbid, item.ItemTypeGuid);
                    return null;
                }
                if (!XDebug.Verify(item.Quantity == 1))
                {
                    XDebug.LogError("Opening pack Dbid:{0:x} generated unknown card guid:{1:x} with invalid quantity:{2}",
                        itemDbid, item.ItemTypeGuid, item.Quantity);
                    return null;
                }

                // A value below 40 leaves the card untouched. Example: a value of 50 draws
                // GenerateInt(50) and swaps only when the draw is zero. The wildcard matches the
                // card's set, rarity and burn. The original card stays if GetWildCard returns
                // GUID.Invalid or the wildcard has no card data.
                if (overrideBoosterRarityOdds != null && overrideBoosterRarityOdds[(int)cdata.rarity] >= 40)
                {
                    var divisor = overrideBoosterRarityOdds[(int) cdata.rarity];
                    var result = rng.GenerateInt(divisor);
                    if (result == 0)
                    {
                        var wildcardGuid = MTSingleton<CardDatabase>.Instance.GetWildCard(cdata.set, cdata.rarity, cdata.burn);
                        if (wildcardGuid != GUID.Invalid)
                        {
                            var wildcardCardData = MTSingleton<CardDatabase>.Instance.GetCardData(wildcardGuid);
                            if (XDebug.Verify(wildcardCardData != null))
                            {
                                item.ItemTypeGuid = wildcardGuid;
                                cdata = wildcardCardData;
                            }
                        }
                    }
                }

                ret.Add(item.ItemTypeGuid);
            }

            return ret;
        }
    }
}
