using BRADEDEX.Compression;
using Client.Business;
using System;
using System.Collections.Generic;
using System.IO;
using Catalogue = BRADEDEX.UpdateInfo;

namespace Client.Legacy
{
    /// <summary>
    /// Offers the firmwares of a device type's package that fit the device. A package is a zip
    /// holding the signed catalogue UpdateInfo.xml and each firmware's binary as an entry named by
    /// the firmware's ID.
    /// </summary>
    public class BradedexM3
    {
        private const string CatalogueName = "UpdateInfo.xml";

        /// <summary>
        /// Expands the catalogue of the device type's package (Device.FirmwarePackagePath) into
        /// firmwarePath and returns the firmwares that fit the device read before; none when the
        /// package holds no catalogue or its signature does not verify.
        /// </summary>
        public Firmware[] GetDownloadableFiles(string firmwarePath, Device device)
        {
            Zipper zipper = new Zipper(device.FirmwarePackagePath, firmwarePath);
            if (!zipper.UnCompressFile(CatalogueName))
            {
                return new Firmware[0];
            }

            Catalogue.UpdateInfo updateInfo = Catalogue.UpdateInfo.DeSerialize(Path.Combine(firmwarePath, CatalogueName));
            if (updateInfo == null)
            {
                return new Firmware[0];
            }
            return SelectFirmwares(updateInfo, device.DeviceInfoBefore, device.InternalSoftware);
        }

        /// <summary>
        /// The choice from a catalogue whose signature has been checked. A software fits when its
        /// country is the device's (and, where the country names specific serials, the serial is
        /// one of them), its hardware version and configuration are empty or the device's, it is
        /// newer than the device's firmware unless the country allows downgrades, and it is no test
        /// version unless the software is internal. A firmware of it fits when the device has at
        /// least its minimum required version. Each carries its software's factory-reset rule.
        /// </summary>
        public Firmware[] SelectFirmwares(Catalogue.UpdateInfo updateInfo, DeviceInfo deviceInfo, bool internalSoftware)
        {
            List<Firmware> firmwares = new List<Firmware>();
            double deviceVersion = deviceInfo.VersionForFirmwareCompare;
            foreach (Catalogue.Country country in updateInfo.Country)
            {
                if (!string.Equals(country.Name, deviceInfo.Country, StringComparison.OrdinalIgnoreCase) ||
                    (country.SpecificSerials.Count > 0 && !country.SpecificSerials.Contains(deviceInfo.Serialnumber)))
                {
                    continue;
                }

                foreach (Catalogue.Software software in country.Software)
                {
                    if ((software.Hardwareversion != string.Empty && software.Hardwareversion != deviceInfo.HardwareVersion) ||
                        (software.Configuration != string.Empty && software.Configuration != deviceInfo.VersionConfiguration) ||
                        (!country.DowngradeAllowed && Firmware.String2Double(software.Version) <= deviceVersion) ||
                        (!internalSoftware && !string.IsNullOrWhiteSpace(software.Testversion)))
                    {
                        continue;
                    }

                    foreach (Catalogue.Firmware firmware in software.Firmware)
                    {
                        if (firmware.MinimumRequiredVersion != string.Empty && deviceVersion < Firmware.String2Double(firmware.MinimumRequiredVersion))
                        {
                            continue;
                        }

                        firmwares.Add(new Firmware
                        {
                            Name = firmware.Name,
                            Language = firmware.Language,
                            MD5 = firmware.MD5,
                            Comment = firmware.Comment,
                            MinimumRequiredVersion = firmware.MinimumRequiredVersion,
                            WithCost = firmware.WithCost,
                            ID = firmware.ID,
                            FactoryReset = software.FactoryReset.DoReset,
                            FactoryResetMinimumVersion = Firmware.String2Double(software.FactoryReset.MinimumRequiredVersion),
                            FactoryResetMaximumVersion = Firmware.String2Double(software.FactoryReset.MaximumRequiredVersion)
                        });
                    }
                }
            }
            return firmwares.ToArray();
        }

        /// <summary>
        /// Prepares the device for flashing the chosen firmware: its binary is expanded from the
        /// package into the folder that Device.FirmwarePath names, and FirmwarePath then names the
        /// binary. FirmwareComment and ShouldReset come from the choice.
        /// </summary>
        public void ChooseFirmware(Device device, Firmware firmware, bool shouldReset)
        {
            Zipper zipper = new Zipper(device.FirmwarePackagePath, device.FirmwarePath);
            if (!zipper.UnCompressFile(firmware.ID))
            {
                throw new FileNotFoundException("The package holds no firmware " + firmware.ID);
            }

            device.FirmwarePath = Path.Combine(device.FirmwarePath, firmware.ID);
            device.FirmwareComment = firmware.Comment;
            device.ShouldReset = shouldReset;
        }
    }
}
