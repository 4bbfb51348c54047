/*
 * Describes one firmware image within a software entry: version, language, MD5 text, comment,
 * minimum required version, a cost flag kept as text, and an ID. Every property maps to an XML
 * element. The copy constructor copies each field so that Software can deep-copy its firmware
 * list.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BRADEDEX.UpdateInfo
{
    public class Firmware
    {
        string _Name = String.Empty;
        string _Language = String.Empty;
        string _MD5 = String.Empty;
        string _Comment = String.Empty;
        string _MinimumRequiredVersion = String.Empty;
        /// <summary>
        /// Kept as a string; ToString parses it with Convert.ToBoolean, so it must read "true" or
        /// "false" in any letter case.
        /// </summary>
        string _WithCost = "false";
        string _ID = String.Empty;

        public Firmware()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copy"> source (original) object </param>

        public Firmware(Firmware copy)
            : this()
        {
            this.Comment = copy.Comment;
            this.ID = copy.ID;
            this.Language = copy.Language;
            this.MD5 = copy.MD5;
            this.MinimumRequiredVersion = copy.MinimumRequiredVersion;
            this.Name = copy.Name;
            this.WithCost = copy.WithCost;
        }

        /// <summary>
        /// The property called Name is stored in the XML element "Version".
        /// </summary>
        [XmlElement("Version")]
        public string Name
        {
            get { return (_Name); }
            set { _Name = value; }
        }

        [XmlElement("Language")]
        public string Language
        {
            get { return (_Language); }
            set { _Language = value; }
        }

        [XmlElement("MD5")]
        public string MD5
        {
            get { return (_MD5); }
            set { _MD5 = value; }
        }

        [XmlElement("Comment")]
        public string Comment
        {
            get { return (_Comment); }
            set { _Comment = value; }
        }

        [XmlElement("MinimumRequiredVersion")]
        public string MinimumRequiredVersion
        {
            get { return (_MinimumRequiredVersion); }
            set { _MinimumRequiredVersion = value; }
        }

        [XmlElement("WithCost")]
        public string WithCost
        {
            get { return (_WithCost); }
            set { _WithCost = value; }
        }

        [XmlElement("ID")]
        [DefaultValue("")]
        public string ID
        {
            get { return (_ID); }
            set { _ID = value; }
        }

        public override String ToString()
        {
            // Example: Comment "Base", Language "EN" and WithCost "true" give "Base (EN [with
            // cost])". Any text other than true or false makes Convert.ToBoolean throw
            // FormatException.
            if (Convert.ToBoolean(_WithCost)) return _Comment + " (" + _Language + " [with cost])"; else return _Comment + " (" + _Language + " [free])";
        }
    }
}
