/*
 * Runs the software download page and then moves on to the device search page. That happens either
 * automatically, when the view model raises its next event, or when the user presses the Next
 * button.
 */
using System.Windows;
using Client.Business;
using Client.ViewModels;


namespace Client.Views
{
    /// <summary>
    /// Interaktionslogik für DownloadView.xaml
    /// </summary>

    public partial class DownloadView : System.Windows.Window
    {
        DownloadViewModel DownloadViewModel;

        public DownloadView()
        {
            InitializeComponent();
                      
            DownloadViewModel = new DownloadViewModel(this);
            DownloadViewModel.NextEvent += DownloadViewModel_NextEvent;     
        }

        private void DownloadViewModel_NextEvent(object sender, EventMessage e)
        {
            // The next event is raised from worker or download threads, so opening the next window
            // is marshalled to the UI thread.
            this.Dispatcher.Invoke(() => { NextButton_Click(null, null); });
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceFindView form = new DeviceFindView();
            form.Left = this.Left;
            form.Top = this.Top;
            form.Show();
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext is set before Start so that the first status changes already reach
            // the bound controls.
            this.DataContext = DownloadViewModel;
            DownloadViewModel.Start();
        }
    }
}
