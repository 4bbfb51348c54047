// Stand-in for WMI (System.Management), which exists on Windows only. It answers the two queries
// of Device.FindDevice, "Select * from WIN32_SerialPort" and "SELECT * FROM Win32_PnPEntity WHERE
// Name LIKE '%(COM%)'", from the serial ports that the device stand-in (stubs/DeviceStandIn)
// announces: for port COMn it leaves a file COMn.pnp in the working folder that holds the port's
// PnP device ID. Each port is one object of either class, with DeviceID "COMn", PNPDeviceID and
// Name "BRADEDEX Serial Port (COMn)".
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Query = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s+like\s+'([^']*)')?\s*$", RegexOptions.IgnoreCase);

        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match query = Query.Match(_queryString);
            if (!query.Success)
            {
                throw new ManagementException("Invalid query: " + _queryString);
            }

            ManagementObjectCollection result = new ManagementObjectCollection();
            string wmiClass = query.Groups[1].Value;
            if (!wmiClass.Equals("Win32_SerialPort", StringComparison.OrdinalIgnoreCase) && !wmiClass.Equals("Win32_PnPEntity", StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }

            // LIKE: % stands for any text, _ for one character.
            Regex like = new Regex("^" + Regex.Escape(query.Groups[3].Value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
            foreach (string announcement in Directory.GetFiles(Directory.GetCurrentDirectory(), "COM*.pnp"))
            {
                string port = Path.GetFileNameWithoutExtension(announcement);
                ManagementObject item = new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["DeviceID"] = port,
                    ["PNPDeviceID"] = File.ReadAllText(announcement).Trim(),
                    ["Name"] = "BRADEDEX Serial Port (" + port + ")"
                });
                if (!query.Groups[2].Success || like.IsMatch(item[query.Groups[2].Value]?.ToString() ?? string.Empty))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The objects a query found; disposable, as the caller frees it after each search.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            if (!_properties.TryGetValue(propertyName, out object value))
            {
                throw new ManagementException("Not found: " + propertyName);
            }
            return value;
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
