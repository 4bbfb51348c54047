/*
 * Describes one software package for a country: version strings, configuration, hardware version,
 * factory-reset settings and its firmware list. Two properties, Konfiguration and Hardwarevesrion,
 * accept old misspelled XML elements and forward their values to Configuration and
 * Hardwareversion. Their getters return "", which matches DefaultValue, so writing never emits
 * those elements again. Several properties normalize values as they pass, so the serialized output
 * can differ from what was read. The copy constructor deep-copies FactoryReset and each Firmware.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BRADEDEX.UpdateInfo
{
    public class Software
    {
        public Software()
        {
            _l_Firmware = new BindingList<Firmware>();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copy"> the source (original) object </param>

        public Software(Software copy): this()
        {
            this.Configuration = copy.Configuration;
            // FactoryReset is a reference type, so the copy gets its own instance rather than
            // sharing the source's.
            this.FactoryReset = new FactoryReset(copy.FactoryReset);
            this.Hardwareversion = copy.Hardwareversion;
            this.Testversion = copy.Testversion;
            this.UpdateRequired = copy.UpdateRequired;
            this.Version = copy.Version;

            foreach (Firmware f in copy.Firmware)
            {
                this.Firmware.Add(new Firmware(f));
            }
        }

        string _Version = String.Empty;
        /// <summary>
        /// Starts as a single space, which the getter leaves unchanged.
        /// </summary>
        string _Testversion = " ";
        string _Configuration = String.Empty;
        string _Hardwareversion = String.Empty;
        FactoryReset _FactoryReset = new FactoryReset();
        string _UpdateRequired = String.Empty;

        [XmlElement("Version")]
        public string Version
        {
            get { return (_Version); }
            set { _Version = value; }
        }

        [XmlElement("Testversion")]
        public string Testversion
        {
            get
            {
                // The getter strips dots and commas and stores the result back, e.g. "1.2,3"
                // becomes "123".
                _Testversion = _Testversion.Replace(".", "");
                _Testversion = _Testversion.Replace(",", "");
                return _Testversion; 
            }
            
            set { _Testversion = value; }
        }

        // Attention: This is for backward compatibility: The spelling was bad so the correct spelling is defined elsewhere
        [XmlElement("Konfiguration")]
        [DefaultValue("")]
        public string Konfiguration
        {
            get { return ""; }
            // Reading an old file routes the value into Configuration, which also trims it.
            set { Configuration = value; }
        }

        [XmlElement("Configuration")]
        [DefaultValue("")]
        public string Configuration
        {
            get { return (_Configuration); }
            // Surrounding whitespace is removed, so " A1 " is stored as "A1"; a null value throws
            // because Trim is called on it.
            set { _Configuration = value.Trim(); }
        }

        [XmlElement("Hardwarevesrion")]  // Yes, this is spelled wrongly
        [DefaultValue("")]
        public string Hardwarevesrion
        {
            get{ return "";}
            set {Hardwareversion = value;}
        }

        /// <summary>
        /// This element has no DefaultValue, so it is always written, even when empty.
        /// </summary>
        [XmlElement("Hardwareversion")]
        public string Hardwareversion
        {
            get { return (_Hardwareversion); }
            set { _Hardwareversion = value; }
        }

        [XmlElement("FactoryReset")]
        public FactoryReset FactoryReset
        {
            get { return (_FactoryReset); }
            set { _FactoryReset = value; }
        }

        [XmlElement("UpdateRequired")]
        public string UpdateRequired
        {
            get { return (_UpdateRequired); }
            set { _UpdateRequired = value; }
        }

        private System.ComponentModel.BindingList<Firmware> _l_Firmware;

        /// <summary>
        /// Liste aller Firmwares
        /// </summary>

        [XmlElement("Firmware")]
        public BindingList<Firmware> Firmware
        {
            get { return _l_Firmware; }
            set
            {
                if (value == null) return;
                _l_Firmware = value;
            }
        }

        /// <param name="f"> Firmware </param>

        public int AddFirmware(Firmware f)
        {
            _l_Firmware.Add(f);
            return 0;
        }
    }
}
