namespace BrisaTec.Ccg
{
	/// <summary>
	/// One entry of the game's trigger queue (SGame.TriggerQueue): work that an event scheduled and that
	/// GameSimulator.ProcessTriggerQueue does in order, with the activation context it was scheduled with.
	/// </summary>
	public class TriggerQueueNode
	{
		public enum Type
		{
			ActivateAbility,
			SuppressedSourceAbilities,
			UnsuppressSourcedAbilities,
			RemoveSourcedAbilities,
			UpdateConditionalEvalAbilities,
			CheckPersistWhileEvalAbilities,
			AddMovingIntoRangeAbilities,
			ExpiresWhenSourceLeavesAbilities,
			ExpiresWhenSourceUnoccupiedAbilities,
			ExpiresWhenSourceOutOfRangeAbilities,
			ExpiresWhenSourceRelationChangedAbilities,
			ExpireTagRestrictedAbilities,
			DamageArtifacts,
			Occupied,
			LeavePlay,
			FinalizeEnterPlay,
			FinalizeDeath,
			FinalizeDeathRemoveFromPlay,
		}

		public readonly Type type;
		public SActivationContext context;

		public TriggerQueueNode( Type type, SActivationContext context )
		{
			this.type = type;
			this.context = context;
		}

		public override string ToString()
		{
			return string.Format( "{0}({1})", type, context.sactor );
		}
	}
}
