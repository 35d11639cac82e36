/*
 * Holds one phone number of a contact: its text, its kind from a long enum, a Primary flag, and an
 * IM-enabled flag that only this assembly can set. Every member is marked EmitDefaultValue false,
 * so values equal to their default are not serialized. The Primary enum member and the Primary
 * property are separate things. A number can be of kind Primary while its Primary flag is false,
 * or the other way round.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    ///  Class that defines a phone number attached to a folder in a contact profile.
    /// </summary>
    [DataContract(Name = "ContactPhone", Namespace = "http://user.windows.net")]
    public sealed class ContactPhone
    {
        /// <summary>
        /// Type of phone number for the contact phone number
        /// </summary>
        [DataContract(Name = "ContactPhoneType", Namespace = "http://user.windows.net")]
        public enum ContactPhoneType
        {
            /// <summary>
            ///  Used to indicate that the phone number is a personal phone number
            /// </summary>
            [EnumMember]
            Personal,


            /// <summary>
            /// Used to indicate that the phone number is a business phone number
            /// </summary>
            [EnumMember]
            Business,

            /// <summary>
            /// Used to indicate that the phone number is a mobile phone number
            /// </summary>
            [EnumMember]
            Mobile,

            /// <summary>
            /// Used to indicate that the phone number is a pager phone number
            /// </summary>
            [EnumMember]
            Pager,

            /// <summary>
            /// Used to indicate that the phone number is a fax phone number
            /// </summary>
            [EnumMember]
            Fax,

            /// <summary>
            /// Used to indicate that the phone number is a generic phone number
            /// </summary>
            [EnumMember]
            Other,

            /// <summary>
            /// Used to indicate that the phone number is a second personal residence phone number
            /// </summary>
            [EnumMember]
            Personal2,

            /// <summary> 
            /// Used to indicate that the phone number is a second business phone number
            /// </summary>
            [EnumMember]
            Business2,

            /// <summary>
            /// Used to indicate that the phone number is a business fax phone number
            /// </summary>
            [EnumMember]
            BusinessFax,

            /// <summary>
            /// Used to indicate that the phone number is a General Company phone number
            /// </summary>
            [EnumMember]
            Company,

            /// <summary>
            /// Used to indicate that the phone number is that of an Assistant of the primary contact
            /// </summary>
            [EnumMember]
            Assistant,

            /// <summary>
            /// Used to indicate that the phone number is a callback phone number
            /// </summary>
            [EnumMember]
            Callback,

            /// <summary>
            /// Used to indicate that the phone number is a car phone number
            /// </summary>
            [EnumMember]
            Car,

            /// <summary>
            /// Used to indicate that the phone number is an ISDN phone number
            /// </summary>
            [EnumMember]
            ISDN,

            /// <summary>
            /// Used to indicate that the phone number is any other fax number
            /// </summary>
            [EnumMember]
            OtherFax,

            /// <summary>
            /// Used to indicate that the phone number is a primary phone number
            /// </summary>
            [EnumMember]
            Primary,

            /// <summary>
            /// Used to indicate that the phone number is a radio number
            /// </summary>
            [EnumMember]
            Radio,

            /// <summary>
            /// Used to indicate that the phone number is a telex number
            /// </summary>
            [EnumMember]
            Telex,

            /// <summary>
            /// Used to indicate that the phone number is a TTY number
            /// </summary>
            [EnumMember]
            TTY,

            /// <summary>
            /// Used to indicate that the phone number is a MSN number
            /// </summary>
            [EnumMember]
            MSN,

            /// <summary>
            /// Used to indicate that the phone number is a Internet Telephony number
            /// </summary>
            [EnumMember]
            IP,

            /// <summary>
            /// Used to indicate that the phone number is a business mobile number
            /// </summary>
            [EnumMember]
            BusinessMobile
        }

        /// <summary>
        /// The enum has no explicit numbers, so its values count up from 0 in declaration order.
        /// Personal is 0, Business is 1, Mobile is 2, and so on up to BusinessMobile at 21.
        /// Inserting a member would shift every later number. Because Personal is the default, a
        /// personal number is written with no Type element, and a number read without one comes
        /// back as Personal.
        /// </summary>
        private ContactPhoneType phoneType;

        /// <summary>
        /// Gets or sets the Type of category this phone number is.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Type")]
        public ContactPhoneType Type
        {
            get { return this.phoneType; }
            set { this.phoneType = value; }
        }

        /// <summary>
        /// A null Value is left out when serialized. The text is kept as given, with no parsing or
        /// check of its digits.
        /// </summary>
        private string value;

        /// <summary>
        /// Gets or sets the value for the phone number 
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Value")]
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// The wire name is IsImEnabled, spelled differently from the property name IsIMEnabled.
        /// The setter is internal, so only this assembly can change it. A false value is not
        /// written.
        /// </summary>
        private bool isIMEnabled;

        /// <summary>
        /// Gets a value indicating whether or not this phone will be treated as an IM
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "IsImEnabled")]
        public bool IsIMEnabled
        {
            get { return this.isIMEnabled; }
            internal set { this.isIMEnabled = value; }
        }

        /// <summary>
        /// False is the default, so only the primary number carries a Primary element.
        /// </summary>
        private bool primary;

        /// <summary>
        /// Gets a value indicating whether or not this phone number is the primary phone number of a contact
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Primary")]
        public bool Primary
        {
            get { return this.primary; }
            set { this.primary = value; }
        }
    }
}
