/*
 * Logical NOT of one subcondition, with Initialize forwarded to it.
 */
namespace BrisaTec.Ccg
{
    public class GameScriptConditionNot : IGameScriptCondition
    {
        public IGameScriptCondition Subcondition;

        public void Initialize(GameScriptTrigger trigger)
        {
            if (XDebug.Verify(Subcondition != null))
                Subcondition.Initialize(trigger);
        }

        public bool Evaluate(ref GameScriptContext context)
        {
            // A null subcondition fails the check and yields false, not true.
            return XDebug.Verify(Subcondition != null) && !Subcondition.Evaluate(ref context);
        }
    }
}
