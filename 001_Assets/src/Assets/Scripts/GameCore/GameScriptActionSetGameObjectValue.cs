/*
 * Sets a named public property or field by reflection on a scene GameObject picked by an
 * expression. It falls back to the MonoBehaviours on that GameObject. Initialize parses the
 * expression and checks that the action is not on a session trigger. Execute queues a delegate
 * while the presentation is active. That delegate resolves the object and tries the GameObject
 * first, then each MonoBehaviour in GetComponents order, stopping at the first member whose name
 * matches.
 */
using System;

namespace BrisaTec.Ccg
{
    public class GameScriptActionSetGameObjectValue : IGameScriptAction
    {
        public string Object;
        public string FieldName;
        /// <summary>
        /// Value must be assignable to the target member's type; otherwise PropertyInfo.Invoke or
        /// FieldInfo.SetValue throws.
        /// </summary>
        public object Value;

        public IEval<UnityEngine.GameObject> ObjectEval;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            XDebug.Verify(!isSessionTrigger);
            GameScriptEval.ParseOrLog(Object, out ObjectEval);
        }

        public void Execute(ref GameScriptContext context)
        {
            if (XDebug.Verify(ObjectEval != null))
            {
                if (XDebug.Verify(!string.IsNullOrEmpty(FieldName)))
                {
                    if (context.Presentation.IsActive)
                    {
                        // A lambda cannot capture the ref parameter context, so a local copy is
                        // used.
                        var contextCopy = context; // IMPORTANT: Sequence will capture a copy of the context

                        context.Presentation.Sequence(default, PresentationChannel.None, begin: 0.0f, delegate ()
                        {
                            var sceneGameObj = GameScriptEval.Evaluate(ObjectEval, ref contextCopy);
                            if (XDebug.Verify(sceneGameObj != null))
                            {
                                if (TrySetValue(sceneGameObj, FieldName, Value))
                                    return;

                                // Only MonoBehaviour components are searched, so built-in
                                // components such as Transform are never reached.
                                var behaviours = sceneGameObj.GetComponents<UnityEngine.MonoBehaviour>();
                                for (int i = 0; i < behaviours.Length; ++i)
                                {
                                    if (TrySetValue(behaviours[i], FieldName, Value))
                                        return;
                                }

                                // This is reached only when neither the GameObject nor any of its
                                // MonoBehaviours has a member with that exact name.
                                XDebug.Verify(false, "Failed to find property or field named: {0} on {1} to set to {2}", FieldName, sceneGameObj, Value);
                            }
                        });
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns true once a public property or field with the exact, case-sensitive name is
        /// found and written. Properties are checked before fields, so a property wins when both
        /// share a name.
        /// </summary>
        private static bool TrySetValue(object obj, string name, object value)
        {
            var t = obj.GetType();
            var props = t.GetProperties();
            for (int i = 0; i < props.Length; ++i)
            {
                if (name == props[i].Name)
                {
                    // GetSetMethod() returns only a public setter.
                    props[i].GetSetMethod().Invoke(obj, new object[] { value });
                    return true;
                }
            }

            var fields = t.GetFields();
            for (int i = 0; i < fields.Length; ++i)
            {
                if (name == fields[i].Name)
                {
                    fields[i].SetValue(obj, value);
                    return true;
                }
            }

            return false;
        }
    }
}
