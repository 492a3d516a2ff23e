/*
 * Derived generators supply only NextUint, and the ranges here build on it. GenerateInt goes
 * through GenerateUint, which may draw several times to stay unbiased.
 */
namespace BrisaTec.Util
{
    /// <summary>The ranges of IRng, built on one source of 32 random bits.</summary>
    public abstract class RngBase : IRng
    {
        protected abstract uint NextUint();

        public uint GenerateUint(uint max)
        {
            if (max == 0)
            {
                return 0;
            }
            // Rejection sampling: no bias towards the low numbers.
            uint limit = uint.MaxValue - (uint.MaxValue % max);
            uint r;
            // With max 10, limit is 4294967295 - 5 = 4294967290, a multiple of 10. Draws at or
            // above it are redrawn, so each remainder 0..9 is equally likely.
            do
            {
                r = NextUint();
            } while (r >= limit);
            return r % max;
        }

        public int GenerateInt(int max)
        {
            XDebug.Verify(max >= 0, "GenerateInt: negative max {0}", max);
            return max <= 0 ? 0 : (int)GenerateUint((uint)max);
        }

        public int GenerateInt(int min, int max)
        {
            if (max < min)
            {
                int t = min; min = max; max = t;
            }
            // Counts both ends in long: min -5 and max 5 give 11 values, -5..5.
            return (int)(min + (long)GenerateUint((uint)((long)max - min + 1)));
        }

        public double GenerateDouble()
        {
            ulong bits = ((ulong)NextUint() << 21) ^ (NextUint() >> 11);
            // Keeps 53 bits, the precision of a double, over 2^53, so the result lies in [0, 1).
            return (bits & ((1UL << 53) - 1)) / (double)(1UL << 53);
        }
    }
}
