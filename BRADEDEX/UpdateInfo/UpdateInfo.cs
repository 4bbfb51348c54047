/*
 * Root object of a signed update description: file version, release date, a hex signature in the
 * "Security" element, and the list of countries. DeSerialize reads a file, rejects file versions
 * below 3, then calls CheckSecurity. CheckSecurity re-serializes only the country list to memory,
 * hashes it with SHA-256 and verifies the signature through Security. The signed content is
 * therefore the country data in the form this code writes it, not the raw file bytes, and
 * Fileversion and Releasedate are not covered by the hash.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace BRADEDEX.UpdateInfo
{
    [XmlRoot("UpdateInfo")]
    public class UpdateInfo
    {
        private string _s_Fileversion = null;
        private DateTime _d_Releasedate;
        private string _Security = null;

        [XmlElement("Fileversion")]
        public string Fileversion
        {
            get { return (_s_Fileversion); }
            set { _s_Fileversion = value; }
        }

        [XmlElement("Releasedate")]
        public DateTime Releasedate
        {
            get { return (_d_Releasedate); }
            set { _d_Releasedate = value; }
        }

        /// <summary>
        /// The XML element "Security" holds the signature as hex text; CheckSecurity converts it
        /// with ToByteArray.
        /// </summary>
        [XmlElement("Security")]
        public string Checksum
        {
            get { return (_Security); }
            set { _Security = value; }
        }

        private System.ComponentModel.BindingList<Country> _l_country;

        /// <summary>Constructor
        /// </summary>
        public UpdateInfo(/* Kein Parameter */)
        {
            _l_country = new System.ComponentModel.BindingList<Country>(); 
        }

        [XmlElement("Country")]

        public System.ComponentModel.BindingList<Country> Country
        {
            get { return _l_country; }
            set
            {
                if (value == null) return;
                _l_country = value;
            }
        }

        /// <param name="c"> country </param>

        public int AddCountry(Country c)
        {
            _l_country.Add(c);
            return 0;
        }

        private void SerializeObject<T>(Stream stream, T obj) where T : class
        {
            // Uses the runtime type, so passing the country list makes the list itself the root
            // element.
            XmlSerializer xml = new XmlSerializer(obj.GetType());
            XmlSerializerNamespaces xmlNamespaces = new XmlSerializerNamespaces();
            // An empty prefix mapping suppresses the default xsi and xsd namespace declarations,
            // so the output the hash sees carries no such attributes.
            xmlNamespaces.Add("", "");
            xml.Serialize(stream, obj, xmlNamespaces);
        }

        public bool Serialize(string Filename)
        {
            return (false);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns> true if security token is valid</returns>
        public bool CheckSecurity()
        {
            byte[] fileshash;
            using (MemoryStream Hashstream = new MemoryStream())
            {
                // Write all count-, software- and firmware-informations into hash memory stream
                SerializeObject(Hashstream, this.Country);
                fileshash = Security.GenerateSHA256Hash(Hashstream);
            }

            // Null means hashing failed, which is treated as an invalid signature.
            if (fileshash == null) return false;

            // A missing signature is passed on as an empty array rather than null.
            return Security.VerifyHash(fileshash, _Security == null? new byte[0]: _Security.ToByteArray()  );
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Filename"> the file to deserialize </param>
        /// <returns> An instance of UpdateInfo, if file version is not lower than 3 and signature is valid, null if the signature is invalid</returns>

        public static UpdateInfo DeSerialize(string Filename)
        {
            try
            {
                XmlSerializer x = new XmlSerializer(typeof(UpdateInfo));
                UpdateInfo newui = null;

                using (TextReader tr = new StreamReader(Filename))
                {
                    newui = (UpdateInfo)x.Deserialize(tr);
                    
                    // Parsed with the invariant culture, so "3.5" reads the same under every
                    // system locale; "2.9" is rejected. A null Fileversion makes Parse throw.
                    if(double.Parse(newui.Fileversion, System.Globalization.CultureInfo.InvariantCulture) < 3)
                    {
                        throw new Exception("Update file has the wrong file version!");
                    }
                    tr.Close();
                }

                if(newui != null)
                {
                    // Runs only after the version check, on the fully deserialized object.
                    if (newui.CheckSecurity() == false)
                    {
                        newui = null;
                    }
                }

                return newui;
            }
            catch(Exception e)
            {
                // Any failure, including a missing file, bad XML or a low file version, reaches
                // the caller as an exception; only a failed signature returns null.
                throw e;
            }
        }
    }

}
