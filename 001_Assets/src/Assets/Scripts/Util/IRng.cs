namespace BrisaTec.Util
{
    /// <summary>A seeded, deterministic source of random numbers: the same seed gives the same sequence.</summary>
    public interface IRng
    {
        /// <summary>A number in [0, max).</summary>
        int GenerateInt(int max);

        /// <summary>A number in [min, max], both ends included.</summary>
        int GenerateInt(int min, int max);

        /// <summary>A number in [0, max).</summary>
        uint GenerateUint(uint max);

        /// <summary>A number in [0, 1).</summary>
        double GenerateDouble();
    }
}
