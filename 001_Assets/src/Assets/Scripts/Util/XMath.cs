/*
 * Provides numeric helpers for min, max, clamp, abs, rounding to a step, linear interpolation and
 * tolerance comparison. Most are written as plain comparisons, whose results with NaN or reversed
 * bounds depend on argument order.
 */
using System;

namespace BrisaTec.Util
{
    public static class XMath
    {
        /// <summary>
        /// This int Max is the only Max or Min overload declared as an extension. So 3.Max(5)
        /// compiles, while the long, float and double forms must be called as XMath.Max.
        /// </summary>
        public static int Max(this int a, int b) => a > b ? a : b;
        public static long Max(long a, long b) => a > b ? a : b;
        /// <summary>
        /// Because a &gt; b is false whenever either argument is NaN, Max(NaN, 1) gives 1 while
        /// Max(1, NaN) gives NaN.
        /// </summary>
        public static float Max(float a, float b) => a > b ? a : b;
        public static double Max(double a, double b) => a > b ? a : b;
        /// <summary>
        /// On a tie both Max&lt;T&gt; and Min&lt;T&gt; return a, which matters when CompareTo
        /// reports distinct values as equal.
        /// </summary>
        public static T Max<T>(T a, T b) where T : IComparable<T> => a.CompareTo(b) >= 0 ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static uint Min(uint a, uint b) => a < b ? a : b;
        public static long Min(long a, long b) => a < b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static double Min(double a, double b) => a < b ? a : b;
        public static T Min<T>(T a, T b) where T : IComparable<T> => a.CompareTo(b) <= 0 ? a : b;
        /// <summary>
        /// Every Clamp here tests min first. With min greater than max, Clamp(5, 10, 0) gives 10
        /// and Clamp(15, 10, 0) gives 0.
        /// </summary>
        public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
        public static long Clamp(long value, long min, long max) => value < min ? min : (value > max ? max : value);
        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
        public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);
        public static int Abs(int value) => value < 0 ? -value : value;
        public static long Abs(long value) => value < 0 ? -value : value;
        public static float Abs(float value) => value < 0 ? -value : value;
        public static double Abs(double value) => value < 0 ? -value : value;
        public static float Square(float value) => value * value;
        public static float Pow(float value, float power) => (float)Math.Pow(value, power);

        public static bool Approximately(float a, float b)
        {
            // The tolerance is one millionth of the larger magnitude but never below 8 ×
            // float.Epsilon, so values near zero still get some slack. For example, 1000 and
            // 1000.0005 differ by about 0.0005, within the 0.001 tolerance, and count as equal.
            return Approximately(a, b, Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8));
        }

        public static bool Approximately(this float a, float b, float epsilon) => Math.Abs(a - b) <= epsilon;

        /// <summary>Linear from a to b as t goes from 0 to 1, clamped.</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);

        /// <summary>Linear from a to b as value goes from refMin to refMax, clamped.</summary>
        public static float LerpRef(float a, float b, float value, float refMin, float refMax)
        {
            // An empty reference range returns b instead of dividing by zero. For example,
            // LerpRef(0, 10, 5, 0, 20) computes t = 0.25 and returns 2.5.
            return refMax == refMin ? b : Lerp(a, b, (value - refMin) / (refMax - refMin));
        }

        /// <summary>Rounds value to the nearest multiple of step.</summary>
        public static float Round(this float value, float step) => step == 0 ? value : (float)Math.Round(value / step) * step;

        /// <summary>Rounds value up to the next multiple of step.</summary>
        public static float RoundUp(this float value, float step) => step == 0 ? value : (float)Math.Ceiling(value / step) * step;

        /// <summary>value within [min, max], for any ordered type.</summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) < 0 ? min : (value.CompareTo(max) > 0 ? max : value);
        }
    }
}
