namespace BrisaTec.Ccg
{
	/// <summary>
	/// An expression of the card data that evaluates to a T.
	/// </summary>
	public interface IEval<T> : IEval
	{
		T Evaluate( ref SActivationContext context );
	}
}
