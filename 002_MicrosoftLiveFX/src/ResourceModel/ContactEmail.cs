/*
 * Holds one e-mail address of a contact: its text, its kind, whether it is the primary address,
 * and an IM-enabled flag that only this assembly can set. Members are marked EmitDefaultValue
 * false, so default values are not written.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Class that defines an email address attached to a folder in a contact profile.
    /// </summary>
    [DataContract(Name = "ContactEmail", Namespace = "http://user.windows.net")]
    public sealed class ContactEmail
    {
        /// <summary>
        /// Defines the type of emails that can be created for a folder of a profile
        /// </summary>
        [DataContract(Name = "ContactEmailType", Namespace = "http://user.windows.net")]
        public enum ContactEmailType
        {
            /// <summary>
            /// Indicates that the email will be treated as a WL email
            /// </summary>
            [EnumMember]
            WindowsLiveID,

            /// <summary>
            /// Indicates that the email will be treated as a personal email
            /// </summary>
            [EnumMember]
            Personal,

            /// <summary>
            /// Indicates that the email will be treated as a business email
            /// </summary>
            [EnumMember]
            Business,

            /// <summary>
            /// Indicates that the email will be treated as some other type of email
            /// </summary>
            [EnumMember]
            Other,

            /// <summary>
            /// Indicates that the email will be treated as a messenger email
            /// </summary>
            [EnumMember]
            Messenger
        }

        /// <summary>
        /// Instances made with new start as Personal. The enum's zero value is WindowsLiveID, the
        /// first member, and with EmitDefaultValue false a WindowsLiveID entry is written with no
        /// Type element.
        /// </summary>
        private ContactEmailType type = ContactEmailType.Personal;

        /// <summary>
        /// Gets or sets the email type for this email entry
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Type")]
        public ContactEmailType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// A null Value is left out when serialized. The text is stored as given, with no check of
        /// its form.
        /// </summary>
        private string value;

        /// <summary>
        /// Gets or sets the email value for this email entry
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Value")]
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// False is the default, so only the primary address carries a Primary element.
        /// </summary>
        private bool primary;

        /// <summary>
        /// Gets or sets the value that indicates whether or not this email is the primary email in the folder
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Primary")]
        public bool Primary
        {
            get { return this.primary; }
            set { this.primary = value; }
        }

        /// <summary>
        /// The setter is internal, so outside callers can only read IsImEnabled. When it is false,
        /// no IsImEnabled element is written.
        /// </summary>
        private bool isImEnabled;

        /// <summary>
        /// Gets the value that indicates whether or not the IM value for this email has been enabled.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "IsImEnabled")]
        public bool IsImEnabled
        {
            get { return this.isImEnabled; }
            internal set { this.isImEnabled = value; }
        }
    }
}
