using System;

namespace BrisaTec.Util
{
    public static class EnumUtil
    {
        /// <summary>Reads an enum value by its name (any case) or number; false if it names no defined value.</summary>
        public static bool TryParse<T>(string text, out T value) where T : struct, Enum
        {
            return Enum.TryParse(text, true, out value) && Enum.IsDefined(typeof(T), value);
        }

        public static string GetName<T>(T value) where T : struct, Enum
        {
            return Enum.GetName(typeof(T), value);
        }
    }
}
