/*
 * Searches for the device on a background thread. Once it is found, the page shows its port,
 * enables Next and raises the next event; any failure stops the progress bar and shows the
 * exception text. Unlike the pages that follow, this one creates its own Device in the
 * constructor.
 */
using System;
using System.ComponentModel;
using Client.Business;

namespace Client.ViewModels
{
    public class DeviceFindViewModel : BaseViewModel
    {
        public Device Device { get; set; }

        public DeviceFindViewModel(System.Windows.Window view) : base(view)
        {
            Device = new Device();
            StatusTitle = "Connect your BRADEDEX device to the computer via the USB Port";            
            ProgressBarRunning = true;
        }

        public void Start()
        {
            BackgroundWorker aWorker = new BackgroundWorker();
            aWorker.DoWork += new DoWorkEventHandler(FindDevice);
            aWorker.RunWorkerAsync();
            return;
        }

        private void FindDevice(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Port is read only after FindDevice returns without throwing, so the message
                // never shows a port from a failed search.
                Device.FindDevice();
                ProgressBarRunning = false;
                StatusInformation = "Found BRADEDEX device on port " + Device.Port;
                NextButtonEnabled = true;
                FireNextEvent("");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                ProgressBarRunning = false;
                StatusError = ex.Message;
            }
        }
    }
}
