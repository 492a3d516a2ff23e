/*
 * Records a forced discard while the choice is awaited: whose hand loses cards, how many, and the
 * ability behind it. Activate and Present delegate to DiscardEffect. CanPerform admits actions
 * only while the recorded acting player is the game's acting player and still alive. HardClose
 * resolves the state without input by choosing the cards itself and applying a discard-effect
 * action through GameSimulator, returning an error string or null. Clone, Checksum and
 * PrintInternal cover the target player, ability and count on top of the base state.
 */
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class DiscardEffectPhaseState : BasePhaseState
    {
        /// <summary>
        /// The target is kept both as an index and as an IID, and HardClose looks the player up by
        /// the index.
        /// </summary>
        public int targetPlayerIndex;
        public IID targetPlayerIID;
        public GUID cardGuid;
        public GUID abilityGuid;
        public int count;

        private DiscardEffectPhaseState()
		{ }

        public DiscardEffectPhaseState(IID iid, SPlayer actingPlayer, SPlayer targetPlayer, GUID cardguid, GUID ability, int count)
            : base(iid, GamePhaseT.DiscardEffect, actingPlayer)
        {
            this.targetPlayerIndex = targetPlayer.Index;
            this.targetPlayerIID = targetPlayer.Iid;
            this.cardGuid = cardguid;
            this.abilityGuid = ability;
            this.count = count;
        }

        public override PhaseState Clone(SGame sgame)
        {
            var phaseState = new DiscardEffectPhaseState();
            phaseState.clone(this);

			phaseState.targetPlayerIndex = this.targetPlayerIndex;
			phaseState.targetPlayerIID = this.targetPlayerIID;
			phaseState.abilityGuid = this.abilityGuid;
			phaseState.count = this.count;
            return phaseState;
        }

        public override uint Checksum(uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
			crc = base.Checksum(crc, checksumFlags);

			// Fields are folded in a fixed order that PrintInternal repeats, so the running CRC
			// printed after each field matches Checksum's value at that point.
			crc = CRC32.Add((uint)this.targetPlayerIndex, crc);
			crc = CRC32.Add((uint)this.targetPlayerIID, crc);
			crc = CRC32.Add(this.abilityGuid.value, crc);
			crc = CRC32.Add((float)this.count, crc);

            return crc;
        }

        protected override uint PrintInternal(StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
			crc = base.PrintInternal(strb, crc, checksumFlags);

			strb.AppendFormat("targetPlayerIndex:{0} [{1:x}]\n", this.targetPlayerIndex, crc = CRC32.Add((uint)this.targetPlayerIndex, crc));
			strb.AppendFormat("targetPlayerIID:{0} [{1:x}]\n", this.targetPlayerIID, crc = CRC32.Add((uint)this.targetPlayerIID, crc));
			strb.AppendFormat("abilityGuid:{0} [{1:x}]\n", this.abilityGuid, crc = CRC32.Add(this.abilityGuid.value, crc));
			strb.AppendFormat("count:{0} [{1:x}]\n", this.count, crc = CRC32.Add((float)this.count, crc));

            return crc;
        }

        public override void Activate(SGame sgame)
        {
            DiscardEffect.ActivatePhaseState(sgame);
        }

        public override bool CanPerform(SGame sgame, GameAction gameAction)
        {
            // A null game rejects everything. Otherwise the action type is not examined, only who
            // is acting.
            return sgame != null && this.actingPlayerIndex == sgame.ActingPlayer && sgame.IsPlayerAlive(sgame.ActingPlayer);
        }

        public override string HardClose(SGame sgame, bool isLocalUIAction)
        {
            var actingPlayer = sgame.GetPlayer(this.actingPlayerIndex);
            if (actingPlayer == null)
            {
                return "invalid acting player in discard effect state";
            }

            var targetPlayer = sgame.GetPlayer(this.targetPlayerIndex);
            if (targetPlayer == null)
            {
                return "invalid target player in discard effect state";
            }

            var cardsToDiscard = new List<ActionTarget>();
            // When the count equals the hand size, the whole hand is taken in hand order and
            // sgame.rng is not used. For example, 3 cards and a count of 3 gives all three cards.
            if (this.count == targetPlayer.HandCount)
            {
                foreach (var scard in targetPlayer.hand)
                {
                    cardsToDiscard.Add(scard.BuildActionTarget());
                }
            }
            else
            {
                // Otherwise cards are picked at random with the game rng and removed from the
                // picker, so no card is chosen twice. For example, a hand of 5 with a count of 2
                // yields two distinct cards from two picks.
                var cards = new Picker<SCard>();
                cards.AddRange(targetPlayer.hand);
                for (int i = 0; i < this.count; ++i)
                {
                    SCard scard = cards.PickAndRemove(sgame.rng);
                    cardsToDiscard.Add(scard.BuildActionTarget());
                }
            }

            // The action is built for and applied as the acting player, even though the cards come
            // from the target player's hand.
            var action = GameAction.BuildDiscardEffect(actingPlayer, cardsToDiscard.ToArray());
            string error = GameSimulator.ApplyAction(sgame, actingPlayer.Index, action, isLocalUIAction);
            if (error != null)
            {
                return "failed to resolve active discard effect: " + error;
            }

            return null;
        }

        public override void Present(SGame sgame, Presentation presentation, bool isReload)
        {
            DiscardEffect.PresentDiscardChoices(sgame, presentation, this, isReload);
        }
    }
}
