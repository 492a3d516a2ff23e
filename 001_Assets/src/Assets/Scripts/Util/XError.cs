namespace BrisaTec.Util
{
    /// <summary>The error an XResult failed with: its message (a localization key or a text).</summary>
    public class XError
    {
        public string ErrorMsg { get; }

        public XError(string errorMsg)
        {
            ErrorMsg = errorMsg;
        }

        public override string ToString()
        {
            return ErrorMsg;
        }
    }
}
