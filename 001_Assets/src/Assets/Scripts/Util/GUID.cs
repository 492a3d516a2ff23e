using System;
using System.ComponentModel;
using System.Globalization;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// The 64-bit identity of a piece of game data (card, deck, mission, ...).
    /// Its text (and its JSON, a string) is the decimal value, as in the constants of the code; TryParse also reads "0x" hex.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(IdTypeConverter))]
    public struct GUID : IEquatable<GUID>, IComparable<GUID>
    {
        public static readonly GUID Invalid = new GUID(0UL);

        public ulong value;

        public GUID(ulong value)
        {
            this.value = value;
        }

        public GUID(long value)
        {
            this.value = (ulong)value;
        }

        public bool IsValid => value != 0;

        public static bool TryParse(string text, out GUID guid)
        {
            bool ok = IdTypeConverter.TryParseUInt64(text, out ulong v);
            guid = new GUID(v);
            return ok;
        }

        public string ToHexString()
        {
            return "0x" + value.ToString("X16", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public bool Equals(GUID other) => value == other.value;
        public override bool Equals(object obj) => obj is GUID other && value == other.value;
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(GUID other) => value.CompareTo(other.value);
        public static bool operator ==(GUID a, GUID b) => a.value == b.value;
        public static bool operator !=(GUID a, GUID b) => a.value != b.value;
        public static explicit operator GUID(ulong value) => new GUID(value);
        public static explicit operator ulong(GUID guid) => guid.value;
    }
}
