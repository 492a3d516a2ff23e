namespace BrisaTec.Ccg
{
	/// <summary>1 when the context's target is of a kind and a relation (to the player of playerIndex) that the flags allow, else 0.</summary>
	public class EvalCanTarget : EvalBase<long>
	{
		readonly int playerIndex;
		readonly TargetFlagSet flags;

		public EvalCanTarget( int playerIndex, TargetFlagSet flags )
		{
			this.playerIndex = playerIndex;
			this.flags = flags;
		}

		public override TargetFlagSet TargetFlags => flags;

		public override long Evaluate( ref SActivationContext context )
		{
			ISEntity target = context.STarget;
			if ( target == null || target == NullSEntity.Instance || !context.sgame.IsValidPlayerIndex( playerIndex ) )
			{
				return 0;
			}
			Relation relation = context.sgame.GetRelation( playerIndex, target );
			return flags.CanTargetType( target.ActionTargetType ) && flags.CanTargetRelation( relation ) ? 1 : 0;
		}
	}
}
