/*
 * Game entity that stands for one player's modifier slot, identified by a static IID that SGame
 * builds from the player and slot indices. It implements ISEntity with inert values: no card,
 * abilities or effect flags, lane -1 and a null SGame. Its checksum returns its input unchanged,
 * so slots never alter game checksums. Only the indices, the team lookup through the passed SGame
 * and the description carry real data.
 */
namespace BrisaTec.Ccg {

  public class SPlayerModifierSlot : SEntity, ISEntity {
    private readonly IID iid;
    private readonly int playerIndex;
    private readonly int slotIndex;

    public SPlayerModifierSlot(SGame sgame, int playerIndex, int slotIndex) {
      this.playerIndex = playerIndex;
      this.slotIndex = slotIndex;
      iid = sgame.CreateStaticIID(SGame.StaticIIDType.PlayerModifier, playerIndex, slotIndex);
    }

    public int SlotIndex => slotIndex;

    // ISEntity
    public SGame SGame { get { return null; } }
    public SAbilities Abilities { get { return default(SAbilities); } }
    public bool HasEffectFlag(CardEffectFlagSet flag) {
      return false;
    }
    public override ISEntity ISEntity => this;
    public ActionTarget.Type ActionTargetType => ActionTarget.Type.PlayerModifierSlot;
    public CardData CardData { get { return null; } }
    public GUID CardGuid { get { return GUID.Invalid; } }
    public string Desc => string.Format("Player[{0}].ModifierSlot[{1}]", playerIndex, slotIndex);
    public bool HasCard { get { return false; } }
    public IID Iid => iid;
    public int Lane { get { return -1; } }
    public int GetPlayerIdx(SGame sgame) {
      return playerIndex;
    }
    public int GetTeamIndex(SGame sgame) {
      return sgame.GetTeamIndex(playerIndex);
    }
    public SCard SCard { get { return null; } }
    /// <summary>
    /// Passes the SGame property, which returns null for this entity.
    /// </summary>
    public ActionTarget BuildActionTarget() {
      return ActionTarget.BuildPlayerModifierSlot(SGame, this);
    }
    public void OnAddOrRemoveAbilities(ref AddOrRemoveAbilityContext context) { }

    public uint Checksum(uint cur, ChecksumFlags checksumFlags) {
      return cur;
    }

    public override string ToString() { return Desc; }
  }

}
