using System;
using System.IO;

namespace Client.Business
{
    public static class Helper
    {
        /// <summary>
        /// The program's version from the project file. True gives the long form with all four
        /// parts ("1.0.0.0"), which the version check compares with the release-live server's;
        /// false gives the short form ("1.0") for the window title.
        /// </summary>
        public static string GetAppVersion(bool full)
        {
            Version version = typeof(Helper).Assembly.GetName().Version;
            return full ? version.ToString() : version.ToString(2);
        }

        /// <summary>
        /// The program's data folder below the user's local application data; created on demand.
        /// </summary>
        public static string GetProductDir()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BRADEDEX", "DeviceDownload");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// One product's firmware folder below the data folder. The folder name is in lower case
        /// whatever case the product is given in, so "BRADEDEX_M3" and "bradedex_m3" reach the same
        /// folder on a case-sensitive file system too.
        /// </summary>
        public static string GetFirmwareDir(string product)
        {
            string dir = Path.Combine(GetProductDir(), "firmware", product.ToLowerInvariant());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// True in an internal build, one built with -p:Intern=true; only that offers test versions.
        /// </summary>
        public static bool CheckIntern()
        {
#if INTERN
            return true;
#else
            return false;
#endif
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: polynomial 0x1021, start 0xFFFF, not reflected, no final XOR
        /// ("123456789" gives 0x29B1). Club systems and SmartHub 5 check their firmware with it.
        /// </summary>
        public static ushort CalculateCrc16FromByteArray(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// CRC-16/MODBUS: polynomial 0x8005 reflected (0xA001), start 0xFFFF, no final XOR
        /// ("123456789" gives 0x4B37). The other device types check their firmware with it.
        /// </summary>
        public static ushort CalculateCrcFromByteArray(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        public static byte[] SubArray(byte[] data, int index, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
