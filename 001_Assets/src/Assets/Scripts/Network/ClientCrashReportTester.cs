/*
 * Deliberately produces each kind of failure the crash reporter listens for: a thrown exception, a
 * null dereference, a logged error, a warning and a failed verify.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class ClientCrashReportTester : MonoBehaviour
    {
        public void ThrowException()
        {
            throw new System.Exception("this is at test exception");
        }

        public void NullReference()
        {
            GameObject goNull = null;
            // Throws a NullReferenceException because the local is null.
            goNull.ToString();
        }

        public void LogError()
        {
            XDebug.LogError("Test log error");
        }

        public void LogWarning()
        {
            XDebug.LogWarning("Test log warning");
        }

        public void VerifyFail()
        {
            XDebug.Verify(false, "Test verify fail");
        }
    }
}
