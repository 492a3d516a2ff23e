/*
 * Supplies the 32-bit draws behind RngBase's ranges. The constructor spreads the seed over the
 * 624-word state and sets index to N, so the first NextUint twists the whole state before reading
 * word 0. Each call tempers one word, and after 624 calls the state is twisted again.
 */
namespace BrisaTec.Util
{
    /// <summary>The Mersenne Twister (MT19937, 32 bits): a long-period generator for the non-game randomness.</summary>
    public class MTRng : RngBase
    {
        private const int N = 624;
        private const int M = 397;
        private readonly uint[] mt = new uint[N];
        private int index;

        public MTRng(uint seed)
        {
            mt[0] = seed;
            for (int i = 1; i < N; i++)
            {
                mt[i] = unchecked(1812433253u * (mt[i - 1] ^ (mt[i - 1] >> 30)) + (uint)i);
            }
            index = N;
        }

        protected override uint NextUint()
        {
            if (index >= N)
            {
                twist();
            }
            uint y = mt[index++];
            y ^= y >> 11;
            y ^= (y << 7) & 0x9D2C5680u;
            y ^= (y << 15) & 0xEFC60000u;
            y ^= y >> 18;
            return y;
        }

        private void twist()
        {
            for (int i = 0; i < N; i++)
            {
                // Joins the top bit of word i with the low 31 bits of the next word. The % N wraps
                // i+1 and i+M past the end, so words near the end read words already twisted in
                // this pass.
                uint y = (mt[i] & 0x80000000u) | (mt[(i + 1) % N] & 0x7FFFFFFFu);
                uint next = mt[(i + M) % N] ^ (y >> 1);
                mt[i] = (y & 1u) != 0 ? next ^ 0x9908B0DFu : next;
            }
            index = 0;
        }
    }
}
