/*
 * Shows the device's details and the chosen firmware, then starts flashing once the window has
 * loaded. The Next button returns to the device search page.
 */
using Client.ViewModels;
using Client.Business;
using System.Windows;

namespace Client.Views
{
    /// <summary>
    /// Interaktionslogik für DeviceFlashingView.xaml
    /// </summary>
    public partial class DeviceFlashingView : System.Windows.Window
    {

        DeviceFlashingViewModel DeviceFlashingViewModel;

        public DeviceFlashingView(Device device)
        {
            InitializeComponent();

            // Content is appended to, so each label shows its XAML text followed by the device
            // value.
            la_devicename.Content += device.DeviceInfoBefore.DeviceName;
            la_serialnumber.Content += device.DeviceInfoBefore.Serialnumber;
            la_firmwareVersion.Content += device.DeviceInfoBefore.VersionPretty;
            la_Configuration.Content += device.DeviceInfoBefore.VersionConfiguration;
            la_HardwareVersion.Content += device.DeviceInfoBefore.HardwareVersion;
            la_Country.Content += device.DeviceInfoBefore.Country;

            la_newFirmwareVersion.Content += device.FirmwareComment;

            DeviceFlashingViewModel = new DeviceFlashingViewModel(this);
            DeviceFlashingViewModel.Device = device;
        }

        /// <summary>
        /// The new window takes over this window's position before this one closes.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceFindView form = new DeviceFindView();
            form.Left = this.Left;
            form.Top = this.Top;
            form.Show();
            this.Close();
        }

        /// <summary>
        /// Binding and starting here, rather than in the constructor, means flashing begins only
        /// after the window is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = DeviceFlashingViewModel;
            DeviceFlashingViewModel.Start();
        }
    }
}
