using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Client.Legacy
{
    /// <summary>
    /// Syncs one product's firmware package with the release server. "{server}{client}/latest"
    /// answers the name of the newest package, such as BRADEDEX_M3_2026-12-01.zip, and
    /// "{server}{client}/{name}" the package itself, which is stored in the firmware folder under
    /// that name.
    /// </summary>
    public class DeploymentClient
    {
        public enum returnvalues
        {
            CONNECTION_ERROR,
            FILE_NOT_FOUND,
            GENERAL_ERROR,
            NO_UPDATE_AVAILABLE,
            UPDATE_AVAILABLE
        }

        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        private readonly string _client;
        private readonly string _server;
        private readonly string _productDir;
        private readonly string _firmwareDir;
        private string _package;

        /// <summary>
        /// Raised when UpdateAsync ends, whether or not the package was stored.
        /// </summary>
        public event EventHandler UpdateComplete;

        public DeploymentClient(string client, string server, string productDir, string firmwareDir)
        {
            _client = client;
            _server = server.TrimEnd('/') + "/";
            _productDir = productDir;
            _firmwareDir = firmwareDir;
        }

        /// <summary>
        /// Asks for the newest package: UPDATE_AVAILABLE when the firmware folder does not hold it
        /// yet, NO_UPDATE_AVAILABLE when it does, FILE_NOT_FOUND when the server has no package of
        /// this product, CONNECTION_ERROR when the server does not answer.
        /// </summary>
        public returnvalues Check_Updates()
        {
            try
            {
                using (HttpResponseMessage response = _http.Send(new HttpRequestMessage(HttpMethod.Get, _server + _client + "/latest")))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return returnvalues.FILE_NOT_FOUND;
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        return returnvalues.GENERAL_ERROR;
                    }
                    _package = Path.GetFileName(response.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim());
                }
                return File.Exists(Path.Combine(_firmwareDir, _package)) ? returnvalues.NO_UPDATE_AVAILABLE : returnvalues.UPDATE_AVAILABLE;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                Console.WriteLine(ex.Message);
                return returnvalues.CONNECTION_ERROR;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return returnvalues.GENERAL_ERROR;
            }
        }

        /// <summary>
        /// Downloads the package that Check_Updates found, on a worker thread, into a temporary file
        /// in the product folder, then moves it into the firmware folder, so an interrupted download
        /// never stands there as a package. A package already stored is downloaded again only when
        /// overwrite is true.
        /// </summary>
        public Task UpdateAsync(bool overwrite)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (_package == null)
                    {
                        Check_Updates();
                        if (_package == null)
                        {
                            // The server has no package of this product, or did not answer.
                            return;
                        }
                    }

                    string target = Path.Combine(_firmwareDir, _package);
                    if (File.Exists(target) && !overwrite)
                    {
                        return;
                    }

                    string temp = Path.Combine(_productDir, _package + ".download");
                    using (HttpResponseMessage response = _http.Send(new HttpRequestMessage(HttpMethod.Get, _server + _client + "/" + Uri.EscapeDataString(_package))))
                    {
                        response.EnsureSuccessStatusCode();
                        using (FileStream file = File.Create(temp))
                        {
                            response.Content.ReadAsStream().CopyTo(file);
                        }
                    }
                    File.Move(temp, target, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                finally
                {
                    UpdateComplete?.Invoke(this, EventArgs.Empty);
                }
            });
        }
    }
}
