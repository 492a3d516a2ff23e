/*
 * Logical AND over a list of subconditions. Initialize forwards to each one.
 */
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public class GameScriptConditionAnd : IGameScriptCondition
    {
        public List<IGameScriptCondition> Subconditions;


        public void Initialize(GameScriptTrigger trigger)
        {
            if (Subconditions != null)
            {
                foreach (var condition in Subconditions)
                    condition.Initialize(trigger);
            }
        }

        public bool Evaluate(ref GameScriptContext context)
        {
            // A null list counts as true, and so does an empty list.
            if (Subconditions == null)
                return true;

            foreach (var condition in Subconditions)
            {
                // Evaluation stops at the first false, so later subconditions are not evaluated.
                if (!condition.Evaluate(ref context))
                    return false;
            }

            return true;
        }
    }
}
