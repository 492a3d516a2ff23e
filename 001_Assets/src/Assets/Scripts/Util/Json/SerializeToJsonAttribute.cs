using System;

namespace BrisaTec.Ccg
{
    /// <summary>A non-public (or [NonSerialized]) field that the game's JSON still writes and reads.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeToJsonAttribute : Attribute
    {
    }
}
