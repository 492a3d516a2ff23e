/*
 * Gives the acting player a window to play a card outside their turn, or to decline. CanPlayCard
 * limits casting to cards whose living owner is the acting player. CanPerform admits only the
 * out-of-turn cast, summon, enchant and no-action types, then defers to the base rules. Declining
 * from the UI sends a no-action-out-of-turn action through GameController and GamePerformer, while
 * HardClose just clears Pending and pops the state. MarqueeId and DeclineActionPanel are carried
 * through Clone but are not added to the checksum.
 */
using System.Text;

namespace BrisaTec.Ccg
{
    public class PlayCardOutOfTurnPhaseState : BasePhaseState
    {
        public int MarqueeId;
		public DeclineActionPanel DeclineActionPanel;
        private PlayCardOutOfTurnPhaseState()
        { }
        
        public PlayCardOutOfTurnPhaseState(IID iid, SPlayer actingPlayer)
            : base(iid, GamePhaseT.PlayCardOutOfTurn, actingPlayer)
        {
        }

        public override PhaseState Clone(SGame sgame)
        {
            var phaseState = new PlayCardOutOfTurnPhaseState();
            phaseState.clone(this);
            phaseState.MarqueeId = this.MarqueeId;
			phaseState.DeclineActionPanel = this.DeclineActionPanel;
            return phaseState;
        }

        public override uint Checksum(uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
            crc = base.Checksum(crc, checksumFlags);
            return crc;
        }

        protected override uint PrintInternal(StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None)
        {
            crc = base.PrintInternal(strb, crc, checksumFlags);
            return crc;
        }

		public override void Activate (SGame sgame)
		{
			PlayCardOutOfTurnEffect.ActivatePhaseState (sgame);
		}

        public override string HardClose(SGame sgame, bool isLocalUIAction)
        {
            // The state is popped without applying any action, so a hard close passes on the
            // window.
            this.Pending = false;
            sgame.PopPhaseState();

			return null;
        }

		public override void Present (SGame sgame, Presentation presentation, bool isReload)
		{
            PlayCardOutOfTurnEffect.Present(sgame, presentation, this, isReload);
        }

		public void OnClickDeclineButton()
		{
			// This path goes through GameController and GamePerformer rather than an SGame. A
			// missing player is flagged by XDebug.Verify and the click is ignored.
			Player actingPlayer = GameController.GetPlayer(this.actingPlayerIndex);
			if (!XDebug.Verify(actingPlayer != null))
			{
				return;
			}
			GameAction action = GameAction.BuildNoActionOutOfTurn (actingPlayer);
			GamePerformer.Instance.Perform (actingPlayer, action);
		}

        public override CastError CanPlayCard(SGame sgame, SCard scard)
        {
            // Null arguments give InternalError rather than an exception.
            if (!XDebug.Verify(sgame != null) || !XDebug.Verify(scard != null))
            {
                return CastError.InternalError;
            }

            // They can only cast cards they own, Any other checks will be handled based on current state.
            if (scard.owner != this.actingPlayerIndex || !sgame.IsPlayerAlive(scard.owner))
            {
                return CastError.OwnerCantPlay;
            }
            return CastError.None;
        }

        public override bool CanPerform(SGame sgame, GameAction gameAction)
        {
			// Any action type not listed is refused here, and the listed types must still pass
			// base.CanPerform.
			switch (gameAction.type)
			{                  
				case GameAction.Type.CastArtifactOutOfTurn:
				case GameAction.Type.CastSpellOutOfTurn:
				case GameAction.Type.SummonOutOfTurn:
				case GameAction.Type.EnchantLaneOutOfTurn:
				case GameAction.Type.NoActionOutOfTurn:
					{
						break;
					}
				default:
					{
						return false;
					}
			}

			return base.CanPerform(sgame, gameAction);
        }
    }
}
