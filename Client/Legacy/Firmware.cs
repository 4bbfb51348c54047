/*
 * Extends the shared firmware description with factory-reset settings and a helper that turns a
 * version string into a double.
 */
using System;
using System.Text.RegularExpressions;

namespace Client.Legacy
{
    public class Firmware : BRADEDEX.UpdateInfo.Firmware
    {
        public bool FactoryReset { get; set; } = false;

        public double FactoryResetMinimumVersion { get; set; }

        public double FactoryResetMaximumVersion { get; set; }

        /// <summary>
        /// Null, empty, or text with no "digits.digits" part all yield 0; the format exception
        /// thrown below is caught here as well.
        /// </summary>
        public static double String2Double(string Version)
        {
            if (string.IsNullOrEmpty(Version))
            {
                return 0;
            }
            try
            {
                int subversion = 0;
                var regx = new Regex("(\\d{1,2})\\.(\\d{1,2})(.?)");
                var match = regx.Match(Version);
                if (match.Success)
                {
                    int majorversion = int.Parse(match.Groups[1].Value);
                    subversion = int.Parse(match.Groups[2].Value);
                    // The divisor follows the number of minor digits: "2.5" gives 2.5 and "2.05"
                    // gives 2 + 5/100 = 2.05, while "2.10" gives 2.1, the same as "2.1".
                    return majorversion + subversion / Math.Pow(10, match.Groups[2].Value.Length);
                }
                else
                {
                    throw new ArgumentException("Argument is not in the right format.", "version");
                }
            }
            catch
            {
                return 0;
            }
        }
    }
}
