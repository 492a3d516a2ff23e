/*
 * XResult reports success as a null Error, and XResult<T> adds a Result value. Its constructors
 * are protected or private, so callers go through the static factories. FromError substitutes
 * "UnknownError" for a null message, so a failure never reads as success.
 */
namespace BrisaTec.Util
{
    /// <summary>The outcome of an operation: success, or the error (a localization key or message) it failed with.</summary>
    public class XResult
    {
        /// <summary>
        /// Shared success object; its Error is null because the constructor creates an XError only
        /// for a non-null message.
        /// </summary>
        public static readonly XResult SuccessInstance = new XResult(null);

        public XError Error { get; }
        public bool IsFaulted => Error != null;
        public bool Success => Error == null;

        protected XResult(string error)
        {
            Error = error != null ? new XError(error) : null;
        }

        public static XResult FromError(string error)
        {
            return new XResult(error ?? "UnknownError");
        }

        public static XResult<T> FromResult<T>(T result)
        {
            return XResult<T>.FromResult(result);
        }
    }

    public class XResult<T> : XResult
    {
        public T Result { get; }

        private XResult(T result, string error) : base(error)
        {
            Result = result;
        }

        public static new XResult<T> FromError(string error)
        {
            return new XResult<T>(default(T), error ?? "UnknownError");
        }

        public static XResult<T> FromResult(T result)
        {
            return new XResult<T>(result, null);
        }
    }
}
