/*
 * Runs a card draft, builds a deck from what was drafted, and holds a few small game-core types.
 * SDraft keeps the draft state: the offered card ids, a bitmask of picks made, the collection, and
 * relics. It adds each picked card to the relics or the collection, keeps a per-color count, and
 * then builds a deck from the best colors. SDraftParameters is loaded from JSON, cached per
 * resource path, range-checked after deserialization, and sorted into weighted card pools that
 * draw color-filtered option sets. The rest are a per-type aggregation table, a networked emote
 * event, and a fallback entity that returns neutral values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Draft state for one player. Options, picks and round are serialized, while parameters,
    /// relics, collection and per-color counts are rebuilt through Init after deserialization.
    /// </summary>
    [Serializable]
    public class SDraft
    {
        [NonSerialized] private SDraftParameters parameters;
        [NonSerialized] private Action onPickAction;

        /// <summary>
        /// Kept out of transmission. Init only replaces it when a non-null Rng is passed, so a
        /// value already held survives a re-Init with null.
        /// </summary>
        [DoNotTransmit] public Rng rng;
        [DoNotTransmit] private HashSet<ManaType> availableColors;

        /// <summary>
        /// Card ids offered in the current pick. The first entry decides whether the pick is a path
        /// pick (see ConcurrentPicks).
        /// </summary>
        public List<GUID> CurrentOptions;
        /// <summary>
        /// Bitmask of chosen option slots; PickedCount counts its set bits.
        /// </summary>
        public uint CurrentPicks;
        public int Round;

        [NonSerialized] private HashSet<GUID> relics;
        [NonSerialized] private CardList collection;
        /// <summary>
        /// Per-burn-color card count in the collection, sized 7 and indexed by (int)burn. It is
        /// used to find the least-drafted colors when culling options.
        /// </summary>
        [NonSerialized] private int[] cardCountByManaType;

        /// <summary>
        /// Index into parameters.CullParameters, moved forward by AdvanceColorCullIndex.
        /// </summary>
        [NonSerialized] int ColorCullIndex;

        public int TargetRounds
        {
            get { return parameters.TargetRounds; }
        }

        public int MinDeckSize
        {
            get { return parameters.MinDeckSize; }
        }

        public HashSet<GUID> Relics
        {
            get { return relics; }
        }

        public CardList Collection
        {
            get { return collection; }
        }

        public bool Done
        {
            // Needs both a collection and a round at or past TargetRounds, so an uninitialized
            // draft never reports done.
            get { return collection != null && Round >= TargetRounds; }
        }

        public Action OnPickAction
        {
            set { onPickAction = value; }
        }

        /// <summary>
        /// Leaves every field unset; Init must run before any member that reads parameters or
        /// collection.
        /// </summary>
        private SDraft() //  Default constructor required for serialization. Use Init to initialize after deserialization.
        {
        }

        public SDraft( Rng rng,
            SDraftParameters parameters,
            HashSet<GUID> relics,
            CardList collection,
            HashSet<ManaType> availableColors,
            int round = 0 )
        {
            // Round is set before Init because Init does not touch it; the default of 0 starts a
            // fresh draft.
            Round = round;

            Init( rng, parameters, relics, collection, availableColors );
        }

        /// <summary>
        /// Rebinds the non-serialized state and recounts cards per burn color from the collection.
        /// </summary>
        public void Init( Rng rng,
            SDraftParameters parameters,
            HashSet<GUID> relics,
            CardList collection,
            HashSet<ManaType> availableColors )
        {
            this.parameters = parameters;
            this.relics = relics;
            this.collection = collection;
            this.availableColors = availableColors;

            if ( rng != null )
            {
                this.rng = rng;
            }


            // Rebuilt on every Init, so counts from earlier calls never add up.
            cardCountByManaType = new int[7];

            if ( collection != null )
            {
                // Adds one per collection entry, not per copy; AddCard later adds one per pick.
                foreach ( KeyValuePair<GUID, CardList.CardInfo> kvp in collection )
                {
                    CardData cardData = CardDatabase.Instance.GetCardData( kvp.Value.CardGuid, "DraftInit" );

                    if ( XDebug.Verify( cardData != null ) )
                    {
                        // Entries whose card data cannot be found are skipped after the Verify
                        // check.
                        cardCountByManaType[(int)cardData.burn]++;
                    }
                }
            }
        }

        /// <summary>
        /// Before the last round, picking is always allowed. In the last round it is allowed only
        /// until the slot mask holds ConcurrentPicks picks. With TargetRounds 27, rounds 0 to 25
        /// return true, and round 26 returns true only while PickedCount is below ConcurrentPicks.
        /// </summary>
        public bool CanPick
        {
            get
            {
                // Finish the round before picking a path
                if ( Round < TargetRounds - 1 )
                {
                    return true;
                }

                // Not done picking cards this round
                if ( PickedCount < ConcurrentPicks )
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns 1 when the first current option is a path card, otherwise the configured
        /// ConcurrentPicks. It returns 0 when there are no options or the first card is unknown,
        /// and CanPick then depends on the round alone.
        /// </summary>
        public int ConcurrentPicks
        {
            get
            {
                if ( !XDebug.Verify( CurrentOptions != null && CurrentOptions.Count > 0 ) )
                {
                    return 0;
                }

                CardData cardData = CardDatabase.Instance.GetCardData( CurrentOptions[0] );

                if ( !XDebug.Verify( cardData != null ) )
                {
                    return 0;
                }

                return cardData.UsePathCard ? 1 : parameters.ConcurrentPicks;
            }
        }

        /// <summary>
        /// Moves ColorCullIndex forward past every cull entry whose Round is already below the
        /// current Round, stopping at the first entry that does not apply yet. With entry rounds 0,
        /// 5 and 10 and Round 7, starting from index 0, it stops at index 1.
        /// </summary>
        private void AdvanceColorCullIndex()
        {
            while ( parameters.CullParameters != null && parameters.CullParameters.IsValidIdx( ColorCullIndex + 1 ) && parameters.CullParameters[ColorCullIndex + 1].Round < Round )
            {
                ColorCullIndex++;
            }
        }

        /// <summary>
        /// Adds the picked card, then fires the pick callback. Nothing changes when the collection
        /// or relics are unbound or the response carries GUID.Invalid.
        /// </summary>
        public void HandlePickResponse( DraftResponse response )
        {
            if ( !XDebug.Verify( Collection != null && Relics != null ) )
            {
                return;
            }

            if ( !XDebug.Verify( response.PickedCard != GUID.Invalid ) )
            {
                return;
            }

            AddCard( response.PickedCard );

            onPickAction?.Invoke();
        }

        /// <summary>
        /// Path cards become relics and never enter the collection or the color counts. Every other
        /// card adds one copy and bumps its burn-color count.
        /// </summary>
        private void AddCard( GUID pickedGuid )
        {
            CardData cardData = CardDatabase.Instance.GetCardData( pickedGuid );

            if ( !XDebug.Verify( cardData != null ) )
            {
                return;
            }

            if ( cardData.UsePathCard )
            {
                relics.Add( pickedGuid );
            }
            else
            {
                collection.AddCard( pickedGuid, 1, 0 );

                // The index check guards the fixed 7-slot array against a burn value outside its
                // range.
                if ( XDebug.Verify( cardCountByManaType.IsValidIdx( (int)cardData.burn ) ) )
                {
                    cardCountByManaType[(int)cardData.burn]++;
                }
            }
        }

        public int PickedCount
        {
            get
            {
                // Count bits in uint
                var c = 0;

                // Each i &= i - 1 clears the lowest set bit, so the loop runs once per set bit.
                // For 0b1011 it goes 1011, 1010, 1000, 0 and returns 3.
                for ( var i = CurrentPicks; i != 0; i &= i - 1 )
                {
                    c += 1;
                }

                return c;
            }
        }

        /// <summary>
        /// Builds a deck from the collection. It ranks colors by card count, keeps the fewest top
        /// colors that reach MinDeckSize, and fills the deck round-robin with the best-ranked card
        /// of each kept color. Cards outside those colors are used only as filler. Returns null
        /// when the collection holds fewer cards than MinDeckSize.
        /// </summary>
        public Deck ConstructDeck()
        {
            if ( !XDebug.Verify( collection != null
                                 && collection.Count >= parameters.MinDeckSize ) )
            {
                return null;
            }

            var deck = new Deck();
            deck.Name = Localization.Get( "DraftDeck" );
            deck.Dbid = DBID.Generate( DBID.Class.Deck );

            deck.PlayerModifiers = new List<GUID>();

            // Each drafted relic is attached to the deck as a player modifier.
            if ( XDebug.Verify( relics != null ) )
            {
                foreach ( GUID guid in relics )
                {
                    deck.SetPlayerModifier( guid );
                }
            }

            var aCards = new List<CardData>( collection.Cards.Count );

            // Expands the collection to one CardData per copy, so counts below are per copy.
            foreach ( KeyValuePair<GUID, CardList.CardInfo> kvp in collection )
            {
                for ( var i = 0; i < kvp.Value.Count; ++i )
                {
                    aCards.Add( CardDatabase.Instance.GetCardData( kvp.Key ) );
                }
            }

            var countByManaColor = new uint[7];

            foreach ( CardData cardData in aCards )
            {
                countByManaColor[(int)cardData.burn]++;
            }

            var sortByCount = new ManaType[7];

            for ( var i = 0; i < 7; i++ )
            {
                sortByCount[i] = (ManaType)i;
            }

            // Sorts color ids by descending count. The uint difference cast to int gives a
            // negative value when b has fewer cards, putting larger counts first. For counts 3 and
            // 8 as a and b, 8-3 = 5 > 0, so b sorts before a.
            Array.Sort( sortByCount, ( a, b ) => (int)( countByManaColor[(int)b] - countByManaColor[(int)a] ) );

            var numColors = 0;

            // Starts at one color and grows until the top colors together hold MinDeckSize cards,
            // capped at 6. With sorted counts 20, 15 and 8 and MinDeckSize 40, the sums are 20, 35
            // and 43, so numColors ends at 3.
            numColors = 1;

            for ( ; numColors < 6; numColors++ )
            {
                var numPossibleCards = 0u;

                for ( var colorIndex = 0; colorIndex < numColors; ++colorIndex )
                {
                    numPossibleCards += countByManaColor[(int)sortByCount[colorIndex]];
                }

                if ( numPossibleCards >= parameters.MinDeckSize )
                {
                    break;
                }
            }

            XDebug.Log( string.Format( "Draft deck colors:{0}", numColors ) );

            // Bitmask with one bit per kept color, bit position = mana type value.
            uint availableColors = 0;

            for ( var i = 0; i < numColors; i++ )
            {
                availableColors |= 1u << (int)sortByCount[i];
            }

            // Slots 0 to 6 hold playable cards grouped by burn color. Slot 7 collects cards whose
            // burn color or any colored cost falls outside the kept colors.
            var cardGroupsByManaColor = new List<CardData>[8];

            foreach ( CardData cardData in aCards )
            {
                bool isInValidManaColor = false;

                if ( ( availableColors & ( 1 << (int)cardData.burn ) ) != 0 )
                {
                    isInValidManaColor = true;

                    // A card in a kept color is still moved to slot 7 when any mana type below
                    // Clear has a cost greater than 0 in a color that was not kept.
                    if ( cardData.cost != null )
                    {
                        for ( var manaIndex = 0; manaIndex < (int)ManaType.Clear; ++manaIndex )
                        {
                            if ( cardData.GetCost( manaIndex ) > 0 && ( availableColors & ( 1 << manaIndex ) ) == 0 )
                            {
                                isInValidManaColor = false;
                                break;
                            }
                        }
                    }
                }

                if ( !isInValidManaColor )
                {
                    XList.GetAndCreateIfNull( ref cardGroupsByManaColor[7] ).Add( cardData );
                }
                else
                {
                    XList.GetAndCreateIfNull( ref cardGroupsByManaColor[(int)cardData.burn] ).Add( cardData );
                }
            }

            for ( var manaCol = 0; manaCol <= 7; manaCol++ )
            {
                if ( cardGroupsByManaColor[manaCol] == null )
                {
                    continue;
                }

                // Ascending order by rarity, then draft rating (values within 0.1 count as equal),
                // then weight in the most common colors, then converted mana cost, then guid.
                // Cards are taken from the end, so the highest-ranked card goes first. The guid
                // tie-break makes the order fully deterministic.
                cardGroupsByManaColor[manaCol].Sort( ( a, b ) =>
                {
                    if ( a.rarity != b.rarity )
                    {
                        return a.rarity - b.rarity;
                    }

                    if ( !a.DraftRating.Approximately( b.DraftRating, 0.1f ) )
                    {
                        return a.DraftRating < b.DraftRating ? -1 : 1;
                    }

                    // For each color, most common first, weight = 1 if it is the card's burn color
                    // plus its cost in that color. The first color where the cards differ decides.
                    for ( var i = 0; i < sortByCount.Length; ++i )
                    {
                        var aValue = ( a.burn == sortByCount[i] ? 1 : 0 ) + a.GetCost( sortByCount[i] );
                        var bValue = ( b.burn == sortByCount[i] ? 1 : 0 ) + b.GetCost( sortByCount[i] );

                        if ( aValue != bValue )
                        {
                            return aValue - bValue;
                        }
                    }

                    var aMana = a.ConvertedManaCost;
                    var bMana = b.ConvertedManaCost;

                    if ( aMana != bMana )
                    {
                        return aMana - bMana;
                    }

                    return a.guid.CompareTo( b.guid );
                } );
            }

            // Each pass takes one card from each kept color that still has cards. Only when every
            // kept color group is empty does a pass take one card from slot 7. If slot 7 is also
            // empty, the loop stops and the deck can come back short.
            while ( deck.Count < parameters.MinDeckSize )
            {
                var foundOneOfEachColor = false;

                // The deck-size check inside the loop stops a pass midway once MinDeckSize is
                // reached.
                for ( var manaCol = 0; manaCol < numColors && deck.Count < parameters.MinDeckSize; ++manaCol )
                {
                    List<CardData> cardGroup = cardGroupsByManaColor[(int)sortByCount[manaCol]];

                    if ( cardGroup == null || cardGroup.Count <= 0 )
                    {
                        continue;
                    }

                    CardData removed = cardGroup[cardGroup.Count - 1];
                    deck.AddCard( removed.guid, 1, true );
                    cardGroup.RemoveAt( cardGroup.Count - 1 );
                    foundOneOfEachColor = true;
                }

                if ( foundOneOfEachColor )
                {
                    continue;
                }

                List<CardData> junkGroup = cardGroupsByManaColor[7];

                if ( !XDebug.Verify( junkGroup != null && junkGroup.Count > 0, "Error building draft deck" ) )
                {
                    break;
                }

                CardData junkRemoved = junkGroup[junkGroup.Count - 1];
                deck.AddCard( junkRemoved.guid, 1, true );
                junkGroup.RemoveAt( junkGroup.Count - 1 );
            }

            return deck;
        }
    }

    /// <summary>
    /// Result of a draft request. PickedCard starts as GUID.Invalid, which HandlePickResponse
    /// treats as no pick.
    /// </summary>
    public class DraftResponse
    {
        public int TargetRounds;
        public int ConcurrentPicks;
        public int Round;
        public CardList Selections;
        public List<GUID> CurrentOptions;
        public uint CurrentPicks;
        public GUID PickedCard = GUID.Invalid;

        public string Error;

        public bool PickRoundDone;
        public bool DraftDone;
    }

    /// <summary>
    /// Color culling for option slots, applying from Round onward; one slot entry per option
    /// position.
    /// </summary>
    public class SDraftColorCullParameters
    {
        public int Round;
        public List<SDraftColorCullSlotParameters> SlotParameters;
    }

    /// <summary>
    /// AvailableColors limits which burn colors a slot may draw from. CullColorCount is how many of
    /// the least-drafted remaining colors are also removed.
    /// </summary>
    public class SDraftColorCullSlotParameters
    {
        public int CullColorCount;
        public List<ManaType> AvailableColors;
    }

    /// <summary>
    /// Draft settings loaded from a JSON resource. Defaults apply to fields the file leaves out,
    /// and out-of-range counts are reset after deserialization.
    /// </summary>
    public class SDraftParameters : IJsonSerializeReceiver
    {
        public uint Seed;
        public HashSet<CardSet> CardSets = new HashSet<CardSet>();
        public int ConcurrentOptions = 5;
        public int ConcurrentPicks = 2;
        public int ConcurrentRelicOptions = 3;
        public int ConcurrentRelicPicks = 1;
        public int TargetRounds = 27;
        public List<int> BonusRoundPicks = new List<int>();

        public int MinDeckSize = 40;

        public List<DraftPool> CardPools = new List<DraftPool>();
        public List<SDraftColorCullParameters> CullParameters;

        private SDraftParameters() // Default constructor required for serialization
        {
        }

        /// <summary>
        /// Cache of loaded parameters keyed by resource path, shared by all callers.
        /// </summary>
        public static Dictionary<string, SDraftParameters> Singleton = new Dictionary<string, SDraftParameters>();

        /// <summary>
        /// Loads and caches under a lock, so concurrent callers for one path get one instance. A
        /// failed load is not cached and returns null, so a later call tries again.
        /// </summary>
        public static SDraftParameters GetOrLoadFromResource( string path )
        {
            lock ( Singleton )
            {
                if ( !Singleton.TryGetValue( path, out SDraftParameters inst ) )
                {
                    inst = Json.FromJsonResouceFile<SDraftParameters>( path, true, Json.OptionFlags.PerformVersioning );

                    if ( XDebug.Verify( inst != null ) )
                    {
                        Singleton.Add( path, inst );
                    }
                }

                return inst;
            }
        }

        /// <summary>
        /// Weighted pools per draft pool kind, built by buildPools from the card database after
        /// deserialization.
        /// </summary>
        private Dictionary<DraftPool, CardPool> cardPools = new Dictionary<DraftPool, CardPool>();

        /// <summary>
        /// One weighted picker per mana type. Path/power pools skip color selection and always draw
        /// from the Clear picker.
        /// </summary>
        private class CardPool
        {
            public bool IsPathOrPower;

            public CardPool( bool isPathOrPower )
            {
                IsPathOrPower = isPathOrPower;

                // Covers Blue through Clear inclusive. Add rejects, through Verify, any card whose
                // burn color has no picker.
                for ( ManaType mt = ManaType.Blue; mt <= ManaType.Clear; mt++ )
                {
                    manaTypeToPicker[mt] = new Picker<CardData>( GetDraftWeight );
                }
            }

            private readonly Dictionary<ManaType, Picker<CardData>> manaTypeToPicker = new Dictionary<ManaType, Picker<CardData>>();

            public void Add( CardData card )
            {
                if ( XDebug.Verify( manaTypeToPicker.TryGetValue( card.burn, out Picker<CardData> pick ) ) )
                {
                    pick.Add( card );
                }
            }

            /// <summary>
            /// Draw weight is the card's DraftWeight; buildPools only adds rarity-pool cards with
            /// DraftWeight above 0.
            /// </summary>
            private static int GetDraftWeight( CardData cardData )
            {
                return cardData.DraftWeight;
            }

            private const int MaxAttempts = 100;

            /// <summary>
            /// Draws count cards, one per slot. Each slot's allowed colors come from its cull slot
            /// parameters. The least-drafted colors are removed, a color is chosen uniformly, and a
            /// card is drawn by weight. Cards at their collection limit and cards already in this
            /// option set are retried up to MaxAttempts, then accepted anyway. Returns null if a
            /// slot has no color left.
            /// </summary>
            public List<CardData> GenerateOptions( IRng rng, int count, CardList collection, int[] cardCountByManaType, SDraftColorCullParameters cullParameters )
            {
                List<CardData> cardDatas = new List<CardData>();

                int[] columnMasks = new int[count];

                for ( int attempt = 0; attempt < count; ++attempt )
                {
                    // -1 sets every bit, so a slot without cull parameters allows every color.
                    columnMasks[attempt] = -1;

                    if ( cullParameters != null &&
                         cullParameters.SlotParameters != null &&
                         cullParameters.SlotParameters.IsValidIdx( attempt ) )
                    {
                        SDraftColorCullSlotParameters slotParameters = cullParameters.SlotParameters[attempt];

                        if ( slotParameters != null && slotParameters.AvailableColors != null && slotParameters.AvailableColors.Count > 0 )
                        {
                            columnMasks[attempt] = 0;

                            foreach ( ManaType availableColor in slotParameters.AvailableColors )
                            {
                                columnMasks[attempt] |= 1 << (int)availableColor;
                            }
                        }
                    }
                }

                // Generate cards
                for ( var i = 0; i < count; ++i )
                {
                    var removedColumns = 0;
                    var attempts = 0;

                    while ( true )
                    {
                        CardData pick;

                        ManaType col = ManaType.Clear;

                        if ( !IsPathOrPower )
                        {
                            // Removed colors are filtered out; so are all colors outside the
                            // slot's mask (~mask). With mask -1 only removedColumns stays.
                            int columnsToFilterOut = removedColumns | ~columnMasks[i];

                            if ( cullParameters != null && cullParameters.SlotParameters != null && cullParameters.SlotParameters.IsValidIdx( i ) )
                            {
                                SDraftColorCullSlotParameters slotParameters = cullParameters.SlotParameters[i];

                                if ( slotParameters != null )
                                {
                                    var cullMins = new Picker<ManaType>();
                                    
                                    // Each iteration removes one color with the lowest collection
                                    // count. Ties are built into cullMins once and used up one at
                                    // a time before a new minimum is computed. For remaining
                                    // counts 3, 1 and 1 and CullColorCount 2, both colors with 1
                                    // are removed; a third iteration would recompute and remove
                                    // the color with 3.
                                    for ( var j = 0; j < slotParameters.CullColorCount; ++j )
                                    {
                                        if ( cullMins.Count == 0 )
                                        {
                                            var cullAmount = int.MaxValue;

                                            for ( var k = 0; k < cardCountByManaType.Length; k++ )
                                            {
                                                if ( ( columnsToFilterOut & ( 1 << k ) ) != 0 )
                                                {
                                                    continue;
                                                }

                                                // A strictly lower count resets the tie list; the
                                                // equal check after it then adds this color as the
                                                // first entry.
                                                if ( cullAmount > cardCountByManaType[k] )
                                                {
                                                    cullAmount = cardCountByManaType[k];
                                                    cullMins.Clear();
                                                }

                                                if ( cullAmount == cardCountByManaType[k] )
                                                {
                                                    cullMins.Add( (ManaType)k );
                                                }
                                            }
                                        }

                                        if ( cullMins.Count <= 0 )
                                        {
                                            break;
                                        }

                                        ManaType cullRemoved = cullMins.PickAndRemove( rng );
                                        
                                        columnsToFilterOut |= 1 << (int)cullRemoved;
                                    }
                                }
                            }

                            var availableColors = new Picker<ManaType>();

                            // Only colored types from Blue up to, not including, Colorless can be
                            // chosen; the cull loop above looks at all 7 counts.
                            for ( ManaType j = ManaType.Blue; j < ManaType.Colorless /*Exclude Colorless and Clear*/; j++ )
                            {
                                if ( ( columnsToFilterOut & ( 1 << (int)j ) ) == 0 )
                                {
                                    availableColors.Add( j );
                                }
                            }

                            if ( availableColors.Count == 0 )
                            {
                                return null;
                            }

                            col = availableColors.Pick( rng );
                        }

                        if ( !XDebug.Verify( manaTypeToPicker.TryGetValue( col, out Picker<CardData> typedPicker ) ) )
                        {
                            return null;
                        }

                        // An empty color picker marks that color removed for this slot and counts
                        // as an attempt, so the next pass chooses among the remaining colors.
                        if ( typedPicker.Count == 0 )
                        {
                            removedColumns |= 1 << (int)col;
                            attempts++;
                            continue;
                        }

                        pick = typedPicker.Pick( rng );

                        if ( !XDebug.Verify( pick != null ) )
                        {
                            return null;
                        }

                        uint cardCount = collection.GetCardCount( pick.guid );

                        if ( cardCount > 0 )
                        {
                            // Card types below CardType.Count are capped by rarity; other types
                            // allow one copy.
                            uint cardInCollectionLimit = (uint)( pick.type < CardType.Count ? GameDatabase.GetMaxCountInDeckByRarity( pick.rarity ) : 1 );

                            // Once attempts pass MaxAttempts, an owned card at its limit is
                            // accepted instead of retried.
                            if ( cardCount >= cardInCollectionLimit && attempts <= MaxAttempts )
                            {
                                attempts++;
                                continue;
                            }
                        }

                        // Rejects a card already drawn for an earlier slot of this set, unless
                        // attempts are used up.
                        if ( attempts > MaxAttempts || cardDatas.FindIndex( item => item == pick ) < 0 )
                        {
                            cardDatas.Add( pick );
                            break;
                        }

                        attempts++;
                    }
                }

                return cardDatas;
            }
        }

        /// <summary>
        /// Rebuilds all seven pools from the card database. Normal cards go by rarity, with Rare
        /// and Epic sharing one pool. Path and power cards that are not hidden and not default
        /// relics go into both their normal and mob pools, whatever CardSets holds.
        /// </summary>
        private void buildPools()
        {
            if ( !XDebug.Verify( CardDatabase.Instance != null ) )
            {
                return;
            }

            cardPools = new Dictionary<DraftPool, CardPool>();

            cardPools.Add( DraftPool.Common, new CardPool( false ) );
            cardPools.Add( DraftPool.Uncommon, new CardPool( false ) );
            cardPools.Add( DraftPool.Rare, new CardPool( false ) );
            cardPools.Add( DraftPool.Path, new CardPool( true ) );
            cardPools.Add( DraftPool.Power, new CardPool( true ) );
            cardPools.Add( DraftPool.MobPath, new CardPool( true ) );
            cardPools.Add( DraftPool.MobPower, new CardPool( true ) );

            foreach ( CardData cardData in CardDatabase.Instance.byguid.Values )
            {
                // Only cards in the configured sets, with positive weight, not hidden and of a
                // normal type are drafted by rarity; rarities not listed in the switch are
                // dropped.
                if ( CardSets.Contains( cardData.set ) && cardData.DraftWeight > 0 && !cardData.Hide && cardData.type < CardType.Count )
                {
                    switch ( cardData.rarity )
                    {
                        case CardRarity.Rare:
                        case CardRarity.Epic:
                            cardPools[DraftPool.Rare].Add( cardData );
                            break;
                        case CardRarity.Uncommon:
                            cardPools[DraftPool.Uncommon].Add( cardData );
                            break;
                        case CardRarity.Common:
                            cardPools[DraftPool.Common].Add( cardData );
                            break;
                    }
                }
                else if ( cardData.type == CardType.Path )
                {
                    if ( cardData.Hide || CardDatabase.Instance.Relics.IsDefaultRelic( cardData.guid ) )
                    {
                        continue;
                    }

                    cardPools[DraftPool.Path].Add( cardData );
                    cardPools[DraftPool.MobPath].Add( cardData );
                }
                else if ( cardData.type == CardType.Power )
                {
                    if ( cardData.Hide || CardDatabase.Instance.Relics.IsDefaultRelic( cardData.guid ) )
                    {
                        continue;
                    }

                    cardPools[DraftPool.Power].Add( cardData );
                    cardPools[DraftPool.MobPower].Add( cardData );
                }
            }
        }

        /// <summary>
        /// Resets counts outside their ranges to the defaults: options and picks must be 1 to 9,
        /// relic options and relic picks 1 to 4. A null CardSets returns before any check runs.
        /// </summary>
        private void postSerializeFixup()
        {
            if ( !XDebug.Verify( CardSets != null ) )
            {
                return;
            }

            if ( !XDebug.Verify( ConcurrentOptions > 0
                                 && ConcurrentOptions < 10 ) )
            {
                ConcurrentOptions = 5;
            }

            if ( !XDebug.Verify( ConcurrentPicks > 0 &&
                                 ConcurrentPicks < 10 ) )
            {
                ConcurrentPicks = 2;
            }


            if ( !XDebug.Verify( ConcurrentRelicOptions > 0
                                 && ConcurrentRelicOptions < 5 ) )
            {
                ConcurrentRelicOptions = 3;
            }

            if ( !XDebug.Verify( ConcurrentRelicPicks > 0 &&
                                 ConcurrentRelicPicks < 5 ) )
            {
                ConcurrentRelicPicks = 1;
            }
        }

        /// <summary>
        /// Copies value fields, but CardSets, BonusRoundPicks, CardPools, CullParameters and the
        /// built pools are shared with the source, so changing them in one affects both.
        /// </summary>
        public SDraftParameters Clone()
        {
            var newParam = new SDraftParameters
            {
                Seed = Seed,
                CardSets = CardSets,
                ConcurrentOptions = ConcurrentOptions,
                ConcurrentPicks = ConcurrentPicks,
                TargetRounds = TargetRounds,
                BonusRoundPicks = BonusRoundPicks,
                MinDeckSize = MinDeckSize,
                ConcurrentRelicOptions = ConcurrentRelicOptions,
                ConcurrentRelicPicks = ConcurrentRelicPicks,
                CardPools = CardPools,
                CullParameters = CullParameters,
                cardPools = cardPools
            };

            return newParam;
        }

        public void OnBeforeJsonSerialize( Json.OptionFlags flags )
        {
        }

        /// <summary>
        /// Runs the range fixup first, then builds the pools from the card database.
        /// </summary>
        public void OnAfterJsonDeserialize( Json.OptionFlags flags )
        {
            postSerializeFixup();
            buildPools();
        }
    }

    /// <summary>
    /// Aggregation rule per DynamicValueType, held in a static table indexed by the enum value.
    /// </summary>
    public struct DynamicValue
    {
        readonly public DynamicValueType DynamicValueType;
        readonly public Func<int, int, int> AggregationFn;

        public static readonly DynamicValue[] Values;

        static DynamicValue()
        {
            // One slot per enum name. Types not registered keep a default entry with a null
            // AggregationFn.
            Values = new DynamicValue[Enum.GetNames( typeof( DynamicValueType ) ).Length];
            Register( DynamicValueType.None, AssertFalse ); // This should never be used, but we need it
            Register( DynamicValueType.Attack, Sum );
            Register( DynamicValueType.Health, Sum );

            for ( var i = 0; i < Values.Length; ++i )
            {
                Enum.GetName( typeof( DynamicValueType ), i );
            }
        }

        private DynamicValue( DynamicValueType type, Func<int, int, int> aggregationFn )
        {
            DynamicValueType = type;
            AggregationFn = aggregationFn;
        }

        /// <summary>
        /// Direct array index: no range check on the enum value.
        /// </summary>
        public static DynamicValue Get( DynamicValueType type )
        {
            return Values[(int)type];
        }

        private static void Register( DynamicValueType type, Func<int, int, int> aggregationFn )
        {
            Values[(int)type] = new DynamicValue( type, aggregationFn );
        }

        /// <summary>
        /// Placeholder for DynamicValueType.None; always yields 0.
        /// </summary>
        private static int AssertFalse( int a, int b )
        {
            return 0;
        }

        private static int Sum( int a, int b )
        {
            return a + b;
        }
    }

    /// <summary>
    /// Emote sent over the network and performed on each client, also during replay.
    /// </summary>
    [Serializable]
    [Readable]
    public class EmoteEvent : IGameEvent
    {
        public int Class;
        public int Index;

        /// <summary>
        /// -1 until set by the public constructor; Validate rejects it because it must equal the
        /// sender's index.
        /// </summary>
        public int PlayerIndex = -1;

        private EmoteEvent() { }

        public bool Broadcast
        {
            get { return true; }
        }

        public bool IsNetReliable()
        {
            return true;
        }

        public bool CanPerformDuringReplay
        {
            get { return true; }
        }

        public int ThrottleCost
        {
            get { return 1; }
        }

        public EmoteEvent( int playerIndex, int emoteClass, int emoteIndex )
        {
            PlayerIndex = playerIndex;
            this.Class = emoteClass;
            this.Index = emoteIndex;
        }

        /// <summary>
        /// A player without a mob guid plays the emote through EmoteControl and notifies local AI
        /// players; PlayAgain is also handled here. A mob player gives the emote to its AIConverser
        /// instead.
        /// </summary>
        public void Perform()
        {
            // Get emoting player
            var player = GameController.GetPlayer( PlayerIndex );

            if (
                !XDebug.Verify( player != null, "{0} - Failed to get player index {1}", this, PlayerIndex ) )
            {
                return;
            }

            if ( player.SetupData.mobGuid == GUID.Invalid )
            {
                // Perform in UI
                if ( XDebug.Verify( player.EmoteControl != null )
                     && Index >= 0 )
                {
                    EmoteClass selectedClass = player.EmoteControl.Perform( Class, Index );

                    // EmoteClass.Count from Perform means no emote was chosen, so AI players are
                    // not told.
                    if ( selectedClass != EmoteClass.Count )
                    {
                        triggerAIEmoteHandling( player, selectedClass );
                    }
                }

                switch ( (EmoteClass)Class )
                {
                    case EmoteClass.PlayAgain:
                    {
                        if ( SceneSingleton<GameController>.IsInstantiated )
                        {
                            // A non-negative Index is passed as the play-again flag.
                            SceneSingleton<GameController>.Instance.PlayAgain( PlayerIndex, Index >= 0 );
                        }
                        break;
                    }
                }
            }
            else
            {
                var aiConverser = player.transform.GetComponent<AIConverser>();

                if ( XDebug.Verify( aiConverser != null ) )
                {
                    aiConverser.PerformEmote( Class, Index );
                }
            }
        }

        /// <summary>
        /// Only AI players controlled locally, other than the emoting player, react, so each AI
        /// responds once and only where it runs.
        /// </summary>
        private void triggerAIEmoteHandling( Player player, EmoteClass emoteClass )
        {
            foreach ( var otherPlayer in SceneSingleton<GameController>.Instance.Players )
            {
                if ( otherPlayer == player || otherPlayer.IsAi == false || otherPlayer.IsLocal == false )
                {
                    continue;
                }

                AIConverser aiConverser = otherPlayer.transform.GetComponent<AIConverser>();

                if ( aiConverser != null )
                {
                    aiConverser.OnEmote( player, emoteClass );
                }
            }
        }

        /// <summary>
        /// Accepts only when the sending account maps to this event's PlayerIndex, that player
        /// exists, and Class is inside the EmoteClass range; Index is not range-checked.
        /// </summary>
        public bool Validate( SGame sgame, DBID accountId )
        {
            if ( sgame == null )
            {
                return false;
            }

            var playerIndex = sgame.GetPlayer( accountId );

            if ( playerIndex < 0 )
            {
                // This can happen when player joins late
                // Not technically an error, but also not recoverable
                return false;
            }

            if ( playerIndex != PlayerIndex )
            {
                return false;
            }

            if ( sgame.GetPlayer( playerIndex ) == null )
            {
                return false;
            }

            if ( Class < 0 || Class >= (int)EmoteClass.Count )
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return "EmoteEvent(PlayerIndex:{0}; EmoteClass:{1}; Index:{2})".F( PlayerIndex, Class, Index );
        }
    }

    public abstract class SEntity
    {
        public abstract ISEntity ISEntity { get; }
    }

    // Makes interface compliance way easier to have a fallback option
    public class NullSEntity : ISEntity
    {
        public static ISEntity Instance = new NullSEntity();

        private NullSEntity()
        {
        }

        public IID Iid
        {
            get { return IID.Invalid; }
        }

        public string Desc
        {
            get { return "SNullEntity"; }
        }

        public int GetPlayerIdx( SGame sgame )
        {
            return -1;
        }

        public int GetTeamIndex( SGame sgame )
        {
            return -1;
        }

        public bool HasCard
        {
            get { return false; }
        }

        public SCard SCard
        {
            get { return null; }
        }

        public GUID CardGuid
        {
            get { return GUID.Invalid; }
        }

        public CardData CardData
        {
            get { return null; }
        }

        public SAbilities Abilities
        {
            get { return default; }
        }

        public int Lane
        {
            get { return -1; }
        }

        public ActionTarget.Type ActionTargetType
        {
            get { return ActionTarget.Type.None; }
        }

        public ActionTarget BuildActionTarget()
        {
            return ActionTarget.None;
        }

        public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context )
        {
        }

        public bool HasEffectFlag( CardEffectFlagSet flags )
        {
            return false;
        }

        /// <summary>
        /// Returns cur unchanged, so the null entity adds nothing to a running checksum.
        /// </summary>
        public uint Checksum( uint cur, ChecksumFlags checksumFlags )
        {
            return cur;
        }

        public uint Print( System.Text.StringBuilder strb, uint cur, ChecksumFlags checksumFlags )
        {
            return cur;
        }

        public override string ToString()
        {
            return "NullSEntity";
        }
    }
}
