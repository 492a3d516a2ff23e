namespace BrisaTec.Ccg
{
	/// <summary>
	/// An expression that is always the same value.
	/// </summary>
	public class EvalConstant<T> : EvalBase<T>
	{
		public T Value;

		EvalConstant()
		{
		}

		public EvalConstant( T value )
		{
			Value = value;
		}

		public override T Evaluate( ref SActivationContext context )
		{
			return Value;
		}
	}
}
