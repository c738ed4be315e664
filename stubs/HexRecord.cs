// Stand-in helper: the check of one Intel-HEX line, for the bootloader stand-in and the
// configurator stand-in's flash mode.
using System;

namespace Stubs
{
    static class HexRecord
    {
        public const byte EndOfFile = 1;

        /// <summary>
        /// True when the line is one record: a colon, then hex byte pairs in which the length byte
        /// counts the data and all bytes sum to 0 (modulo 256). Type is the record type.
        /// </summary>
        public static bool Check(string line, out byte type)
        {
            type = 0;
            if (line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
                return false;

            byte[] bytes = new byte[(line.Length - 1) / 2];
            int sum = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                try { bytes[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16); }
                catch (FormatException) { return false; }
                sum += bytes[i];
            }

            type = bytes[3];
            return bytes[0] == bytes.Length - 5 && (sum & 0xFF) == 0;
        }
    }
}
