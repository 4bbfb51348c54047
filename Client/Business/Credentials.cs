/*
 * Holds a fancier's name, postal address, email, club name and club number as plain read/write
 * strings. Every backing field starts as an empty string, so an instance that was never filled in
 * reads as empty rather than null. Setters store whatever they are given, null included, without
 * any checks. Device creates one instance in its constructor and passes it to the logger at the
 * start and end of a firmware flash.
 */
namespace Client.Business
{
    public class Credentials
    {
        private string _fancierFirstname = string.Empty;

        private string _fancierLastname = string.Empty;

        private string _street = string.Empty;

        private string _zipcode = string.Empty;

        private string _city = string.Empty;

        private string _email = string.Empty;

        private string _clubName = string.Empty;

        /// <summary>
        /// Kept as a string, so leading zeros or non-digit characters in a club number are stored
        /// exactly as entered.
        /// </summary>
        private string _clubNumber = string.Empty;

        public string FancierFirstname
        {
            get
            {
                return this._fancierFirstname;
            }
            set
            {
                this._fancierFirstname = value;
            }
        }

        public string FancierLastname
        {
            get
            {
                return this._fancierLastname;
            }
            set
            {
                this._fancierLastname = value;
            }
        }

        public string Street
        {
            get
            {
                return this._street;
            }
            set
            {
                this._street = value;
            }
        }

        public string Zipcode
        {
            get
            {
                return this._zipcode;
            }
            set
            {
                this._zipcode = value;
            }
        }

        public string City
        {
            get
            {
                return this._city;
            }
            set
            {
                this._city = value;
            }
        }

        public string Email
        {
            get
            {
                return this._email;
            }
            set
            {
                this._email = value;
            }
        }

        public string ClubName
        {
            get
            {
                return this._clubName;
            }
            set
            {
                this._clubName = value;
            }
        }

        public string ClubNumber
        {
            get
            {
                return this._clubNumber;
            }
            set
            {
                this._clubNumber = value;
            }
        }
    }
}
