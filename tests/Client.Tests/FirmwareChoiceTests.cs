using Client.Business;
using Client.Legacy;
using Client.Properties;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using Catalogue = BRADEDEX.UpdateInfo;

namespace Client.Tests
{
    /// <summary>
    /// The firmware choice: a package made here is refused by the signature check; behind the
    /// check, the selection rules and the join that prepares the flash.
    /// </summary>
    public class FirmwareChoiceTests
    {
        /// <summary>
        /// 700 bytes, each its index XORed with 0x5A and truncated to a byte, e.g. index 1 gives
        /// 0x5B; the content varies, so dropped or reordered bytes fail the equality checks.
        /// </summary>
        private static readonly byte[] Binary = Enumerable.Range(0, 700).Select(i => (byte)(i ^ 0x5A)).ToArray();

        /// <summary>
        /// The device read for the selection test: country DE, serial 4711, version 3.07, hardware
        /// 3, configuration B2; every filter case below is measured against these.
        /// </summary>
        private static readonly DeviceInfo Read = new DeviceInfo { DeviceType = DeviceType.BRADEDEX_M3, Country = "DE", Serialnumber = "4711", VersionPretty = "3.07", HardwareVersion = "3", VersionConfiguration = "B2" };

        private static Catalogue.Country Country(string name, params Catalogue.Software[] softwares)
        {
            Catalogue.Country country = new Catalogue.Country(name);
            foreach (Catalogue.Software software in softwares)
            {
                country.AddSoftware(software);
            }
            return country;
        }

        /// <summary>
        /// Each software gets exactly one firmware whose comment is built from its ID, so the IDs
        /// in the assertions show which software was offered.
        /// </summary>
        private static Catalogue.Software Software(string version, string id, string hardware = "", string configuration = "", string test = " ", string minimum = "")
        {
            Catalogue.Software software = new Catalogue.Software { Version = version, Hardwareversion = hardware, Configuration = configuration, Testversion = test };
            software.AddFirmware(new Catalogue.Firmware { Name = version, ID = id, Comment = "Firmware " + id, MinimumRequiredVersion = minimum });
            return software;
        }

        /// <summary>
        /// A package stored the way DeploymentClient stores it, with a catalogue and the binary.
        /// </summary>
        private static void Package(Catalogue.UpdateInfo updateInfo)
        {
            // Create mode makes a new zip file, so the package must not yet exist in that folder.
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Helper.GetFirmwareDir("BRADEDEX_M2"), "BRADEDEX_M2_2026-12-01.zip"), ZipArchiveMode.Create))
            {
                using (Stream catalogue = zip.CreateEntry("UpdateInfo.xml").Open())
                {
                    new XmlSerializer(typeof(Catalogue.UpdateInfo)).Serialize(catalogue, updateInfo);
                }
                using (Stream binary = zip.CreateEntry("M2_320.bin").Open())
                {
                    binary.Write(Binary);
                }
            }
        }

        [Fact]
        public void APackageMadeHereOffersNoFirmwareAndTheChosenOneIsFlashedWhole()
        {
            Catalogue.UpdateInfo updateInfo = new Catalogue.UpdateInfo { Fileversion = "3", Checksum = new string('0', 512) };
            updateInfo.AddCountry(Country("DE", Software("3.20", "M2_320.bin")));
            Package(updateInfo);
            BradedexM3 bradedexM3 = new BradedexM3();
            using (DeviceStandIn.Device standIn = new DeviceStandIn.Device(15, "BRADEDEX_M2", Settings.Default.PNPDeviceID))
            {
                standIn.Start();
                // FirmwarePath starts as an empty temporary folder; after ChooseFirmware the test
                // reads it as a file holding the whole binary.
                Business.Device device = new Business.Device { FirmwarePath = Directory.CreateTempSubdirectory("expand").FullName };
                device.FindDevice();
                device.GetDeviceInfo(true);

                // Listing the stored packages yields nothing here, so the choice below works on
                // the in-memory catalogue.
                Assert.Empty(bradedexM3.GetDownloadableFiles(device.FirmwarePath, device));

                Firmware chosen = bradedexM3.SelectFirmwares(updateInfo, device.DeviceInfoBefore, false).Single();
                bradedexM3.ChooseFirmware(device, chosen, true);

                // The join must give back all 700 bytes, and the device comment is taken from the
                // firmware's Comment.
                Assert.Equal(Binary, File.ReadAllBytes(device.FirmwarePath));
                Assert.Equal("Firmware M2_320.bin", device.FirmwareComment);
                Assert.True(device.ShouldReset);
                device.FlashDevice(false);
                Assert.Equal(Binary, standIn.Firmware);
            }
        }

        [Fact]
        public void SelectionOffersOnlyTheFirmwaresThatFitTheDevice()
        {
            Catalogue.Country serials = Country("DE", Software("3.20", "serial-match"));
            serials.SpecificSerials.Add("4711");
            Catalogue.Country otherSerials = Country("DE", Software("3.20", "serial-other"));
            otherSerials.SpecificSerials.Add("999");
            Catalogue.Software fits = Software("3.20", "fits", hardware: "3", configuration: "B2");
            fits.FactoryReset = new Catalogue.FactoryReset { DoReset = true, MinimumRequiredVersion = "3.00", MaximumRequiredVersion = "3.10" };
            Catalogue.Country downgrade = Country("de", Software("2.50", "downgrade"));
            downgrade.DowngradeAllowed = true;
            Catalogue.UpdateInfo updateInfo = new Catalogue.UpdateInfo();
            updateInfo.AddCountry(Country("NL", Software("3.20", "other-country")));
            updateInfo.AddCountry(serials);
            updateInfo.AddCountry(otherSerials);
            // Apart from fits, each software here differs from the device in one respect: hardware
            // 2, configuration C1, the same version 3.07, an older 3.05, a test version, or a
            // minimum version above or below 3.07.
            updateInfo.AddCountry(Country("DE", fits,
                Software("3.20", "hardware-other", hardware: "2"),
                Software("3.20", "configuration-other", configuration: "C1"),
                Software("3.07", "same-version"),
                Software("3.05", "older"),
                Software("3.30", "test", test: "1.2"),
                Software("3.30", "minimum-above", minimum: "3.10"),
                Software("3.30", "minimum-met", minimum: "3.05")));
            updateInfo.AddCountry(downgrade);
            BradedexM3 bradedexM3 = new BradedexM3();

            Firmware[] offered = bradedexM3.SelectFirmwares(updateInfo, Read, false);
            Firmware[] offeredInternally = bradedexM3.SelectFirmwares(updateInfo, Read, true);

            // Traced against Read: NL and serial 999 drop out, as do the one-respect mismatches
            // and minimum 3.10, while minimum 3.05 passes and the lowercase de country with
            // DowngradeAllowed still offers 2.50; the order follows the catalogue.
            Assert.Equal(new[] { "serial-match", "fits", "minimum-met", "downgrade" }, offered.Select(f => f.ID));
            // Only the internal call also offers the software with test version 1.2, at its
            // catalogue position.
            Assert.Equal(new[] { "serial-match", "fits", "test", "minimum-met", "downgrade" }, offeredInternally.Select(f => f.ID));
            // The reset bounds 3.00 and 3.10 come back as numbers; a software without FactoryReset
            // reports false and zero bounds.
            Assert.Equal((true, 3.0, 3.1), (offered[1].FactoryReset, offered[1].FactoryResetMinimumVersion, offered[1].FactoryResetMaximumVersion));
            Assert.Equal((false, 0.0, 0.0), (offered[0].FactoryReset, offered[0].FactoryResetMinimumVersion, offered[0].FactoryResetMaximumVersion));
        }
    }
}
