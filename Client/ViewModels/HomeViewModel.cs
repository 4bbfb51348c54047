/*
 * Logs the application start and checks whether this client's version is current.
 */
using Client.Business;
using System.Threading.Tasks;

namespace Client.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        public HomeViewModel(System.Windows.Window view) : base(view)
        {
            Logger.Information("Application started ...");
        }

        /// <summary>
        /// Sends the alive message, then blocks the caller until the version check finishes; a
        /// fault in that task surfaces from Wait as an AggregateException.
        /// </summary>
        public bool Check()
        {
            ReleaseBradedexLive releaseBradedexLive = new ReleaseBradedexLive(Helper.GetAppVersion(true));
            releaseBradedexLive.SendAlive();
            Task<bool> checkVersion = releaseBradedexLive.CheckVersion();
            checkVersion.Wait();
            return checkVersion.Result;
        }
    }
}
