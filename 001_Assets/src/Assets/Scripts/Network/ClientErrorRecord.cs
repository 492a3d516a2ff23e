/*
 * Holds one client log entry as eleven readonly fields set once by the constructor, so a record
 * cannot change after it is built; unlike the messages around it, it is neither Serializable nor a
 * NetMessage.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>An error or warning logged by the client, as the crash reporter uploads it.</summary>
	public class ClientErrorRecord
	{
		/// <summary>
		/// Stored as passed; the constructor does no conversion to UTC.
		/// </summary>
		public readonly DateTime ClientTimestamp;
		public readonly string Version;
		public readonly string Branch;
		public readonly int Revision;
		/// <summary>
		/// Inside this class the bare name refers to this field, not System.Environment.
		/// </summary>
		public readonly string Environment;
		public readonly string Username;
		public readonly string Message;
		public readonly string StackTraceArg;
		public readonly string StackTraceSys;
		public readonly string StackTraceUnity;
		public readonly string LogType;

		public ClientErrorRecord(DateTime clientTimestamp, string version, string branch, int revision, string environment, string username,
			string message, string stackTraceArg, string stackTraceSys, string stackTraceUnity, string logType)
		{
			ClientTimestamp = clientTimestamp;
			Version = version;
			Branch = branch;
			Revision = revision;
			Environment = environment;
			Username = username;
			Message = message;
			StackTraceArg = stackTraceArg;
			StackTraceSys = stackTraceSys;
			StackTraceUnity = stackTraceUnity;
			LogType = logType;
		}
	}
}
