using System.Runtime.CompilerServices;

namespace BrisaTec.Util
{
    /// <summary>Checks that log an error through XDebug, with the caller's file and line, when they fail; each returns whether it held.</summary>
    public static class Verify
    {
        public static bool That(bool condition, string message = "Verify failed", [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            return XDebug.Verify(condition, message, default(ParamGuard), file, line);
        }

        public static bool IsNotNull(object value, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            bool notNull = value is UnityEngine.Object unityObject ? unityObject != null : value != null;
            return XDebug.Verify(notNull, "Verify.IsNotNull failed", default(ParamGuard), file, line);
        }
    }
}
