namespace BrisaTec.Ccg
{
	/// <summary>1 when both expressions are not 0 (the second is not evaluated when the first is 0), else 0.</summary>
	public class EvalBoolAnd : EvalBase<long>
	{
		readonly IEval<long> left;
		readonly IEval<long> right;

		public EvalBoolAnd( IEval<long> left, IEval<long> right )
		{
			this.left = left;
			this.right = right;
		}

		public override TriggerSet TriggerFlags => left.TriggerFlags | right.TriggerFlags;
		public override TargetFlagSet TargetFlags => left.TargetFlags | right.TargetFlags;

		public override long Evaluate( ref SActivationContext context )
		{
			return left.Evaluate( ref context ) != 0 && right.Evaluate( ref context ) != 0 ? 1 : 0;
		}
	}
}
