// Stand-in for Unity's UnityEngine.Application: what the project reads of the host application.
namespace UnityEngine
{
	public static partial class Application
	{
		/// <summary>
		/// Log messages reach the threaded event synchronously, on the thread that calls
		/// RaiseLogMessage.
		/// </summary>
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceivedThreaded;

		internal static void ForgetDestroyedListeners()
		{
			logMessageReceived = EngineLoop.Alive(logMessageReceived);
			logMessageReceivedThreaded = EngineLoop.Alive(logMessageReceivedThreaded);
		}

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			RaiseLogMessageMainThread(condition, stackTrace, type);
			var handler = logMessageReceivedThreaded;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}
	}
}
