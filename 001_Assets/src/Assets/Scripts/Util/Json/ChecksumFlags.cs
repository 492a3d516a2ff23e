using System;

namespace BrisaTec.Ccg
{
    /// <summary>What a game state's Checksum/Print leaves out.</summary>
    [Flags]
    public enum ChecksumFlags
    {
        None = 0,
        /// <summary>Leave out instance ids, which differ between games that are otherwise equal.</summary>
        IgnoreIid = 1,
    }
}
