/*
 * Base class for WPF view models that hold shared status text and display flags. Each property
 * setter raises PropertyChanged so bound controls refresh. Three events (Next, Restart and Loaded)
 * let a subclass pass a message to whatever subscribed. The constructor sets the window's title
 * and size before any binding happens.
 */
using Client.Business;
using Client.Properties;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Client.ViewModels
{
    public class BaseViewModel: INotifyPropertyChanged
    {
        private string _statusTitle;
        private string _statusInformation;
        private string _statusError;
        private bool _nextButtonEnabled;
        private bool _progressBarRunning;
        private bool _showProgress;
        private bool _showResult;
        
        public event EventHandler<EventMessage> NextEvent;
        /// <summary>
        /// Invokes the event only when a handler is attached, so firing with no subscribers does
        /// nothing instead of throwing.
        /// </summary>
        public void FireNextEvent(string message)
        {
            NextEvent?.Invoke(this, new EventMessage(message));
        }

        public event EventHandler<EventMessage> RestartEvent;
        public void FireRestartEvent(string message)
        {
            RestartEvent?.Invoke(this, new EventMessage(message));
        }

        public event EventHandler<EventMessage> LoadedEvent;
        public void FireLoadedEvent(string message)
        {
            LoadedEvent?.Invoke(this, new EventMessage(message));
        }

        public string StatusTitle
        {
            get { return _statusTitle; }
            // The field is stored before notifying so handlers read the new value. The event is
            // raised on every set, even when the value is unchanged.
            set
            {
                _statusTitle = value;
                NotifyPropertyChanged();
            }
        }

        public string StatusInformation
        {
            get { return _statusInformation; }
            set
            {
                _statusInformation = value;
                NotifyPropertyChanged();
            }
        }

        public string StatusError
        {
            get { return _statusError; }
            set
            {
                _statusError = value;
                NotifyPropertyChanged();
            }
        }

        public bool NextButtonEnabled
        {
            get { return _nextButtonEnabled; }
            set
            {
                _nextButtonEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public bool ProgressBarRunning
        {
            get { return _progressBarRunning; }
            set
            {
                _progressBarRunning = value;
                NotifyPropertyChanged();
            }
        }

		public bool ShowProgress
		{
            get { return _showProgress; }
            set
            {
                _showProgress = value;
                NotifyPropertyChanged();
            }
        }

		public bool ShowResult
		{
            get { return _showResult; }
            set
            {
                _showResult = value;
                NotifyPropertyChanged();
            }
        }

		/// <summary>
		/// The view is dereferenced straight away, so it must not be null. Height and width come
		/// from saved settings each time a view model is built.
		/// </summary>
		public BaseViewModel(Window view) 
        {
            view.Title = "BRADEDEX Device Download v" + Helper.GetAppVersion(false);
            view.Height = Settings.Default.WindowHeight; 
            view.Width  = Settings.Default.WindowWidth;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so setting StatusTitle raises the
        /// event with "StatusTitle". The method is virtual, so subclasses can change how
        /// notification happens.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
