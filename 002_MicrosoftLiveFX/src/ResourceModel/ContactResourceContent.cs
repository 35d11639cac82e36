/*
 * Carries a contact's fields as the data contract stored in the content of an Atom entry.
 * ContactResource reads and writes these fields through its properties. Every member is marked
 * EmitDefaultValue false, so nulls, Guid.Empty, a Cid of 0, DateTime.MinValue, the zero Gender
 * value and a null offset are not written. A missing element reads back as the same default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// The contact profile content class
    /// </summary>
    [DataContract(Name = "ContactContent", Namespace = "http://user.windows.net")]
    internal sealed class ContactResourceContent : ResourceContent
    {
        /// <summary>
        /// The initial values of ContactId, Cid and Birthday equal their type defaults. An instance
        /// built by the serializer without running these initializers therefore holds the same
        /// values.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ContactId")]
        internal Guid ContactId = Guid.Empty;

        [DataMember(EmitDefaultValue = false, Name = "Cid")]
        internal long Cid = 0;

        [DataMember(EmitDefaultValue = false, Name = "WindowsLiveId")]
        internal string WindowsLiveId;

        [DataMember(EmitDefaultValue = false, Name = "JobTitle")]
        internal string JobTitle;

        [DataMember(EmitDefaultValue = false, Name = "Profession")]
        internal string Profession;

        [DataMember(EmitDefaultValue = false, Name = "SpouseName")]
        internal string SpouseName;

        [DataMember(EmitDefaultValue = false, Name = "Anniversary")]
        internal string Anniversary;

        [DataMember(EmitDefaultValue = false, Name = "FormattedName")]
        internal string FormattedName;

        [DataMember(EmitDefaultValue = false, Name = "FamilyName")]
        internal string FamilyName;

        [DataMember(EmitDefaultValue = false, Name = "GivenName")]
        internal string GivenName;

        [DataMember(EmitDefaultValue = false, Name = "MiddleName")]
        internal string MiddleName;

        [DataMember(EmitDefaultValue = false, Name = "HonorificPrefix")]
        internal string HonorificPrefix;

        [DataMember(EmitDefaultValue = false, Name = "HonorificSuffix")]
        internal string HonorificSuffix;

        [DataMember(EmitDefaultValue = false, Name = "Birthday")]
        internal DateTime Birthday = DateTime.MinValue;

        [DataMember(EmitDefaultValue = false, Name = "Gender")]
        internal GenderType Gender;

        /// <summary>
        /// This stores only an offset. ContactResource builds a TimeZoneInfo from it on every read.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UtcOffset")]
        internal TimeSpan? UtcOffset = null;

        [DataMember(EmitDefaultValue = false, Name = "PreferredUserName")]
        internal string PreferredUserName;

        [DataMember(EmitDefaultValue = false, Name = "NickName")]
        internal string NickName;

        [DataMember(EmitDefaultValue = false, Name = "DisplayName")]
        internal string DisplayName;

        /// <summary>
        /// EmitDefaultValue drops only a null list. An empty list, such as one created by
        /// ContactResource's Emails getter, is still written here as an empty element. The same
        /// holds for the three lists below.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Emails")]
        internal List<ContactEmail> Emails;

        [DataMember(EmitDefaultValue = false, Name = "PhoneNumbers")]
        internal List<ContactPhone> PhoneNumbers;

        [DataMember(EmitDefaultValue = false, Name = "Urls")]
        internal List<ContactUrl> Urls;

        [DataMember(EmitDefaultValue = false, Name = "Addresses")]
        internal List<ContactAddress> Addresses;
    }
}
