using Client.Business;
using Client.Properties;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The device jobs through Device, as the view models call it, against the device stand-in on a
    /// pseudo-terminal and the WMI stand-in.
    /// </summary>
    public class DeviceTests
    {
        private static DeviceStandIn.Device StandIn(int port, string type, string pnp, int history = 0)
        {
            DeviceStandIn.Device device = new DeviceStandIn.Device(port, type, pnp) { Serialnumber = 4711, Country = "NL", Version = "3.07", HardwareVersion = 3, Configuration = "B2", Name = "Loft M3", HistoryEntries = history };
            device.Start();
            return device;
        }

        private static Business.Device Found()
        {
            Business.Device device = new Business.Device();
            device.FindDevice();
            return device;
        }

        /// <summary>
        /// Byte i is i*7+3 cut to a byte: 0 gives 3, 36 gives 255, and 37 gives 262, which wraps to
        /// 6. The bytes therefore do not repeat within 256, so a reordered or repeated chunk shows
        /// up in the comparison. Each call makes a new temporary folder, so images from different
        /// tests don't overwrite one another.
        /// </summary>
        private static byte[] FirmwareFile(Business.Device device, int length)
        {
            byte[] firmware = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray();
            device.FirmwarePath = Path.Combine(Directory.CreateTempSubdirectory("firmware").FullName, "M3.bin");
            File.WriteAllBytes(device.FirmwarePath, firmware);
            return firmware;
        }

        [Fact]
        public void FindDeviceReturnsThePortOfTheAnnouncedDevice()
        {
            // Settings.Default.PNPDeviceID is wrapped in extra text on both sides. The test
            // expects FindDevice to match it inside a longer ID and to leave the club system flag
            // unset.
            using (StandIn(7, "BRADEDEX_M3", "FTDIBUS\\" + Settings.Default.PNPDeviceID + "+A1B2\\0000"))
            {
                Business.Device device = Found();

                Assert.True(device.Found);
                Assert.Equal("COM7", device.Port);
                Assert.False(device.ClubSystemDefaultConnectionFound);
            }
        }

        [Fact]
        public void FindDeviceMarksAVidPidMatchAsClubSystemConnection()
        {
            // This ID holds targetVid and targetPid joined by "&", and the test expects that form
            // to set ClubSystemDefaultConnectionFound. The type is then read back through
            // GetDeviceInfo.
            using (StandIn(5, "BRADEDEX_LIVE_CLUBSYSTEM", "USB\\" + Settings.Default.targetVid + "&" + Settings.Default.targetPid + "\\7&1A"))
            {
                Business.Device device = Found();
                device.GetDeviceInfo(true);

                Assert.Equal("COM5", device.Port);
                Assert.True(device.ClubSystemDefaultConnectionFound);
                Assert.Equal(DeviceType.BRADEDEX_LIVE_CLUBSYSTEM, device.DeviceInfoBefore.DeviceType);
            }
        }

        [Fact]
        public void GetDeviceInfoAndHistoryReadWhatTheDeviceReports()
        {
            using (StandIn(8, "BRADEDEX_M3", Settings.Default.PNPDeviceID, history: 3))
            {
                Business.Device device = Found();
                device.GetDeviceInfo(true);
                device.GetDeviceHistoryEntriesCount();

                DeviceInfo info = device.DeviceInfoBefore;
                Assert.Equal(DeviceType.BRADEDEX_M3, info.DeviceType);
                Assert.Equal("Loft M3", info.DeviceName);
                Assert.Equal("4711", info.Serialnumber);
                Assert.Equal("3.07", info.VersionPretty);
                Assert.Equal(3.07, info.VersionForFirmwareCompare);
                Assert.Equal("B2", info.VersionConfiguration);
                Assert.Equal("3", info.HardwareVersion);
                Assert.Equal("NL", info.Country);
                Assert.False(info.ActiveFlight);
                Assert.Equal(130, info.address);
                Assert.Equal(3, device.DeviceHistoryEntries);
            }
        }

        [Fact]
        public void HistoryCountIsZeroForAnEmptyHistoryAndSmartHubIsAskedOnItsAddress()
        {
            using (DeviceStandIn.Device standIn = StandIn(9, "BRADEDEX_M2", Settings.Default.PNPClubsystemID))
            {
                Business.Device device = Found();
                // The count is preset to 5, so the assert shows that GetDeviceHistoryEntriesCount
                // overwrote it with the M2's empty history rather than leaving a stale value.
                // GetDeviceInfo is not called first in this part.
                device.DeviceHistoryEntries = 5;
                device.GetDeviceHistoryEntriesCount();
                Assert.Equal(0, device.DeviceHistoryEntries);
            }
            using (StandIn(10, "BRADEDEX_SMARTHUB4", Settings.Default.PNPSH4ID, history: 2))
            {
                Business.Device device = Found();
                device.GetDeviceInfo(true);
                device.GetDeviceHistoryEntriesCount();

                Assert.Equal(DeviceType.BRADEDEX_SMARTHUB4, device.DeviceInfoBefore.DeviceType);
                Assert.Equal(80, device.DeviceInfoBefore.address);
                Assert.Equal(0, device.DeviceHistoryEntries);
            }
        }

        /// <summary>
        /// Only a club system found through targetVid and targetPid is switched to 460800 baud and
        /// back; every other device is flashed at the speed it was found at.
        /// </summary>
        [Theory]
        [InlineData("BRADEDEX_M3", "PNPDeviceID", 11, 0)]
        [InlineData("BRADEDEX_SMARTHUB5", "PNPLIVEID", 12, 0)]
        [InlineData("BRADEDEX_LIVE_CLUBSYSTEM_BE", "PNPClubsystemID", 15, 0)]
        [InlineData("BRADEDEX_LIVE_CLUBSYSTEM", "targetVid&targetPid", 16, 2)]
        public void FlashDeviceSendsTheWholeFirmware(string type, string pnpSettings, int port, int speedCommands)
        {
            // pnpSettings names one setting, or two joined by "&". For "targetVid&targetPid", both
            // values are looked up and joined again, giving the VID/PID form. For the others, the
            // single setting's value is the whole ID.
            string pnp = string.Join("&", pnpSettings.Split('&').Select(name => (string)Settings.Default[name]));
            using (DeviceStandIn.Device standIn = StandIn(port, type, pnp))
            {
                Business.Device device = Found();
                device.GetDeviceInfo(true);
                byte[] firmware = FirmwareFile(device, 128 * 40 + 77);

                device.FlashDevice(false);

                Assert.Equal(firmware, standIn.Firmware);
                Assert.Equal("4711", device.DeviceInfoAfter.Serialnumber);
                // SpeedCommands counts every code-9 frame on any address, so an expected 0 rules
                // out a speed command sent anywhere. DeviceInfoAfter holding the serial shows the
                // info was read again after flashing.
                Assert.Equal(speedCommands, standIn.SpeedCommands);
            }
        }

        [Fact]
        public void FlashDeviceWithResetEmptiesTheHistory()
        {
            using (DeviceStandIn.Device standIn = StandIn(13, "BRADEDEX_M3", Settings.Default.PNPDeviceID, history: 4))
            {
                Business.Device device = Found();
                device.GetDeviceInfo(true);
                byte[] firmware = FirmwareFile(device, 300);

                device.FlashDevice(true);
                device.GetDeviceHistoryEntriesCount();

                Assert.Equal(firmware, standIn.Firmware);
                Assert.Equal(0, device.DeviceHistoryEntries);
            }
        }

        [Fact]
        public void FlashDeviceThrowsWhenTheDeviceRefusesAChunk()
        {
            using (DeviceStandIn.Device standIn = StandIn(14, "BRADEDEX_M3", Settings.Default.PNPDeviceID))
            {
                standIn.RefuseChunk = 2;
                Business.Device device = Found();
                device.GetDeviceInfo(true);
                FirmwareFile(device, 1000);

                Exception refused = Assert.Throws<Exception>(() => device.FlashDevice(false));

                Assert.Equal("Error: Firmware Update Send Data", refused.Message);
                Assert.Null(standIn.Firmware);
            }
        }
    }
}
