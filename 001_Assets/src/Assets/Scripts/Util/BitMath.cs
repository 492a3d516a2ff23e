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
	}
}
