using System;
using System.Buffers.Binary;
using System.Text;

namespace Client.Business
{
    /// <summary>
    /// What a device reports about itself in the data of its reply to the info command (1):
    /// <code>
    /// byte  0      status, 0 when accepted
    /// byte  1      device type (the value of DeviceType)
    /// byte  2      address of the update commands
    /// byte  3      active flight, 1 during a race or training
    /// bytes 4, 5   firmware version, major and minor ("3.07" for 3 and 7)
    /// byte  6      hardware version
    /// bytes 7-10   serial number, low byte first
    /// bytes 11-12  country code, ASCII ("DE")
    /// bytes 13-16  configuration, ASCII, padded with zeros
    /// bytes 17-    device name, ASCII, padded with zeros
    /// </code>
    /// </summary>
    public class DeviceInfo
    {
        public DeviceType DeviceType { get; set; }

        public byte address { get; set; }

        public bool ActiveFlight { get; set; }

        public string VersionPretty { get; set; } = string.Empty;

        /// <summary>
        /// The version on the scale of Client.Legacy.Firmware.String2Double, the one the catalogue's
        /// versions and factory-reset bounds are compared on.
        /// </summary>
        public double VersionForFirmwareCompare
        {
            get { return Legacy.Firmware.String2Double(VersionPretty); }
        }

        public string HardwareVersion { get; set; } = string.Empty;

        public string Serialnumber { get; set; } = string.Empty;

        public string Country { get; set; } = string.Empty;

        public string VersionConfiguration { get; set; } = string.Empty;

        public string DeviceName { get; set; } = string.Empty;

        public DeviceInfo()
        {
        }

        public DeviceInfo(byte[] data)
        {
            DeviceType = (DeviceType)data[1];
            address = data[2];
            ActiveFlight = data[3] != 0;
            VersionPretty = data[4] + "." + data[5].ToString("00");
            HardwareVersion = data[6].ToString();
            Serialnumber = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(7)).ToString();
            Country = Encoding.ASCII.GetString(data, 11, 2);
            VersionConfiguration = Encoding.ASCII.GetString(data, 13, 4).TrimEnd('\0').Trim();
            DeviceName = Encoding.ASCII.GetString(data, 17, data.Length - 17).TrimEnd('\0');
        }
    }
}
