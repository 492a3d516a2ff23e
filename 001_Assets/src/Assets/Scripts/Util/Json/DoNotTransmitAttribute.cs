using System;

namespace BrisaTec.Util
{
    /// <summary>Not written when the JSON is for the network (Json.OptionFlags.Transmit).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoNotTransmitAttribute : Attribute
    {
    }
}
