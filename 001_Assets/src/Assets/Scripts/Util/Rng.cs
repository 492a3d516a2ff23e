using System;

namespace BrisaTec.Util
{
    /// <summary>
    /// The game's random numbers: a 64-bit linear congruential state with a permuted output (PCG XSH-RR).
    /// The whole state is the public seed, so a game saved to JSON goes on with the same numbers after loading.
    /// </summary>
    [Serializable]
    public class Rng : RngBase
    {
        private const ulong Multiplier = 6364136223846793005UL;
        private const ulong Increment = 1442695040888963407UL;

        public ulong seed;

        public Rng() : this(1u)
        {
        }

        public Rng(uint seed)
        {
            SetSeed(seed);
        }

        public Rng(Rng other)
        {
            this.seed = other.seed;
        }

        public static uint GetClockSeed()
        {
            return (uint)DateTime.UtcNow.Ticks ^ (uint)(DateTime.UtcNow.Ticks >> 32);
        }

        public void SetSeed(ulong newSeed)
        {
            seed = newSeed;
        }

        protected override uint NextUint()
        {
            ulong old = seed;
            seed = unchecked(old * Multiplier + Increment);
            uint xorshifted = (uint)(((old >> 18) ^ old) >> 27);
            int rot = (int)(old >> 59);
            return (xorshifted >> rot) | (xorshifted << ((-rot) & 31));
        }
    }
}
