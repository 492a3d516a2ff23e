/*
 * Moves one scene GameObject onto another, copying the target's world position and rotation but
 * not its scale. Both expressions are parsed in Initialize and evaluated inside a
 * presentation-sequence delegate, queued only while the presentation is active.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class GameScriptActionTransform : IGameScriptAction
    {
        public string Object;
        public string Target;

        private IEval<GameObject> ObjectEval;
        private IEval<GameObject> TargetEval;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            GameScriptEval.ParseOrLog(Object, out ObjectEval);
            GameScriptEval.ParseOrLog(Target, out TargetEval);
        }

        public void Execute(ref GameScriptContext context)
        {
            if (XDebug.Verify(ObjectEval != null))
            {
                if (XDebug.Verify(TargetEval != null))
                {
                    if (context.Presentation.IsActive)
                    {
                        // Both evaluations inside the delegate use this copy, because the ref
                        // parameter context cannot be captured.
                        var contextCopy = context; // IMPORTANT: Sequence will capture a copy of the context

                        context.Presentation.Sequence(default, PresentationChannel.None, begin: 0.0f, delegate ()
                        {
                            // Both objects are resolved when the delegate runs, not when Execute
                            // is called.
                            var objectGO = GameScriptEval.Evaluate(ObjectEval, ref contextCopy);
                            var targetGO = GameScriptEval.Evaluate(TargetEval, ref contextCopy);

                            // Either object failing to resolve raises a verification failure and
                            // leaves the transform untouched.
                            if (XDebug.Verify(objectGO != null))
                            {
                                if (XDebug.Verify(targetGO != null))
                                {
                                    // Transform.position and Transform.rotation are world-space,
                                    // so the copy holds whatever the two objects' parents are.
                                    objectGO.transform.position = targetGO.transform.position;
                                    objectGO.transform.rotation = targetGO.transform.rotation;
                                }
                            }
                        });
                    }
                }
            }
        }
        #endregion
    }
}
