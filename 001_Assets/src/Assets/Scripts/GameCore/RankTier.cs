namespace BrisaTec.Ccg
{
    using System;
    /// <summary>
    /// The underlying type is int.
    /// </summary>
    public enum RankTier
    {
        None = 0,

        Bronze = 1,
        Silver,
        Gold,
        Mythril,

        /// <summary>
        /// Last is one past Mythril; Unspecified and League_of_Holders share its value, and
        /// Unranked shares None's.
        /// </summary>
        Last,

        Start = Bronze,
        Unranked = None,
        Unspecified = Last,
        League_of_Holders = Last
    }

    /// <summary>
    /// The underlying type is int.
    /// </summary>
    [Flags]
    public enum PlayerSetupFlags {
        Developer = 1 << 0,
        QMode = 1 << 1,
    }
}
