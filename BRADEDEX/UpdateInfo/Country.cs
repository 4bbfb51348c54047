/*
 * Models one country entry of an update description: a name attribute, an optional list of desktop
 * serials, a downgrade flag and the software packages offered there. XmlSerializer reads and
 * writes it. The ShouldSerialize methods leave out the serial list when it is empty and the
 * downgrade flag when it is false. The copy constructor duplicates the serials and deep-copies
 * every Software through its own copy constructor, so edits to the copy leave the source
 * untouched.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BRADEDEX.UpdateInfo
{
    public class Country
    {

        /// <summary>
        /// Marked that a software should only updated on a desktop
        /// with a serial present in this list
        /// </summary>

        [XmlArray("SpecificSerials"), XmlArrayItem("Serial")]

        public BindingList<String> SpecificSerials { get; set; }

        /// <summary>
        /// XmlSerializer finds this method by its naming convention; returning false leaves out the
        /// SpecificSerials element entirely.
        /// </summary>
        public bool ShouldSerializeSpecificSerials()
        {
            return this.SpecificSerials != null && this.SpecificSerials.Count > 0;
        }

        /// <summary>
        /// Marks a software, that a downgrade is possible
        /// </summary>

        [XmlElement("DowngradePossible")]
        public bool DowngradeAllowed { get; set; }

        public bool ShouldSerializeDowngradeAllowed()
        { return this.DowngradeAllowed; }

        /// <summary>
        /// Chains to the parameterless constructor first, so the serial and software lists exist
        /// before the name is set.
        /// </summary>
        public Country(string Name)
            : this()
        {
            _Name = Name;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        public Country(Country copy): this()
        {
            this.DowngradeAllowed = copy.DowngradeAllowed;
            this.Name = copy.Name;

            // Serials are immutable strings, so adding each one is enough; software items are
            // cloned below.
            foreach (string serial in copy.SpecificSerials)
            {
                this.SpecificSerials.Add(serial);
            }

            foreach (Software s in copy.Software)
            {
                this._l_software.Add(new Software(s));
            }
        }

        public Country()
        {
            this.SpecificSerials = new BindingList<string>();
            this.DowngradeAllowed = false;
            _l_software = new BindingList<Software>();
        }

        string _Name = String.Empty;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return (_Name); }
            set { _Name = value; }
        }

        private System.ComponentModel.BindingList<Software> _l_software;

        [XmlElement("Software")]
        public BindingList<Software> Software
        {
            get { return _l_software; }
            set
            {
                // A null assignment is ignored, so the list is never null.
                if (value == null) return;
                _l_software = value;
            }
        }

        public int AddSoftware(Software s)
        {
            _l_software.Add(s);
            return 0;
        }
    }
}
