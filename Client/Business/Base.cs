/*
 * Base class that lets derived types report property changes through PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Client.Business
{
    public class Base : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without an argument inside a setter, the compiler passes the property's name;
        /// with no subscribers nothing is raised.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
