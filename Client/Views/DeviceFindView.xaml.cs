using System.Windows;
using Client.Business;
using Client.ViewModels;

namespace Client.Views
{
    /// <summary>
    /// Interaktionslogik für DeviceFindView.xaml
    /// </summary>
    public partial class DeviceFindView : System.Windows.Window
    {
        DeviceFindViewModel DeviceFindViewModel;

        public DeviceFindView()
        {
            InitializeComponent();

            DeviceFindViewModel = new DeviceFindViewModel(this);
            DeviceFindViewModel.NextEvent += DeviceFindViewModel_NextEvent;
        }

        /// <summary>
        /// The event is raised on the worker thread, so the window switch is sent to the UI thread.
        /// </summary>
        private void DeviceFindViewModel_NextEvent(object sender, EventMessage e)
        {
            this.Dispatcher.Invoke(() => { NextButton_Click(null, null); });
        }

        /// <summary>
        /// Opens the details of the found device at the same screen position and closes this window.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceDetailsView form = new DeviceDetailsView(DeviceFindViewModel.Device);
            form.Left = this.Left;
            form.Top = this.Top;
            form.Show();
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = DeviceFindViewModel;
            DeviceFindViewModel.Start();
        }
    }
}
