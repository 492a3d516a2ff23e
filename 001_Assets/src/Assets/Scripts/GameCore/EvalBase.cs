namespace BrisaTec.Ccg
{
	/// <summary>
	/// The base of the expressions: no triggers and no targets unless the expression says otherwise.
	/// </summary>
	public abstract class EvalBase<T> : IEval<T>
	{
		public virtual TriggerSet TriggerFlags => TriggerSet.None;

		public virtual TargetFlagSet TargetFlags => TargetFlagPreset.None;

		public abstract T Evaluate( ref SActivationContext context );

		public object EvaluateUntyped( ref SActivationContext context )
		{
			return Evaluate( ref context );
		}
	}
}
