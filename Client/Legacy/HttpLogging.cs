/*
 * Sends form posts to the logging interface. The constructor stores a username and password, and
 * that pair goes out as usr and pwd with every start and finished entry; a successful login is not
 * required first. The act field tells the three requests apart, and all of them go through
 * _post_data, whose exceptions each public method turns into false.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Client.Legacy
{
    /// <summary>
    /// Client for the update logging interface. Every call posts a form to the address of the
    /// LoggingInterface setting and returns true only when the reply body is exactly the expected
    /// text; errors come back as false, never as exceptions.
    /// </summary>
    public class HttpLogging
    {
        /// <summary>
        /// Sent as plain form fields with each request; login(username, password) replaces them
        /// even when the test then fails.
        /// </summary>
        private string _s_username;
        private string _s_password;
        public string username
        {
            get
            {
                return _s_username;
            }

            set
            {
                _s_username = value;
            }
        }

        public string password
        {
            get
            {
                return _s_password;
            }

            set
            {
                _s_password = value;
            }
        }

        /// <summary>
        /// Read from application settings once, when the instance is created, so later changes to
        /// the setting don't reach an existing instance.
        /// </summary>
        private string _s_interface_address = Properties.Settings.Default.LoggingInterface;

        public HttpLogging(string username, string password)
        {
            _s_password = password;
            _s_username = username;
        }

        public bool login(string username, string password)
        {
            // The new pair is stored before testing, so later log calls use it whatever the test
            // result.
            _s_password = password;
            _s_username = username;
            return _login(username, password);
        }

        public bool login()
        {
            return _login(_s_username, _s_password);
        }

        public bool send_start_log(string client, string product, string serialnumer, string old_firmware, string new_firmware, string hardwareversion, string country, string type, string FancierFirstName, string FancierSecondName, string Street, string ZIP, string City, string Email, string ClubName, string ClubNumber)
        {
            // Every value is URL-encoded, so "Smith & Co" is sent as "Smith+%26+Co" and cannot
            // split a field. FancierSecondName goes out as sname and ClubName as club; the field
            // order differs from the parameter order.
            string post_data = "usr=" + WebUtility.UrlEncode(_s_username) + "&pwd=" + WebUtility.UrlEncode(_s_password) + "&act=start&cli=" + WebUtility.UrlEncode(client) + "&pro=" + WebUtility.UrlEncode(product) + "&snr=" + WebUtility.UrlEncode(serialnumer) + "&ofw=" + WebUtility.UrlEncode(old_firmware) + "&nfw=" + WebUtility.UrlEncode(new_firmware) + "&hwv=" + WebUtility.UrlEncode(hardwareversion) + "&cnt=" + WebUtility.UrlEncode(country) + "&typ=" + WebUtility.UrlEncode(type) + "&fname=" + WebUtility.UrlEncode(FancierFirstName) + "&club=" + WebUtility.UrlEncode(ClubName) + "&sname=" + WebUtility.UrlEncode(FancierSecondName) + "&street=" + WebUtility.UrlEncode(Street) + "&zip=" + WebUtility.UrlEncode(ZIP) + "&city=" + WebUtility.UrlEncode(City) + "&email=" + WebUtility.UrlEncode(Email) + "&clubnr=" + WebUtility.UrlEncode(ClubNumber);

            try
            {
                string ret = _post_data(_s_interface_address, post_data);
                // Compared exactly and case-sensitively, so a reply such as "start=true" followed
                // by a line break counts as failure.
                if (ret == "start=true")
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool send_finished_log(string client, string product, string serialnumer, string old_firmware, string new_firmware, string hardwareversion, string country, string type, string FancierFirstName, string FancierSecondName, string Street, string ZIP, string City, string Email, string ClubName, string ClubNumber)
        {
            // Same body as the start entry except act=finished.
            string post_data = "usr=" + WebUtility.UrlEncode(_s_username) + "&pwd=" + WebUtility.UrlEncode(_s_password) + "&act=finished&cli=" + WebUtility.UrlEncode(client) + "&pro=" + WebUtility.UrlEncode(product) + "&snr=" + WebUtility.UrlEncode(serialnumer) + "&ofw=" + WebUtility.UrlEncode(old_firmware) + "&nfw=" + WebUtility.UrlEncode(new_firmware) + "&hwv=" + WebUtility.UrlEncode(hardwareversion) + "&cnt=" + WebUtility.UrlEncode(country) + "&typ=" + WebUtility.UrlEncode(type) + "&fname=" + WebUtility.UrlEncode(FancierFirstName) + "&club=" + WebUtility.UrlEncode(ClubName) + "&sname=" + WebUtility.UrlEncode(FancierSecondName) + "&street=" + WebUtility.UrlEncode(Street) + "&zip=" + WebUtility.UrlEncode(ZIP) + "&city=" + WebUtility.UrlEncode(City)  + "&email=" + WebUtility.UrlEncode(Email) + "&clubnr=" + WebUtility.UrlEncode(ClubNumber);

            try
            {
                string ret = _post_data(_s_interface_address, post_data);
                if (ret == "finished=true")
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool _login(string username, string password)
        {
            try
            {
                // Tests the arguments passed in, not necessarily the stored pair.
                string post_data = "usr=" + WebUtility.UrlEncode(username) + "&pwd=" + WebUtility.UrlEncode(password) + "&act=test";
                string ret = _post_data(_s_interface_address, post_data);
                if (ret == "test=true")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Only this method writes the error to the console; the log methods return false
                // without any output.
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Throws on network failure and, through GetResponse, on HTTP error status codes; every
        /// caller catches and returns false.
        /// </summary>
        private string _post_data(string url, string data)
        {
            WebRequest req = WebRequest.Create(url);
            req.Method = "POST";
            byte[] send = Encoding.UTF8.GetBytes(data);
            req.ContentType = "application/x-www-form-urlencoded";
            // The length is the byte count of the UTF-8 body and has to be set before the request
            // stream is opened.
            req.ContentLength = send.Length;
            using Stream sout = req.GetRequestStream();
            sout.Write(send, 0, send.Length);
            sout.Close();
            // Any proxy is passed the current Windows user's default credentials.
            req.Proxy.Credentials = CredentialCache.DefaultCredentials;
            using WebResponse ret = req.GetResponse();
            using Stream sin = ret.GetResponseStream();
            using StreamReader sr = new StreamReader(sin);
            // The whole reply body is read as one string for the exact comparison in the callers.
            string returnvalue = sr.ReadToEnd();
            sr.Close();
            sin.Close();
            ret.Close();
            return returnvalue;
        }
    }
}
