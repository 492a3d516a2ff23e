using System;

namespace BrisaTec.Util
{
    /// <summary>A set of flags by index (claimed level rewards, ...), kept in JSON as its count and words.</summary>
    [Serializable]
    public class BitSet
    {
        public int Count;
        public uint[] Bits;

        public BitSet(int count)
        {
            Count = Math.Max(0, count);
            Bits = new uint[(Count + 31) / 32];
        }

        public bool Get(int index)
        {
            return index >= 0 && index < Count && (Bits[index >> 5] & (1u << (index & 31))) != 0;
        }

        /// <summary>Sets the flag; an index past the end grows the set.</summary>
        public void Set(int index)
        {
            if (!XDebug.Verify(index >= 0, "BitSet.Set: negative index {0}", index))
            {
                return;
            }
            if (index >= Count)
            {
                Resize(index + 1);
            }
            Bits[index >> 5] |= 1u << (index & 31);
        }

        /// <summary>Changes the count; flags past a smaller count are cleared.</summary>
        public void Resize(int count)
        {
            count = Math.Max(0, count);
            uint[] bits = new uint[(count + 31) / 32];
            for (int i = 0; i < count && i < Count; i++)
            {
                if (Get(i))
                {
                    bits[i >> 5] |= 1u << (i & 31);
                }
            }
            Bits = bits;
            Count = count;
        }
    }
}
