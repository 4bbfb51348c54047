/*
 * Reads the connected device's details and its history entry count on a background thread, then
 * switches the page from progress to result and raises the next event. On failure it stops the
 * progress bar and shows the exception text. Device must be assigned before Start, because the
 * constructor leaves it unset.
 */
using System;
using System.ComponentModel;
using Client.Business;


namespace Client.ViewModels
{
    public class DeviceDetailsViewModel : BaseViewModel
    {
        public Device Device { get; set; }
               

        public DeviceDetailsViewModel(System.Windows.Window view) : base(view)
        {           
            StatusTitle = "Reading BRADEDEX device information";
            ShowProgress = true;
            ProgressBarRunning = true;
        }

        public void Start()
        {
            BackgroundWorker aWorker = new BackgroundWorker();
            aWorker.DoWork += new DoWorkEventHandler(GetDeviceInfo);
            aWorker.RunWorkerAsync();
        }

        /// <summary>
        /// This runs on a worker thread, so handlers of the next event must marshal to the UI
        /// thread themselves.
        /// </summary>
        private void GetDeviceInfo(object sender, DoWorkEventArgs e)
        {
            try
            {
                Device.GetDeviceInfo(true);
                Device.GetDeviceHistoryEntriesCount();
                ShowProgress = false;
                ShowResult = true;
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
