using System;
using System.ComponentModel;
using System.Globalization;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// The instance id of an entity of one game. SGame hands them out in order (GenerateIID) after its static range.
    /// JSON: a string of the decimal value (so it can also be a dictionary key).
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(IdTypeConverter))]
    public struct IID : IEquatable<IID>, IComparable<IID>
    {
        public static readonly IID Invalid = new IID(0u);

        public uint value;

        public IID(uint value)
        {
            this.value = value;
        }

        public bool IsValid => value != 0;

        public void Increment()
        {
            value++;
        }

        public static bool TryParse(string text, out IID iid)
        {
            bool ok = IdTypeConverter.TryParseUInt64(text, out ulong v) && v <= uint.MaxValue;
            iid = ok ? new IID((uint)v) : Invalid;
            return ok;
        }

        public static explicit operator uint(IID iid) => iid.value;

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
        public bool Equals(IID other) => value == other.value;
        public override bool Equals(object obj) => obj is IID other && value == other.value;
        public override int GetHashCode() => (int)value;
        public int CompareTo(IID other) => value.CompareTo(other.value);
        public static bool operator ==(IID a, IID b) => a.value == b.value;
        public static bool operator !=(IID a, IID b) => a.value != b.value;
    }
}
