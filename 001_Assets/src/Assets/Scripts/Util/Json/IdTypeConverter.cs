using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace BrisaTec.Util
{
    /// <summary>
    /// Turns the game's id structs (GUID, IID, DBID) into their text and back, for JSON values and dictionary keys:
    /// Newtonsoft.Json writes a type with such a converter as a string. The id type supplies a static TryParse(string, out T).
    /// </summary>
    public class IdTypeConverter : TypeConverter
    {
        private readonly Type type;

        public IdTypeConverter(Type type)
        {
            this.type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                var args = new object[] { text, null };
                var tryParse = type.GetMethod("TryParse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string), type.MakeByRefType() }, null);
                if (!(bool)tryParse.Invoke(null, args))
                {
                    throw new FormatException(string.Format("Not a {0}: '{1}'", type.Name, text));
                }
                return args[1];
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null)
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>Reads a decimal value, or a hex value written with "0x".</summary>
        public static bool TryParseUInt64(string text, out ulong value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return ulong.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            }
            return ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }
    }
}
