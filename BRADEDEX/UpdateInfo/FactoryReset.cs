/*
 * Holds whether a factory reset should run and the version bounds for it. Each bound is written to
 * XML only when DoReset is true and the bound is non-empty, so a disabled reset serializes as just
 * its flag.
 */
using System;

using System.Xml.Serialization;

namespace BRADEDEX.UpdateInfo
{
    public class FactoryReset
    {
        [XmlElement("DoReset")]
        public bool DoReset { get; set; }

        [XmlElement("MinimumRequiredVersion")]
        public string MinimumRequiredVersion { get; set; }

        public bool ShouldSerializeMinimumRequiredVersion()
        {
            return this.DoReset && !String.IsNullOrEmpty(this.MinimumRequiredVersion);
        }

        [XmlElement("MaximumRequiredVersion")]
        public string MaximumRequiredVersion { get; set; }

        public bool ShouldSerializeMaximumRequiredVersion()
        {
            return this.DoReset && !String.IsNullOrEmpty(this.MaximumRequiredVersion);
        }

        public FactoryReset()
        {
            DoReset = false;
            MinimumRequiredVersion = string.Empty;
            MaximumRequiredVersion = string.Empty;
        }

        /// <summary>
        /// Copies all three values; the strings are immutable, so sharing them is enough.
        /// </summary>
        public FactoryReset(FactoryReset copy)
        {
            this.DoReset = copy.DoReset;
            this.MinimumRequiredVersion = copy.MinimumRequiredVersion;
            this.MaximumRequiredVersion = copy.MaximumRequiredVersion;
        }


    }
}
