/*
 * Holds a pending pillage, a source card and a targeted player modifier, while a slot choice is
 * awaited. Activate and Present hand off to PillageEffect. HardClose resolves without input: it
 * checks the acting player, source and target, chooses a modifier slot and applies a pillage
 * action through GameSimulator. Both stored IIDs enter the checksum and the printout only when the
 * IgnoreIid flag is clear.
 */
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class PillagePhaseState : BasePhaseState
    {
        public IID SourceIid;
        public IID TargetPlayerModifierIid;

        private PillagePhaseState()
        { }

        public PillagePhaseState(IID iid, SPlayer actingPlayer, IID sourceIid, IID targetPlayerModifierIid)
            : base(iid, GamePhaseT.Pillage, actingPlayer)
        {
            this.SourceIid = sourceIid;
            this.TargetPlayerModifierIid = targetPlayerModifierIid;
        }

        public override PhaseState Clone(SGame sgame)
        {
            var phaseState = new PillagePhaseState();
            phaseState.clone(this);

			phaseState.SourceIid = this.SourceIid;
			phaseState.TargetPlayerModifierIid = this.TargetPlayerModifierIid;
            return phaseState;
        }

        public override uint Checksum(uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
			crc = base.Checksum(crc, checksumFlags);
			// Leaving the IIDs out lets two states that differ only in entity ids give the same
			// checksum. PrintInternal applies the same test so its printed CRCs stay aligned with
			// this value.
			if ((checksumFlags & ChecksumFlags.IgnoreIid) == 0)
			{
				crc = CRC32.Add(this.SourceIid.value, crc);
				crc = CRC32.Add(this.TargetPlayerModifierIid.value, crc);
			}
            return crc;
        }

        protected override uint PrintInternal(StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
			crc = base.PrintInternal(strb, crc, checksumFlags);
			if ((checksumFlags & ChecksumFlags.IgnoreIid) == 0)
			{
				strb.AppendFormat("SourceIid:{0} [{1:x}]\n", this.SourceIid, crc = CRC32.Add(this.SourceIid.value, crc));
				strb.AppendFormat("TargetPlayerModifierIid:{0} [{1:x}]\n", this.TargetPlayerModifierIid, crc = CRC32.Add(this.TargetPlayerModifierIid.value, crc));
			}
            return crc;
        }

        public override void Activate(SGame sgame)
        {
            PillageEffect.ActivatePhaseState(sgame);
        }

        public override string HardClose(SGame sgame, bool isLocalUIAction)
        {
            // Each failed lookup returns a message instead of throwing, so the caller learns which
            // stored reference no longer resolves.
            var actingPlayer = sgame.GetPlayer(this.actingPlayerIndex);
            if(actingPlayer == null)
            {
                return "invalid acting player in PillagePhaseState";
            }

            var source = sgame.GetEntity<SCard>(this.SourceIid);
            if(source == null)
            {
                return "invalid source in PillagePhaseState";
            }

            var targetPlayerModifier = sgame.GetEntity<SPlayerModifier>(this.TargetPlayerModifierIid);
            if (targetPlayerModifier == null)
            {
                return "invalid target in PillagePhaseState";
            }

            // A non-negative index means the acting player already has a slot for the modifier's
            // card, and that slot is reused.
            var slotIndex = actingPlayer.GetCastPlayerModifierSlotIndex(targetPlayerModifier.SCard);
            if (slotIndex < 0)
            {
                // Otherwise a slot is drawn from sgame.rng with the acting player's slot count as
                // the bound, which advances the shared game rng.
                var playerModifierSlotCount = actingPlayer.PlayerModifierSlots.Length;
                slotIndex = sgame.rng.GenerateInt(playerModifierSlotCount);
            }

            var action = GameAction.BuildPillage(source.BuildActionTarget(), targetPlayerModifier.BuildActionTarget(), slotIndex);
            string error = GameSimulator.ApplyAction(sgame, actingPlayer.Index, action, isLocalUIAction);
            if (error != null)
            {
                return "failed to resolve PillagePhaseState action: " + error;
            }

            // Null reports success to the caller.
            return null;
        }

        public override void Present(SGame sgame, Presentation presentation, bool isReload)
        {
			PillageEffect.PresentReplacementChoices(sgame, presentation, this);
        }
    }
}
