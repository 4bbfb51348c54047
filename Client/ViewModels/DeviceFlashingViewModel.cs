/*
 * Flashes the selected firmware onto the device on a background thread and passes along whether a
 * factory reset was chosen. Success and failure both stop the progress bar and enable Next. No
 * next event is raised, so the user moves on by clicking.
 */
using Client.Business;
using System;
using System.ComponentModel;

namespace Client.ViewModels
{
    public class DeviceFlashingViewModel : BaseViewModel
    {
        public Device Device { get; set; }

        public DeviceFlashingViewModel(System.Windows.Window view) : base(view)
        {
            // The warning goes into StatusError so that it shows for the whole flash; success
            // clears it, and failure replaces it with the exception text.
            StatusError = "DO NOT DISCONNECT THE BRADEDEX DEVICE UNTIL THE APPLICATION ASKS YOU FOR. SOMETIMES THE APPLICATION NEEDS TO RESET THE DEVICE AFTER UPDATE. THIS CAN TAKE UP TO 5 MINUTES";
            ShowProgress = true;
            ProgressBarRunning = true;
        }

        public void Start()
        {
            BackgroundWorker aWorker = new BackgroundWorker();
            aWorker.DoWork += new DoWorkEventHandler(FlashingDevice);
            aWorker.RunWorkerAsync();
            return;
        }

        private void FlashingDevice(object sender, DoWorkEventArgs e)
        {
            try
            {
                Device.FlashDevice(Device.ShouldReset);
                StatusError = "";
                StatusInformation = "UPDATE COMPLETE. YOU CAN NOW DISCONNECT THE DEVICE.";
                NextButtonEnabled = true;
                ProgressBarRunning = false;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                StatusError = ex.Message;
                NextButtonEnabled = true;
                ProgressBarRunning = false;
            }
        }
    }
}
