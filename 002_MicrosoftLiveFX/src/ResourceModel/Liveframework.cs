/*
 * Defines the resource types that move service data between Atom syndication items, plain XML and
 * JSON. MeshObjectResource, NewsItemResource and ProfileResource derive from Resource. Their link
 * and category overrides take the links and categories they recognize and hand all others to the
 * base. Their link fields hold the MakeBaseRelativeUrl form and are resolved back with
 * GetAbsoluteUri against BaseUri. MeshResource wraps an AtomPub service document: it reads the
 * account from the first workspace, records each known collection's link and caches any inline
 * expansion under that link. News items and profiles keep their state in a typed content object
 * supplied by CreateContent, and their properties report defaults while that content is absent.
 */
#pragma warning disable 1591

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Shared object with a Type string and six feed links. With EmitDefaultValue=false, any link
    /// field that is still null is left out of the XML and JSON forms.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="MeshObject")]
    public sealed class MeshObjectResource : Resource
    {
        private static Microsoft.LiveFX.ResourceModel.Description.ResourceDescription Description;

        /// <summary>
        /// Backs Type. In Atom it is written as a category under the MeshObject scheme, not as an
        /// element or a link.
        /// </summary>
        private string type;
        
        /// <summary>
        /// The six link fields are written directly by the DataContract serializer and by the
        /// internal property setters below. They hold the MakeBaseRelativeUrl form, and the public
        /// getters resolve them back against BaseUri.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="DataFeedsLink")]
        internal System.Uri dataFeedsLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="MembersLink")]
        internal System.Uri membersLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="MappingsLink")]
        internal System.Uri mappingsLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ActivitiesLink")]
        internal System.Uri activitiesLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="NewsFeedLink")]
        internal System.Uri newsFeedLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="SubscriptionLink")]
        internal System.Uri subscriptionLink;
        
        public MeshObjectResource()        {
        }
        
        public MeshObjectResource(string title) : 
        base(title)        {
        }
        
        public MeshObjectResource(System.ServiceModel.Syndication.SyndicationItem source) : 
        base(source)        {
        }
        
        /// <summary>
        /// Plain string with no validation. Its Atom form is the category that
        /// SaveSyndicationCategories writes and LoadSyndicationCategory reads back.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Type")]
        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }
        
        /// <summary>
        /// The getter returns GetAbsoluteUri(BaseUri, stored value) and the setter stores
        /// MakeBaseRelativeUrl(BaseUri, value). Both use BaseUri as it is at the moment of the
        /// call, so a link set before BaseUri changes was made against the earlier base. The setter
        /// is internal, so outside code gets links only by loading.
        /// </summary>
        public System.Uri DataFeedsLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.dataFeedsLink);
            }
            internal set
            {
                this.dataFeedsLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        
        /// <summary>
        /// Same pattern as DataFeedsLink, backed by membersLink and filled from links whose rel is
        /// LiveFX/Members.
        /// </summary>
        public System.Uri MembersLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.membersLink);
            }
            internal set
            {
                this.membersLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        
        /// <summary>
        /// Same pattern, backed by mappingsLink and filled from links whose rel is LiveFX/Mappings.
        /// </summary>
        public System.Uri MappingsLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.mappingsLink);
            }
            internal set
            {
                this.mappingsLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        
        /// <summary>
        /// Same pattern, backed by activitiesLink and filled from links whose rel is
        /// LiveFX/Activities.
        /// </summary>
        public System.Uri ActivitiesLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.activitiesLink);
            }
            internal set
            {
                this.activitiesLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        
        /// <summary>
        /// Same pattern, backed by newsFeedLink. Note that the rel used in Atom is
        /// LiveFX/NewsItems, not the property name.
        /// </summary>
        public System.Uri NewsFeedLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.newsFeedLink);
            }
            internal set
            {
                this.newsFeedLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        
        /// <summary>
        /// Same pattern, backed by subscriptionLink and filled from links whose rel is
        /// LiveFX/Subscription.
        /// </summary>
        public System.Uri SubscriptionLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.subscriptionLink);
            }
            internal set
            {
                this.subscriptionLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        
        /// <summary>
        /// Overrides the base flag with true. GetUserData and SetUserData below only forward to the
        /// base helpers.
        /// </summary>
        internal override bool AllowUserData
        {
            get
            {
                return true;
            }
        }
        
        public T GetUserData<T>()
        {
            return this.GetUserDataHelper<T>();
        }
        
        public void SetUserData<T>(T userData)
        {
            this.SetUserDataHelper<T>(userData);
        }
        
        /// <summary>
        /// Adds one link for each non-null field, then lets the base add its own. Each link uses
        /// the same string as rel type and title, the Atom feed media type and length 0. These rel
        /// strings must match the ones tested in LoadSyndicationLink, or a saved link is not
        /// recognized when read back. The field is passed rather than the property, so the link
        /// carries the MakeBaseRelativeUrl form.
        /// </summary>
        protected override void SaveSyndicationLinks(System.Collections.ObjectModel.Collection<System.ServiceModel.Syndication.SyndicationLink> links)
        {
            if ((this.dataFeedsLink != null))
            {
                SyndicationHelper.SetLink(links, new System.ServiceModel.Syndication.SyndicationLink(this.dataFeedsLink, "LiveFX/DataFeeds", "LiveFX/DataFeeds", "application/atom+xml;type=feed", 0));
            }
            if ((this.membersLink != null))
            {
                SyndicationHelper.SetLink(links, new System.ServiceModel.Syndication.SyndicationLink(this.membersLink, "LiveFX/Members", "LiveFX/Members", "application/atom+xml;type=feed", 0));
            }
            if ((this.mappingsLink != null))
            {
                SyndicationHelper.SetLink(links, new System.ServiceModel.Syndication.SyndicationLink(this.mappingsLink, "LiveFX/Mappings", "LiveFX/Mappings", "application/atom+xml;type=feed", 0));
            }
            if ((this.activitiesLink != null))
            {
                SyndicationHelper.SetLink(links, new System.ServiceModel.Syndication.SyndicationLink(this.activitiesLink, "LiveFX/Activities", "LiveFX/Activities", "application/atom+xml;type=feed", 0));
            }
            if ((this.newsFeedLink != null))
            {
                SyndicationHelper.SetLink(links, new System.ServiceModel.Syndication.SyndicationLink(this.newsFeedLink, "LiveFX/NewsItems", "LiveFX/NewsItems", "application/atom+xml;type=feed", 0));
            }
            if ((this.subscriptionLink != null))
            {
                SyndicationHelper.SetLink(links, new System.ServiceModel.Syndication.SyndicationLink(this.subscriptionLink, "LiveFX/Subscription", "LiveFX/Subscription", "application/atom+xml;type=feed", 0));
            }
            base.SaveSyndicationLinks(links);
        }
        
        /// <summary>
        /// Writes Type as a category whose name and label are both the type, under the scheme that
        /// LoadSyndicationCategory matches. A null or empty Type writes no category, so after a
        /// reload Type stays null.
        /// </summary>
        protected override void SaveSyndicationCategories(System.Collections.ObjectModel.Collection<System.ServiceModel.Syndication.SyndicationCategory> categories)
        {
            if ((string.IsNullOrEmpty(this.type) == false))
            {
                SyndicationHelper.UpdateCategory(categories, new System.ServiceModel.Syndication.SyndicationCategory(this.type, "http://user.windows.net/MeshObject", this.type));
            }
            base.SaveSyndicationCategories(categories);
        }
        
        /// <summary>
        /// Compares the rel type, ignoring case, against the six known values. The first match sets
        /// the property through its setter, which stores the MakeBaseRelativeUrl form of
        /// GetAbsoluteUri(link), and returns true to mark the link as handled. For example, rel
        /// "livefx/members" still sets MembersLink. A link with an empty or unknown rel goes to the
        /// base.
        /// </summary>
        protected override bool LoadSyndicationLink(System.ServiceModel.Syndication.SyndicationLink link)
        {
            if ((string.IsNullOrEmpty(link.RelationshipType) == false))
            {
                if (link.RelationshipType.Equals("LiveFX/DataFeeds", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.DataFeedsLink = this.GetAbsoluteUri(link);
                    return true;
                }
                if (link.RelationshipType.Equals("LiveFX/Members", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.MembersLink = this.GetAbsoluteUri(link);
                    return true;
                }
                if (link.RelationshipType.Equals("LiveFX/Mappings", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.MappingsLink = this.GetAbsoluteUri(link);
                    return true;
                }
                if (link.RelationshipType.Equals("LiveFX/Activities", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.ActivitiesLink = this.GetAbsoluteUri(link);
                    return true;
                }
                if (link.RelationshipType.Equals("LiveFX/NewsItems", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.NewsFeedLink = this.GetAbsoluteUri(link);
                    return true;
                }
                if (link.RelationshipType.Equals("LiveFX/Subscription", System.StringComparison.OrdinalIgnoreCase))
                {
                    this.SubscriptionLink = this.GetAbsoluteUri(link);
                    return true;
                }
            }
            return base.LoadSyndicationLink(link);
        }
        
        /// <summary>
        /// Copies the category name into Type when the scheme matches, ignoring case; any other
        /// category goes to the base. If several categories carry this scheme, each call overwrites
        /// Type, so the last one handled wins.
        /// </summary>
        protected override bool LoadSyndicationCategory(System.ServiceModel.Syndication.SyndicationCategory category)
        {
            if (string.Equals(category.Scheme, "http://user.windows.net/MeshObject", System.StringComparison.OrdinalIgnoreCase))
            {
                this.Type = category.Name;
                return true;
            }
            return base.LoadSyndicationCategory(category);
        }
    }
    
    /// <summary>
    /// Root view of the user's service document. It does not derive from Resource. It keeps the
    /// AtomPub document it was built from and exposes the account, the collection links and the
    /// cached expansions taken from it. Only the fields marked as data members appear in its XML
    /// and JSON forms.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="Mesh")]
    public sealed class MeshResource
    {
        private static Microsoft.LiveFX.ResourceModel.Description.ResourceDescription Description;

        /// <summary>
        /// Set only by the constructor and returned unchanged by SaveAsAtom10 and
        /// ToServiceDocument. It has no DataMember, so it is not part of the XML or JSON form. The
        /// DataContract serializers do not run constructors, so an instance read back from XML or
        /// JSON is never given a value here.
        /// </summary>
        private readonly Microsoft.Web.AtomPub.ServiceDocument underlyingDocument;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ProvisionedUser")]
        internal Microsoft.LiveFX.ResourceModel.ProvisionedUser provisionedUser;
        
        /// <summary>
        /// Copied from the document's BaseUri. Every stored link is made relative to it through
        /// MakeBaseRelativeUrl and resolved against it by the link getters.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="BaseUri")]
        internal System.Uri baseUri;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="DevicesLink")]
        internal System.Uri devicesLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="NewsFeedLink")]
        internal System.Uri newsFeedLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="InstalledApplicationsLink")]
        internal System.Uri installedApplicationsLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ApplicationsLink")]
        internal System.Uri applicationsLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="MeshObjectsLink")]
        internal System.Uri meshObjectsLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="NotificationQueuesLink")]
        internal System.Uri notificationQueuesLink;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ScriptLink")]
        internal System.Uri scriptLink;
        
        /// <summary>
        /// Maps each collection link, in MakeBaseRelativeUrl form, to the inline expansion found in
        /// that collection's extensions. The dictionary is created lazily through Expansions, so it
        /// stays null, and is omitted from output, when no collection carried an expansion.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Expansions")]
        internal System.Collections.Generic.Dictionary<System.Uri, Microsoft.LiveFX.ResourceModel.ExpansionInfo> expansions;
        
        /// <summary>
        /// A null document throws ArgumentNullException. The document must have a non-null first
        /// workspace with at least one collection, otherwise ArgumentException is thrown. Only
        /// Workspaces[0] is read; any further workspaces are ignored.
        /// </summary>
        public MeshResource(Microsoft.Web.AtomPub.ServiceDocument document)
        {
            if ((document == null))
            {
                throw new System.ArgumentNullException("document");
            }
            if (((document.Workspaces == null) 
                        || ((document.Workspaces.Count < 1) 
                        || ((document.Workspaces[0] == null) 
                        || ((document.Workspaces[0].Collections == null) 
                        || (document.Workspaces[0].Collections.Count < 1))))))
            {
                throw new System.ArgumentException("invalid service document");
            }
            this.underlyingDocument = document;
            this.baseUri = document.BaseUri;
            Microsoft.Web.AtomPub.Workspace workspace = document.Workspaces[0];
            // When the workspace has element extensions, only the first one is read, as a
            // ProvisionedUser, and a null result rejects the document. With no extensions
            // provisionedUser stays null and no error is raised.
            if ((workspace.ElementExtensions.Count > 0))
            {
                System.Runtime.Serialization.DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(Microsoft.LiveFX.ResourceModel.ProvisionedUser));
                this.provisionedUser = ((Microsoft.LiveFX.ResourceModel.ProvisionedUser)(MeshResource.ReadFromExtension(workspace.ElementExtensions[0], serializer)));
                if ((this.provisionedUser == null))
                {
                    throw new System.ArgumentException("invalid service document");
                }
            }
            // Titles are compared exactly, including case, and collections with any other title
            // are skipped. For example, "MeshObjects" sets meshObjectsLink while "meshobjects" is
            // ignored. Each matched collection stores its base-relative link and then its
            // expansion under that same key, which is why LoadResourceCollectionFromExpansion
            // relativizes its argument the same way before looking it up.
            foreach (Microsoft.Web.AtomPub.ResourceCollection collection in workspace.Collections)
            {
                string title;
                title = collection.Title.Text.ToString();
                if ((title != null))
                {
                    if ((title == "Devices"))
                    {
                        this.devicesLink = Resource.MakeBaseRelativeUrl(this.BaseUri, collection.Uri);
                        this.LoadExpansion(this.devicesLink, collection.ElementExtensions);
                        continue;
                    }
                    if ((title == "News"))
                    {
                        this.newsFeedLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.newsFeedLink, collection.ElementExtensions);
                        continue;
                    }
                    if ((title == "InstalledApplications"))
                    {
                        this.installedApplicationsLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.installedApplicationsLink, collection.ElementExtensions);
                        continue;
                    }
                    if ((title == "Applications"))
                    {
                        this.applicationsLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.applicationsLink, collection.ElementExtensions);
                        continue;
                    }
                    if ((title == "NotificationQueues"))
                    {
                        this.notificationQueuesLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.notificationQueuesLink, collection.ElementExtensions);
                        continue;
                    }
                    if ((title == "MeshObjects"))
                    {
                        this.meshObjectsLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.meshObjectsLink, collection.ElementExtensions);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Null when the first workspace carried no element extensions.
        /// </summary>
        public Microsoft.LiveFX.ResourceModel.ProvisionedUser ProvisionedUser
        {
            get
            {
                return this.provisionedUser;
            }
        }
        
        public System.Uri BaseUri
        {
            get
            {
                return this.baseUri;
            }
        }
        
        /// <summary>
        /// Each link getter resolves its stored field against baseUri. A collection missing from
        /// the document leaves its stored field null.
        /// </summary>
        public System.Uri DevicesLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.baseUri, this.devicesLink);
            }
        }
        
        public System.Uri NewsFeedLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.baseUri, this.newsFeedLink);
            }
        }
        
        public System.Uri InstalledApplicationsLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.baseUri, this.installedApplicationsLink);
            }
        }
        
        public System.Uri ApplicationsLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.baseUri, this.applicationsLink);
            }
        }
        
        public System.Uri MeshObjectsLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.baseUri, this.meshObjectsLink);
            }
        }
        
        public System.Uri NotificationQueuesLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.baseUri, this.notificationQueuesLink);
            }
        }
        
        /// <summary>
        /// Creates the dictionary on first access so LoadExpansion can add to it without a null
        /// check. Code that must not create it tests the field instead, as
        /// LoadResourceCollectionFromExpansion does.
        /// </summary>
        internal System.Collections.Generic.Dictionary<System.Uri, Microsoft.LiveFX.ResourceModel.ExpansionInfo> Expansions
        {
            get
            {
                if ((this.expansions == null))
                {
                    this.expansions = new System.Collections.Generic.Dictionary<System.Uri, Microsoft.LiveFX.ResourceModel.ExpansionInfo>();
                }
                return this.expansions;
            }
        }
        
        /// <summary>
        /// Passes url through MakeBaseRelativeUrl first so it matches the keys the constructor
        /// stored. When no expansion is cached for that key, it returns null and leaves eTag null.
        /// On a hit, eTag becomes the expansion's ETag and the entries are built by
        /// ResourceCollection.LoadFromExpansion&lt;TEntry&gt;.
        /// </summary>
        public Microsoft.LiveFX.ResourceModel.ResourceCollection<TEntry> LoadResourceCollectionFromExpansion<TEntry>(System.Uri url, out string eTag) where TEntry : Resource, new ()
        {
            eTag = null;
            url = Resource.MakeBaseRelativeUrl(this.baseUri, url);
            ExpansionInfo expansion;
            if (((this.expansions == null) 
                        || (this.expansions.TryGetValue(url, out expansion) == false)))
            {
                return null;
            }
            eTag = expansion.ETag;
            return ResourceCollection.LoadFromExpansion<TEntry>(expansion);
        }
        
        /// <summary>
        /// Reads a complete AtomPub service document from reader and passes it to the constructor,
        /// so the constructor's validation and exceptions apply here too.
        /// </summary>
        public static Microsoft.LiveFX.ResourceModel.MeshResource LoadFromAtom10(System.Xml.XmlReader reader)
        {
            Microsoft.Web.AtomPub.ServiceDocument serviceDocument = new Microsoft.Web.AtomPub.ServiceDocument();
            serviceDocument.ReadFrom(reader);
            return new MeshResource(serviceDocument);
        }
        
        /// <summary>
        /// The public overloads pass null known types; the internal ones let LoadFromExpansion
        /// supply Resource.KnownTypes.
        /// </summary>
        public static Microsoft.LiveFX.ResourceModel.MeshResource LoadFromPlainOldXml(System.Xml.XmlReader reader)
        {
            return Microsoft.LiveFX.ResourceModel.MeshResource.LoadFromPlainOldXml(reader, null);
        }

        internal static Microsoft.LiveFX.ResourceModel.MeshResource LoadFromPlainOldXml(System.Xml.XmlReader reader, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            System.Runtime.Serialization.DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(Microsoft.LiveFX.ResourceModel.MeshResource), knownTypes);
            return ((Microsoft.LiveFX.ResourceModel.MeshResource)(serializer.ReadObject(reader)));
        }

        public static Microsoft.LiveFX.ResourceModel.MeshResource LoadFromJson(System.IO.Stream inputStream)
        {
            return Microsoft.LiveFX.ResourceModel.MeshResource.LoadFromJson(inputStream, null);
        }

        /// <summary>
        /// Creates a new DataContractJsonSerializer on each call; ResourceSerializerProvider is
        /// used only on the XML paths.
        /// </summary>
        internal static Microsoft.LiveFX.ResourceModel.MeshResource LoadFromJson(System.IO.Stream inputStream, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Microsoft.LiveFX.ResourceModel.MeshResource), knownTypes);
            return ((Microsoft.LiveFX.ResourceModel.MeshResource)(serializer.ReadObject(inputStream)));
        }

        /// <summary>
        /// Same as calling the constructor. The result wraps the given document instance itself, so
        /// later changes to that document show up in SaveAsAtom10 and ToServiceDocument.
        /// </summary>
        public static Microsoft.LiveFX.ResourceModel.MeshResource FromServiceDocument(Microsoft.Web.AtomPub.ServiceDocument document)
        {
            return new Microsoft.LiveFX.ResourceModel.MeshResource(document);
        }
        
        /// <summary>
        /// Writes the data-member view (account, base URI, links and expansions) using the
        /// serializer from ResourceSerializerProvider. The service document itself is not written.
        /// </summary>
        public void SaveAsPlainOldXml(System.Xml.XmlWriter writer)
        {
            this.SaveAsPlainOldXml(writer, null);
        }

        internal void SaveAsPlainOldXml(System.Xml.XmlWriter writer, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            System.Runtime.Serialization.DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(Microsoft.LiveFX.ResourceModel.MeshResource), knownTypes);
            serializer.WriteObject(writer, this);
        }
        
        public void SaveAsJson(System.IO.Stream outputStream)
        {
            this.SaveAsJson(outputStream, null);
        }

        /// <summary>
        /// Writes the same data members as JSON, using the caller's known types, or none when
        /// called through the public overload.
        /// </summary>
        internal void SaveAsJson(System.IO.Stream outputStream, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(Microsoft.LiveFX.ResourceModel.MeshResource), knownTypes);
            serializer.WriteObject(outputStream, this);
        }
        
        /// <summary>
        /// Writes the held service document, not one rebuilt from the fields. Values in the link
        /// fields are never copied back into it.
        /// </summary>
        public void SaveAsAtom10(System.Xml.XmlWriter writer)
        {
            this.underlyingDocument.WriteTo(writer);
        }
        
        public Microsoft.Web.AtomPub.ServiceDocument ToServiceDocument()
        {
            return this.underlyingDocument;
        }
        
        internal static Microsoft.LiveFX.ResourceModel.MeshResource LoadFromExpansion(Microsoft.LiveFX.ResourceModel.ExpansionInfo expansion)
        {
            return Microsoft.LiveFX.ResourceModel.MeshResource.LoadFromExpansion(expansion, Resource.KnownTypes);
        }

        /// <summary>
        /// Picks a reader from the expansion's media type. A null or empty type returns null. A
        /// type starting with application/json is encoded as UTF-8 into a memory stream and read as
        /// JSON. Any other type is read as XML: as a service document if it starts with
        /// application/atomsvc+xml, or as plain XML only if it equals text/xml or application/xml
        /// exactly, ignoring case. For example, "application/json; charset=utf-8" takes the JSON
        /// path, while "text/xml; charset=utf-8" passes neither XML test and returns null.
        /// </summary>
        internal static Microsoft.LiveFX.ResourceModel.MeshResource LoadFromExpansion(Microsoft.LiveFX.ResourceModel.ExpansionInfo expansion, System.Collections.Generic.IEnumerable<System.Type> knownTypes)
        {
            Microsoft.LiveFX.ResourceModel.MeshResource result = null;
            string mediaType = expansion.MediaType;
            if (string.IsNullOrEmpty(mediaType))
            {
                return result;
            }
            if (mediaType.StartsWith("application/json", System.StringComparison.InvariantCultureIgnoreCase))
            {
                using (System.IO.MemoryStream json = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(expansion.ExpansionBuffer)))
                {
                    result = MeshResource.LoadFromJson(json, knownTypes);
                }
            }
            else
            {
                using (System.IO.StringReader sr = new System.IO.StringReader(expansion.ExpansionBuffer))
                {
                    // Comments and processing instructions are skipped but whitespace is kept.
                    // CloseInput makes the XML reader close the StringReader when it is disposed.
                    System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                    settings.CloseInput = true;
                    settings.IgnoreComments = true;
                    settings.IgnoreProcessingInstructions = true;
                    settings.IgnoreWhitespace = false;
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(sr, settings))
                    {
                        if (mediaType.StartsWith("application/atomsvc+xml", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = MeshResource.LoadFromAtom10(reader);
                        }
                        else
                        {
                            if ((mediaType.Equals("text/xml", System.StringComparison.InvariantCultureIgnoreCase) 
                                        || mediaType.Equals("application/xml", System.StringComparison.InvariantCultureIgnoreCase)))
                            {
                                result = MeshResource.LoadFromPlainOldXml(reader, knownTypes);
                            }
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Reads the extension's content through a reader that is disposed afterwards. The caller
        /// casts the result and decides what a null result means.
        /// </summary>
        private static object ReadFromExtension(System.ServiceModel.Syndication.SyndicationElementExtension extension, System.Runtime.Serialization.DataContractSerializer deserializer)
        {
            using (System.Xml.XmlReader reader = extension.GetReader())
            {
                return deserializer.ReadObject(reader);
            }
        }
        
        /// <summary>
        /// Stores at most one expansion per link. Extensions that ReadExpansionElementExtension
        /// does not turn into an ExpansionInfo give null and are skipped; the first one that does
        /// is added, and the rest are ignored. Dictionary.Add throws ArgumentException if the key
        /// is already present.
        /// </summary>
        private void LoadExpansion(System.Uri url, System.Collections.ObjectModel.Collection<System.ServiceModel.Syndication.SyndicationElementExtension> extensions)
        {
            if (((extensions == null) 
                        || (extensions.Count <= 0)))
            {
                return;
            }
            foreach (System.ServiceModel.Syndication.SyndicationElementExtension extension in extensions)
            {
                Microsoft.LiveFX.ResourceModel.ExpansionInfo expansion = Resource.ReadExpansionElementExtension(extension);
                if ((expansion != null))
                {
                    this.Expansions.Add(url, expansion);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// Account data read from the service document's workspace extension: identity, invitation and
    /// quota values. Only the internal constructor and the internal setters change it. The
    /// DataContract serializer fills it through the annotated properties.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="ProvisionedUser")]
    public sealed class ProvisionedUser
    {
        private string name;

        private string uri;
        
        private string email;
        
        private int provisionedOnMyBehalf;
        
        private int generation;
        
        private string invitedBy;
        
        /// <summary>
        /// Both quota values are kept exactly as received; nothing here checks one against the
        /// other or against zero.
        /// </summary>
        private long maxQuota;
        
        private long quotaUsed;
        
        private string serviceProperties;
        
        /// <summary>
        /// The argument order differs from the field order: email comes first, and quotaUsed comes
        /// before defaultMaxQuota, which fills MaxQuota. Callers must pass the two longs in that
        /// order.
        /// </summary>
        internal ProvisionedUser(string email, string name, string uri, int provisionedOnMyBehalf, int generation, string invitedBy, long quotaUsed, long defaultMaxQuota, string serviceproperties)
        {
            this.email = email;
            this.name = name;
            this.uri = uri;
            this.provisionedOnMyBehalf = provisionedOnMyBehalf;
            this.generation = generation;
            this.invitedBy = invitedBy;
            this.maxQuota = defaultMaxQuota;
            this.quotaUsed = quotaUsed;
            this.serviceProperties = serviceproperties;
        }
        
        /// <summary>
        /// Order fixes the element sequence in XML. With EmitDefaultValue=false, null strings and
        /// zero numbers are left out, so a zero Generation or quota is not written and reads back
        /// as zero.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Name", Order=0)]
        public string Name
        {
            get
            {
                return this.name;
            }
            internal set
            {
                this.name = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Uri", Order=1)]
        public string Uri
        {
            get
            {
                return this.uri;
            }
            internal set
            {
                this.uri = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Email", Order=2)]
        public string Email
        {
            get
            {
                return this.email;
            }
            internal set
            {
                this.email = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ProvisionedOnMyBehalf", Order=3)]
        public int ProvisionedOnMyBehalf
        {
            get
            {
                return this.provisionedOnMyBehalf;
            }
            internal set
            {
                this.provisionedOnMyBehalf = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Generation", Order=4)]
        public int Generation
        {
            get
            {
                return this.generation;
            }
            internal set
            {
                this.generation = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="InvitedBy", Order=5)]
        public string InvitedBy
        {
            get
            {
                return this.invitedBy;
            }
            internal set
            {
                this.invitedBy = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="MaxQuota", Order=6)]
        public long MaxQuota
        {
            get
            {
                return this.maxQuota;
            }
            internal set
            {
                this.maxQuota = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="QuotaUsed", Order=6)]
        public long QuotaUsed
        {
            get
            {
                return this.quotaUsed;
            }
            internal set
            {
                this.quotaUsed = value;
            }
        }
        
        /// <summary>
        /// Internal, yet still a data member, so it is serialized along with the public properties
        /// while staying out of the public surface.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ServiceProperties", Order=7)]
        internal string ServiceProperties
        {
            get
            {
                return this.serviceProperties;
            }
            set
            {
                this.serviceProperties = value;
            }
        }
    }
    
    /// <summary>
    /// One context entry attached to a news item. Unlike the Resource links, targetLink is stored
    /// and returned exactly as given, with no base-relative conversion.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="NewsItemContext")]
    public sealed class NewsItemContext
    {
        private string kind;

        private string type;
        
        private string text;
        
        private string relationship;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="TargetLink")]
        internal System.Uri targetLink;
        
        public NewsItemContext()        {
        }
        
        public NewsItemContext(string kind, string type, string text, System.Uri targetLink, string relationship)        {
            this.kind = kind;
            this.type = type;
            this.text = text;
            this.targetLink = targetLink;
            this.relationship = relationship;
        }
        
        /// <summary>
        /// Copies all five fields from source. A null source leaves every field null instead of
        /// throwing, and the Uri instance is shared, not cloned.
        /// </summary>
        internal NewsItemContext(Microsoft.LiveFX.ResourceModel.NewsItemContext source)        {
            if ((source != null))
            {
                this.kind = source.kind;
                this.type = source.type;
                this.text = source.text;
                this.targetLink = source.targetLink;
                this.relationship = source.relationship;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Kind")]
        public string Kind
        {
            get
            {
                return this.kind;
            }
            internal set
            {
                this.kind = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Type")]
        public string Type
        {
            get
            {
                return this.type;
            }
            internal set
            {
                this.type = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Text")]
        public string Text
        {
            get
            {
                return this.text;
            }
            internal set
            {
                this.text = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Relationship")]
        public string Relationship
        {
            get
            {
                return this.relationship;
            }
            internal set
            {
                this.relationship = value;
            }
        }
        
        public System.Uri TargetLink
        {
            get
            {
                return this.targetLink;
            }
            internal set
            {
                this.targetLink = value;
            }
        }
    }
    
    /// <summary>
    /// News entry whose coalesce count and contexts live in NewsItemResourceContent and whose icon
    /// is carried as an Atom link with rel LiveFX/NewsIcon.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="NewsItem")]
    public sealed class NewsItemResource : Resource
    {
        private static Microsoft.LiveFX.ResourceModel.Description.ResourceDescription Description;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="IconLink")]
        internal System.Uri iconLink;
        
        public NewsItemResource()        {
        }
        
        public NewsItemResource(string title) : 
        base(title)        {
        }
        
        public NewsItemResource(System.ServiceModel.Syndication.SyndicationItem source) : 
        base(source)        {
        }
        
        /// <summary>
        /// Unlike the MeshObjectResource links, this setter is public. It stores
        /// MakeBaseRelativeUrl(BaseUri, value), and the getter resolves that value back against
        /// BaseUri.
        /// </summary>
        public System.Uri IconLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.iconLink);
            }
            set
            {
                this.iconLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        
        /// <summary>
        /// Reports 1 while no content exists, which matches the initial value of the content field.
        /// Otherwise it reads and writes the count stored in Content.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="CoalesceCount")]
        public int CoalesceCount
        {
            get
            {
                if (this.IsContentNull)
                {
                    return 1;
                }
                else
                {
                    return this.Content.CoalesceCount;
                }
            }
            internal set
            {
                this.Content.CoalesceCount = value;
            }
        }
        
        /// <summary>
        /// Serialization view of Contexts. It returns null rather than an empty collection, so with
        /// EmitDefaultValue=false a news item with no contexts writes no Contexts element. Unlike
        /// the public getter, it never creates a list.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Contexts")]
        internal System.Collections.ObjectModel.Collection<Microsoft.LiveFX.ResourceModel.NewsItemContext> DataContractContexts
        {
            get
            {
                if (((this.IsContentNull == true) 
                            || ((this.Content.Contexts == null) 
                            || (this.Content.Contexts.Count <= 0))))
                {
                    return null;
                }
                else
                {
                    return this.Content.Contexts;
                }
            }
            set
            {
                this.Content.Contexts = value;
            }
        }
        
        /// <summary>
        /// Creates an empty list in the content on first read so callers can add entries directly.
        /// Once that list has entries, DataContractContexts returns the same instance.
        /// </summary>
        public System.Collections.ObjectModel.Collection<Microsoft.LiveFX.ResourceModel.NewsItemContext> Contexts
        {
            get
            {
                if ((this.Content.Contexts == null))
                {
                    this.Content.Contexts = new System.Collections.ObjectModel.Collection<Microsoft.LiveFX.ResourceModel.NewsItemContext>();
                }
                return this.Content.Contexts;
            }
            internal set
            {
                this.Content.Contexts = value;
            }
        }
        
        internal override bool AllowUserData
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// Casts the base ResourceContent to the type that CreateContent supplies. Any other
        /// content type there would make this cast throw InvalidCastException.
        /// </summary>
        private Microsoft.LiveFX.ResourceModel.NewsItemResourceContent Content
        {
            get
            {
                return ((Microsoft.LiveFX.ResourceModel.NewsItemResourceContent)(this.ResourceContent));
            }
        }
        
        public T GetUserData<T>()
        {
            return this.GetUserDataHelper<T>();
        }
        
        public void SetUserData<T>(T userData)
        {
            this.SetUserDataHelper<T>(userData);
        }
        
        /// <summary>
        /// Supplies NewsItemResourceContent as the content type, and LoadSyndicationContent reads
        /// Atom content into that same type, which keeps the Content cast valid.
        /// </summary>
        internal override Microsoft.LiveFX.ResourceModel.ResourceContent CreateContent()
        {
            return new Microsoft.LiveFX.ResourceModel.NewsItemResourceContent();
        }
        
        internal override Microsoft.LiveFX.ResourceModel.ResourceContent LoadSyndicationContent(System.ServiceModel.Syndication.SyndicationItem item)
        {
            return this.ReadFromXmlSyndicationContent<Microsoft.LiveFX.ResourceModel.NewsItemResourceContent>(item.Content);
        }
        
        /// <summary>
        /// Adds the icon link, with rel and title LiveFX/NewsIcon and an empty media type, before
        /// the base adds its own links. Nothing is added when iconLink is null.
        /// </summary>
        protected override void SaveSyndicationLinks(System.Collections.ObjectModel.Collection<System.ServiceModel.Syndication.SyndicationLink> links)
        {
            if ((this.iconLink != null))
            {
                SyndicationHelper.SetLink(links, new System.ServiceModel.Syndication.SyndicationLink(this.iconLink, "LiveFX/NewsIcon", "LiveFX/NewsIcon", string.Empty, 0));
            }
            base.SaveSyndicationLinks(links);
        }
        
        /// <summary>
        /// Takes a link whose rel matches LiveFX/NewsIcon, ignoring case. It sets IconLink with
        /// GetAbsoluteUri(link), so the value passes through the MakeBaseRelativeUrl step that
        /// the IconLink setter applies.
        /// </summary>
        protected override bool LoadSyndicationLink(System.ServiceModel.Syndication.SyndicationLink link)
        {
            if (((string.IsNullOrEmpty(link.RelationshipType) == false) 
                        && link.RelationshipType.Equals("LiveFX/NewsIcon", System.StringComparison.OrdinalIgnoreCase)))
            {
                this.IconLink = this.GetAbsoluteUri(link);
                return true;
            }
            return base.LoadSyndicationLink(link);
        }
    }
    
    /// <summary>
    /// Content payload of a news item, read from the Atom item's content through
    /// ReadFromXmlSyndicationContent.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="NewsItemContent")]
    internal sealed class NewsItemResourceContent : ResourceContent
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Contexts")]
        internal System.Collections.ObjectModel.Collection<NewsItemContext> Contexts;
        
        /// <summary>
        /// Starts at 1, the value NewsItemResource.CoalesceCount reports when there is no content.
        /// The DataContract serializer does not run field initializers, so a payload without
        /// CoalesceCount reads back as 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="CoalesceCount")]
        internal int CoalesceCount = 1;
        
        public NewsItemResourceContent()        {
        }
    }
    
    /// <summary>
    /// Serializable name, URI and e-mail trio that converts to and from SyndicationPerson. A null
    /// SyndicationPerson gives a Person whose three fields are all null.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="Person")]
    internal sealed class Person
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Name", Order=0)]
        internal string Name;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Uri", Order=1)]
        internal string Uri;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="Email", Order=2)]
        internal string Email;
        
        internal Person(string email, string name, string uri)
        {
            this.Email = email;
            this.Name = name;
            this.Uri = uri;
        }
        
        internal Person(System.ServiceModel.Syndication.SyndicationPerson person)
        {
            if ((person != null))
            {
                this.Email = person.Email;
                this.Name = person.Name;
                this.Uri = person.Uri;
            }
        }
        
        /// <summary>
        /// Passes email, name and uri in the order that the SyndicationPerson constructor takes
        /// them.
        /// </summary>
        internal System.ServiceModel.Syndication.SyndicationPerson ToSyndicationPerson()
        {
            return new System.ServiceModel.Syndication.SyndicationPerson(this.Email, this.Name, this.Uri);
        }
    }
    
    /// <summary>
    /// Profile entry whose kind and details live in ProfileResourceContent. The KnownType list lets
    /// the DataContract serializers handle the listed ProfileBase subtypes in ProfileInfo; a
    /// subtype missing from the list needs to be supplied as a known type some other way.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="Profile")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AboutYouProfile))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GeneralProfile))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ContactProfile))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(WorkProfile))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ProfileBase))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(InterestsProfile))]
    public sealed class ProfileResource : Resource
    {
        private static Microsoft.LiveFX.ResourceModel.Description.ResourceDescription Description;
        
        public ProfileResource(System.ServiceModel.Syndication.SyndicationItem source) : 
        base(source)        {
        }
        
        public ProfileResource()        {
        }
        
        /// <summary>
        /// Reports General while no content exists. ProfileType values start at 1, so no named
        /// value equals the default 0, and EmitDefaultValue=false never drops a named value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ProfileType")]
        public Microsoft.LiveFX.ResourceModel.ProfileResource.ProfileType Type
        {
            get
            {
                if (this.IsContentNull)
                {
                    return Microsoft.LiveFX.ResourceModel.ProfileResource.ProfileType.General;
                }
                else
                {
                    return this.Content.ProfileType;
                }
            }
            internal set
            {
                this.Content.ProfileType = value;
            }
        }
        
        /// <summary>
        /// Null while no content exists. Nothing here checks the runtime subtype against Type.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Name="ProfileBase")]
        public ProfileBase ProfileInfo
        {
            get
            {
                if (this.IsContentNull)
                {
                    return null;
                }
                else
                {
                    return this.Content.ProfileInfo;
                }
            }
            internal set
            {
                this.Content.ProfileInfo = value;
            }
        }
        
        private Microsoft.LiveFX.ResourceModel.ProfileResourceContent Content
        {
            get
            {
                return ((Microsoft.LiveFX.ResourceModel.ProfileResourceContent)(this.ResourceContent));
            }
        }

        /// <summary>
        /// Supplies ProfileResourceContent as the content type, and LoadSyndicationContent reads
        /// Atom content into that same type, which keeps the Content cast valid.
        /// </summary>
        internal override Microsoft.LiveFX.ResourceModel.ResourceContent CreateContent()
        {
            return new Microsoft.LiveFX.ResourceModel.ProfileResourceContent();
        }

        internal override Microsoft.LiveFX.ResourceModel.ResourceContent LoadSyndicationContent(System.ServiceModel.Syndication.SyndicationItem item)
        {
            return this.ReadFromXmlSyndicationContent<Microsoft.LiveFX.ResourceModel.ProfileResourceContent>(item.Content);
        }
        
        /// <summary>
        /// EnumMember serializes members by name, so renaming a member changes the serialized form,
        /// while the numbers only set the in-memory values.
        /// </summary>
        [System.Runtime.Serialization.DataContractAttribute(Namespace="http://user.windows.net", Name="ProfileType")]
        public enum ProfileType
        {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            General = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            AboutYou = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ContactInfo = 3,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            WorkInfo = 4,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Interests = 5,
        }
    }
}

#pragma warning restore 1591
