namespace BrisaTec
{
    // Stands between a log call's own arguments and its [CallerFilePath]/[CallerLineNumber] ones,
    // so that an extra argument can never be taken for the file or the line by mistake.
    public struct ParamGuard
    {
    }
}
