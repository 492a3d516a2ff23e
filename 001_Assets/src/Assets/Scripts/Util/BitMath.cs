namespace BrisaTec.Util
{
	public static class BitMath
	{
		/// <summary>How many bits of the value are 1.</summary>
		public static int CountSetBits(ulong value)
		{
			int count = 0;
			while (value != 0)
			{
				value &= value - 1;
				count++;
			}
			return count;
		}

		/// <summary>The value with its bytes in the reverse order (its other endianness).</summary>
		public static ulong SwapBytes(this ulong value)
		{
			ulong result = 0;
			for (int i = 0; i < 8; i++)
			{
				result = (result << 8) | (value & 0xFF);
				value >>= 8;
			}
			return result;
		}
	}
}
