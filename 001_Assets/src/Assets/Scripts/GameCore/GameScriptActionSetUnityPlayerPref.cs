/*
 * Writes one value to Unity PlayerPrefs while the presentation is active, choosing the setter from
 * Value's runtime type. Strings, ints and floats are stored, and null deletes the key.
 * PlayerPrefs.Save follows each successful change.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class GameScriptActionSetUnityPlayerPref : IGameScriptAction
    {
        public string Key;
        public object Value;

        #region IGameScriptAction
        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }

        public void Execute(ref GameScriptContext context)
        {
            if (context.Presentation.IsActive)
            {
                context.Presentation.Sequence(default, PresentationChannel.None, begin: 0.0f, delegate
                {
                    // Only these exact boxed types match. A boxed long or double, such as 5L or
                    // 1.5d, falls through to the failure branch below.
                    if (Value is string stringValue)
                    {
                        PlayerPrefs.SetString(Key, stringValue);
                    }
                    else if (Value is int intValue)
                    {
                        PlayerPrefs.SetInt(Key, intValue);
                    }
                    else if (Value is float floatValue)
                    {
                        PlayerPrefs.SetFloat(Key, floatValue);
                    }
                    else if (Value == null)
                    {
                        PlayerPrefs.DeleteKey(Key);
                    }
                    else
                    {
                        XDebug.Verify(false, "Failed to set unity player prefs key: {0} to value: {1}. Unhandled type: {2}", Key, Value, Value?.GetType().ToString() ?? "(null)");
                        // Returning here skips Save, so an unsupported type leaves PlayerPrefs
                        // unchanged.
                        return;
                    }

                    PlayerPrefs.Save();
                });
            }
        }

        #endregion
    }
}
