/*
 * Lets the user pick one of the firmwares offered for the device, prepare it with
 * BradedexM3.ChooseFirmware and open the flashing window at the same screen position. The view
 * model fills its lists on Start and raises LoadedEvent and RestartEvent. The window handles these
 * on its UI thread by binding the list or by showing the restart button, which begins a new device
 * search.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Client.Business;
using Client.Controls;
using Client.Legacy;
using Client.ViewModels;

namespace Client.Views
{
    /// <summary>
    /// Interaktionslogik für DeviceFirmwareView.xaml
    /// </summary>
    public partial class DeviceFirmwareView : System.Windows.Window
    {
        DeviceFirmwareViewModel DeviceFirmwareViewModel;

        /// <summary>
        /// The device's FirmwarePath starts as the folder that its package is expanded into; the
        /// choice of a firmware then points it at that firmware's binary.
        /// </summary>
        public DeviceFirmwareView(Device device)
        {
            InitializeComponent();

            // Set before the view model gets the device, so the folder is in place before Start
            // loads the firmware list.
            device.FirmwarePath = Path.Combine(Path.GetTempPath(), "BRADEDEX");
            DeviceFirmwareViewModel = new DeviceFirmwareViewModel(this);
            DeviceFirmwareViewModel.Device = device;
            DeviceFirmwareViewModel.LoadedEvent += DeviceFirmwareViewModel_LoadedEvent;
            DeviceFirmwareViewModel.RestartEvent += DeviceFirmwareViewModel_RestartEvent;
        }

        private void DeviceFirmwareViewModel_LoadedEvent(object sender, EventMessage e)
        {
            this.Dispatcher.Invoke(() => { FirmwareList.ItemsSource = DeviceFirmwareViewModel.FirmwareListItems; });
        }

        private void DeviceFirmwareViewModel_RestartEvent(object sender, EventMessage e)
        {
            this.Dispatcher.Invoke(() => { RestartButton.Visibility = Visibility.Visible; });
        }

        private void FirmwareList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Next stays usable only while a row is selected; SelectedIndex is -1 when none is.
            NextButton.IsEnabled = FirmwareList.SelectedIndex >= 0;
        }

        /// <summary>
        /// List items keep the order of Firmwares, so the selected index names the firmware.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // ShouldReset is read from the selected row, so the reset choice made for that
            // firmware is passed on.
            FirmwareListItem item = (FirmwareListItem)FirmwareList.SelectedItem;
            Device device = DeviceFirmwareViewModel.Device;
            try
            {
                // ChooseFirmware throws when the package holds no entry under the firmware's ID.
                // Any exception is shown in StatusError, and the window stays open for another
                // choice.
                new BradedexM3().ChooseFirmware(device, DeviceFirmwareViewModel.Firmwares[FirmwareList.SelectedIndex], item.ShouldReset);
            }
            catch (System.Exception ex)
            {
                DeviceFirmwareViewModel.StatusError = ex.Message;
                return;
            }

            // By now the device carries the binary's path, the firmware comment and the reset flag
            // for the flashing window.
            DeviceFlashingView form = new DeviceFlashingView(device);
            form.Left = this.Left;
            form.Top = this.Top;
            form.Show();
            this.Close();
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            // A restart opens a new DeviceFindView with its own view model; this device is not
            // reused.
            DeviceFindView form = new DeviceFindView();
            form.Left = this.Left;
            form.Top = this.Top;
            form.Show();
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = DeviceFirmwareViewModel;
            DeviceFirmwareViewModel.Start();
        }
    }
}
