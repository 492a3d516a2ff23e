namespace BrisaTec.Ccg
{
	/// <summary>
	/// Parses the expressions of game script actions and conditions, and evaluates them for a game script event: the
	/// event's creature, card or player (the first there is) acts, and the script's variables are the value store.
	/// </summary>
	public static class GameScriptEval
	{
		public static bool ParseOrLog<T>(string text, out IEval<T> eval)
		{
			if (EvalParser.TryParse(text, out eval, out string errorMessage))
				return true;

			XDebug.LogWarning("Failed to parse game script eval: {0}: {1}", text, errorMessage);
			eval = null;
			return false;
		}

		public static T Evaluate<T>(IEval<T> eval, ref GameScriptContext context)
		{
			ISEntity actor = context.Creature;
			if (actor == null)
				actor = context.Card;
			if (actor == null)
				actor = context.Player;
			if (actor == null)
				actor = NullSEntity.Instance;

			var activationContext = new SActivationContext(context.SGame, actor, TriggerSet.None, actor, context.KeyValueStore);
			return eval.Evaluate(ref activationContext);
		}
	}
}
