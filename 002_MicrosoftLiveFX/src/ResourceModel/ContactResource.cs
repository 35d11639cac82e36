/*
 * Presents one contact as a Resource whose fields live in a ContactResourceContent. CreateContent
 * supplies that content, or LoadSyndicationContent reads it from an Atom entry. Almost every
 * property forwards to that content: reads return a default when IsContentNull is true, and writes
 * go straight to the content. Each list is exposed twice. A private data contract view returns
 * null for an empty list, so it is dropped on serialization. A public view creates the list on
 * first read so callers can add to it. Tags and the profiles link are kept apart from the content.
 * They round-trip through Atom categories and links in the Save and Load overrides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;
using Microsoft.LiveFX.ResourceModel.Services;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// The Contact is a very important class for this system.
    /// </summary>
    [DataContract(Name = "Contact", Namespace = "http://user.windows.net")]
    public sealed class ContactResource : Resource
    {
        /// <summary>
        /// Filled once, by the static constructor, with the EntityDescriptions entry for this type.
        /// </summary>
        private static ResourceDescription Description;

        /// <summary>
        /// Holds the form the ProfilesLink setter makes relative to BaseUri, or the URI
        /// LoadSyndicationLink resolved from a feed link. SaveSyndicationLinks writes it out only
        /// when it is not null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ProfilesLink")]
        internal Uri profilesLink;

        /// <summary>
        /// Tags are not part of the content or of any DataMember. They travel only as Atom
        /// categories and start null until Tags or LoadSyndicationCategory creates the list.
        /// </summary>
        private List<ContactTag> tags;

        static ContactResource()
        {
            Description = EntityDescriptions.GetDescription(typeof(ContactResource));
        }

        /// <summary>
        /// Initializes a new instance of the ContactResource class.
        /// </summary>
        public ContactResource()
        {
        }

        /// <summary>
        ///  Initializes a new instance of the ContactResource class
        /// </summary>
        /// <param name="source">source syndication item to create the resource from</param>
        public ContactResource(SyndicationItem source)
            : base(source)
        {
        }

        /// <summary>
        /// Gets the title for this Contact
        /// </summary>
        public override string Title
        {
            // The title comes from the base class's DataContractTitle. Setting it always throws.
            get
            {
                return DataContractTitle;
            }

            set
            {
                throw new InvalidOperationException("Contact Title cannot be set");
            }
        }

        /// <summary>
        /// Like the properties below, the getter returns a default (here Guid.Empty) when no
        /// content is loaded, and the setter writes straight to Content. The setter is internal, so
        /// only this assembly can assign the id.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ContactId")]
        public Guid ContactId
        {
            get
            {
                if (IsContentNull)
                {
                    return Guid.Empty;
                }

                return this.Content.ContactId;
            }

            internal set
            {
                this.Content.ContactId = value;
            }
        }

        /// <summary>
        /// Returns 0 when there is no content. Because 0 is also the default, a Cid of 0 is not
        /// written either way.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Cid")]
        public long Cid
        {
            get
            {
                if (IsContentNull)
                {
                    return 0;
                }

                return this.Content.Cid;
            }

            internal set
            {
                this.Content.Cid = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "WindowsLiveId")]
        public string WindowsLiveId
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.WindowsLiveId; 
            }

            set
            {
                this.Content.WindowsLiveId = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "JobTitle")]
        public string JobTitle
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.JobTitle; 
            }

            set
            {
                this.Content.JobTitle = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "Profession")]
        public string Profession
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.Profession; 
            }

            set
            {
                this.Content.Profession = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "SpouseName")]
        public string SpouseName
        {
            get 
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.SpouseName; 
            }

            set
            {
                this.Content.SpouseName = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "Anniversary")]
        public string Anniversary
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.Anniversary; 
            }

            set
            {
                this.Content.Anniversary = value;
            }
        }

        /// <summary>
        /// FormattedName, like DisplayName, has an internal setter, so outside callers can only
        /// read it.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "FormattedName")]
        public string FormattedName
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.FormattedName;
            }

            internal set
            {
                this.Content.FormattedName = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "FamilyName")]
        public string FamilyName
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.FamilyName;
            }

            set
            {
                this.Content.FamilyName = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "GivenName")]
        public string GivenName
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.GivenName;
            }

            set
            {
                this.Content.GivenName = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "MiddleName")]
        public string MiddleName
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.MiddleName;
            }

            set
            {
                this.Content.MiddleName = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "HonorificPrefix")]
        public string HonorificPrefix
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.HonorificPrefix;
            }

            set
            {
                this.Content.HonorificPrefix = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "HonorificSuffix")]
        public string HonorificSuffix
        {
            get 
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.HonorificSuffix; 
            }

            set
            {
                this.Content.HonorificSuffix = value;
            }
        }

        /// <summary>
        /// With no content this returns DateTime.MinValue, which equals default(DateTime).
        /// EmitDefaultValue false therefore leaves out a MinValue birthday, and an unset birthday
        /// looks the same on the wire.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Birthday")]
        public DateTime Birthday
        {
            get 
            {
                if (IsContentNull)
                {
                    return DateTime.MinValue;
                }

                return this.Content.Birthday; 
            }

            set
            {
                this.Content.Birthday = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "Gender")]
        public GenderType Gender
        {
            get 
            {
                if (IsContentNull)
                {
                    return GenderType.Unspecified;
                }

                return this.Content.Gender; 
            }

            set
            {
                this.Content.Gender = value;
            }
        }

        /// <summary>
        /// This is a private serialized view that carries the raw offset under the name UtcOffset,
        /// while the public UtcOffset exposes a TimeZoneInfo. A null offset is not written.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UtcOffset")]
        private TimeSpan? DataContractUtcOffset
        {
            get 
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.UtcOffset; 
            }

            set
            {
                this.Content.UtcOffset = value;
            }
        }


        /// <summary>
        /// Only a TimeSpan is stored. The getter builds a new custom zone on every call, with the
        /// offset's text as its id, empty names and no daylight rules. An offset of minus five
        /// hours, for example, gives the id "-05:00:00".
        /// </summary>
        public TimeZoneInfo UtcOffset
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                if (!this.Content.UtcOffset.HasValue)
                {
                    return null;
                }

                TimeSpan timeSpan = this.Content.UtcOffset.Value;

                return TimeZoneInfo.CreateCustomTimeZone(timeSpan.ToString(), timeSpan, string.Empty, string.Empty);
            }

            // The setter keeps only BaseUtcOffset and drops any adjustment rules. Setting a zone
            // with base offset -08:00 and daylight time stores -08:00:00, and reading it back
            // gives a zone with no daylight time. Null clears the stored offset.
            set
            {
                if (value == null)
                {
                    this.Content.UtcOffset = null;
                    return;
                }

                this.Content.UtcOffset = value.BaseUtcOffset;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "PreferredUserName")]
        public string PreferredUserName
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }

                return this.Content.PreferredUserName;
            }

            set
            {
                this.Content.PreferredUserName = value;
            }
        }
  
        [DataMember(EmitDefaultValue = false, Name = "NickName")]
        public string NickName
        {
            get
            {
                if (IsContentNull)
                {
                    return null;
                }
                return this.Content.NickName;
            }

            set
            {
                this.Content.NickName = value;
            }
        }

        [DataMember(EmitDefaultValue = false, Name = "DisplayName")]
        public string DisplayName
        {
            get 
            {
                if (IsContentNull)
                {
                    return null;
                }
                return this.Content.DisplayName;
            }

            internal set 
            {
                this.Content.DisplayName = value;
            }
        }

        /// <summary>
        /// Returns null for an empty list as well as a missing one. The serializer then leaves out
        /// the Emails element after callers have only touched the public Emails list.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Emails")]
        private List<ContactEmail> DataContractEmails
        {
            get 
            { 
                if (IsContentNull || this.Content.Emails == null || this.Content.Emails.Count <= 0)
                {
                    return null;
                }
                return this.Content.Emails;
            }

            set
            {
                this.Content.Emails = value;
            }
        }

        /// <summary>
        /// The list is created on first read so callers can add to it directly. Reading it alone
        /// leaves an empty list in Content, which the view above still hides from serialization.
        /// Null is returned when there is no content.
        /// </summary>
        public List<ContactEmail> Emails
        {
            get 
            { 
                if (IsContentNull)
                {
                    return null;
                }
                if (this.Content.Emails == null)
                {
                    this.Content.Emails = new List<ContactEmail>();
                }
                return this.Content.Emails;
            }
        }

        /// <summary>
        /// Same rule as DataContractEmails: both a null and an empty phone list are serialized as
        /// nothing.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PhoneNumbers")]
        private List<ContactPhone> DataContractPhoneNumbers
        {
            get 
            {
                if (IsContentNull || this.Content.PhoneNumbers == null || this.Content.PhoneNumbers.Count <= 0)
                {
                    return null; 
                }

                return this.Content.PhoneNumbers;
            }

            set
            {
                this.Content.PhoneNumbers = value;
            }
        }

        /// <summary>
        /// Creates the phone list lazily so callers can add to it. Returns null when no content is
        /// loaded.
        /// </summary>
        public List<ContactPhone> PhoneNumbers
        {
            get 
            {
                if (IsContentNull)
                {
                    return null;
                }
                if (this.Content.PhoneNumbers == null)
                {
                    this.Content.PhoneNumbers = new List<ContactPhone>();
                }
                return this.Content.PhoneNumbers;
            }
        }

        /// <summary>
        /// Both a missing and an empty address list are returned as null, so neither is written.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Addresses")]
        private List<ContactAddress> DataContractAddresses
        {
            get
            {
                if (IsContentNull || this.Content.Addresses == null || this.Content.Addresses.Count <= 0)
                {
                    return null;
                }

                return this.Content.Addresses;
            }

            set
            {
                this.Content.Addresses = value;
            }
        }

        /// <summary>
        /// Creates the address list on first read. Returns null when no content is loaded.
        /// </summary>
        public List<ContactAddress> Addresses
        {
            get 
            {
                if (IsContentNull)
                {
                    return null;
                }
                if (this.Content.Addresses == null)
                {
                    this.Content.Addresses = new List<ContactAddress>();
                }
                return this.Content.Addresses;
            }
        }

        /// <summary>
        /// Both a missing and an empty URL list are returned as null, so neither is written.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Urls")]
        private List<ContactUrl> DataContractUrls
        {
            get
            {
                if (IsContentNull || this.Content.Urls == null || this.Content.Urls.Count <= 0)
                {
                    return null;
                }

                return this.Content.Urls;
            }

            set
            {
                this.Content.Urls = value;
            }
        }

        /// <summary>
        /// Creates the URL list on first read. Returns null when no content is loaded.
        /// </summary>
        public List<ContactUrl> Urls
        {
            get 
            {
                if (IsContentNull)
                {
                    return null;
                }
                if (this.Content.Urls == null)
                {
                    this.Content.Urls = new List<ContactUrl>();
                }
                return this.Content.Urls;
            }
        }

        /// <summary>
        /// Unlike the content lists, this works even with no content, because tags are held in this
        /// object. The list is created on first read.
        /// </summary>
        public List<ContactTag> Tags
        {
            get
            {
                if (tags == null)
                {
                    tags = new List<ContactTag>();
                }
                return tags;
            }
        }

        /// <summary>
        /// The getter resolves the stored link against BaseUri, and the setter stores a form made
        /// relative to BaseUri. The value passed in may therefore differ from the one kept, while
        /// the getter still gives an absolute URI.
        /// </summary>
        public Uri ProfilesLink
        {
            get { return Resource.GetAbsoluteUri(this.BaseUri, this.profilesLink); }
            internal set { this.profilesLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value); }
        }

        /// <summary>
        /// The cast relies on CreateContent and LoadSyndicationContent producing a
        /// ContactResourceContent for this resource.
        /// </summary>
        private ContactResourceContent Content
        {
            get { return (ContactResourceContent)this.ResourceContent; }
        }

        internal override ResourceContent CreateContent()
        {
            return new ContactResourceContent();
        }

        /// <summary>
        /// Reads the entry's content element as a serialized ContactResourceContent, the
        /// counterpart of the content fields this class forwards to.
        /// </summary>
        internal override ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            return ReadFromXmlSyndicationContent<ContactResourceContent>(item.Content);
        }

        /// <summary>
        /// Adds the profiles link only when one is set, with "LiveFX/Profiles" as both relation and
        /// title, an Atom feed media type and length 0. The base class then adds its own links.
        /// </summary>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            if (this.profilesLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.profilesLink, "LiveFX/Profiles", "LiveFX/Profiles", "application/atom+xml;type=feed", 0));
            }

            base.SaveSyndicationLinks(links);
        }

        /// <summary>
        /// A link whose relation matches "LiveFX/Profiles", ignoring case, is claimed here by
        /// returning true. All other links pass to the base class.
        /// </summary>
        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            if (!string.IsNullOrEmpty(link.RelationshipType) && link.RelationshipType.Equals("LiveFX/Profiles", StringComparison.OrdinalIgnoreCase))
            {
                this.profilesLink = this.GetAbsoluteUri(link);
                return true;
            }

            return base.LoadSyndicationLink(link);
        }

        protected override void SaveSyndicationCategories(Collection<SyndicationCategory> categories)
        {
            if (this.tags != null)
            {
                foreach (ContactTag tag in tags)
                {
                    SyndicationCategory syndicationCategory = new SyndicationCategory(tag.Name, ContactResource.GetScheme(tag.Id), tag.Name);
                    categories.Add(syndicationCategory);
                }
            }

            base.SaveSyndicationCategories(categories);
        }

        /// <summary>
        /// A category whose scheme yields an id becomes a new tag, and only its Name is kept, not
        /// its Label. Loading the same category twice adds two tags. Categories with other schemes
        /// go to the base class.
        /// </summary>
        protected override bool LoadSyndicationCategory(SyndicationCategory category)
        {
            short? catId = GetCategoryID(category.Scheme);
            if (catId != null)
            {
                ContactTag tag = new ContactTag();
                tag.Id = (short) catId;
                tag.Name = category.Name;
                this.Tags.Add(tag);
                return true;
            }

            return base.LoadSyndicationCategory(category);
        }

        /// <summary>
        /// The prefix match ignores case, and the rest of the scheme must parse as a short.
        /// ".../Contact/12" gives 12, a bare ".../Contact/" gives 0, and ".../Contact/abc" or
        /// ".../Contact/40000" (too large for a short) give null. A null scheme or an unknown
        /// prefix also gives null.
        /// </summary>
        private static short? GetCategoryID(string scheme)
        {
            if (!string.IsNullOrEmpty(scheme))
            {
                string schemeBase = "http://user.windows.net/Contact/";
                if (scheme.StartsWith(schemeBase, StringComparison.OrdinalIgnoreCase))
                {
                    string idValue = scheme.Substring(schemeBase.Length);
                    if (idValue.Length > 0)
                    {
                        short categoryId;
                        if (short.TryParse(idValue, out categoryId))
                        {
                            return categoryId;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This is the inverse of GetCategoryID. An Id of -3 gives ".../Contact/-3", which parses
        /// back to -3, and an Id of 0 gives ".../Contact/0", which reads back as 0.
        /// </summary>
        private static string GetScheme(short categoryID)
        {
            return String.Format("{0}{1}", "http://user.windows.net/Contact/", categoryID.ToString());
        }
    }
}
