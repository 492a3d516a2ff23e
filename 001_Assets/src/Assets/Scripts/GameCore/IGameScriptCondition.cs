namespace BrisaTec.Ccg
{
	/// <summary>A test a game script trigger makes before it runs its actions.</summary>
	public interface IGameScriptCondition
	{
		void Initialize(GameScriptTrigger trigger);

		bool Evaluate(ref GameScriptContext context);
	}
}
