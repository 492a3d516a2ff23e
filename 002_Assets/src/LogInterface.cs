/*
 * Declares the logging contract as a severity enum and an interface. Each interface member takes a
 * message and optional typed values, and the compiler stamps the call site's file path and line
 * onto the call. Every method ends with the same three parameters: a defaulted guard, then the
 * caller file, then the caller line. When a call leaves these out, its location is filled in at
 * compile time. Level on the base interface is the only state the contract exposes. The interface
 * holds signatures only, so the implementing class decides what is written, filtered or returned.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace BrisaTec
{
    /// <summary>
    /// Members take implicit values 0 to 6 in declaration order (Verbose 0, Error 3, Production 6).
    /// Reordering or inserting a member renumbers every later one for any code that stores or
    /// compares levels as integers.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Info,
        Warning,
        Error,
        // Levels that only the server's log takes (ClientController.LogToServer)
        Log,
        /// <summary>
        /// Logic and Production come after Error, so they are numerically above every client-side
        /// level. A comparison such as level &gt; LogLevel.Error is true for Log, Logic and
        /// Production alike.
        /// </summary>
        Logic,
        Production
    }

    /// <summary>
    /// Holds only the level, so code that needs to read or change it can depend on ILogBase without
    /// pulling in the many logging overloads of ILog.
    /// </summary>
    public interface ILogBase
    {
        /// <summary>
        /// Has both a getter and a setter, so any holder of the interface can change the level at
        /// run time. What the value gates is left to the implementing class.
        /// </summary>
        LogLevel Level { get; set; }
    }

    /// <summary>
    /// Extends ILogBase, so every logger also carries Level. The compiler supplies CallerFilePath
    /// and CallerLineNumber values only when the caller leaves those arguments out. A wrapper that
    /// forwards to these methods must therefore pass on the file and line it received itself, or
    /// the wrapper's own location is recorded instead.
    /// </summary>
    public interface ILog : ILogBase
    {
        //Level 为 Verbose 的日志 ----------
        void LogVerbose(string message, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        //Level 为 Info 的日志 ----------
        [OverloadResolutionPriority(1)]
        void Log(string message, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// The string-first Info overload above has OverloadResolutionPriority 1, and this one
        /// keeps the default of 0. Wherever both are applicable to one call, the compiler drops
        /// this overload before ranking candidates. Taking the level as a runtime value lets one
        /// call site choose its severity.
        /// </summary>
        void Log(LogLevel level, string message, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        //Level 为 Warn 的日志 -----------
        void LogWarning(string message, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        //Level 为 Error 的日志 ----------
        void LogError(string message, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        //条件检查，判断是否出发 Error 级别的日志
        // - 返回 bool 是为了不引入其他模块时不中断其他模块逻辑
        bool Verify(bool condition, ParamGuard gg = default(ParamGuard),
                    [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        // - 返回 bool 是为了不引入其他模块时不中断其他模块逻辑
        bool VerifyWarn(bool condition, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);



        // 以下是带模板参数的版本，⚠️ 涉及属性不宜访问，特别是`所有`的属性访问  -----------------------

        //Level 为 Verbose 的日志

        void LogVerbose<T1>(string message, T1 t1, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Every argument, t1 and t2 included, is evaluated by the caller before the call, whatever
        /// Level holds. A costly property read passed here is paid even if the entry is never
        /// written, so pass locals already in hand.
        /// </summary>
        void LogVerbose<T1, T2>(string message, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Each T is inferred from its argument. A value-type argument such as an int binds
        /// directly as its T with no boxing at the call, which an object parameter would require.
        /// </summary>
        void LogVerbose<T1, T2, T3>(string message, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogVerbose<T1, T2, T3, T4>(string message, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogVerbose<T1, T2, T3, T4, T5>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogVerbose<T1, T2, T3, T4, T5, T6>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogVerbose<T1, T2, T3, T4, T5, T6, T7>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Ten is the largest count in this family, so a LogVerbose call with eleven values after
        /// the message matches no overload.
        /// </summary>
        void LogVerbose<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10,
                 ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);



        //Level 为 Info 的日志
        void Log<T1>(string message, T1 t1, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Within a family, overloads differ only in how many typed values follow the message, so
        /// the compiler picks one by argument count. The message string is passed as given, and how
        /// the values are combined with it is up to the implementation.
        /// </summary>
        void Log<T1, T2>(string message, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// The guard comes after the last typed value, so inference never sees it. It stays
        /// defaulted, and file and line still fill in, unless the caller names or positions them
        /// explicitly.
        /// </summary>
        void Log<T1, T2, T3>(string message, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4>(string message, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6, T7>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6, T7, T8>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Same shape as the LogVerbose family with ten typed values, but reached through the Log
        /// name. The non-generic Log(string) carries the raised resolution priority, and these
        /// generic forms do not.
        /// </summary>
        void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10,
                 ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        //废弃LogLevel的接口，但是下放强包含类型的接口
        void Log<T1>(LogLevel level, string message, T1 t1, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// The first parameter is LogLevel rather than string, so a call starting with a string
        /// never binds to these level-taking forms. Likewise, a call starting with a LogLevel never
        /// binds to the string-first family, since no implicit conversion exists between the two.
        /// </summary>
        void Log<T1, T2>(LogLevel level, string message, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Any LogLevel compiles here, including the server-only Log, Logic and Production, and so
        /// does a cast value outside the declared members such as (LogLevel)9. The signature itself
        /// restricts nothing.
        /// </summary>
        void Log<T1, T2, T3>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6, T7>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6, T7, T8>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Widest level-taking form. The level, like every other argument, is evaluated before the
        /// call.
        /// </summary>
        void Log<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(LogLevel level, string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10,
                 ParamGuard gg = default(ParamGuard),
                 [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);


        //Level 为 Warn 的日志
        void LogWarning<T1>(string message, T1 t1, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// As in every family, values after the message are positional. Swapping two arguments of
        /// different types still compiles and only changes which T each one binds to.
        /// </summary>
        void LogWarning<T1, T2>(string message, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogWarning<T1, T2, T3>(string message, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogWarning<T1, T2, T3, T4>(string message, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogWarning<T1, T2, T3, T4, T5>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogWarning<T1, T2, T3, T4, T5, T6>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogWarning<T1, T2, T3, T4, T5, T6, T7>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Ten typed values is also the limit for warnings. To log more, combine the values before
        /// the call.
        /// </summary>
        void LogWarning<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10,
                        ParamGuard gg = default(ParamGuard),
                        [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);



        //Level 为 Error 的日志
        void LogError<T1>(string message, T1 t1, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// The typed Error forms take a message only. Verify has no typed variants, so a failed
        /// check that should report values needs a separate LogError call.
        /// </summary>
        void LogError<T1, T2>(string message, T1 t1, T2 t2, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogError<T1, T2, T3>(string message, T1 t1, T2 t2, T3 t3, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogError<T1, T2, T3, T4>(string message, T1 t1, T2 t2, T3 t3, T4 t4, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogError<T1, T2, T3, T4, T5>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogError<T1, T2, T3, T4, T5, T6>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogError<T1, T2, T3, T4, T5, T6, T7>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogError<T1, T2, T3, T4, T5, T6, T7, T8>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        void LogError<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

        /// <summary>
        /// Last and widest overload. With the message, ten values, the guard, file and line, it has
        /// fourteen parameters, and only the final three have defaults.
        /// </summary>
        void LogError<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(string message, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8, T9 t9, T10 t10,
                      ParamGuard gg = default(ParamGuard),
                      [CallerFilePath] string file = null, [CallerLineNumber] int line = 0);

    }
}
