/*
 * Logs update events both locally and remotely. Information stamps a line with the local time and
 * appends it under a lock. UpdateStart and UpdateFinished each build an HttpLogging client from
 * the stored logging user and password, and pass one of its send methods to Post. Post writes the
 * event locally first, then posts the device's info together with the fancier's and club's
 * credentials.
 */
using Client.Legacy;
using Client.Properties;
using System;
using System.IO;

namespace Client.Business
{
    /// <summary>
    /// Writes local log lines to the console and to DeviceDownload.log in the data folder, and
    /// reports the start and end of each update to the update logging interface. A failed post is
    /// logged locally and never stops a flash.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Serializes appends from several threads to the one log file, so that no two calls write
        /// it at once.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Matches both send methods of HttpLogging, so Post can call either with the same sixteen
        /// arguments; a false result means the post did not go through.
        /// </summary>
        private delegate bool LogPost(string client, string product, string serialnumer, string old_firmware, string new_firmware, string hardwareversion, string country, string type, string FancierFirstName, string FancierSecondName, string Street, string ZIP, string City, string Email, string ClubName, string ClubNumber);

        public static void Information(string message)
        {
            // Local time to the second, in a form that sorts as text.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            Console.WriteLine(line);
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(Helper.GetProductDir(), "DeviceDownload.log"), line + Environment.NewLine);
            }
        }

        public static void UpdateStart(DeviceInfo deviceInfo, string firmwareComment, Credentials credentials)
        {
            HttpLogging logging = new HttpLogging(Settings.Default.LoggingUser, Settings.Default.LoggingPassword);
            Post("start", logging.send_start_log, deviceInfo, firmwareComment, credentials);
        }

        public static void UpdateFinished(DeviceInfo deviceInfo, string firmwareComment, Credentials credentials)
        {
            HttpLogging logging = new HttpLogging(Settings.Default.LoggingUser, Settings.Default.LoggingPassword);
            Post("finished", logging.send_finished_log, deviceInfo, firmwareComment, credentials);
        }

        private static void Post(string act, LogPost post, DeviceInfo deviceInfo, string firmwareComment, Credentials credentials)
        {
            Information("Update " + act + ": " + deviceInfo.DeviceName + " " + deviceInfo.Serialnumber + " " + deviceInfo.VersionPretty + " -> " + firmwareComment);
            // The client names this program with its full four-part version, as in
            // DeviceDownload_1.0.0.0. The old firmware is the version read from the device; the
            // new firmware is the comment of the chosen firmware.
            bool sent = post("DeviceDownload_" + Helper.GetAppVersion(true), deviceInfo.DeviceName, deviceInfo.Serialnumber, deviceInfo.VersionPretty, firmwareComment, deviceInfo.HardwareVersion, deviceInfo.Country, deviceInfo.DeviceType.ToString(),
                credentials.FancierFirstname, credentials.FancierLastname, credentials.Street, credentials.Zipcode, credentials.City, credentials.Email, credentials.ClubName, credentials.ClubNumber);
            if (!sent)
            {
                Information("Update " + act + " could not be sent to the update logging interface");
            }
        }
    }
}
