using System;
using System.Text;
using BrisaTec.Ccg;

namespace BrisaTec.Util
{
    /// <summary>CRC-32 (the IEEE polynomial) over values, to compare game states and data between client and server.</summary>
    public static class CRC32
    {
        private static readonly uint[] table = createTable();

        private static uint[] createTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                t[n] = c;
            }
            return t;
        }

        public static uint Add(byte value, uint crc)
        {
            crc = ~crc;
            crc = table[(crc ^ value) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        public static uint Add(uint value, uint crc)
        {
            for (int i = 0; i < 4; i++)
            {
                crc = Add((byte)(value >> (8 * i)), crc);
            }
            return crc;
        }

        public static uint Add(int value, uint crc) => Add((uint)value, crc);

        public static uint Add(ulong value, uint crc) => Add((uint)(value >> 32), Add((uint)value, crc));

        public static uint Add(float value, uint crc) => Add(BitConverter.SingleToUInt32Bits(value), crc);

        public static uint Add(bool value, uint crc) => Add(value ? (byte)1 : (byte)0, crc);

        public static uint Add(GUID guid, uint crc) => Add(guid.value, crc);

        /// <summary>
        /// Adds an object's JSON (its serialized fields) less the [OmitFromChecksum] ones. Like the game state's Print,
        /// strb (if given) gets a line "label: json [crc]" of what went in.
        /// </summary>
        public static uint AddObject(object value, uint crc = 0, StringBuilder strb = null, string label = null)
        {
            string json = Json.WriteForChecksum(value);
            foreach (byte b in Encoding.UTF8.GetBytes(json))
            {
                crc = Add(b, crc);
            }
            if (strb != null)
            {
                strb.AppendFormat("{0}: {1} [{2:x}]\n", label ?? (value == null ? "null" : value.GetType().Name), json, crc);
            }
            return crc;
        }
    }
}
