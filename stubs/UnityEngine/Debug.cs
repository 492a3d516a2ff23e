// Stand-in for Unity's UnityEngine.Debug, LogType, StackTraceUtility and Application's log event: the host's console, written to standard output.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}

	public static class Debug
	{
		// The host runs as a release player.
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception);
		}

		private static void Write(LogType type, object message)
		{
			var text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.RaiseLogMessage(text, type == LogType.Log ? string.Empty : Environment.StackTrace, type);
		}
	}
}
