/*
 * Holds one postal address of a contact as a data contract. There are typed parts (street, city,
 * state, postal code, country, office, department, company, coordinates), a Primary flag and an
 * address kind. There are also two text forms, Value and Formatted, that only this assembly can
 * set. Every member is marked EmitDefaultValue false, so null strings, false, 0.0 and the zero
 * enum value are not written. A missing element reads back as that same default.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    ///  Class that defines a physical address attached to a contact profile.
    /// </summary>
    [DataContract(Name = "ContactAddress", Namespace = "http://user.windows.net")]
    public sealed class ContactAddress
    {
        /// <summary>
        /// Type of the address
        /// </summary>
        [DataContract(Name = "ContactAddressType", Namespace = "http://user.windows.net")]
        public enum ContactAddressType
        {
            /// <summary>
            /// Indicates that the address is the location of a Personal residence
            /// </summary>
            [EnumMember]
            ContactLocationPersonal = 0,

            /// <summary>
            /// Indicates that the address is the location of a Business residence
            /// </summary>
            [EnumMember]
            ContactLocationBusiness = 1,

            /// <summary>
            /// Indicates that the address is some other type of location
            /// </summary>
            [EnumMember]
            Other = 2
        }

        /// <summary>
        /// ContactLocationPersonal is 0, the enum's default. A personal address is therefore
        /// written with no AddressType element, and an address read without that element comes back
        /// as personal.
        /// </summary>
        private ContactAddressType type;

        /// <summary>
        /// Gets or sets the Type of address.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "AddressType")]
        public ContactAddressType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Value and Formatted have internal setters, so code outside this assembly can read them
        /// but not set them. Nothing here derives either one from the typed parts below. Changing
        /// City, for example, leaves both strings as they were.
        /// </summary>
        private string value;

        /// <summary>
        /// Gets the Value (formatted) of the address as a string.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Value")]
        public string Value
        {
            get { return this.value; }
            internal set { this.value = value; }
        }

        private string formatted;

        /// <summary>
        /// Gets the address in string format
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Formatted")]
        public string Formatted
        {
            get { return this.formatted; }
            internal set { this.formatted = value; }
        }


        private string streetAddress;

        /// <summary>
        /// Gets or sets the street portion of the address
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "StreetAddress")]
        public string StreetAddress
        {
            get { return this.streetAddress; }
            set { this.streetAddress = value; }
        }

        private string city;

        /// <summary>
        /// Gets or sets the city of the street address.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "City")]
        public string City
        {
            get { return this.city; }
            set { this.city = value; }
        }

        private string state;

        /// <summary>
        /// Gets or sets the state of the address
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "State")]
        public string State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        private string postalCode;

        /// <summary>
        /// Gets or sets the Postal code (zip) to be attached to this address
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PostalCode")]
        public string PostalCode
        {
            get { return this.postalCode; }
            set { this.postalCode = value; }
        }

        private string countryRegion;

        /// <summary>
        /// Gets or sets the country specified for this part of the address
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "CountryRegion")]
        public string CountryRegion
        {
            get { return this.countryRegion; }
            set { this.countryRegion = value; }
        }

        /// <summary>
        /// False is the default, so only a primary address carries a Primary element.
        /// </summary>
        private bool primary;

        /// <summary>
        /// Gets or sets a Boolean type that indicates whether or not an address is the Primary address for contact.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Primary")]
        public bool Primary
        {
            get { return this.primary; }
            set { this.primary = value; }
        }

        /// <summary>
        /// Office, Department and CompanyName are plain strings like the other parts. A null value
        /// is simply left out of the serialized address.
        /// </summary>
        private string office;

        /// <summary>
        /// Gets or sets the office number of the contact
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Office")]
        public string Office
        {
            get { return this.office; }
            set { this.office = value; }
        }

        private string department;

        /// <summary>
        /// Gets or sets the department the contact belongs to.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Department")]
        public string Department
        {
            get { return this.department; }
            set { this.department = value; }
        }

        private string companyName;

        /// <summary>
        /// Gets or sets the Company Name of the contact
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "CompanyName")]
        public string CompanyName
        {
            get { return this.companyName; }
            set { this.companyName = value; }
        }

        /// <summary>
        /// A coordinate of exactly 0.0 is the default and is not written. An address on the
        /// equator, with Latitude 0.0, is serialized with no Latitude element and looks the same as
        /// one with no latitude set.
        /// </summary>
        private double latitude;

        /// <summary>
        /// Gets or sets the Latitude of the address
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Latitude")]
        public double Latitude
        {
            get { return this.latitude; }
            set { this.latitude = value; }
        }

        /// <summary>
        /// Like Latitude, a Longitude of 0.0 is left out. A point on the prime meridian cannot be
        /// told apart from an address with no longitude.
        /// </summary>
        private double longitude;

        /// <summary>
        /// Gets or sets the Longitude of the address
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Longitude")]
        public double Longitude
        {
            get { return this.longitude; }
            set { this.longitude = value; }
        }
    }
}
