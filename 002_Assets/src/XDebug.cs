/*
 * Provides a static logging front end for the program. Every Log, LogWarning, LogError,
 * LogVerbose, Assert, Verify and VerifyWarn overload that takes format arguments formats its
 * message through SafeFormatArgs, then hands the level, caller file, caller line and text to
 * logToDefault, which passes them to one shared XLog instance. The static constructor runs before
 * first use: it fills ProcessId and EntryProcessVersion, calls LoadEditorPrefs and attaches
 * UnityLogCallback to Unity's threaded log event, which raises FatalErrorDetected on Unity errors,
 * exceptions and asserts. LogVerbose and Assert are compiled out of callers unless DEBUG or
 * DEVELOPMENT_BUILD is defined. Verify and VerifyWarn run in every build and return their
 * condition.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace BrisaTec
{
    public static class XDebug
    {
        /// <summary>
        /// Starts at Info. The getter returns this field, and the setter stores into it before
        /// calling SaveEditorPrefs, so that call runs with the new level already in place.
        /// </summary>
        private static LogLevel logLevel = LogLevel.Info;
        public static LogLevel LogLevel
        {
            get
            {
                return logLevel;
            }
            set
            {
                logLevel = value;
                // Runs on every assignment, including one that stores the value the field already
                // holds.
                SaveEditorPrefs();
            }
        }

        /// <summary>
        /// False by default, so BreakIntoDebugger does not reach Debugger.Break until some caller
        /// turns this on through the property.
        /// </summary>
        private static bool breakIntoDebuggerOnErrors = false;

        public static bool BreakIntoDebuggerOnErrors
        {
            get
            {
                return breakIntoDebuggerOnErrors;
            }
            set
            {
                breakIntoDebuggerOnErrors = value;
                SaveEditorPrefs();
            }
        }

        /// <summary>
        /// Set to true by UnityLogCallback on Unity errors, exceptions and asserts. Nothing in this
        /// class clears it, so once raised it stays true until a caller assigns false through the
        /// public setter.
        /// </summary>
        public static bool FatalErrorDetected { get; set; }
        // The guard that a call passes to say where its own arguments end (see ParamGuard); Expect() marks a message that is expected.
        public static ParamGuard Param { get { return default(ParamGuard); } }
        public static ParamGuard Expect() { return default(ParamGuard); }
        /// <summary>
        /// These static readonly fields start from their initializers. The static constructor may
        /// still reassign them, and if its lookups throw, these defaults stand.
        /// </summary>
        public static readonly int ProcessId = 0;
        public static readonly string EntryProcessVersion = "0.0.0.0";

        /// <summary>
        /// Runs once, before the first access to any static member of XDebug, and only after all
        /// static field initializers, LogInstanceInternal included, so the logger already exists
        /// when this body runs.
        /// </summary>
        static XDebug()
        {
            try
            {
                // Any exception from the process query is swallowed, which leaves ProcessId at 0.
                ProcessId = Process.GetCurrentProcess().Id;
            }
            catch (Exception)
            {
            }

            try
            {
                // GetEntryAssembly can return null, for example when the process was not started
                // from a managed executable, and the null check then keeps the default version.
                // Any exception from GetVersionInfo, such as for a location it cannot read, lands
                // in the catch below with the same result.
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly != null)
                {
                    var versionInfo = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
                    if (versionInfo != null)
                    {
                        EntryProcessVersion = versionInfo.FileVersion;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Prefs are loaded before the Unity hook is attached, so any values LoadEditorPrefs
            // sets are in place before the first callback can run.
            LoadEditorPrefs();

            // This is the threaded variant, so Unity invokes the handler on whichever thread
            // logged and not only on the main thread. UnityLogCallback therefore must stay free of
            // main-thread-only Unity calls.
            UnityEngine.Application.logMessageReceivedThreaded += UnityLogCallback;
        }


        public static void Exit()
        {

        }

        /// <summary>
        /// Applies args to format only when there is at least one argument. Example:
        /// SafeFormatArgs("hp={0}", 5) gives "hp=5". SafeFormatArgs("{0}+{1}", 1) throws
        /// FormatException inside because index 1 has no argument, so the result becomes "Failed to
        /// format {0}+{1}. exception: " followed by the exception text.
        /// </summary>
        public static string SafeFormatArgs(string format, params object[] args)
        {
            string result;
            // With no arguments the text comes back untouched: braces stay literal, and an escaped
            // "{{" is not reduced to "{". A generic overload passing a single null still arrives
            // as a one-element array, so it is formatted and the null renders as empty text.
            if (args == null || args.Length == 0)
            {
                return format;
            }

            try
            {
                // Each {n} in format must be below args.Length. The generic callers pass exactly
                // as many elements as they have type parameters.
                result = string.Format(format, args);
            }
            catch (FormatException e)
            {
                // The failed format is passed as an argument rather than as the pattern, so its
                // own braces cannot break this fallback call. Only FormatException is turned into
                // text here; other exceptions from string.Format, such as one for a null format,
                // reach the caller.
                result = string.Format("Failed to format {0}. exception: {1}", format, e);
            }

            return result;
        }

        /// <summary>
        /// The single logger behind every call in this class. It is created by a static
        /// initializer, so it exists before the static constructor body runs.
        /// </summary>
        private static readonly XLog LogInstanceInternal = new XLog();
        /// <summary>
        /// Exposes that same instance as ILog, so code writing through LogInstance and code calling
        /// the static methods here share one logger and its overrides.
        /// </summary>
        public static ILog LogInstance
        {
            get { return LogInstanceInternal; }
        }
        /// <summary>
        /// Both override properties read and write straight through to the shared instance. XDebug
        /// keeps no copy, so a value set here is the one LogInstance carries too.
        /// </summary>
        public static Action<string> LogErrorOverride
        {
            get { return LogInstanceInternal.LogErrorOverride; }
            set { LogInstanceInternal.LogErrorOverride = value; }
        }
        public static Action<string> LogWarningOverride
        {
            get { return LogInstanceInternal.LogWarningOverride; }
            set { LogInstanceInternal.LogWarningOverride = value; }
        }

        /// <summary>
        /// Only Exception, Error and Assert raise the flag; Log and Warning entries leave it as it
        /// is. Example: a Debug.LogError call anywhere in the process arrives with LogType.Error
        /// and sets FatalErrorDetected.
        /// </summary>
        private static void UnityLogCallback(string condition, string stackTrace, UnityEngine.LogType type)
        {
            if (type == UnityEngine.LogType.Exception || type == UnityEngine.LogType.Error || type == UnityEngine.LogType.Assert)
            {
                FatalErrorDetected = true;
            }
        }

        /// <summary>
        /// The one path into the logger for every public method here. File and line are whatever
        /// the caller-info attributes filled in at the call site, unless a caller passed them
        /// explicitly.
        /// </summary>
        private static void logToDefault(LogLevel level, string file, int line, string message)
        {
            LogInstanceInternal.XDebugLogAdapter(level, file, line, message);
        }

        /// <summary>
        /// With two Conditional attributes the call is kept when either DEBUG or DEVELOPMENT_BUILD
        /// is defined in the calling code's compilation. Otherwise the compiler drops the whole
        /// call, including evaluation of its arguments.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose(string message, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // The message is logged as given, without formatting, so any braces in it appear
            // literally.
            logToDefault(LogLevel.Verbose, file, line, message);
        }

        // A ParamGuard argument is the guard, never a format argument: of the overloads that fit, the one with fewer format arguments is taken.
        [OverloadResolutionPriority(2)]
        public static void Log(string message, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Logged at Info without passing through SafeFormatArgs, so "{0}" in message stays as
            // written.
            logToDefault(LogLevel.Info, file, line, message);
        }

        public static void LogWarning(string message, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Same as Log but at Warning level, again with no formatting.
            logToDefault(LogLevel.Warning, file, line, message);
        }

        public static void LogError(string message, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Logged at Error with no formatting; braces in message stay literal.
            logToDefault(LogLevel.Error, file, line, message);
        }

        /// <summary>
        /// Each generic verbose overload boxes its typed arguments into an object array for
        /// SafeFormatArgs. Like the plain overload, the whole call, boxing included, disappears
        /// when neither symbol is defined.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1>(string message, T1 t1, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2>(string message, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3>(string message, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3, T4>(string message, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3, t4 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3, T4, T5>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3, t4, t5 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3, T4, T5, T6>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3, t4, t5, t6 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3, T4, T5, T6, T7>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Verbose, file, line, SafeFormatArgs(message, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
        }

        /// <summary>
        /// Priority 1 places this below the plain Log at 2 and above the wider Log overloads, which
        /// carry no attribute and so sit at 0. Example: Log("hp={0}", 5, XDebug.Param) also fits
        /// Log&lt;T1, T2&gt; with T2 as ParamGuard; priority picks this overload and logs "hp=5".
        /// </summary>
        [OverloadResolutionPriority(1)]
        public static void Log<T1>(string format, T1 t1, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1 }));
        }

        /// <summary>
        /// From two arguments up, the Log, LogWarning and LogError overloads differ only in level
        /// and argument count. A format that names more indices than the arguments given falls back
        /// to the failure text from SafeFormatArgs.
        /// </summary>
        public static void Log<T1, T2>(string format, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2 }));
        }

        public static void Log<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3 }));
        }

        public static void Log<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
        }

        public static void Log<T1, T2, T3, T4, T5>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
        }

        public static void Log<T1, T2, T3, T4, T5, T6>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
        }

        public static void Log<T1, T2, T3, T4, T5, T6, T7>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
        }

        public static void Log<T1, T2, T3, T4, T5, T6, T7, T8>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
        }

        public static void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
        }

        public static void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Info, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
        }

        /// <summary>
        /// Warning-level counterparts of the generic Log overloads; none of them carries a priority
        /// attribute.
        /// </summary>
        public static void LogWarning<T1>(string format, T1 t1, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1 }));
        }

        public static void LogWarning<T1, T2>(string format, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2 }));
        }

        public static void LogWarning<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3 }));
        }

        public static void LogWarning<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
        }

        public static void LogWarning<T1, T2, T3, T4, T5>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
        }

        public static void LogWarning<T1, T2, T3, T4, T5, T6>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
        }

        public static void LogWarning<T1, T2, T3, T4, T5, T6, T7>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
        }

        public static void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
        }

        public static void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
        }

        public static void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
        }

        /// <summary>
        /// Error-level counterparts. The text is always built on the caller's thread before
        /// logToDefault runs.
        /// </summary>
        public static void LogError<T1>(string format, T1 t1, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1 }));
        }

        public static void LogError<T1, T2>(string format, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2 }));
        }

        public static void LogError<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3 }));
        }

        public static void LogError<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
        }

        public static void LogError<T1, T2, T3, T4, T5>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
        }

        public static void LogError<T1, T2, T3, T4, T5, T6>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
        }

        public static void LogError<T1, T2, T3, T4, T5, T6, T7>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
        }

        public static void LogError<T1, T2, T3, T4, T5, T6, T7, T8>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
        }

        public static void LogError<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
        }

        public static void LogError<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
        }

        /// <summary>
        /// Conditional methods must return void, so Assert gives no result and cannot guard the
        /// code after it; Verify returns its condition for that. On failure it logs the fixed text
        /// "Assert failed" at Error, with the location taken from file and line.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert(bool condition, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, "Assert failed");
            }
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert(bool condition, string message, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // The message is logged only when condition is false, and it is never formatted.
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, message);
            }
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert<T1>(bool condition, string format, T1 t1, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Formatting and boxing happen inside this branch, so a passing assert costs only the
            // evaluation of its arguments, and in builds without either symbol not even that.
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1 }));
            }
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert<T1, T2>(bool condition, string format, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2 }));
            }
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert<T1, T2, T3>(bool condition, string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3 }));
            }
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert<T1, T2, T3, T4>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
            }
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert<T1, T2, T3, T4, T5>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
            }
        }

        [Conditional("DEBUG")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Assert<T1, T2, T3, T4, T5, T6>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
            }
        }

        /// <summary>
        /// Not conditional: it runs in every build and returns condition unchanged, so it can sit
        /// inside an if. Example: if (!XDebug.VerifyWarn(list.Count &gt; 0)) return; with an empty
        /// list logs "VerifyWarn failed" at Warning and returns false.
        /// </summary>
        [OverloadResolutionPriority(3)]
        public static bool VerifyWarn(bool condition, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, "VerifyWarn failed");
            }
            return condition;
        }

        /// <summary>
        /// Priorities 3, 2 and 1 on the first three overloads decide when a guard argument makes
        /// several fit. For instance, VerifyWarn(ok, "text", XDebug.Param) takes this message
        /// overload over VerifyWarn&lt;T1&gt; with T1 as ParamGuard.
        /// </summary>
        [OverloadResolutionPriority(2)]
        public static bool VerifyWarn(bool condition, string message, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, message);
            }
            return condition;
        }

        /// <summary>
        /// Formats only on failure, so a passing check never builds the argument array.
        /// </summary>
        [OverloadResolutionPriority(1)]
        public static bool VerifyWarn<T1>(bool condition, string format, T1 t1, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1 }));
            }
            return condition;
        }

        public static bool VerifyWarn<T1, T2>(bool condition, string format, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2 }));
            }
            return condition;
        }

        public static bool VerifyWarn<T1, T2, T3>(bool condition, string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3 }));
            }
            return condition;
        }

        public static bool VerifyWarn<T1, T2, T3, T4>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
            }
            return condition;
        }

        public static bool VerifyWarn<T1, T2, T3, T4, T5>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
            }
            return condition;
        }

        public static bool VerifyWarn<T1, T2, T3, T4, T5, T6>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Warning, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
            }
            return condition;
        }

        /// <summary>
        /// Same shape as VerifyWarn, but logs at Error and uses the fixed text "Verify failed" when
        /// no message is given. Priorities 2 and 1 cover only the two non-generic overloads;
        /// Verify&lt;T1&gt; and the wider overloads carry none.
        /// </summary>
        [OverloadResolutionPriority(2)]
        public static bool Verify(bool condition, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, "Verify failed");
            }
            return condition;
        }

        /// <summary>
        /// Example: Verify(index &lt; count, "index out of range", XDebug.Param) fits this overload
        /// and also Verify&lt;T1&gt; with T1 as ParamGuard. Priority 1 over 0 takes this one, which
        /// logs the message as it is.
        /// </summary>
        [OverloadResolutionPriority(1)]
        public static bool Verify(bool condition, string message, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, message);
            }
            return condition;
        }

        /// <summary>
        /// Returns condition as given, so callers branch on the original value whether or not
        /// anything was logged.
        /// </summary>
        public static bool Verify<T1>(bool condition, string format, T1 t1, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1 }));
            }
            return condition;
        }

        public static bool Verify<T1, T2>(bool condition, string format, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2 }));
            }
            return condition;
        }

        public static bool Verify<T1, T2, T3>(bool condition, string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3 }));
            }
            return condition;
        }

        public static bool Verify<T1, T2, T3, T4>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
            }
            return condition;
        }

        public static bool Verify<T1, T2, T3, T4, T5>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
            }
            return condition;
        }

        public static bool Verify<T1, T2, T3, T4, T5, T6>(bool condition, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard), [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                logToDefault(LogLevel.Error, file, line, SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
            }
            return condition;
        }

        /// <summary>
        /// Reads the property on each call, so changing BreakIntoDebuggerOnErrors at runtime takes
        /// effect on the next call here.
        /// </summary>
        internal static void BreakIntoDebugger(string errorMessage)
        {
            if (BreakIntoDebuggerOnErrors)
            {
                // Signals a breakpoint to an attached debugger; what happens when none is attached
                // depends on the runtime.
                Debugger.Break();
            }
        }

        /// <summary>
        /// Builds a "method@file:line" label for the first stack frame outside this file.
        /// </summary>
        private static string GetCallSite()
        {
            // Passing true captures file and line data. Without symbol information GetFileName
            // returns null for the frames, and the loop skips them all.
            var stackTrace = new StackTrace(true);
            // Frame 0 is GetCallSite itself, followed by its callers in order, so the walk passes
            // this file's own frames before it reaches outside code.
            for (int i = 0; i < stackTrace.FrameCount; ++i)
            {
                var frame = stackTrace.GetFrame(i);
                if (frame != null)
                {
                    var fileName = frame.GetFileName();
                    // This is a substring match on the full path: any frame whose path contains
                    // XDebug.cs is treated as part of this class and skipped.
                    if (fileName != null && !fileName.Contains("XDebug.cs"))
                    {
                        var method = frame.GetMethod();
                        var methodName = method != null ? method.Name : "";
                        return String.Format("{0}@{1}:{2}", methodName, Path.GetFileName(fileName), frame.GetFileLineNumber());
                    }
                }
            }

            // Empty when no frame has a file name outside this file, such as when symbols are
            // missing.
            return "";
        }

        /// <summary>
        /// Called once from the static constructor, before the Unity log hook is attached.
        /// </summary>
        private static void LoadEditorPrefs()
        {
        }

        /// <summary>
        /// Called from the LogLevel and BreakIntoDebuggerOnErrors setters after the backing field
        /// is updated, so it runs with the new value in place.
        /// </summary>
        private static void SaveEditorPrefs()
        {
        }
    }

}
