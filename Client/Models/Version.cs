/*
 * Stores a major and minor version, taken from a dotted string, two strings or two integers, and
 * folds them into RealVersion, a double for numeric comparison; every constructor computes it
 * last.
 */
using System;

namespace Client.Models
{
    public class Version
    {
        private Int32 _major;
        private Int32 _minor;
        private double _realVersion;

        public Int32 Major
        {
            get { return _major; }
        }

        public Int32 Minor
        {
            get { return _minor; }
        }

        public double RealVersion
        {
            get { return _realVersion; }
        }

        /// <summary>
        /// "2.7.9" gives 2 and 7, since extra parts are ignored; Convert.ToInt16 throws on empty or
        /// non-numeric text and on values outside the Int16 range.
        /// </summary>
        public Version(String versionString)
        {
            String[] versions = versionString.Split('.');
            if (versions.Length == 1)
            {
                this._major = Convert.ToInt16(versions[0]);
                this._minor = 0;
            }
            else
            {
                this._major = Convert.ToInt16(versions[0]);
                this._minor = Convert.ToInt16(versions[1]);
            }
            this.generateRealVersion();
        }

        public Version(Int32 major, Int32 minor)
        {
            this._major = major;
            this._minor = minor;
            this.generateRealVersion();
        }

        public Version(String major, String minor)
        {
            this._major = Convert.ToInt16(major);
            this._minor = Convert.ToInt16(minor);
            this.generateRealVersion();
        }

        /// <summary>
        /// Minor counts as hundredths: 3 and 5 give 3.05, and 3 and 12 give 3.12.
        /// </summary>
        private void generateRealVersion()
        {
            this._realVersion = this._major + (this._minor / 100.0);
        }               
    }
}
