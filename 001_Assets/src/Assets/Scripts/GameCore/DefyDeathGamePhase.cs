/*
 * Holds the defy-death pause in turn ending and, once resolved, hands control back to the end-turn
 * flow. Activate and HardClose share one routine. If the state is still pending, that routine
 * pushes every current-turn player's end stage up to at least Hard, replaces itself on the phase
 * stack with a new end-turn state and runs the end turn. It then finalizes whenever the game sits
 * in the end-turn phase. The one extra field is folded into the checksum after the base state.
 */
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class DefyDeathGamePhase : BasePhaseState
    {
		private bool HasTriggeredEndTurn;

        private DefyDeathGamePhase()
        { }
        
        public DefyDeathGamePhase(IID iid, SPlayer actingPlayer)
            : base(iid, GamePhaseT.DefyDeath, actingPlayer)
        {
        }

        public override PhaseState Clone(SGame sgame)
        {
            var phaseState = new DefyDeathGamePhase();
            phaseState.clone(this);
            phaseState.HasTriggeredEndTurn = this.HasTriggeredEndTurn;
            return phaseState;
        }

        public override uint Checksum(uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
            crc = base.Checksum(crc, checksumFlags);
			crc = CRC32.Add(this.HasTriggeredEndTurn, crc);
            return crc;
        }

        protected override uint PrintInternal(StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
			crc = base.PrintInternal(strb, crc, checksumFlags);
			strb.AppendFormat("HasTriggeredEndTurn:{0} [{1:x}]\n", this.HasTriggeredEndTurn, crc = CRC32.Add(this.HasTriggeredEndTurn, crc));
            return crc;
        }

        public override void Activate(SGame sgame)
        {
			ActivateInternal(sgame, isLocalUIAction: false);
        }

		public override string HardClose (SGame sgame, bool isLocalUIAction)
		{
			ActivateInternal (sgame, isLocalUIAction);
			// Null means the close succeeded, the same convention the other phase states'
			// HardClose uses.
			return null;
		}

		private void ActivateInternal (SGame sgame, bool isLocalUIAction)
		{
			using (var presentation = Presentation.Build (sgame, "DefyDeath"))
			{
				if (this.Pending)
				{
					// set the acting player to hard close since we're about to pop off and try to finish the end turn phase state
					foreach (var p in sgame.players)
					{
						// This only raises the stage, so a player already at Hard or beyond keeps
						// their value.
						if (p.IsCurrentTurn && p.EndTurnStage < EndTurnStage.Hard)
							p.EndTurnStage = EndTurnStage.Hard;
					}

					this.Pending = false;
					// The pop followed by the push swaps this state for an end-turn state before
					// EndTurn runs.
					sgame.PopPhaseState ();
					sgame.PushEndTurnPhaseState ();
					GameSimulator.EndTurn (sgame, presentation, isLocalUIAction);
				}

				// This check sits outside the pending block, so it also runs when nothing was
				// pending.
				if (sgame.GamePhase == GamePhaseT.EndTurn)
				{
					GameSimulator.FinalizeEndTurn (sgame, isLocalUIAction);
				}
			}
		}

		public override void Present (SGame sgame, Presentation presentation, bool isReload)
		{
		}
    }
}
