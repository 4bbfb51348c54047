using Client.Properties;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.Business
{
    /// <summary>
    /// Talks to the release-live server (setting ReleaseBradedexLive): "alive?version=" records a
    /// start of this program, "version" answers the newest published version. No answer, or an
    /// error, is treated as no newer version, so the program starts without the server.
    /// </summary>
    public class ReleaseBradedexLive
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly string _appVersion;

        private readonly string _server = Settings.Default.ReleaseBradedexLive.TrimEnd('/') + "/";

        public ReleaseBradedexLive(string appVersion)
        {
            _appVersion = appVersion;
        }

        public void SendAlive()
        {
            try
            {
                _client.Send(new HttpRequestMessage(HttpMethod.Get, _server + "alive?version=" + Uri.EscapeDataString(_appVersion))).Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// True when the server publishes no newer version than this program's, false when it does.
        /// </summary>
        public async Task<bool> CheckVersion()
        {
            try
            {
                // ConfigureAwait(false): HomeViewModel waits for this task on the UI thread.
                string published = (await _client.GetStringAsync(_server + "version").ConfigureAwait(false)).Trim();
                return Version.Parse(published) <= Version.Parse(_appVersion);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return true;
            }
        }
    }
}
