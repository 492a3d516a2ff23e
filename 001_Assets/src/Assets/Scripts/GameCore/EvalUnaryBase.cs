namespace BrisaTec.Ccg
{
	/// <summary>
	/// An expression of one subexpression: its triggers and targets are those of the subexpression unless it says otherwise.
	/// </summary>
	public abstract class EvalUnaryBase<TIn, TOut> : EvalBase<TOut>
	{
		public IEval<TIn> Subexpression;

		protected EvalUnaryBase( IEval<TIn> subexpression )
		{
			Subexpression = subexpression;
		}

		public override TriggerSet TriggerFlags => Subexpression != null ? Subexpression.TriggerFlags : TriggerSet.None;

		public override TargetFlagSet TargetFlags => Subexpression != null ? Subexpression.TargetFlags : TargetFlagPreset.None;
	}
}
