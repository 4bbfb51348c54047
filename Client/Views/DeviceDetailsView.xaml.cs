/*
 * Shows the details of the found device and passes it on to the firmware choice, either on a click
 * of Next or when the view model raises NextEvent.
 */
using System.Windows;
using Client.Business;
using Client.ViewModels;

namespace Client.Views
{
    /// <summary>
    /// Interaktionslogik für DeviceDetailsView.xaml
    /// </summary>
    public partial class DeviceDetailsView : System.Windows.Window
    {
        DeviceDetailsViewModel DeviceDetailsViewModel;

        public DeviceDetailsView(Device device)
        {
            InitializeComponent();

            DeviceDetailsViewModel = new DeviceDetailsViewModel(this);
            // Set before Window_Loaded calls Start, so the view model works on the found device.
            DeviceDetailsViewModel.Device = device;
            DeviceDetailsViewModel.NextEvent += DeviceDetailsViewModel_NextEvent;
        }

        private void DeviceDetailsViewModel_NextEvent(object sender, EventMessage e)
        {
            // Invoke runs the window switch on this window's UI thread, whatever thread raises the
            // event; the click handler reads neither of the null arguments.
            this.Dispatcher.Invoke(() => { NextButton_Click(null, null); });
        }

        /// <summary>
        /// Opens the firmware choice for the device at the same screen position and closes this
        /// window.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceFirmwareView form = new DeviceFirmwareView(DeviceDetailsViewModel.Device);
            form.Left = this.Left;
            form.Top = this.Top;
            form.Show();
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set only at load, when the view model already holds its device.
            this.DataContext = DeviceDetailsViewModel;
            DeviceDetailsViewModel.Start();
        }
    }
}
