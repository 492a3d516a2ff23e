namespace BrisaTec
{
    // Stands between a log call's own arguments and its [CallerFilePath]/[CallerLineNumber] ones,
    // so that an extra argument can never be taken for the file or the line by mistake.
    // Callers may pass one of the named values to say so explicitly; the logger reads none of them.
    public struct ParamGuard
    {
        public static readonly ParamGuard Guard = default(ParamGuard);
        public static readonly ParamGuard Standard = default(ParamGuard);
        public static readonly ParamGuard Explicit = default(ParamGuard);
        public static readonly ParamGuard Null = default(ParamGuard);
        public static readonly ParamGuard NotZero = default(ParamGuard);
        public static readonly ParamGuard NotZeroOrNull = default(ParamGuard);
        public static readonly ParamGuard _ = default(ParamGuard);
    }
}
