/*
 * Carries an application's details to and from the web service as an Atom entry. Its scalar
 * details live in a separately serialized ApplicationResourceContent object, while four navigation
 * links (package, logo, subscription, resource feeds) are kept on the resource itself as
 * base-relative URIs. Each detail property reads through an IsContentNull guard that returns a
 * fixed fallback, and writes straight into the content object cast from the base class's
 * ResourceContent. LoadSyndicationLink is given one Atom link at a time and claims the ones whose
 * relation type it recognises; LoadSyndicationContent turns the entry's content into
 * ApplicationResourceContent. SaveSyndicationLinks writes the links that are set before the base
 * class adds its own, and ResourceContent holds the deletion flag, user data and triggers shared
 * by every content type.
 */
namespace Microsoft.LiveFX.ResourceModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using System.ServiceModel.Syndication;
    using Microsoft.LiveFX.ResourceModel;
    using Microsoft.LiveFX.ResourceModel.Description;

    /// <summary>A managed representation of an Application Resource as per the
    /// application resource model specification.
    /// <para>See http://dev.live.com/model/application#resource for more details.</para>
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "Application")]
    public sealed class ApplicationResource : Resource
    {
        /// <summary>Gets the resource description for the application.</summary>
        private static ResourceDescription Description;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary>
        [DataMember(EmitDefaultValue = false, Name = "PackageLink")]
        internal Uri packageLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary>
        [DataMember(EmitDefaultValue = false, Name = "LogoLink")]
        internal Uri logoLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary>
        [DataMember(EmitDefaultValue = false, Name = "SubscriptionLink")]
        internal Uri subscriptionLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary>
        [DataMember(EmitDefaultValue = false, Name = "ResourceFeedsLink")]
        internal Uri resourceFeedsLink;

        /// <summary>Initializes a new instance of the ApplicationResource class.
        /// </summary>
        public ApplicationResource()
        {
        }

        /// <summary>Initializes a new instance of the ApplicationResource class.
        /// </summary>
        /// <param name="title">Title the resource should use.</param>
        public ApplicationResource(string title)
            : base(title)
        {
        }

        /// <summary>Initializes a new instance of the ApplicationResource class.
        /// </summary>
        /// <remarks>This constructor is used when the resource is freshly received from
        /// server. It sets Title, Author, Id, Content and SelfEditLink fields from
        /// the corresponding values in the source. It does not copy over or clone any other fields.
        /// Do not call it to make a copy of the resource.</remarks>
        /// <param name="source">The managed object source to initialize from.</param>
        public ApplicationResource(SyndicationItem source)
            : base(source)
        {
        }

        /// <summary>Gets or Sets the application id uniquely identifying this resource instance.
        /// <para>Corresponds to ApplicationID on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ApplicationId")]
        public string ApplicationId
        {
            // Every detail getter follows this pattern: it checks IsContentNull first, so reading
            // a property on a resource without content returns a fallback instead of dereferencing
            // the content.
            get
            {
                return this.IsContentNull ? null : this.Content.ApplicationId;
            }

            set
            {
                // Every detail setter writes through the Content cast with no IsContentNull check,
                // so the value lands in whatever ResourceContent object the base class currently
                // holds.
                this.Content.ApplicationId = value;
            }
        }

        /// <summary>Gets a link to this entity's resource feeds.</summary>
        public Uri ResourceFeedsLink
        {
            // Recomputed on each read from the current BaseUri and the stored relative form, so a
            // later change of BaseUri changes the absolute link returned without touching the
            // field.
            get
            {
                return GetAbsoluteUri(this.BaseUri, this.resourceFeedsLink);
            }

            internal set
            {
                // Only the base-relative form produced by MakeBaseRelativeUrl against the BaseUri
                // of this moment is kept. The setter is internal; in this code it is assigned by
                // LoadSyndicationLink from a received entry.
                this.resourceFeedsLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets or Sets the name of the publisher of the application.
        /// <para>Corresponds to PublisherName on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PublisherName")]
        public string PublisherName
        {
            get
            {
                // Null is the fallback when there is no content; the content field is also null
                // until set, so both cases read the same.
                return this.IsContentNull ? null : this.Content.PublisherName;
            }

            set
            {
                this.Content.PublisherName = value;
            }
        }

        /// <summary>Gets or Sets the link to the privacy policy.
        /// <para>Corresponds to PrivacyPolicyLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PrivacyPolicyLink")]
        public Uri PrivacyPolicyLink
        {
            get
            {
                // Unlike the four navigation links, this link is kept inside the content object
                // exactly as given, with no conversion relative to BaseUri.
                return this.IsContentNull ? null : this.Content.PrivacyPolicyLink;
            }

            set
            {
                // Any Uri, including a relative one or null, is stored unchanged; null is then
                // left out when serialized because the content field uses EmitDefaultValue =
                // false.
                this.Content.PrivacyPolicyLink = value;
            }
        }

        /// <summary>Gets or Sets the link to the support page.
        /// <para>Corresponds to SupportLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "SupportLink")]
        public Uri SupportLink
        {
            get
            {
                // Stored absolute in the content object like PrivacyPolicyLink, not base-relative
                // like PackageLink or LogoLink.
                return this.IsContentNull ? null : this.Content.SupportLink;
            }

            set
            {
                this.Content.SupportLink = value;
            }
        }

        /// <summary>Gets a link to the client service subscription resource.</summary>
        public Uri SubscriptionLink
        {
            get
            {
                // Resolved on each read against the current BaseUri, like ResourceFeedsLink.
                return GetAbsoluteUri(this.BaseUri, this.subscriptionLink);
            }

            internal set
            {
                // LoadSyndicationLink assigns this for every Subscription link it sees, so the
                // last such link in an entry decides the stored value.
                this.subscriptionLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets or Sets the application type.
        /// <para>Corresponds to ApplicationType on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Type")]
        public ApplicationType Type
        {
            get
            {
                // Without content this reports the enum's value 0, which is also what an unset
                // content field holds, so a resource with no content and one with untouched
                // content read the same.
                return this.IsContentNull ? ApplicationType.MeshHosted : this.Content.ApplicationType;
            }

            set
            {
                this.Content.ApplicationType = value;
            }
        }

        /// <summary>Gets or Sets the application release status.
        /// <para>Corresponds to ReleaseStatus on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ReleaseStatus")]
        public ApplicationReleaseStatus ReleaseStatus
        {
            get
            {
                // Without content this reports Development, while content made by CreateContent
                // starts at Production, so the value read changes once content exists even if
                // nothing was set.
                return this.IsContentNull ? ApplicationReleaseStatus.Development : this.Content.ReleaseStatus;
            }

            set
            {
                // Both members are nonzero, so any assigned status differs from the enum default 0
                // and is written by the serializer despite EmitDefaultValue = false on the content
                // field.
                this.Content.ReleaseStatus = value;
            }
        }

        /// <summary>Gets or Sets the name for the application.
        /// <para>Corresponds to Name on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Name")]
        public string Name
        {
            get
            {
                // Returns null when there is no content; an unset content Name is null as well.
                return this.IsContentNull ? null : this.Content.Name;
            }

            set
            {
                this.Content.Name = value;
            }
        }

        /// <summary>Gets or Sets the textual description for the application.
        /// <para>Corresponds to Description on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Description")]
        public string ApplicationDescription
        {
            get
            {
                // Serialized under the data member name Description although the property is
                // called ApplicationDescription; the value lives in the content's Description
                // field.
                return this.IsContentNull ? null : this.Content.Description;
            }

            set
            {
                this.Content.Description = value;
            }
        }

        /// <summary>Gets or Sets the version number for the application.
        /// <para>Corresponds to CurrentVersion on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "CurrentVersion")]
        public int CurrentVersion
        {
            get
            {
                // Falls back to 1 without content, matching the content field's initializer of 1,
                // so a new resource reports version 1 whether or not content has been created.
                return this.IsContentNull ? 1 : this.Content.CurrentVersion;
            }

            set
            {
                // Any int is accepted, including 0 or negatives; a 0 equals the CLR default and,
                // with EmitDefaultValue = false on the content field, is omitted when serialized.
                this.Content.CurrentVersion = value;
            }
        }

        /// <summary>Gets or Sets the display version for the application.
        /// <para>Corresponds to DisplayVersion on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "DisplayVersion")]
        public string DisplayVersion
        {
            get
            {
                // A free-text label kept separate from the numeric CurrentVersion; nothing here
                // keeps the two in step.
                return this.IsContentNull ? null : this.Content.DisplayVersion;
            }

            set
            {
                this.Content.DisplayVersion = value;
            }
        }

        /// <summary>Gets or Sets a link that gives user access to more information about the publisher.
        /// <para>Corresponds to VendorLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "VendorLink")]
        public Uri VendorLink
        {
            get
            {
                // Kept absolute in the content object, like the other content links.
                return this.IsContentNull ? null : this.Content.VendorLink;
            }

            set
            {
                this.Content.VendorLink = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow multiple instances of this application
        /// to be installed.
        /// <para>Corresponds to MultiInstance on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "MultiInstance")]
        public bool MultiInstance
        {
            get
            {
                // False without content; false is also the bool default, so it is omitted when the
                // content field is serialized.
                return this.IsContentNull ? false : this.Content.MultiInstance;
            }

            set
            {
                this.Content.MultiInstance = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this Pluggable application requires delegated credentials.
        /// <para>Corresponds to RequiresDelegation on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "RequiresDelegation")]
        public bool RequiresDelegation
        {
            get
            {
                // False without content; this flag and DelegationAppId are stored independently.
                return this.IsContentNull ? false : this.Content.RequiresDelegation;
            }

            set
            {
                this.Content.RequiresDelegation = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the Application resource to use for user delegation for this application.
        /// If the value is not specified it defaults to the ApplicationID of this application. 
        /// This cannot be set if <see cref="RequiresDelegation"/> = false.
        /// <para>Corresponds to DelegationAppId on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "DelegationAppId")]
        public string DelegationAppId
        {
            get
            {
                // Null without content; a null value is omitted when the content is serialized.
                return this.IsContentNull ? null : this.Content.DelegationAppId;
            }

            set
            {
                // No check against RequiresDelegation is made here: the value is stored whatever
                // that flag holds.
                this.Content.DelegationAppId = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is an Approved application.
        /// <para>Corresponds to Approved on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Approved")]
        public bool Approved
        {
            get
            {
                // False without content; only true is emitted by the content field because of
                // EmitDefaultValue = false.
                return this.IsContentNull ? false : this.Content.Approved;
            }

            set
            {
                this.Content.Approved = value;
            }
        }

        /// <summary>Gets or Sets the application package type.  DO NOT SERIALIZE EmitDefaultValue=false, XAP is not default.
        /// <para>Corresponds to PackageType on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(Name = "PackageType")]
        public ApplicationPackageType PackageType
        {
            // Zip has the value 0, the enum default, so leaving default emission on for this
            // member keeps an explicit Zip in the output instead of dropping it.
            get
            {
                // Falls back to Xap without content, the same value the content field is
                // initialized to.
                return this.IsContentNull ? ApplicationPackageType.Xap : this.Content.PackageType;
            }

            set
            {
                // Writes into the content field, which itself has EmitDefaultValue = false, so a
                // Zip stored there is omitted at the content level.
                this.Content.PackageType = value;
            }
        }

        /// <summary>Gets or Sets the application primary file or artifact name
        /// (can also have active path).
        /// <para>Corresponds to PackageName on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PackageName")]
        public string PackageName
        {
            get
            {
                // Holds only the file or path name as text; the package's location comes
                // separately from PackageLink, which is filled from the entry's links.
                return this.IsContentNull ? null : this.Content.PackageName;
            }

            set
            {
                this.Content.PackageName = value;
            }
        }

        /// <summary>Gets or Sets the logo file name.
        /// <para>Corresponds to LogoName on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "LogoName")]
        public string LogoName
        {
            get
            {
                // Only the name is held here; the logo's location is the separate base-relative
                // LogoLink.
                return this.IsContentNull ? null : this.Content.LogoName;
            }

            set
            {
                this.Content.LogoName = value;
            }
        }

        /// <summary>Gets or Sets the root document for OOB applications.
        /// <para>Corresponds to RootDocument on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "RootDocument")]
        public string RootDocument
        {
            get
            {
                // Plain text kept in the content; ApplicationInstanceResource exposes a separate
                // RootDocumentLink taken from the entry's links.
                return this.IsContentNull ? null : this.Content.RootDocument;
            }

            set
            {
                this.Content.RootDocument = value;
            }
        }

        /// <summary>Gets or Sets an optional per-user callback link for the application.
        /// <para>Corresponds to CallbackLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "CallbackLink")]
        public Uri CallbackLink
        {
            get
            {
                // Stored absolute in the content object; ApplicationInstanceResource has its own
                // CallbackLink, kept base-relative on the resource.
                return this.IsContentNull ? null : this.Content.CallbackLink;
            }

            set
            {
                this.Content.CallbackLink = value;
            }
        }

        /// <summary>Gets or Sets an optional callback after installation. This is a client-side field.
        /// <para>Corresponds to InstallReturnLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "InstallReturnLink")]
        public Uri InstallReturnLink
        {
            get
            {
                // Stored in the content and serialized with it whenever it is not null.
                return this.IsContentNull ? null : this.Content.InstallReturnLink;
            }

            set
            {
                this.Content.InstallReturnLink = value;
            }
        }

        /// <summary>Gets or Sets an optional callback after uninstallation. This is a client-side field.
        /// <para>Corresponds to UninstallReturnLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UninstallReturnLink")]
        public Uri UninstallReturnLink
        {
            get
            {
                // Stored in the content and serialized with it whenever it is not null, like
                // InstallReturnLink.
                return this.IsContentNull ? null : this.Content.UninstallReturnLink;
            }

            set
            {
                this.Content.UninstallReturnLink = value;
            }
        }

        /// <summary>Gets or Sets the GUID for the application that the developer obtains from Windows Azure.</summary>
        [DataMember(EmitDefaultValue = false, Name = "PackageId")]
        internal string PackageId
        {
            get
            {
                // Internal, so only code in this assembly can read or write it; null when there is
                // no content.
                return this.IsContentNull ? null : this.Content.PackageId;
            }

            set
            {
                this.Content.PackageId = value;
            }
        }

        /// <summary>Gets the email address of the developer in the app dev registry.</summary>
        [DataMember(EmitDefaultValue = false, Name = "DeveloperEmail")]
        public string DeveloperEmail
        {
            get
            {
                // Public to read, but the setter below is internal, so callers outside this
                // assembly only see what was set inside it or received in content.
                return this.IsContentNull ? null : this.Content.DeveloperEmail;
            }

            internal set
            {
                // Writes into the content with no IsContentNull check, like the other setters.
                this.Content.DeveloperEmail = value;
            }
        }

        /// <summary>A GUID for the app dev registry login of the developer.</summary>
        [DataMember(EmitDefaultValue = false, Name = "DeveloperCid")]
        internal string DeveloperCid
        {
            get
            {
                // Internal in both directions; null without content.
                return this.IsContentNull ? null : this.Content.DeveloperCid;
            }

            set
            {
                this.Content.DeveloperCid = value;
            }
        }

        /// <summary>Gets or sets the package link.</summary>
        public Uri PackageLink
        {
            get
            {
                // Recomputed on each read from BaseUri and the stored relative packageLink.
                return GetAbsoluteUri(this.BaseUri, this.packageLink);
            }

            internal set
            {
                // LoadSyndicationLink sets this only when packageLink is still null.
                this.packageLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets or sets the logo link.</summary>
        public Uri LogoLink
        {
            get
            {
                // Recomputed on each read from BaseUri and the stored relative logoLink.
                return GetAbsoluteUri(this.BaseUri, this.logoLink);
            }

            internal set
            {
                // LoadSyndicationLink sets this only when logoLink is still null.
                this.logoLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets the specialized content of the resource.</summary>
        private ApplicationResourceContent Content
        {
            get
            {
                // A direct cast: if the base class holds a ResourceContent of another type, this
                // throws InvalidCastException instead of returning null.
                return (ApplicationResourceContent)this.ResourceContent;
            }
        }

        /// <summary>Creates a new instance of the specialized managed resource content type that this managed resource type uses.</summary>
        /// <returns>The created content.</returns>
        internal override ResourceContent CreateContent()
        {
            // Each new content object starts with the field initializers of
            // ApplicationResourceContent: ReleaseStatus Production, CurrentVersion 1 and
            // PackageType Xap, with every other field at its default.
            return new ApplicationResourceContent();
        }

        /// <summary>Saves the syndication links for this service resource.</summary>
        /// <param name="links">Collection of syndication links to add the service resource specific links to.</param>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            // A link is written only when its field is set, so a resource that never received a
            // package link sends none.
            if (this.packageLink != null)
            {
                // The stored base-relative form is written, with the same string as relation type
                // and title, an Atom entry media type and a length of 0.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.packageLink, "LiveFX/ApplicationPackage", "LiveFX/ApplicationPackage", "application/atom+xml;type=entry", 0));
            }

            if (this.logoLink != null)
            {
                // The logo link is written with an empty media type, unlike the Atom types used
                // for the other three links.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.logoLink, "LiveFX/ApplicationLogo", "LiveFX/ApplicationLogo", string.Empty, 0));
            }

            if (this.subscriptionLink != null)
            {
                // The subscription link is written with the Atom feed media type.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.subscriptionLink, "LiveFX/Subscription", "LiveFX/Subscription", "application/atom+xml;type=feed", 0));
            }

            if (this.resourceFeedsLink != null)
            {
                // The resource feeds link is written with the Atom feed media type, like the
                // subscription link.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.resourceFeedsLink, "LiveFX/ResourceFeeds", "LiveFX/ResourceFeeds", "application/atom+xml;type=feed", 0));
            }

            // The base class adds its own links after these four application links.
            base.SaveSyndicationLinks(links);
        }

        /// <summary>Loads a syndication link for the service resource if set.
        /// </summary>
        /// <param name="link">Syndication link to be loaded.</param>
        /// <returns>True if the link was understood and loaded, false otherwise.</returns>
        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            // A link with a null or empty relation type skips every comparison below and goes
            // straight to the base class.
            if (!string.IsNullOrEmpty(link.RelationshipType))
            {
                // The comparison is ordinal and ignores case, so a relation type that differs only
                // in letter case still matches.
                if (link.RelationshipType.Equals("LiveFX/ApplicationPackage", StringComparison.OrdinalIgnoreCase))
                {
                    // The first package link wins: once packageLink is set, a later one skips the
                    // remaining comparisons and is passed to the base class.
                    if (this.packageLink == null)
                    {
                        // The link is first resolved to an absolute Uri, then the setter turns it
                        // back into the form relative to BaseUri for storage.
                        this.PackageLink = this.GetAbsoluteUri(link);
                        // Returning true tells the caller this link has been consumed here.
                        return true;
                    }
                }
                else if (link.RelationshipType.Equals("LiveFX/ApplicationLogo", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first logo link is taken; a repeat goes to the base class.
                    if (this.logoLink == null)
                    {
                        // Resolved to absolute, then stored base-relative through the LogoLink
                        // setter.
                        this.LogoLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
                else if (link.RelationshipType.Equals("LiveFX/Subscription", StringComparison.OrdinalIgnoreCase))
                {
                    // There is no null check here, so every subscription link is taken and the
                    // last one in the entry remains stored.
                    this.SubscriptionLink = this.GetAbsoluteUri(link);
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/ResourceFeeds", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first resource feeds link is taken; a repeat goes to the base
                    // class.
                    if (this.resourceFeedsLink == null)
                    {
                        this.ResourceFeedsLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
            }

            // Unrecognised links and repeats of already-filled links end here, and the base
            // class's answer is returned as this method's result.
            return base.LoadSyndicationLink(link);
        }

        /// <summary>Loads the content from the given syndication item for a service application resource.
        /// </summary>
        /// <param name="item">Syndication item to load the content from.</param>
        /// <returns>The resource content loaded.</returns>
        internal override ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            // The entry's content is read as ApplicationResourceContent, so its scalar details
            // fill the object that the properties above read and write.
            return this.ReadFromXmlSyndicationContent<ApplicationResourceContent>(item.Content);
        }

        /// <summary>Application Package Type.</summary>
        [DataContract(Namespace = "http://user.windows.net", Name = "ApplicationPackageType")]
        public enum ApplicationPackageType
        {
            /// <summary>ZIP application type.</summary>
            [EnumMember]
            Zip = 0,

            /// <summary>XAP application type.</summary>
            [EnumMember]
            Xap = 1,

            /// <summary>MSI application type.</summary>
            [EnumMember]
            Msi = 2,

            /// <summary>CAB application type.</summary>
            [EnumMember]
            Cab = 3
        }

        /// <summary>Application Release Status.</summary>
        [DataContract(Namespace = "http://user.windows.net", Name = "ApplicationReleaseStatus")]
        public enum ApplicationReleaseStatus
        {
            /// <summary>In development release status.</summary>
            [EnumMember]
            Development = 1,

            /// <summary>In production release status.</summary>
            [EnumMember]
            Production = 2
        }

        /// <summary>Application Type.</summary>
        [DataContract(Namespace = "http://user.windows.net", Name = "ApplicationType")]
        public enum ApplicationType
        {
            /// <summary>Mesh Hosted application type.</summary>
            [EnumMember]
            MeshHosted = 0,

            /// <summary>Third Party Hosted application type.</summary>
            [EnumMember]
            ThirdPartyHosted = 1,
        }
    }

    /// <summary>Base class for all resource content. All resources contents must derive from it.</summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceContent")]
    internal class ResourceContent
    {
        /// <summary>Represents a boolean indicating that our content is deleted.</summary>
        [DataMember(EmitDefaultValue = false, Name = "IsDeleted")]
        internal bool IsDeleted;

        /// <summary>Represents a user data infoset.</summary>
        [DataMember(EmitDefaultValue = false, Name = "UserDataInfoset")]
        internal Infoset UserDataInfoset;

        /// <summary>Represents a user data buffer.</summary>
        [DataMember(EmitDefaultValue = false, Name = "UserDataBuffer")]
        internal string UserDataBuffer;

        /// <summary>Represents resource triggers.</summary>
        [DataMember(EmitDefaultValue = false, Name = "Triggers")]
        internal ResourceTriggers Triggers;

        /// <summary>Gets a value indicating whether this is default content.</summary>
        internal bool IsDefaultContent
        {
            // True only for an instance of exactly ResourceContent that is not deleted, has no
            // user data buffer and no triggers. For example, an ApplicationResourceContent is
            // never default, even with every field empty, because its type fails the first test.
            get
            {
                return (this.GetType() == typeof(ResourceContent)) && !this.IsDeleted && string.IsNullOrEmpty(this.UserDataBuffer) && (this.Triggers == null);
            }
        }
    }

    /// <summary>Represents content for an application resource.</summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ApplicationContent")]
    internal sealed class ApplicationResourceContent : ResourceContent
    {
        /// <summary>
        /// Gets or sets the uniquely identifying application id for an application.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ApplicationId")]
        internal string ApplicationId;

        /// <summary>Name of the publisher of the application to show to the user.</summary>
        [DataMember(EmitDefaultValue = false, Name = "PublisherName")]
        internal string PublisherName;

        /// <summary>Gets or sets a value indicating the application type.
        /// <para>Corresponds to ApplicationType on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "ApplicationType")]
        internal ApplicationResource.ApplicationType ApplicationType;

        /// <summary>A short name for the application to show to the user.</summary>
        [DataMember(EmitDefaultValue = false, Name = "Name")]
        internal string Name;

        /// <summary>Gets or sets a textual description for the application..
        /// <para>Corresponds to Description on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "Description")]
        internal string Description;

        /// <summary>
        /// Gets or sets the display version of the application.
        /// <para>Corresponds to DisplayVersion on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "DisplayVersion")]
        internal string DisplayVersion;

        /// <summary>
        /// Gets or sets a value indicating whether to allow multiple instances of this application
        /// to be installed.
        /// <para>Corresponds to MultiInstance on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "MultiInstance")]
        internal bool MultiInstance;

        /// <summary>
        /// Gets or sets a value indicating whether this Pluggable application requires delegated credentials.
        /// <para>Corresponds to RequiresDelegation on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "RequiresDelegation")]
        internal bool RequiresDelegation;

        /// <summary>
        /// Gets or sets the ID of the Application resource to use for user delegation for this application.
        /// If the value is not specified it defaults to the ApplicationID of this application. 
        /// This cannot be set if <see cref="RequiresDelegation"/> = false.
        /// <para>Corresponds to DelegationAppId on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "DelegationAppId")]
        internal string DelegationAppId;

        /// <summary>Gets or sets a value indicating the application release status.
        /// <para>Corresponds to ReleaseStatus on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "ReleaseStatus")]
        internal ApplicationResource.ApplicationReleaseStatus ReleaseStatus = ApplicationResource.ApplicationReleaseStatus.Production;

        /// <summary>
        /// Gets or sets the version number for the application.
        /// <para>Corresponds to CurrentVersion on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "CurrentVersion")]
        internal int CurrentVersion = 1;

        /// <summary>
        /// Gets or sets the application package type.
        /// <para>Corresponds to PackageType on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "PackageType")]
        internal ApplicationResource.ApplicationPackageType PackageType = ApplicationResource.ApplicationPackageType.Xap;

        /// <summary>
        /// Gets or sets the application primary file or artifact name (can also have active path).
        /// <para>Corresponds to PackageName on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "PackageName")]
        internal string PackageName;

        /// <summary>Gets or sets the logo file name.
        /// <para>Corresponds to LogoName on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "LogoName")]
        internal string LogoName;

        /// <summary>Gets or sets the root document for OOB applications.
        /// <para>Corresponds to RootDocument on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "RootDocument")]
        internal string RootDocument;

        /// <summary>Gets or sets the link to the support page.
        /// <para>Corresponds to SupportLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "SupportLink")]
        internal Uri SupportLink;

        /// <summary>Gets or sets the privacy policy link.
        /// <para>Corresponds to PrivacyPolicyLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "PrivacyPolicyLink")]
        internal Uri PrivacyPolicyLink;

        /// <summary>Gets or sets a link that gives user access to more information about the publisher.
        /// <para>Corresponds to VendorLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "VendorLink")]
        internal Uri VendorLink;

        /// <summary>Gets or sets an optional per-user callback link for the application.
        /// <para>Corresponds to CallbackLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "CallbackLink")]
        internal Uri CallbackLink;

        /// <summary>Gets or sets an optional callback after installation. This is a client-side field.
        /// <para>Corresponds to InstallReturnLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "InstallReturnLink")]
        internal Uri InstallReturnLink;

        /// <summary>Gets or sets an optional callback after uninstallation. This is a client-side field.
        /// <para>Corresponds to UninstallReturnLink on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para></summary>
        [DataMember(EmitDefaultValue = false, Name = "UninstallReturnLink")]
        internal Uri UninstallReturnLink;

        /// <summary>
        /// Gets or sets a URL uniquely identifying the application.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PackageId")]
        internal string PackageId;

        /// <summary>Must be defined once and only once for application creation that specifies the developer email/CID.</summary>
        [DataMember(EmitDefaultValue = false, Name = "DeveloperEmail")]
        internal string DeveloperEmail;

        /// <summary>Must be defined once and only once for application creation that specifies the developer email/CID.</summary>
        [DataMember(EmitDefaultValue = false, Name = "DeveloperCid")]
        internal string DeveloperCid;

        /// <summary>
        /// Gets or sets a value indicating whether this is an Approved application.
        /// <para>Corresponds to Approved on
        /// http://msdn.microsoft.com/en-us/library/dd758829.aspx#resourceDefinitions </para>
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Approved")]
        internal bool Approved;
    }
}
