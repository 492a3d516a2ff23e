using System;

namespace BrisaTec.Util
{
    /// <summary>Not written to JSON while it holds its type's default value (null, 0, false, ...).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OmitIfDefaultAttribute : Attribute
    {
    }
}
