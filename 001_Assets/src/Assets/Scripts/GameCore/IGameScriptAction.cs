namespace BrisaTec.Ccg
{
	/// <summary>One thing a game script trigger does when it fires.</summary>
	public interface IGameScriptAction
	{
		/// <summary>Called once when the owning trigger is set up; session triggers live for the whole session rather than one scenario.</summary>
		void Initialize(GameScriptTrigger trigger, bool isSessionTrigger);

		void Execute(ref GameScriptContext context);
	}
}
