/*
 * Defines the record for a card held in a player's library and a lightweight entity that lets such
 * a card act as an action target. SLibCard keeps an instance id, a card GUID, a reveal bitmask, a
 * burn state and flags. It resolves its CardData from the CardDatabase, either in the constructor
 * or in the first JSON load stage. Its Checksum and Print fold the same fields in the same order,
 * so a printed dump shows each step of the CRC that Checksum produces.
 */
using BrisaTec.Util;
using System.Text;

namespace BrisaTec.Ccg {
    /// <summary>
    /// Setup-time description of one library card: its GUID and a phantom flag, both fixed at
    /// construction.
    /// </summary>
    [System.Serializable]
    public struct SLibSetupCard {
        public readonly GUID cardguid;
        public readonly bool phantom;
        public SLibSetupCard(GUID guid, bool phant) {
            cardguid = guid;
            phantom = phant;
        }
    }

    [System.Serializable]
    public struct SLibCard {
        public IID iid;
        [OmitIfDefault]
        public uint revealed;
        [OmitIfDefault]
        public BurnState BurnState;
        [SerializeToJson]
        GUID cardguid;
        [SerializeToJson]
        [OmitIfDefault]
        public CardFlags flags;
        public GUID Guid { get { return cardguid; } }
        public CardData Data { get; private set; }

        public CardFlags Flags { get { return flags; } }

        /// <summary>
        /// Copies the already resolved Data along with the stored fields, so no database lookup
        /// happens.
        /// </summary>
        public SLibCard(SLibCard other) {
            iid = other.iid;
            revealed = other.revealed;
            BurnState = other.BurnState;
            cardguid = other.cardguid;
            flags = other.flags;
            Data = other.Data;
        }

        /// <summary>
        /// An invalid GUID skips the lookup. An invalid GUID or a null lookup result leaves Data
        /// set to CardData.Invalid instead.
        /// </summary>
        public SLibCard(IID iid, GUID cardguid, BurnState burnState, uint revealed = 0, CardFlags flags = CardFlags.None) {
            this.iid = iid;
            this.cardguid = cardguid;
            this.flags = flags;
            Data = null;
            if (cardguid != GUID.Invalid) {
                Data = CardDatabase.Instance.GetCardData(cardguid, "SLibCard");
            }
            if (Data == null) {
                Data = CardData.Invalid;
            }
            BurnState = burnState;
            this.revealed = revealed;
        }

        /// <summary>
        /// Adds BurnState as a float. Flags are added only when not None, so a card without flags
        /// folds just the first four values.
        /// </summary>
        public uint Checksum(uint cur, ChecksumFlags checksumFlags) {
            uint crc = cur;
            crc = CRC32.Add(Guid, crc);
            crc = CRC32.Add(iid.value, crc);
            crc = CRC32.Add(revealed, crc);
            crc = CRC32.Add((float)BurnState, crc);
            if (flags != CardFlags.None) {
                crc = CRC32.Add((uint)flags, crc);
            }
            return crc;
        }

        /// <summary>
        /// Must stay in step with Checksum. Each line shows a field and the CRC after adding it, in
        /// hex, and the returned value equals Checksum's result for the same start.
        /// </summary>
        public uint Print(StringBuilder strb, uint cur, ChecksumFlags checksumFlags) {
            uint crc = cur;
            strb.AppendFormat("Guid: {0} [{1:x}]\n", Guid, crc = CRC32.Add(Guid, crc));
            strb.AppendFormat("IID: {0} [{1:x}]\n", iid.value, crc = CRC32.Add(iid.value, crc));
            strb.AppendFormat("revealed: {0} [{1:x}]\n", revealed, crc = CRC32.Add(revealed, crc));
            strb.AppendFormat("BurnState: {0} [{1:x}]\n", BurnState, crc = CRC32.Add((float)BurnState, crc));
            if (flags != CardFlags.None) {
                strb.AppendFormat("Flags: {0} [{1:x}]\n", flags, crc = CRC32.Add((uint)flags, crc));
            }
            return crc;
        }

        // .. IJsonCallback ..
        public bool OnAfterJsonDeserialize1Self(SGame sgame) {
            // A card loaded without an instance id gets a fresh one from the game. Data is then
            // resolved again from the GUID, and the load fails if the GUID is not found.
            if (iid == IID.Invalid) {
                iid = sgame.GenerateIID();
            }

            Data = CardDatabase.Instance.GetCardData(cardguid, "Library::OnAfterJsonDeserialize");
            if (!XDebug.Verify(Data != null, "Card Database GUID[{0}] not found", cardguid)) {
                return false;
            }
            return true;
        }
        public bool OnAfterJsonDeserialize2Post() {
            return true;
        }
        // .. Misc helper functions
        public bool IsRevealed(int playerIndex) {
            // revealed is a bitmask indexed by player. For example, revealed = 5 (binary 101)
            // gives IsRevealed(2) true and IsRevealed(1) false.
            return ((revealed & (1 << playerIndex)) != 0);
        }
        static int fieldCount = typeof(SLibCard).GetFieldCount();
    }

    /// <summary>
    /// Entity view of a library card, used to build LibraryCard action targets. It reports no
    /// SCard, no abilities, lane -1 and a null SGame.
    /// </summary>
    public class SLibCardEntity : SEntity, ISEntity {
        IID iid;
        int playerIndex;
        CardData cardData;

        // .. SEntity ..
        public override ISEntity ISEntity { get { return this; } }

        public IID Iid { get { return iid; } }
        public string Desc { get { return string.Format("SLibCardEntity [Player:{0} IID:{1} GUID:{2}]", playerIndex, Iid, CardGuid); } }
        public SGame SGame { get { return null; } }
        // .. ISEntity ..
        public int GetPlayerIdx(SGame sgame) { return playerIndex; }
        public int GetTeamIndex(SGame sgame) { return sgame.GetTeamIndex(playerIndex); }

        public bool HasCard { get { return false; } }
        public SCard SCard { get { return null; } }
        public GUID CardGuid { get { return CardData.guid; } }
        public CardData CardData { get { return cardData; } }
        public SAbilities Abilities { get { return new SAbilities(); } }
        public bool HasEffectFlag(CardEffectFlagSet flag) { return false; }
        public int Lane { get { return -1; } }

        public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.LibraryCard; } }
        public ActionTarget BuildActionTarget() {
            return ActionTarget.BuildLibraryCard(iid, playerIndex, cardData.guid);
        }
        public void OnAddOrRemoveAbilities(ref AddOrRemoveAbilityContext context) { }

        /// <summary>
        /// Adds nothing to the checksum and returns the running value unchanged.
        /// </summary>
        public uint Checksum(uint cur, ChecksumFlags checksumFlags) { return cur; }

        /// <summary>
        /// Resolves CardData from the GUID with an empty context string and passes it to the
        /// CardData constructor.
        /// </summary>
        public SLibCardEntity(int playerIndex, IID iid, GUID guid) : this(playerIndex, iid, CardDatabase.Instance.GetCardData(guid, "")) { }
        public SLibCardEntity(int playerIndex, IID iid, CardData cardData) {
            this.iid = iid;
            this.playerIndex = playerIndex;
            this.cardData = cardData;
        }
    }
}
