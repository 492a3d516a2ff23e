/*
 * Formats log calls into timestamped lines and sends them to Unity's console or to handlers set by
 * the caller. Every writing path follows the same chain. A public overload compares its level with
 * Level, builds the text with formatMessage (after XDebug.SafeFormatArgs for the generic
 * overloads), and passes it to handleLogMessage, which picks the Unity call or override by level.
 * The caller's source file and line reach that text through the CallerFilePath and
 * CallerLineNumber parameters on each public method. Assert forwards to Verify, and Verify logs
 * through the level-taking Log overloads, so it obeys the same Level filter and the same
 * overrides.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace BrisaTec
{
    /// <summary>
    /// Stores only two optional output handlers and one threshold; nothing else is kept between
    /// calls. One configured instance can therefore serve every caller, and its settings can be
    /// changed between any two calls.
    /// </summary>
    public class XLog : ILog, ILogBase
    {
        /// <summary>
        /// Level used by the Log overloads that take no LogLevel argument. Each of them copies it
        /// into a local const, so changing it here moves all of them at once.
        /// </summary>
        const LogLevel UnspecifiedLogLevel = LogLevel.Info;

        #region unity
        /// <summary>
        /// When non-null, receives each Error-level message in place of UnityEngine.Debug.LogError,
        /// already formatted with timestamp, file and line. It is read on every call, so it can be
        /// set or cleared at any time. Assigning with = replaces an earlier handler, while +=
        /// chains handlers as with any delegate.
        /// </summary>
        public Action<string> LogErrorOverride;
        /// <summary>
        /// Warning-level counterpart of LogErrorOverride, read on every call in the same way. It
        /// gets the finished line, not the raw format string or its arguments.
        /// </summary>
        public Action<string> LogWarningOverride;
        /// <summary>
        /// Threshold for every output path: a call writes only when Level &lt;= the call's level
        /// under LogLevel's ordering. For example, with Level set to LogLevel.Warning, LogError
        /// writes when Warning &lt;= Error holds, and plain Log writes only if Warning &lt;= Info
        /// holds. There is no initializer, so it starts as default(LogLevel) until set.
        /// </summary>
        public LogLevel Level { get; set; }
        #endregion

        #region ILog interface
        #region Verbose
        public void LogVerbose(string message, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1>(string format, T1 t1, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2>(string format, T1 t1, T2 t2, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3, T4, T5>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3, T4, T5, T6>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3, T4, T5, T6, T7>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }

        public void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0) { }
        #endregion

        #region Log
        /// <summary>
        /// Writes message at UnspecifiedLogLevel. The text skips XDebug.SafeFormatArgs, and
        /// formatMessage inserts it as a format argument, so braces in it appear literally.
        /// </summary>
        public void Log(string message, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            // All formatting sits inside this branch, so a call that Level filters out costs one
            // comparison and builds no strings.
            if (Level <= logLevel)
            {
                // The parameter is reused to hold the finished line, which carries timestamp, file
                // and line in front of the caller's text.
                message = formatMessage(logLevel, file, line, message);
                handleLogMessage(logLevel, message, file, line);
            }
        }

        /// <summary>
        /// Same as the overload above, but the caller chooses the level. That level also decides
        /// which Unity call or override handleLogMessage uses. A value outside the four handled
        /// cases still passes if it compares high enough, and then reaches the default branch of
        /// handleLogMessage.
        /// </summary>
        public void Log(LogLevel level, string message, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Compared against the passed level, not UnspecifiedLogLevel.
            if (Level <= level)
            {
                message = formatMessage(level, file, line, message);
                handleLogMessage(level, message, file, line);
            }
        }

        /// <summary>
        /// Arguments arrive as typed parameters rather than an array, so a call dropped by the
        /// Level check allocates nothing. The array below, and the boxing of any value-type
        /// argument, happen only inside the branch.
        /// </summary>
        public void Log<T1>(string format, T1 t1, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                // Values go into a new array in parameter order, t1 first. Whatever
                // XDebug.SafeFormatArgs returns becomes the body that formatMessage prefixes.
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        /// <summary>
        /// This and the following overloads differ from Log&lt;T1&gt; only in how many values go
        /// into the array.
        /// </summary>
        public void Log<T1, T2>(string format, T1 t1, T2 t2, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        public void Log<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            // Five arguments produce a five-element array in the order t1 to t5.
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6, T7>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6, T7, T8>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        /// <summary>
        /// Ten is the largest argument count offered, here and in the LogWarning and LogError
        /// groups.
        /// </summary>
        public void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel logLevel = UnspecifiedLogLevel;
            if (Level <= logLevel)
            {
                var message = formatMessage(logLevel, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
                handleLogMessage(logLevel, message, file, line);
            }
        }

        /// <summary>
        /// Level-taking counterparts of the generic overloads above. Verify&lt;T0&gt; through
        /// Verify&lt;T0, T1, T2, T3, T4&gt; log at Error through the first five of them.
        /// </summary>
        public void Log<T1>(LogLevel level, string format, T1 t1, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // As in Log(LogLevel, string), the filter uses the caller's level, so the same call
            // can be silent or not depending on both Level and this argument.
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2>(LogLevel level, string format, T1 t1, T2 t2, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Packs five values, like the unlevelled five-argument Log, but tags the line with the
            // caller's level.
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6, T7>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6, T7, T8>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(LogLevel level, string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
                handleLogMessage(level, message, file, line);
            }
        }
        #endregion

        #region LogWarning
        /// <summary>
        /// Level is fixed at Warning, so output goes to LogWarningOverride when set and to
        /// UnityEngine.Debug.LogWarning otherwise.
        /// </summary>
        public void LogWarning(string message, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                message = formatMessage(level, file, line, message);
                handleLogMessage(level, message, file, line);
            }
        }

        /// <summary>
        /// The formatted warning overloads repeat the filter-then-format pattern with the level
        /// fixed. Each one differs only in the array length passed to XDebug.SafeFormatArgs.
        /// </summary>
        public void LogWarning<T1>(string format, T1 t1, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2>(string format, T1 t1, T2 t2, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3 }));
                // The line is handed on with level Warning, which sends it to the warning branch
                // of handleLogMessage.
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3, T4, T5>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3, T4, T5, T6>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3, T4, T5, T6, T7>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Warning;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
                handleLogMessage(level, message, file, line);
            }
        }
        #endregion

        #region LogError
        /// <summary>
        /// Level is fixed at Error, and output is routed through LogErrorOverride when set. If
        /// Level compares above Error, even these calls are dropped.
        /// </summary>
        public void LogError(string message, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                message = formatMessage(level, file, line, message);
                handleLogMessage(level, message, file, line);
            }
        }

        /// <summary>
        /// Formatted error overloads follow the same shape as LogWarning&lt;T1&gt; onward,
        /// differing only in the constant level.
        /// </summary>
        public void LogError<T1>(string format, T1 t1, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2>(string format, T1 t1, T2 t2, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2, T3>(string format, T1 t1, T2 t2, T3 t3, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2, T3, T4>(string format, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2, T3, T4, T5>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2, T3, T4, T5, T6>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2, T3, T4, T5, T6, T7>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2, T3, T4, T5, T6, T7, T8>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 }));
                handleLogMessage(level, message, file, line);
            }
        }

        public void LogError<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9 }));
                handleLogMessage(level, message, file, line);
            }
        }

        /// <summary>
        /// Ten-argument form; no error overload takes more.
        /// </summary>
        public void LogError<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string format, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            const LogLevel level = LogLevel.Error;
            if (Level <= level)
            {
                var message = formatMessage(level, file, line, XDebug.SafeFormatArgs(format, new object[] { t1, t2, t3, t4, t5, t6, t7, t8, t9, t10 }));
                handleLogMessage(level, message, file, line);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds the single line that every output path prints: a UTC timestamp, then the caller
        /// file, the caller line and the message.
        /// </summary>
        protected string formatMessage(LogLevel level, string file, int line, string message)
        {
            // Uses UTC, so the stamp does not shift with the machine's time zone. In a .NET custom
            // format string, "/" and ":" stand for the current culture's date and time separators,
            // so the printed characters can vary by culture. fff adds milliseconds.
            var currTimeText = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", DateTime.UtcNow);
            return string.Format("{0} {1}@{2}: {3}", currTimeText, file, line, message);
        }


        /// <summary>
        /// Handles appending debug log messages with special text formatting.
        /// </summary>
        /// <param name="level">The severity of the log message.</param>
        /// <param name="file">File calling the log message.</param>
        /// <param name="line">Line number calling the log message.</param>
        /// <param name="message">The message.</param>
        public void XDebugLogAdapter(LogLevel level, string file, int line, string message)
        {
            // Applies the same filter as the public overloads to text the caller has already
            // built. Nothing is run through XDebug.SafeFormatArgs here. Its parameter order
            // matches formatMessage rather than Log, which lets it be passed where a method taking
            // level, file, line and message is expected.
            if (Level <= level)
            {
                handleLogMessage(level, formatMessage(level, file, line, message), file, line);
            }
        }
        /// <summary>
        /// Final dispatch for all output. By this point filtering and formatting are done, so level
        /// only chooses the destination.
        /// </summary>
        private void handleLogMessage(LogLevel level, string message, string file, int line)
        {
            switch (level)
            {
                // Verbose and Info both go to UnityEngine.Debug.Log, so in the Unity console they
                // differ only in their text.
                case LogLevel.Verbose:
                    UnityEngine.Debug.Log(message);
                    break;
                case LogLevel.Info:
                    UnityEngine.Debug.Log(message);
                    break;
                case LogLevel.Warning:
                    // The override is checked on each call. When it is set,
                    // UnityEngine.Debug.LogWarning is not called, so the line reaches the console
                    // only if the handler writes it there.
                    if (LogWarningOverride != null)
                        LogWarningOverride(message);
                    else
                        UnityEngine.Debug.LogWarning(message);
                    break;
                case LogLevel.Error:
                    // Same rule for errors: a set LogErrorOverride fully replaces
                    // UnityEngine.Debug.LogError for this message.
                    if (LogErrorOverride != null)
                        LogErrorOverride(message);
                    else
                        UnityEngine.Debug.LogError(message);
                    break;
                // Any other value, an enum member not listed above or a cast integer, first
                // produces an error naming the value, then the message as a normal log. Neither
                // override is used on this path.
                default:
                    UnityEngine.Debug.LogError(string.Format("Unhandled log level: {0}", level));
                    UnityEngine.Debug.Log(message);
                    break;
            }
        }

        #region Assert
        /// <summary>
        /// The Conditional attributes make the compiler drop calls to this method, including
        /// evaluation of their arguments, wherever the calling code is compiled without DEBUG or
        /// DEVELOPMENT_BUILD defined. Because of this, Assert returns nothing, while Verify stays
        /// in every build and returns the condition.
        /// </summary>
        [Conditional("DEBUG"), Conditional("DEVELOPMENT_BUILD")]
        public void Assert(bool condition, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // file and line are forwarded so the logged error points at the Assert caller, not at
            // this file.
            Verify(condition, gg,  file, line);
        }

        [Conditional("DEBUG"), Conditional("DEVELOPMENT_BUILD")]
        public void Assert(bool condition, string message, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // The message goes through Verify(bool, string, ...) unformatted, so braces in it are
            // printed as written.
            Verify(condition, message, gg, file, line);
        }

        /// <summary>
        /// Formatted asserts go up to four values, one fewer than the Verify overloads offer.
        /// </summary>
        [Conditional("DEBUG"), Conditional("DEVELOPMENT_BUILD")]
        public void Assert<T0>(bool condition, string format, T0 arg0, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            // Resolves to Verify<T0>, which formats and logs at Error only when condition is
            // false.
            this.Verify(condition, format, arg0, gg, file, line);
        }

        [Conditional("DEBUG"), Conditional("DEVELOPMENT_BUILD")]
        public void Assert<T0, T1>(bool condition, string format, T0 arg0, T1 arg1, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            this.Verify(condition, format, arg0, arg1, gg, file, line);
        }

        [Conditional("DEBUG"), Conditional("DEVELOPMENT_BUILD")]
        public void Assert<T0, T1, T2>(bool condition, string format, T0 arg0, T1 arg1, T2 arg2, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            this.Verify(condition, format, arg0, arg1, arg2, gg, file, line);
        }

        [Conditional("DEBUG"), Conditional("DEVELOPMENT_BUILD")]
        public void Assert<T0, T1, T2, T3>(bool condition, string format, T0 arg0, T1 arg1, T2 arg2, T3 arg3, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            this.Verify(condition, format, arg0, arg1, arg2, arg3, gg, file, line);
        }
        #endregion

        #region Verify
        /// <summary>
        /// Returns condition unchanged, so a caller can write if (!Verify(x)) return; and keep that
        /// guard in all builds. On failure it logs a fixed text at Error. Level can still hide that
        /// text, but the return value is false either way.
        /// </summary>
        public bool Verify(bool condition, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                // default(ParamGuard) fills the gg slot so that file and line bind positionally to
                // the caller's values. Without it, CallerFilePath and CallerLineNumber would fill
                // in this file and this line instead.
                Log(LogLevel.Error, "Verify failed", default(ParamGuard), file, line);
            }

            return condition;
        }

        /// <summary>
        /// On failure, message is logged as written through Log(LogLevel, string, ...), so it is
        /// not treated as a format string.
        /// </summary>
        public bool Verify(bool condition, string message, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                Log(LogLevel.Error, message, default(ParamGuard), file, line);
            }

            return condition;
        }

        /// <summary>
        /// The text is built only on failure. With condition true nothing is formatted or boxed
        /// here, though the caller has already evaluated the arguments.
        /// </summary>
        public bool Verify<T0>(bool condition, string format, T0 arg0, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                // Goes through the level-taking Log<T1>, so the Level filter and LogErrorOverride
                // both apply to the failure message.
                this.Log(LogLevel.Error, format, arg0, default(ParamGuard), file, line);
            }
            return condition;
        }

        public bool Verify<T0, T1>(bool condition, string format, T0 arg0, T1 arg1, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                this.Log(LogLevel.Error, format, arg0, arg1, default(ParamGuard), file, line);
            }
            // The result does not depend on whether the message was actually written.
            return condition;
        }

        public bool Verify<T0, T1, T2>(bool condition, string format, T0 arg0, T1 arg1, T2 arg2, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                this.Log(LogLevel.Error, format, arg0, arg1, arg2, default(ParamGuard), file, line);
            }
            return condition;
        }

        public bool Verify<T0, T1, T2, T3>(bool condition, string format, T0 arg0, T1 arg1, T2 arg2, T3 arg3, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                this.Log(LogLevel.Error, format, arg0, arg1, arg2, arg3, default(ParamGuard), file, line);
            }
            return condition;
        }

        /// <summary>
        /// Five values is the most any Verify overload takes.
        /// </summary>
        public bool Verify<T0, T1, T2, T3, T4>(bool condition, string format, T0 arg0, T1 arg1, T2 arg2, T3 arg3, T4 arg4, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                this.Log(LogLevel.Error, format, arg0, arg1, arg2, arg3, arg4, default(ParamGuard), file, line);
            }
            return condition;
        }

        /// <summary>
        /// Same contract as Verify(bool) but at Warning. A failure therefore goes to
        /// LogWarningOverride when set, and it is written only if Level compares at or below
        /// Warning.
        /// </summary>
        public bool VerifyWarn(bool condition, ParamGuard gg = default, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            if (!condition)
            {
                // The fixed text differs from the one Verify(bool) writes, so the two kinds of
                // failure can be told apart in the output.
                Log(LogLevel.Warning, "Verify warn failed", default(ParamGuard), file, line);
            }

            // The condition is returned even when the warning was filtered out, so callers can
            // branch on it exactly as with Verify.
            return condition;
        }
        #endregion
    }
}
