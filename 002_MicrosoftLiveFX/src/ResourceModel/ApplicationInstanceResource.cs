/*
 * Models an installed instance of an application as an Atom entry, keeping ten navigation links on
 * the resource as base-relative URIs: callback, root document, runtime endpoint, installed
 * application, data feeds, members, mappings, activities, news feed and subscription. Each public
 * link property resolves against the current BaseUri when read and is assigned only inside the
 * assembly, chiefly by LoadSyndicationLink while it reads a received entry. SaveSyndicationLinks
 * writes the links that are set back out before the base class adds its own. Unlike application
 * resources, instances accept user data through typed GetUserData and SetUserData.
 * CachedApplicationContent is a separate content type holding partition, offer and client
 * identifiers.
 */
namespace Microsoft.LiveFX.ResourceModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using System.ServiceModel.Syndication;
    using Microsoft.LiveFX.ResourceModel;
    using Microsoft.LiveFX.ResourceModel.Description;

    /// <summary>A managed representation of an Application Instance Resource as per the
    /// application resource model specification.
    /// <para>See http://dev.live.com/model/application#resource for more details.</para>
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ApplicationInstance")]
    public sealed class ApplicationInstanceResource : Resource
    {
        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "RootDocumentLink")]
        internal Uri rootDocumentLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "RuntimeEndpointLink")]
        internal Uri runtimeEndpointLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "CallbackLink")]
        internal Uri callbackLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "InstalledApplicationLink")]
        internal Uri installedApplicationLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "DataFeedsLink")]
        internal Uri dataFeedsLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "MembersLink")]
        internal Uri membersLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "MappingsLink")]
        internal Uri mappingsLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "ActivitiesLink")]
        internal Uri activitiesLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "NewsFeedLink")]
        internal Uri newsFeedLink;

        /// <summary>The full URL serialized as a base relative URI (starts with slash).</summary> 
        [DataMember(EmitDefaultValue = false, Name = "SubscriptionLink")]
        internal Uri subscriptionLink;

        /// <summary>Gets the resource description for the application instance.</summary>
        private static ResourceDescription Description;

        /// <summary>Initializes a new instance of the ApplicationInstanceResource class.
        /// </summary>
        public ApplicationInstanceResource()
        {
        }

        /// <summary>Initializes a new instance of the ApplicationInstanceResource class.
        /// </summary>
        /// <param name="title">Title the resource should use.</param>
        public ApplicationInstanceResource(string title)
            : base(title)
        {
        }

        /// <summary>Initializes a new instance of the ApplicationInstanceResource class.
        /// </summary>
        /// <remarks>This constructor is used when the resource is freshly received from
        /// server. It sets Title, Author, Id, Content and SelfEditLink fields from
        /// the corresponding values in the source. It does not copy over or clone any other fields.
        /// Do not call it to make a copy of the resource.</remarks>
        /// <param name="source">The managed object source to initialize from.</param>
        public ApplicationInstanceResource(SyndicationItem source)
            : base(source)
        {
        }

        /// <summary>Gets a link to this application's data feeds.</summary>
        public Uri DataFeedsLink
        {
            // Every link getter in this class works the same way: it combines the current BaseUri
            // with the stored relative field on each read.
            get
            {
                return GetAbsoluteUri(this.BaseUri, this.dataFeedsLink);
            }

            internal set
            {
                // Every link setter stores only the form relative to the BaseUri at the time of
                // the set.
                this.dataFeedsLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to this application's members.</summary>
        public Uri MembersLink
        {
            get
            {
                // Resolved on each read; LoadSyndicationLink overwrites the stored value for each
                // members link it sees.
                return GetAbsoluteUri(this.BaseUri, this.membersLink);
            }

            internal set
            {
                this.membersLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to this application's mappings.</summary>
        public Uri MappingsLink
        {
            get
            {
                return GetAbsoluteUri(this.BaseUri, this.mappingsLink);
            }

            internal set
            {
                this.mappingsLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to this application's activities.</summary>
        public Uri ActivitiesLink
        {
            get
            {
                return GetAbsoluteUri(this.BaseUri, this.activitiesLink);
            }

            internal set
            {
                this.activitiesLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to this application's newsfeed.</summary>
        public Uri NewsFeedLink
        {
            get
            {
                return GetAbsoluteUri(this.BaseUri, this.newsFeedLink);
            }

            internal set
            {
                this.newsFeedLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to the this applications subscription.</summary>
        public Uri SubscriptionLink
        {
            get
            {
                // Resolved on each read; LoadSyndicationLink takes every subscription link, so the
                // last one in an entry is kept.
                return GetAbsoluteUri(this.BaseUri, this.subscriptionLink);
            }

            internal set
            {
                this.subscriptionLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to this application's callback home.</summary>
        public Uri CallbackLink
        {
            get
            {
                // Unlike ApplicationResource.CallbackLink, which lives absolute in the content
                // object, this one is stored on the resource, relative to BaseUri.
                return GetAbsoluteUri(this.BaseUri, this.callbackLink);
            }

            internal set
            {
                this.callbackLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to the application's root document.</summary>
        public Uri RootDocumentLink
        {
            get
            {
                // LoadSyndicationLink fills this only from the first root document link of an
                // entry.
                return GetAbsoluteUri(this.BaseUri, this.rootDocumentLink);
            }

            internal set
            {
                this.rootDocumentLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to the application's installed application resource.</summary>
        public Uri InstalledApplicationLink
        {
            get
            {
                return GetAbsoluteUri(this.BaseUri, this.installedApplicationLink);
            }

            internal set
            {
                this.installedApplicationLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a link to the application's instance service resources.</summary>
        public Uri RuntimeEndpointLink
        {
            get
            {
                // Filled from the first ServiceResources link of an entry.
                return GetAbsoluteUri(this.BaseUri, this.runtimeEndpointLink);
            }

            internal set
            {
                this.runtimeEndpointLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>Gets a value indicating whether the resource allows managed user data.</summary>
        internal override bool AllowUserData
        {
            get
            {
                // Always true for this type, so the user data helpers used by GetUserData and
                // SetUserData are permitted for instances.
                return true;
            }
        }

        /// <summary>Gets the user data contained in the user data buffer.</summary>
        /// <typeparam name="T">Type of the data (must be a reference type) that should be deserialized from the user data buffer.</typeparam>
        /// <returns>The deserialized user data of the requested type.</returns>
        public T GetUserData<T>()
        {
            // Deserializes the user data buffer as T through the base helper; the type asked for
            // here must match the type that SetUserData stored.
            return this.GetUserDataHelper<T>();
        }

        /// <summary>Sets the user data in the user data buffer.</summary>
        /// <typeparam name="T">Type of the data (must be a reference type) that should be written to the user data buffer.</typeparam>
        /// <param name="userData">The user data to set.</param>
        public void SetUserData<T>(T userData)
        {
            // Serializes userData into the user data buffer through the base helper; the value can
            // be read back with GetUserData of the same T.
            this.SetUserDataHelper<T>(userData);
        }

        /// <summary>Saves the syndication links for this application instance.</summary>
        /// <param name="links">Collection of syndication links to add the service resource specific links to.</param>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            // Only links that are set are written, each in its stored base-relative form, with the
            // same string as relation type and title and a length of 0.
            if (this.callbackLink != null)
            {
                // The callback link is written with an empty media type.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.callbackLink, "LiveFX/CallbackHome", "LiveFX/CallbackHome", string.Empty, 0));
            }

            if (this.rootDocumentLink != null)
            {
                // The root document and service resources links carry the Atom service document
                // media type rather than an entry or feed type.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.rootDocumentLink, "LiveFX/RootDocument", "LiveFX/RootDocument", "application/atomsvc+xml", 0));
            }

            if (this.runtimeEndpointLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.runtimeEndpointLink, "LiveFX/ServiceResources", "LiveFX/ServiceResources", "application/atomsvc+xml", 0));
            }

            if (this.installedApplicationLink != null)
            {
                // The installed application link points at a single entry, so it uses the Atom
                // entry media type.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.installedApplicationLink, "LiveFX/InstalledApplication", "LiveFX/InstalledApplication", "application/atom+xml;type=entry", 0));
            }

            if (this.dataFeedsLink != null)
            {
                // Data feeds, members, mappings, activities, news items and subscription links all
                // use the Atom feed media type.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.dataFeedsLink, "LiveFX/DataFeeds", "LiveFX/DataFeeds", "application/atom+xml;type=feed", 0));
            }

            if (this.membersLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.membersLink, "LiveFX/Members", "LiveFX/Members", "application/atom+xml;type=feed", 0));
            }

            if (this.mappingsLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.mappingsLink, "LiveFX/Mappings", "LiveFX/Mappings", "application/atom+xml;type=feed", 0));
            }

            if (this.activitiesLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.activitiesLink, "LiveFX/Activities", "LiveFX/Activities", "application/atom+xml;type=feed", 0));
            }

            if (this.newsFeedLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.newsFeedLink, "LiveFX/NewsItems", "LiveFX/NewsItems", "application/atom+xml;type=feed", 0));
            }

            if (this.subscriptionLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.subscriptionLink, "LiveFX/Subscription", "LiveFX/Subscription", "application/atom+xml;type=feed", 0));
            }

            // The base class adds its own links after all the instance links.
            base.SaveSyndicationLinks(links);
        }

        /// <summary>Loads a syndication link for the service resource if set.
        /// </summary>
        /// <param name="link">Syndication link to be loaded.</param>
        /// <returns>True if the link was understood and loaded, false otherwise.</returns>
        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            // A link with no relation type bypasses every comparison and goes to the base class.
            if (!string.IsNullOrEmpty(link.RelationshipType))
            {
                // Relation types are compared ordinal and ignoring case, as in
                // ApplicationResource.
                if (link.RelationshipType.Equals("LiveFX/CallbackHome", StringComparison.OrdinalIgnoreCase))
                {
                    // For the callback, root document, service resources and installed application
                    // links, only the first of each kind is taken; a repeat skips the other
                    // comparisons and falls through to the base class.
                    if (this.callbackLink == null)
                    {
                        // Resolved to an absolute Uri, then stored relative to BaseUri through the
                        // internal setter.
                        this.CallbackLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
                else if (link.RelationshipType.Equals("LiveFX/RootDocument", StringComparison.OrdinalIgnoreCase))
                {
                    if (this.rootDocumentLink == null)
                    {
                        this.RootDocumentLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
                else if (link.RelationshipType.Equals("LiveFX/ServiceResources", StringComparison.OrdinalIgnoreCase))
                {
                    if (this.runtimeEndpointLink == null)
                    {
                        this.RuntimeEndpointLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
                else if (link.RelationshipType.Equals("LiveFX/InstalledApplication", StringComparison.OrdinalIgnoreCase))
                {
                    if (this.installedApplicationLink == null)
                    {
                        this.InstalledApplicationLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
                else if (link.RelationshipType.Equals("LiveFX/DataFeeds", StringComparison.OrdinalIgnoreCase))
                {
                    // From here on there are no null checks: each data feeds, members, mappings,
                    // activities, news items or subscription link replaces the previous one, so
                    // the last one in the entry wins.
                    this.DataFeedsLink = this.GetAbsoluteUri(link);
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/Members", StringComparison.OrdinalIgnoreCase))
                {
                    this.MembersLink = this.GetAbsoluteUri(link);
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/Mappings", StringComparison.OrdinalIgnoreCase))
                {
                    this.MappingsLink = this.GetAbsoluteUri(link);
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/Activities", StringComparison.OrdinalIgnoreCase))
                {
                    this.ActivitiesLink = this.GetAbsoluteUri(link);
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/NewsItems", StringComparison.OrdinalIgnoreCase))
                {
                    this.NewsFeedLink = this.GetAbsoluteUri(link);
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/Subscription", StringComparison.OrdinalIgnoreCase))
                {
                    this.SubscriptionLink = this.GetAbsoluteUri(link);
                    return true;
                }
            }

            // Unrecognised links and repeats of already-filled first-wins links are handed to the
            // base class, and its result is returned.
            return base.LoadSyndicationLink(link);
        }
    }

    /// <summary>Represents content for an application cached resource.</summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "CachedApplicationContent")]
    internal sealed class CachedApplicationContent : ResourceContent
    {
        /// <summary>Represents the identity partition key.</summary> 
        [DataMember(EmitDefaultValue = false, Name = "IdentityPartitionKey")]
        internal string IdentityPartitionKey;

        /// <summary>Represents the static offers.</summary> 
        [DataMember(EmitDefaultValue = false, Name = "StaticOffers")]
        internal Collection<string> StaticOffers;

        /// <summary>Represents the offer details ID.</summary> 
        [DataMember(EmitDefaultValue = false, Name = "OfferDetailsId")]
        internal string OfferDetailsId;

        /// <summary>Represents the client ID.</summary> 
        [DataMember(EmitDefaultValue = false, Name = "Cid")]
        internal string Cid;
    }
}
