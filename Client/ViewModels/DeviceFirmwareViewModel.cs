/*
 * Decides whether the device may be updated and, if it may, lists the firmware files it can
 * receive, marking the ones that need a factory reset. Two checks run first, on data that earlier
 * calls into Device have read. An active race or training blocks the update, except on the two
 * exempt device types, and too many history entries demand a factory reset. Each path ends by
 * raising either the loaded event, with the list shown, or the restart event with an error.
 */
using Client.Business;
using Client.Controls;
using Client.Legacy;
using Client.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Client.ViewModels
{
    public class DeviceFirmwareViewModel : BaseViewModel
    {
        public Device Device { get; set; }
        public Firmware[] Firmwares { get; set; }

        /// <summary>
        /// Holds one entry per element of Firmwares, in the same order; entries are only ever
        /// appended here.
        /// </summary>
        public List<FirmwareListItem> FirmwareListItems { get; set; }


        public DeviceFirmwareViewModel(Window view) : base(view)
        {
            StatusTitle = "Reading firmware information of the BRADEDEX device";
            FirmwareListItems = new List<FirmwareListItem>();
            ShowProgress = true;
            ProgressBarRunning = true;


        }

        public void Start()
        {
            BackgroundWorker aWorker = new BackgroundWorker();
            aWorker.DoWork += new DoWorkEventHandler(ReadFirmwareInformation);
            aWorker.RunWorkerAsync();
        }

        private void ReadFirmwareInformation(object sender, DoWorkEventArgs e)
        {
            // The two device types named here may be updated even while ActiveFlight is set.
            if (Device.DeviceInfoBefore.DeviceType != DeviceType.BRADEDEX_M3_OLR &&
                Device.DeviceInfoBefore.DeviceType != DeviceType.BRADEDEX_M3_CHICKENTRACKER &&
                Device.DeviceInfoBefore.ActiveFlight)
            {
                ProgressBarRunning = false;
                StatusError = "Updating during an active race or training is not possible.";
                FireRestartEvent("");
                return;
            }

            // The comparison is strict: with a limit of 100, a device with 100 entries passes,
            // while 101 entries set NeedsFactoryReset and stop the page.
            if (Device.DeviceHistoryEntries > Settings.Default.MaxHistoryFiles)
            {
                ProgressBarRunning = false;
                Device.NeedsFactoryReset = true;
                StatusError = "Device needs factory reset before updating. Code: 0x47110815 (" + Device.DeviceHistoryEntries + ")";
                FireRestartEvent("");
                return;
            }

            

            try
            {
                BradedexM3 bradedexM3Legacy = new BradedexM3();
                // Any exception from listing the files or from building the items lands in the
                // catch, and the catch always blames the connection.
                Firmwares = bradedexM3Legacy.GetDownloadableFiles(Device.FirmwarePath, Device);
                if (Firmwares.Length>0)
                {
                    foreach (var firmware in Firmwares)
                    {
                        FirmwareListItem item = new FirmwareListItem() { Text = firmware.Comment };
                        if (firmware.FactoryReset){
                            // A zero minimum or maximum means there is no range, so the reset
                            // applies to every device version. Otherwise the bounds are inclusive:
                            // with 3.1 to 3.4, versions 3.1 and 3.4 reset and 3.5 does not.
                            if(firmware.FactoryResetMinimumVersion!=0 && firmware.FactoryResetMaximumVersion != 0)
                            {
                                if(Device.DeviceInfoBefore.VersionForFirmwareCompare >= firmware.FactoryResetMinimumVersion && Device.DeviceInfoBefore.VersionForFirmwareCompare <= firmware.FactoryResetMaximumVersion)
                                {
                                    item.ShouldReset = true;
                                }                            
                            }
                            else
                            {
                                item.ShouldReset = true;
                            }                         
                        }
                        FirmwareListItems.Add(item);
                    }
                   
                    // ProgressBarRunning stays on only on this path; hiding the progress area
                    // through ShowProgress takes its place.
                    ShowProgress = false;
                    ShowResult = true;
                    StatusInformation = "Please select a version and click on next:";
                    FireLoadedEvent("");
                }
                else
                {
                    ProgressBarRunning = false;
                    StatusError = "There is no update available";
                    FireRestartEvent("");
                }          
                       
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                ProgressBarRunning = false;
                StatusError = "No update available. Please check your internet connection and restart the application";
                FireRestartEvent("");
            }
        }
    }
}
