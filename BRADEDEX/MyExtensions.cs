/*
 * Converts between byte arrays and uppercase hex text; UpdateInfo uses ToByteArray to turn the hex
 * signature string into bytes.
 */
using System;

namespace BRADEDEX
{
    static class MyExtensions
    {
        public static string ToHexString(this byte[] ba)
        {
            // BitConverter gives text such as "0A-FF", and removing the dashes yields "0AFF".
            return (BitConverter.ToString(ba)).Replace("-", "");
        }

        public static byte[] ToByteArray(this string hexstring)
        {
            if (hexstring == null)
                return null;
            // Each byte takes two characters, so "0AFF" gives two bytes, 0x0A and 0xFF.
            int NumberChars = hexstring.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hexstring.Substring(i, 2), 16);
            return bytes;
        }

        public static string ToHexString(this byte b)
        {
            return ToHexString(new byte[] { b });
        }
    }
}
