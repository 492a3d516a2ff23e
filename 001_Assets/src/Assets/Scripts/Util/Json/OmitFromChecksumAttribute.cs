using System;

namespace BrisaTec.Util
{
    /// <summary>Left out of the checksum (CRC32.AddObject); still written to JSON.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OmitFromChecksumAttribute : Attribute
    {
    }
}
