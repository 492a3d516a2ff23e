namespace BrisaTec.Ccg
{
	/// <summary>
	/// An expression of the card data, evaluated against an activation context; the untyped face of IEval&lt;T&gt;.
	/// TriggerFlags tell which triggers may change its value, TargetFlags which entities it reads.
	/// </summary>
	public interface IEval
	{
		TriggerSet TriggerFlags { get; }
		TargetFlagSet TargetFlags { get; }
		object EvaluateUntyped( ref SActivationContext context );
	}
}
