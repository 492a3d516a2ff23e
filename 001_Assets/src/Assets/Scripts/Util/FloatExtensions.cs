namespace BrisaTec.Util
{
    public static class FloatExtensions
    {
        /// <summary>The smallest power of two that is not below the value (1 for values up to 1): the full size of a texture.</summary>
        public static float GetPowerOfTwoCeiling(this float value)
        {
            float power = 1.0f;
            while (power < value)
            {
                power *= 2.0f;
            }
            return power;
        }
    }
}
