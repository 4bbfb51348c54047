/*
 * Shows the start page after a blocking version check; if the check returns false, the user is
 * offered the download page in the browser. The start button opens the download page window in the
 * same position, and the device button opens Windows Device Manager.
 */
using System;
using System.Windows;
using Client.ViewModels;
using System.Diagnostics;

namespace Client.Views
{
    /// <summary>
    /// Interaktionslogik für HomeView.xaml
    /// </summary>
    public partial class HomeView : System.Windows.Window
    {
        HomeViewModel HomeViewModel;
        public HomeView()
        {
            InitializeComponent();

            HomeViewModel = new HomeViewModel(this);
            // This runs during construction, so the window cannot appear until the server has
            // replied.
            if (!HomeViewModel.Check())
            {
                if (MessageBox.Show("There is an update for BRADEDEX Device Downloader available. Do you want to visit the download page?", "Update available", MessageBoxButton.YesNo,MessageBoxImage.Asterisk,MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // UseShellExecute lets the system open the address in the default browser;
                        // a failure is only logged, and the window stays open.
                        Process.Start(new ProcessStartInfo { FileName = "https://release.vendor-live.example/software/8", UseShellExecute = true });
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Failed to open link: " + ex.Message);
                    }
                }
            }                      
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            DownloadView form = new DownloadView();
            form.Left = this.Left;
            form.Top = this.Top;
            form.Show();
            this.Close();         
        }

        private void DeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // The shell opens this console file as Windows Device Manager, where the device's port
            // can be checked.
            Process.Start(new ProcessStartInfo { FileName = "devmgmt.msc", UseShellExecute = true });
        }
    }
}
