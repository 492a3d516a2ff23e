/*
 * Activates or deactivates a scene GameObject picked by an object expression. The expression is
 * parsed once in Initialize. It is evaluated inside a presentation-sequence delegate that Execute
 * queues only while the presentation is active.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class GameScriptActionSetGameObjectActive : IGameScriptAction
    {
        public string Object;
        public bool SetActive;

        private IEval<GameObject> ObjectEval;

        #region IGameScriptAction
        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            GameScriptEval.ParseOrLog(Object, out ObjectEval);
        }

        public void Execute(ref GameScriptContext context)
        {
            if (context.Presentation.IsActive)
            {
                if (XDebug.Verify(ObjectEval != null))
                {
                    // The copy is needed because a lambda cannot capture the ref parameter
                    // context.
                    var contextCopy = context; // IMPORTANT: Sequence will capture a copy of the context

                    context.Presentation.Sequence(default, PresentationChannel.None, begin: 0.0f, delegate ()
                    {
                        var obj = GameScriptEval.Evaluate(ObjectEval, ref contextCopy);
                        // If the object cannot be resolved, the call does nothing and raises no
                        // verification failure.
                        if (obj != null)
                            obj.SetActive(SetActive);
                    });
                }
            }
        }
        #endregion
    }
}
