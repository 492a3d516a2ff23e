/*
 * Condition backed by an integer expression that is true when the result is nonzero. For example,
 * 3 is true and 0 is false. The expression comes either as a string, parsed in Initialize, or as
 * an already parsed evaluator.
 */
namespace BrisaTec.Ccg
{
    public class GameScriptConditionEval : IGameScriptCondition
    {
        public string Eval;
        public IEval<long> EvalParsed;

        private GameScriptConditionEval() { }
        public GameScriptConditionEval(string evalStr)
        {
            Eval = evalStr;
        }

        public GameScriptConditionEval(IEval<long> eval)
        {
            EvalParsed = eval;
        }

        public void Initialize(GameScriptTrigger trigger)
        {
            // A pre-parsed evaluator skips parsing. With a string, Initialize must run before
            // Evaluate, or Evaluate returns false.
            if (EvalParsed == null)
            {
                if (!EvalParser.TryParse(Eval, out EvalParsed, out string errorMessage))
                    XDebug.LogWarning("Failed to parse game script eval condition: {0}: {1}", Eval, errorMessage);
            }
        }

        public bool Evaluate(ref GameScriptContext context)
        {
            // A null evaluator counts as false.
            return EvalParsed != null && GameScriptEval.Evaluate(EvalParsed, ref context) != 0;
        }
    }
}
