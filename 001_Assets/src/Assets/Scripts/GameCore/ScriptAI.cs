namespace BrisaTec.Ccg
{
	/// <summary>
	/// An AI that follows a script instead of searching: a tutorial or story opponent decides each move in Think(sgame)
	/// from the game as it stands (GameAction.Invalid when the script has nothing to do, then it ends its turn).
	/// </summary>
	public abstract class ScriptAI : SAIBase
	{
		readonly SGame sgame;
		readonly int playerIndex;

		protected ScriptAI( AIData aiData, SGame sgame, int playerIndex, ulong rngseed )
			: base( aiData, sgame, playerIndex, new SAILongTermMemory() )
		{
			this.sgame = sgame;
			this.playerIndex = playerIndex;
		}

		public int PlayerIndex => playerIndex;

		/// <summary>The scripted move for the game as it stands.</summary>
		protected abstract GameAction Think( SGame sgame );

		/// <summary>One decision is all a script takes.</summary>
		protected override bool Think()
		{
			bestAction = Think( sgame );
			totalMovesConsidered++;
			return false;
		}

		protected override bool ChooseAction()
		{
			if ( bestAction == GameAction.Invalid )
			{
				bestAction = GameAction.BuildEndTurn( sgame.GetPlayer( playerIndex ), EndTurnStage.Ready );
			}
			return true;
		}
	}
}
