/*
 * Captures Unity log messages of warning, error and exception type, filters and rate-limits them,
 * and posts each one as a form-encoded report to a configurable host.
 * Application.logMessageReceived is hooked in Awake and unhooked in OnDestroy. Each accepted
 * message becomes a record in an in-memory list, and a single coroutine drains that list one POST
 * at a time. The setters should run before errors arrive: each record captures the environment and
 * username when it is queued, and the URI is built when draining starts. Editor and debug builds
 * queue nothing.
 */
using BrisaTec.Util;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine.Networking;

namespace BrisaTec.Ccg
{
    public class ClientCrashReporter : GlobalSingleton<ClientCrashReporter>
    {
        /// <summary>
        /// Cap on pending records. At the cap, new records are dropped, but a sender is still
        /// started if none is running.
        /// </summary>
        private const int MessageQueueMax = 1000;
        /// <summary>
        /// Lifetime budgets for this instance that are never reset. After 10 warnings and 3 errors
        /// or exceptions, later ones of that kind are ignored.
        /// </summary>
        private const int ReportWarningLimit = 10;
        private const int ReportErrorLimit = 3;

        private readonly List<ClientErrorRecord> MessageQueue = new List<ClientErrorRecord>();
        private string username;

        /// <summary>
        /// Matched as substrings. A message containing any entry is dropped before it counts
        /// against the limits.
        /// </summary>
        private static readonly string[] MessageBlackList = new string[]
        {
            "Something in FMOD hasn't been implemented when it should be! contact support!",
        };

        private const string UrlPath = "/ClientError/";
        private string errorReportHost = "https://reports.example";

        private int reportedErrorCount;
        private int reportedWarningCount;
        /// <summary>
        /// Non-null while DoSend runs. Its finally clears it so the next enqueue can start a new
        /// sender.
        /// </summary>
        private Coroutine SendCoroutine;
        
        private string environment;
        
        public void SetErrorReportHost(string value)
        {
            errorReportHost = value;

            if (!String.IsNullOrEmpty(errorReportHost))
            {
                if (!errorReportHost.Contains("://"))
                {
                    errorReportHost = "https://" + errorReportHost;
                }

                if (errorReportHost.EndsWith("/"))
                {
                    errorReportHost = errorReportHost.Substring(0, errorReportHost.Length - 1);
                }
            }
        }

        public void SetEnvironment(string value)
        {
            environment = value;
        }
        
        public void SetUsername(string value)
        {
            username = value;
        }
        
        /// <summary>
        /// Creates the reporter from its prefab only when no instance exists, so repeated calls do
        /// nothing.
        /// </summary>
        public static void Initialize()
        {
            if (!IsInstantiated)
            {
                Instantiate(GameDatabase.Instance.prefabs.ClientCrashReporter);
            }
        }

        /// <summary>
        /// When the base Awake reports failure, this returns false without subscribing, so only an
        /// accepted instance listens to the log.
        /// </summary>
        public override bool Awake()
        {
            if (!base.Awake())
            {
                return false;
            }

            Application.logMessageReceived += OnLogMessageReceived;

            return true;
        }

        public override void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessageReceived;

            base.OnDestroy();
        }

        private void OnLogMessageReceivedThreaded(string message, string stackTrace, LogType type)
        {
        }

        private void OnLogMessageReceived(string message, string stackTrace, LogType type)
        {
            try
            {
                // The reporter's own lines start with this prefix. Skipping them keeps its
                // diagnostics and failure logs from feeding back into this handler.
                if (String.IsNullOrEmpty(message) || message.StartsWith("+ClientCrashReporter"))
                {
                    return;
                }
                foreach (var messageBlack in MessageBlackList)
                {
                    if (message.Contains(messageBlack))
                    {
                        return;
                    }
                }

                // The budgets are spent here, before the editor or debug check in
                // EnqueueClientErrorRecord, so they run down even when nothing gets queued. Assert
                // and Log types return without being counted.
                if (type == LogType.Error || type == LogType.Exception)
                {
                    if (reportedErrorCount >= ReportErrorLimit)
                    {
                        return;
                    }
                    ++reportedErrorCount;
                }
                else if (type == LogType.Warning)
                {
                    if (reportedWarningCount >= ReportWarningLimit)
                    {
                        return;
                    }
                    ++reportedWarningCount;
                }
                else
                {
                    return;
                }

                string stackTraceArgs = string.Empty;
                string stackTraceUnity = string.Empty;

                // Errors and exceptions also get a managed trace and a Unity trace of the current
                // call. Each capture is guarded separately, so a failure only leaves that one
                // empty.
                if (type == LogType.Error || type == LogType.Exception)
                {
                    try
                    {
                        stackTraceArgs = new System.Diagnostics.StackTrace().ToString();
                    }
                    catch (Exception e)
                    {
                        XDebug.LogError("+ClientCrashReporter.OnLogMessageReceived - Failed System.Diagnostics.StackTrace {0}", e);
                    }
                    try
                    {
                        stackTraceUnity = StackTraceUtility.ExtractStackTrace();
                    }
                    catch (Exception e)
                    {
                        XDebug.LogError("+ClientCrashReporter.OnLogMessageReceived - Failed UnityEngine.StackTraceUtility.ExtractStackTrace {0}", e);
                    }

                    //no need to report multi-line messages. At least 3 lines for string.Empty + stack trace
                    if (String.IsNullOrEmpty(stackTrace) || stackTrace.Count(ch => ch == '\n') < 3)
                    {
                        // Runs only when Unity's trace has fewer than three newlines. This
                        // prefixed line returns through the log callback and is skipped there.
                        XDebug.Log("+ClientCrashReporter Message:{0} StackTraceEx:\n{1}\n{2}",
                            message, stackTraceArgs ?? string.Empty, stackTraceUnity ?? string.Empty);
                    }
                }

                // Warnings reach this point with both extra traces empty.
                EnqueueClientErrorRecord(message, stackTrace, stackTraceArgs, stackTraceUnity, type);
            }
            catch (Exception e)
            {
                XDebug.LogError("+ClientCrashReporter.OnLogMessageReceived({0}, {1}, {2}) - Unhandled exception: {3}",
                    message ?? string.Empty, stackTrace ?? string.Empty, type, e);
            }
        }

        private void EnqueueClientErrorRecord(string message, string stackTraceArg, string stackTraceSys, string stackTraceUnity, LogType logType)
        {
            // In the editor or in debug builds nothing is queued or sent, although the limits
            // above were already consumed.
            if (Application.isEditor || Debug.isDebugBuild)
            {
                return;
            }
            // Version, branch and revision are fixed literals. The timestamp is UTC.
            ClientErrorRecord clientError = new ClientErrorRecord(DateTime.UtcNow, "0.15.2.17", "v15.2", 13269, environment, username, message, stackTraceArg, stackTraceSys, stackTraceUnity, logType.ToString());
            if(MessageQueue.Count < MessageQueueMax)
            {
            	MessageQueue.Add(clientError);
            }

            // Only one sender runs at a time. Records added while it waits on a request are picked
            // up by its loop.
            if (SendCoroutine == null)
            {
                this.SafeStartCoroutine(ref SendCoroutine, DoSend());
            }
        }

        private IEnumerator DoSend()
        {
            try
            {
                string uri = errorReportHost + UrlPath;
                // Sends in arrival order, oldest first. A record is removed before its request is
                // made, and the loop also sends anything appended during a yield.
                while (MessageQueue.Count > 0)
                {
                    ClientErrorRecord error = MessageQueue[0];
                    MessageQueue.RemoveAt(0);

                    StringBuilder form = new StringBuilder();
                    HttpUtil.AppendFormKeyValue(form, "ClientTimestamp", error.ClientTimestamp.ToString("o"));
                    HttpUtil.AppendFormKeyValue(form, "Version", error.Version);
                    HttpUtil.AppendFormKeyValue(form, "Branch", error.Branch);
                    HttpUtil.AppendFormKeyValue(form, "Revision", error.Revision.ToString());
                    HttpUtil.AppendFormKeyValue(form, "Environment", error.Environment);
                    HttpUtil.AppendFormKeyValue(form, "Username", error.Username);
                    HttpUtil.AppendFormKeyValue(form, "LogType", error.LogType);
                    HttpUtil.AppendFormKeyValue(form, "Message", error.Message);
                    HttpUtil.AppendFormKeyValue(form, "StackTraceArg", error.StackTraceArg);
                    HttpUtil.AppendFormKeyValue(form, "StackTraceSys", error.StackTraceSys);
                    HttpUtil.AppendFormKeyValue(form, "StackTraceUnity", error.StackTraceUnity);

                    // Builds a new request for each record, posting the UTF-8 form body as
                    // application/x-www-form-urlencoded.
                    UnityWebRequest webRequest = new UnityWebRequest(uri);
                    webRequest.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form.ToString()));
                    webRequest.uploadHandler.contentType = "application/x-www-form-urlencoded";
                    webRequest.downloadHandler = new DownloadHandlerBuffer();
                    webRequest.method = "POST";
                    
                    yield return webRequest.SendWebRequest();
                    
                    // Only network errors count as failures. HTTP error statuses are logged as
                    // uploaded, with their code. In both cases the record is not put back.
                    if (webRequest.isNetworkError)
                    {
                        XDebug.Log("+ClientCrashReporter - Failed to upload error: {0} to {1}", webRequest.error, uri);
                    }
                    else
                    {
                        XDebug.Log("+ClientCrashReporter - Uploaded error StatusCode: {0}; response: {1}; error: {2}", 
                            webRequest.responseCode, webRequest.downloadHandler.text, error.Message);
                    }
                }
            }
            finally
            {
                // Clearing this when the loop ends, or when an exception escapes it, lets the next
                // EnqueueClientErrorRecord start a sender again.
                SendCoroutine = null;
            }
        }

    }
}
