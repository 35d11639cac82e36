/*
 * Defines the abstract base for every stored item. It holds entry metadata in private fields and
 * exposes each value two ways: as public syndication-style properties, and as internal data
 * contract members that convert to serializable shapes. Saving builds a SyndicationItem in
 * ToSyndicationItem, where virtual hooks let subclasses add links, categories, content and
 * extensions; a formatter then writes Atom or RSS, while plain XML and JSON go straight through
 * the data contract serializers. Loading takes the reverse path through LoadFromSyndicationItem,
 * whose hooks consume the links, categories and extensions they recognise and keep the rest. URLs
 * are kept relative to BaseUri, and inline expansions are stored per link URL and reattached to
 * matching links on save.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;
using Microsoft.LiveFX.ResourceModel.Scripting;

using System.Diagnostics.CodeAnalysis;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Represents a Resource in a LiveFx service.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "Resource")]
    public abstract class Resource
    {
        /// <summary>
        /// Copied from the syndication item id on load and back into it on save; the setter is
        /// internal, so outside code can only read it.
        /// </summary>
        private string id;
        /// <summary>
        /// Backing field shared by Title and DataContractTitle; the two properties differ only in
        /// that Title is virtual and DataContractTitle is not.
        /// </summary>
        private string title;
        private string summary;
        /// <summary>
        /// Serialized directly as a field. Every stored link below is interpreted relative to this
        /// value, so it has to be in place before SelfLink or AuthorProfileLink are assigned.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "BaseUri")]
        internal Uri baseUri;
        [DataMember(EmitDefaultValue = false, Name = "SelfLink")]
        internal Uri selfLink;
        /// <summary>
        /// Stored in the same base-relative form as selfLink and resolved the same way by
        /// AuthorProfileLink.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "AuthorProfileLink")]
        internal Uri authorProfileLink;
        /// <summary>
        /// Both person lists stay null until something needs them. The data contract getters treat
        /// null and empty alike, so an empty list is never emitted.
        /// </summary>
        private List<SyndicationPerson> authors;
        private List<SyndicationPerson> contributors;
        private string copyright;
        /// <summary>
        /// MinValue marks an unset date. Its UtcDateTime is the default DateTime, so the
        /// DataContractPublishDate member is left out of output because EmitDefaultValue is false.
        /// </summary>
        private DateTimeOffset publishDate = DateTimeOffset.MinValue;
        private DateTimeOffset lastUpdatedTime = DateTimeOffset.MinValue;
        /// <summary>
        /// Holds only the categories that LoadSyndicationCategory did not absorb; ToSyndicationItem
        /// copies them after the subclass hook has written its own.
        /// </summary>
        private List<SyndicationCategory> categories;
        /// <summary>
        /// Holds only the links that LoadSyndicationLink did not consume, in absolute form after a
        /// load. Self, edit and author profile links live in their own fields instead.
        /// </summary>
        private List<SyndicationLink> links;
        /// <summary>
        /// Keyed by base-relative link URL, so lookups from LoadResourceFromExpansion and
        /// SaveExpansions match whether a caller gives the absolute or the relative form. Created
        /// on the first expansion found.
        /// </summary>
        private Dictionary<Uri, ExpansionInfo> expansions;
        /// <summary>
        /// Created lazily by the ResourceContent property through the virtual CreateContent, so
        /// each subclass gets its own content type. Null means nothing was loaded or set yet.
        /// </summary>
        private ResourceContent content;
        /// <summary>
        /// Unrecognised element extensions kept from a load or added by callers; re-emitted by
        /// ToSyndicationItem after the SaveExtensions hook runs.
        /// </summary>
        private List<ResourceMarkupExtension> elementExtensions;
        /// <summary>
        /// Unrecognised attribute extensions keyed by qualified name; the data contract view
        /// flattens them into ResourceAttributeExtension pairs.
        /// </summary>
        private Dictionary<XmlQualifiedName, string> attributeExtensions;
        /// <summary>
        /// Set by each Save method before serializing: false for Atom, RSS and plain XML, true for
        /// JSON. It stays set afterwards and decides whether UserData or UserDataBuffer is emitted.
        /// </summary>
        private bool emitJson;

        /// <summary>
        /// The description of the base resource type; the resource types register theirs under its Name.
        /// </summary>
        internal static readonly ResourceDescription BaseDescription = new ResourceDescription(typeof(Resource));

        /// <summary>
        /// Passed to the data contract serializers when loading plain XML or expansions. It lets
        /// them resolve content, profile, description, script statement, collection and array types
        /// that appear where a base or object type is declared. A type absent here cannot be read
        /// back unless the caller supplies its own list.
        /// </summary>
        private static readonly Type[] knownTypes = new Type[] {
            typeof(MeshObjectResource),
            typeof(MemberResource),
            typeof(MappingResource),
            typeof(DataFeedResource),
            typeof(DataEntryResource),
            typeof(NewsItemResource),
            typeof(ProfileResource),
            typeof(MeshDeviceResource),
            typeof(NotificationQueueResource),
            typeof(NotificationResource),
            typeof(SubscriptionResource),
            typeof(MeshObjectActivityResource),
            typeof(ApplicationResource),
            typeof(InstalledApplicationResource),
            typeof(ApplicationInstanceResource),
            typeof(ContactResource),
            typeof(AboutYouProfile),
            typeof(GenderType),
            typeof(GeneralProfile),
            typeof(InterestsProfile),
            typeof(InterestsProfile.FashionType),
            typeof(InterestsProfile.HumorType),
            typeof(InterestsProfile.MaritalStatusType),
            typeof(InterestsProfile.MusicType),
            typeof(Person),
            typeof(ProfileBase),
            typeof(WorkProfile),
            typeof(Invitation),
            typeof(Link),
            typeof(MappingResourceContent),
            typeof(MemberResourceContent),
            typeof(MeshDeviceResourceContent),
            typeof(MeshObjectActivityResourceContent),
            typeof(NewsItemResourceContent),
            typeof(NotificationQueueResourceContent),
            typeof(NotificationResourceContent),
            typeof(ProfileResourceContent),
            typeof(ResourceAttributeExtension),
            typeof(ResourceContent),
            typeof(Infoset),
            typeof(SubscriptionResourceContent),
            typeof(ResourceMarkupExtension),
            typeof(ResourceTriggers),
            typeof(Role),
            typeof(RoleType),
            typeof(ApplicationOffer),
            typeof(ApplicationResource.ApplicationReleaseStatus),
            typeof(ApplicationResource.ApplicationPackageType),
            typeof(ApplicationResource.ApplicationType),
            typeof(CachedApplicationContent),
            typeof(InstalledApplicationMetadata),
            typeof(InstalledApplicationResourceContent),
            typeof(Category),
            typeof(ContactAddress),
            typeof(ContactAddress.ContactAddressType),
            typeof(ContactEmail),
            typeof(ContactEmail.ContactEmailType),
            typeof(ContactPhone),
            typeof(ContactPhone.ContactPhoneType),
            typeof(ContactProfile),
            typeof(ContactResourceContent),
            typeof(ContactUrl),
            typeof(ContactUrl.ContactUrlType),
            typeof(DataEntryResourceContent),
            typeof(DataFeedResourceContent),
            typeof(AuthenticationOptions),
            typeof(MediaType),
            typeof(QueryParameter),
            typeof(Relationship),
            typeof(RequestHeader),
            typeof(ResourceCollectionDescription),
            typeof(ResourceDescription),
            typeof(ResourceOperationDescription),
            typeof(ResponseHeader),
            typeof(StatusCodes),
            typeof(ExpansionInfo),
            typeof(CreateResourceStatement<MeshObjectResource>),
            typeof(CreateResourceStatement<MemberResource>), 
            typeof(CreateResourceStatement<MappingResource>),
            typeof(CreateResourceStatement<DataFeedResource>),
            typeof(CreateResourceStatement<DataEntryResource>),
            typeof(CreateResourceStatement<NewsItemResource>),
            typeof(CreateResourceStatement<ProfileResource>),
            typeof(CreateResourceStatement<MeshObjectActivityResource>),
            typeof(CreateResourceStatement<NotificationQueueResource>),
            typeof(CreateResourceStatement<SubscriptionResource>),
            typeof(CreateResourceStatement<NotificationResource>),
            typeof(CreateResourceStatement<ApplicationResource>),
            typeof(CreateResourceStatement<InstalledApplicationResource>),
            typeof(CreateResourceStatement<ApplicationInstanceResource>),
            typeof(CreateResourceStatement<MeshDeviceResource>),
            typeof(CreateResourceStatement<ContactResource>),
            typeof(CreateMediaResourceStatement),
            typeof(ReadResourceStatement<MeshObjectResource>),
            typeof(ReadResourceStatement<MemberResource>),
            typeof(ReadResourceStatement<MappingResource>),
            typeof(ReadResourceStatement<DataFeedResource>),
            typeof(ReadResourceStatement<DataEntryResource>),
            typeof(ReadResourceStatement<NewsItemResource>),
            typeof(ReadResourceStatement<ProfileResource>),
            typeof(ReadResourceStatement<MeshObjectActivityResource>),
            typeof(ReadResourceStatement<NotificationQueueResource>),
            typeof(ReadResourceStatement<SubscriptionResource>),
            typeof(ReadResourceStatement<NotificationResource>),
            typeof(ReadResourceStatement<ApplicationResource>),
            typeof(ReadResourceStatement<InstalledApplicationResource>),
            typeof(ReadResourceStatement<ApplicationInstanceResource>),
            typeof(ReadResourceStatement<MeshDeviceResource>),
            typeof(ReadResourceStatement<ContactResource>),
            typeof(ReadMediaResourceStatement),
            typeof(UpdateResourceStatement<MeshObjectResource>),
            typeof(UpdateResourceStatement<MemberResource>), 
            typeof(UpdateResourceStatement<MappingResource>), 
            typeof(UpdateResourceStatement<DataFeedResource>), 
            typeof(UpdateResourceStatement<DataEntryResource>), 
            typeof(UpdateResourceStatement<NewsItemResource>),
            typeof(UpdateResourceStatement<ProfileResource>),
            typeof(UpdateResourceStatement<MeshObjectActivityResource>),
            typeof(UpdateResourceStatement<NotificationQueueResource>),
            typeof(UpdateResourceStatement<SubscriptionResource>),
            typeof(UpdateResourceStatement<NotificationResource>),
            typeof(UpdateResourceStatement<ApplicationResource>),
            typeof(UpdateResourceStatement<InstalledApplicationResource>),
            typeof(UpdateResourceStatement<ApplicationInstanceResource>),
            typeof(UpdateResourceStatement<MeshDeviceResource>),
            typeof(UpdateResourceStatement<ContactResource>),
            typeof(UpdateMediaResourceStatement),
            typeof(DeleteResourceStatement),
            typeof(DeleteMediaResourceStatement),
            typeof(ReadResourceCollectionStatement<MeshObjectResource>),
            typeof(ReadResourceCollectionStatement<MemberResource>), 
            typeof(ReadResourceCollectionStatement<MappingResource>), 
            typeof(ReadResourceCollectionStatement<DataFeedResource>), 
            typeof(ReadResourceCollectionStatement<DataEntryResource>), 
            typeof(ReadResourceCollectionStatement<NewsItemResource>),
            typeof(ReadResourceCollectionStatement<ProfileResource>),
            typeof(ReadResourceCollectionStatement<MeshObjectActivityResource>),
            typeof(ReadResourceCollectionStatement<NotificationQueueResource>),
            typeof(ReadResourceCollectionStatement<SubscriptionResource>),
            typeof(ReadResourceCollectionStatement<NotificationResource>),
            typeof(ReadResourceCollectionStatement<ApplicationResource>),
            typeof(ReadResourceCollectionStatement<InstalledApplicationResource>),
            typeof(ReadResourceCollectionStatement<ApplicationInstanceResource>),
            typeof(ReadResourceCollectionStatement<MeshDeviceResource>),
            typeof(ReadResourceCollectionStatement<ContactResource>),
            typeof(SynchronizeResourceCollectionStatement),
            typeof(WebOperationStatement),
            typeof(SequenceStatement),
            typeof(InterleaveStatement),
            typeof(ConditionalStatement),
            typeof(Statement),
            typeof(CompoundStatement),
            typeof(ResourceScript<ConditionalStatement>),
            typeof(ResourceScript<InterleaveStatement>),
            typeof(ResourceScript<SequenceStatement>),
            typeof(ResourceScript<LoopStatement>),
            typeof(StatementBinding),
            typeof(PropertyBinding),
            typeof(ExpressionBinding),
            typeof(StatementParameter),
            typeof(ParameterBinding),
            typeof(AssignStatement),
            typeof(ResourceCollection<MeshObjectResource>),
            typeof(ResourceCollection<MeshDeviceResource>),
            typeof(ResourceCollection<NewsItemResource>),
            typeof(ResourceCollection<MemberResource>),
            typeof(ResourceCollection<MappingResource>),
            typeof(ResourceCollection<DataFeedResource>),
            typeof(ResourceCollection<DataEntryResource>),
            typeof(ResourceCollection<ProfileResource>),
            typeof(ResourceCollection<MeshObjectActivityResource>),
            typeof(ResourceCollection<NotificationQueueResource>),
            typeof(ResourceCollection<SubscriptionResource>),
            typeof(ResourceCollection<NotificationResource>),
            typeof(ResourceCollection<ApplicationResource>),
            typeof(ResourceCollection<InstalledApplicationResource>),
            typeof(ResourceCollection<ApplicationInstanceResource>),
            typeof(ResourceCollection<ContactResource>),
            typeof(LoopStatement),
            typeof(Uri[]),
            typeof(string[]),
            typeof(object[]),
            typeof(MeshObjectResource[]), 
            typeof(MemberResource[]), 
            typeof(MappingResource[]), 
            typeof(DataFeedResource[]), 
            typeof(DataEntryResource[]), 
            typeof(NewsItemResource[]),
            typeof(ProfileResource[]),
            typeof(MeshObjectActivityResource[]),
            typeof(NotificationQueueResource[]),
            typeof(SubscriptionResource[]),
            typeof(NotificationResource[]),
            typeof(ApplicationResource[]),
            typeof(InstalledApplicationResource[]),
            typeof(ApplicationInstanceResource[]),
            typeof(MeshDeviceResource[])
        };

        #region construction
        /// <summary>
        /// Sets the field through DataContractTitle rather than the virtual Title, so no subclass
        /// override runs before the subclass constructor. Data contract deserialization does not
        /// run constructors, so this default applies only to objects created with new.
        /// </summary>
        internal Resource()
        {
            // Data contract says default title is type name.
            this.DataContractTitle = this.GetType().Name;
        }

        /// <summary>
        /// A null title is accepted and leaves the title unset.
        /// </summary>
        internal Resource(string title)
        {
            this.DataContractTitle = title;
        }

        /// <summary>
        /// Loads everything during construction. The virtual Load hooks and OnLoadComplete
        /// therefore run on the subclass before its own constructor body has executed, and they can
        /// rely only on its field initializers.
        /// </summary>
        internal Resource(SyndicationItem source)
        {
            this.LoadFromSyndicationItem(source);
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the identifier of the resource.  
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Id")]
        public string Id
        {
            get { return this.id; }
            internal set { this.id = value; }
        }

        /// <summary>
        /// Gets or sets the title of the resource.
        /// </summary>
        public virtual string Title
        {
            // Overridable. Load and serialization paths go through DataContractTitle instead, so
            // an override affects only direct callers, ToString and ToSyndicationItem, which reads
            // Title.
            get { return this.title; }
            set { this.title = value; }
        }

        /// <summary>
        /// Gets or sets the Title for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Title")]
        internal string DataContractTitle
        {
            // Same field as Title but never overridden, which keeps what is serialized and loaded
            // independent of any subclass Title logic.
            get { return this.title; }
            set { this.title = value; }
        }

        /// <summary>
        /// Gets or sets the plain text description of the resource.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Summary")]
        public string Summary
        {
            get { return this.summary; }
            set { this.summary = value; }
        }

        /// <summary>
        /// Gets or sets the resource's base URL, which is used as a prefix for relative URLs in the resource.
        /// </summary>
        /// <remarks>
        /// RFC4287 says consumers must interpret IRIs relative to this.BaseUri when it is not null.  
        /// RFC3986 says consumers should fall back to the Location header and the IRI of the page when searching for BaseUri.
        /// When this.BaseUri is not specified, RSS consumers should use Channel.BaseUri.
        /// In RSS, if Channel.BaseUri is also not specified, all relative URLs are relative to the current URL of the RSS document itself.
        /// In ATOM, if the ATOM document's includes a Feed with a BaseUri, all child Source.BaseUri = Feed.BaseUri; 
        /// If the Feed.BaseUri changes then all the Source.BaseUri follow it.
        /// If the entry has no BaseUri then RFC4287 says the Location header baseUri and finally the page's IRI are the base URLs used.
        /// </remarks>
        public Uri BaseUri
        {
            get { return this.baseUri; }
            internal set { this.baseUri = value; }
        }

        /// <summary>
        /// Gets and sets a link to a representation of the entry.
        /// </summary>
        /// <remarks>
        /// The link is stored relative to the BaseUri.
        /// </remarks>
        public Uri SelfLink
        {
            get { return GetAbsoluteUri(BaseUri, this.selfLink); }
            // Conversion needs BaseUri to be set already. A relative value with a null BaseUri
            // makes MakeBaseRelativeUrl throw InvalidOperationException, and null clears the link.
            set { this.selfLink = Resource.MakeBaseRelativeUrl(BaseUri, value); }
        }

        /// <summary>
        /// Gets and sets the link to the author profile of this resource.
        /// </summary>
        public Uri AuthorProfileLink
        {
            // Resolved against BaseUri on every read, exactly like SelfLink.
            get { return GetAbsoluteUri(BaseUri, this.authorProfileLink); }
            // Stored base-relative, so the same BaseUri rules as SelfLink apply when assigning.
            internal set { this.authorProfileLink = Resource.MakeBaseRelativeUrl(BaseUri, value); }
        }

        /// <summary>
        /// Gets the known types.
        /// </summary>
        public static Type[] KnownTypes
        {
            // Returns the shared static array itself, so every serializer built from it sees the
            // same list.
            get { return Resource.knownTypes; }
        }

        /// <summary>
        /// Gets or sets the Authors for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Authors")]
        internal List<Person> DataContractAuthors
        {
            get
            {
                // Returns null for a missing or empty list so EmitDefaultValue drops the member;
                // otherwise each SyndicationPerson is wrapped in the serializable Person type.
                if (this.authors == null || this.authors.Count <= 0)
                {
                    return null;
                }

                int count = this.authors.Count;
                List<Person> data = new List<Person>(count);
                for (int i = 0; i < count; i++)
                {
                    data.Add(new Person(this.authors[i]));
                }

                return data;
            }

            set
            {
                // Cleared first so a null value leaves no authors at all rather than the previous
                // ones.
                this.authors = null;
                if (value == null)
                {
                    return;
                }

                int count = value.Count;
                this.authors = new List<SyndicationPerson>(count);
                for (int i = 0; i < count; i++)
                {
                    // Each Person converts back to a SyndicationPerson, and the list is rebuilt
                    // rather than merged with existing authors.
                    this.authors.Add(value[i].ToSyndicationPerson());
                }
            }
        }

        /// <summary>
        /// Gets the source feed authors of this item.
        /// </summary>
        public List<SyndicationPerson> Authors
        {
            get 
            {
                // Created on first read so callers can add to it directly. Reading it on an empty
                // resource turns the field into an empty list, which still serializes as absent.
                if (this.authors == null)
                {
                    this.authors = new List<SyndicationPerson>();
                }

                return this.authors;
            }

            internal set { this.authors = value; }
        }

        /// <summary>
        /// Gets or sets the Contributors for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Contributors")]
        internal List<Person> DataContractContributors
        {
            get
            {
                // Same conversion as DataContractAuthors, applied to contributors.
                if (this.contributors == null || this.contributors.Count <= 0)
                {
                    return null;
                }

                int count = this.contributors.Count;
                List<Person> data = new List<Person>(count);
                for (int i = 0; i < count; i++)
                {
                    data.Add(new Person(this.contributors[i]));
                }

                return data;
            }

            set
            {
                // Cleared first so a null value removes earlier contributors.
                this.contributors = null;
                if (value == null)
                {
                    return;
                }

                int count = value.Count;
                this.contributors = new List<SyndicationPerson>(count);
                for (int i = 0; i < count; i++)
                {
                    this.contributors.Add(value[i].ToSyndicationPerson());
                }
            }
        }

        /// <summary>
        /// Gets the source feed contributors of this item.
        /// </summary>
        public List<SyndicationPerson> Contributors
        {
            get 
            {
                // Created on first read so callers can add to the list directly.
                if (this.contributors == null)
                {
                    this.contributors = new List<SyndicationPerson>();
                }

                return this.contributors;
            }

            internal set { this.contributors = value; }
        }

        /// <summary>
        /// Gets or sets the copyright notice of this resource.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Copyright")]
        public string Copyright
        {
            get { return this.copyright; }
            set { this.copyright = value; }
        }

        /// <summary>
        /// Gets or sets the publishDate for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PublishDate")]
        internal DateTime DataContractPublishDate
        {
            // Serializes the instant in UTC and drops the offset: 10:00 at +02:00 becomes 08:00
            // UTC. The setter treats the incoming DateTime as UTC, so a round trip keeps the
            // instant but not the original offset.
            get { return this.publishDate.UtcDateTime; }
            set { this.publishDate = new DateTimeOffset(value, TimeSpan.Zero); }
        }

        /// <summary>
        /// Gets or sets the publish date for this resource.
        /// </summary>
        public DateTimeOffset PublishDate
        {
            // Carries the offset unchanged, unlike the data contract view, which normalises to
            // UTC.
            get { return this.publishDate; }
            internal set { this.publishDate = value; }
        }

        /// <summary>
        /// Gets or sets the lastUpdatedTime for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "LastUpdatedTime")]
        internal DateTime DataContractLastUpdatedTime
        {
            // Same UTC conversion as DataContractPublishDate; an unset MinValue is again left out
            // of output.
            get { return this.lastUpdatedTime.UtcDateTime; }
            set { this.lastUpdatedTime = new DateTimeOffset(value, TimeSpan.Zero); }
        }

        /// <summary>
        /// Gets or sets the last updated time for this resource.
        /// </summary>
        public DateTimeOffset LastUpdatedTime
        {
            get { return this.lastUpdatedTime; }
            internal set { this.lastUpdatedTime = value; }
        }

        /// <summary>
        /// Gets or sets the Links for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Links")]
        internal List<Link> DataContractLinks
        {
            get
            {
                // Returns null for a missing or empty list; otherwise each SyndicationLink is
                // wrapped in the serializable Link type.
                if (this.links == null || this.links.Count <= 0)
                {
                    return null;
                }
                
                int count = this.links.Count;
                List<Link> data = new List<Link>(count);
                for (int i = 0; i < count; i++)
                {
                    data.Add(new Link(this.links[i]));
                }

                return data;
            }

            set
            {
                // Cleared first so a null value removes existing links.
                this.links = null;
                if (value == null)
                {
                    return;
                }

                int count = value.Count;
                this.links = new List<SyndicationLink>(count);
                for (int i = 0; i < count; i++)
                {
                    // Each serialized Link converts back into a SyndicationLink; the list
                    // replaces, not extends, the current one.
                    this.links.Add(value[i].ToSyndicationLink());
                }
            }
        }

        /// <summary>
        /// Gets references to the online location of things related to this resource.
        /// </summary>
        public List<SyndicationLink> Links
        {
            // Created on first read so callers can add links directly; these are the links
            // SaveSyndicationLinks writes after the self and author profile links.
            get
            {
                if (this.links == null)
                {
                    this.links = new List<SyndicationLink>();
                }

                return this.links;
            }

            internal set { this.links = value; }
        }

        /// <summary>
        /// Gets or sets the Categories for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Categories")]
        internal List<Category> DataContractCategories
        {
            get
            {
                // Returns null for a missing or empty list so the member is omitted.
                if (this.categories == null || this.categories.Count <= 0)
                {
                    return null;
                }

                int count = this.categories.Count;
                List<Category> data = new List<Category>(count);
                for (int i = 0; i < count; i++)
                {
                    data.Add(new Category(this.categories[i]));
                }

                return data;
            }

            set
            {
                // A null value returns early and leaves the current list in place; a non-null
                // value replaces it entirely.
                if (value == null)
                {
                    return;
                }

                int count = value.Count;
                this.categories = new List<SyndicationCategory>(count);
                for (int i = 0; i < count; i++)
                {
                    this.categories.Add(value[i].ToSyndicationCategory());
                }
            }
        }

        /// <summary>
        /// Gets and sets the categories of the resource.
        /// </summary>
        public List<SyndicationCategory> Categories
        {
            get
            {
                // Created on first read so callers can add categories directly.
                if (this.categories == null)
                {
                    this.categories = new List<SyndicationCategory>();
                }
                return this.categories;
            }

            internal set { this.categories = value; }
        }

        /// <summary>
        /// Gets or sets the Expansions for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Expansions")]
        internal Dictionary<Uri, ExpansionInfo> Expansions
        {
            // The dictionary is exposed whole to the data contract serializers, so plain XML and
            // JSON output carry the expansion buffers keyed by base-relative URL alongside the
            // links.
            get { return this.expansions; }
            set { this.expansions = value; }
        }

        /// <summary>
        /// Gets or sets whether or not a resource has been deleted.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "IsDeleted")]
        public bool IsDeleted
        {
            get
            {
                // Reads false without creating content when none exists.
                if (this.IsContentNull)
                {
                    return false;
                }
                else
                {
                    return this.ResourceContent.IsDeleted;
                }
            }

            internal set
            {
                // Setting false on a resource with no content is skipped, so content is not
                // created just to hold the default; setting true creates content through
                // ResourceContent.
                if (this.IsContentNull && value == false)
                {
                    return;
                }

                this.ResourceContent.IsDeleted = value;
            }
        }

        /// <summary>
        /// Gets or sets the enablement triggers for the data contract framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Triggers")]
        internal ResourceTriggers DataContractTriggers
        {
            get
            {
                // Returns null without creating content, so serializing an untouched resource
                // emits no Triggers member.
                if (this.IsContentNull || this.ResourceContent.Triggers == null)
                {
                    return null;
                }
                else
                {
                    return this.ResourceContent.Triggers;
                }
            }

            // Any assignment, null included, goes through ResourceContent and so creates content
            // if it was missing.
            set { this.ResourceContent.Triggers = value; }
        }

        /// <summary>
        /// Gets the enablement triggers of this resource.
        /// </summary>
        public ResourceTriggers Triggers
        {
            get
            {
                // Creates both the content and an empty ResourceTriggers when either is missing,
                // so callers always get an object to fill; as a side effect, reading Triggers
                // makes content non-null.
                if (this.IsContentNull || this.ResourceContent.Triggers == null)
                {
                    this.ResourceContent.Triggers = new ResourceTriggers();
                }

                return this.ResourceContent.Triggers;
            }
        }

        /// <summary>
        /// Gets whether or not the content is null.
        /// </summary>
        internal bool IsContentNull
        {
            // Checks the field directly; code that must not create content uses this instead of
            // the ResourceContent property.
            get { return this.content == null; }
        }

        /// <summary>
        /// Gets the ResourceContent, creating it when needed.
        /// </summary>
        internal ResourceContent ResourceContent
        {
            get
            {
                // CreateContent is virtual, so the subclass decides the concrete content type; the
                // object is cached in the field and returned on every later read.
                if (this.IsContentNull)
                {
                    this.content = this.CreateContent();
                }

                return this.content;
            }
        }

        /// <summary>
        /// Gets the media type of the serialized content in this resource.
        /// </summary>
        /// <remarks>
        /// Controls the data contract needed to deserialize the content element.
        /// </remarks>
        internal virtual string ContentMediaType
        {
            // Used both to label saved content and, as a prefix, to accept content on load in
            // ReadFromXmlSyndicationContent, so an override changes both directions at once.
            get { return "application/xml"; }
        }

        /// <summary>
        /// Gets a value indicating whether this class supports user data or not.
        /// </summary>
        internal virtual bool AllowUserData
        {
            // False makes every user data setter and helper throw InvalidOperationException;
            // subclasses that carry user data override it.
            get { return false; }
        }

        /// <summary>
        /// Gets or sets whether the resource emits json fragments of xml fragments or not.
        /// </summary>
        internal virtual bool EmitJson
        {
            // Virtual so a subclass can fix the mode; the Save methods assign it before each save.
            get { return this.emitJson; }
            set { this.emitJson = value; }
        }

        /// <summary>
        /// Gets or sets the user data for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UserData")]
        internal string UserData
        {
            get
            {
                // only publish this staged property when EmitJson == true
                if (!this.EmitJson || this.IsContentNull || string.IsNullOrEmpty(this.content.UserDataBuffer))
                {
                    return null;
                }
                else
                {
                    // Buffers stored as JXml are converted to JSON text for output; buffers
                    // already marked Json are returned unchanged.
                    if (this.content.UserDataInfoset == Infoset.JXml)
                    {
                        return JXmlConvertor.ToJson(this.content.UserDataBuffer);
                    }
                    else
                    {
                        return this.content.UserDataBuffer;
                    }
                }
            }

            set
            {
                // Null or empty input is ignored before the AllowUserData check, so a class that
                // disallows user data can still be deserialized from input without it.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (!this.AllowUserData)
                {
                    throw new InvalidOperationException("This class does not support user data.");
                }

                // Marks the buffer as Json because this member only ever carries JSON text.
                this.ResourceContent.UserDataBuffer = value;
                this.ResourceContent.UserDataInfoset = Infoset.Json;
            }
        }

        /// <summary>
        /// Gets or sets the user data buffer for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UserDataBuffer")]
        internal string UserDataBuffer
        {
            get
            {
                // when EmitJson == true we only publish the UserData fragment, not both that and the UserDataBuffer
                if (this.EmitJson || this.IsContentNull || string.IsNullOrEmpty(this.content.UserDataBuffer))
                {
                    return null;
                }
                else
                {
                    // Returned in whatever infoset it is stored; UserDataInfoset is serialized
                    // beside it so a reader knows how to parse it.
                    return this.content.UserDataBuffer;
                }
            }

            set
            {
                // Null or empty input is ignored before the AllowUserData check, as in the
                // UserData setter.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (!this.AllowUserData)
                {
                    throw new InvalidOperationException("This class does not support user data.");
                }

                // Only the buffer changes; the infoset comes from UserDataInfoset or keeps its
                // previous value.
                this.ResourceContent.UserDataBuffer = value;
            }
        }

        /// <summary>
        /// Gets or sets the user data infoset for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "UserDataInfoset")]
        internal Infoset UserDataInfoset
        {
            get
            {
                // Reports JXml when there is no content, without creating any.
                if (this.IsContentNull)
                {
                    return Infoset.JXml;
                }
                else
                {
                    // JSON output carries the user data as JSON text in UserData, so it reports Json.
                    return this.EmitJson && !string.IsNullOrEmpty(this.content.UserDataBuffer) ? Infoset.Json : this.content.UserDataInfoset;
                }
            }

            set
            {
                // Assigning JXml to a resource with no content is skipped because that is already
                // what the getter reports, so the default never forces content into existence.
                if (this.IsContentNull && value == Infoset.JXml)
                {
                    return;
                }

                this.ResourceContent.UserDataInfoset = value;
            }
        }

        /// <summary>
        /// Gets the element extensions in xml form.
        /// </summary>
        public List<ResourceMarkupExtension> ElementExtensions
        {
            get
            {
                // Created on first read so callers can add extensions directly.
                if (this.elementExtensions == null)
                {
                    this.elementExtensions = new List<ResourceMarkupExtension>();
                }

                return this.elementExtensions;
            }
        }

        /// <summary>
        /// Gets the attribute extensions.
        /// </summary>
        public Dictionary<XmlQualifiedName, string> AttributeExtensions
        {
            get
            {
                // Created on first read so callers can add attributes directly.
                if (this.attributeExtensions == null)
                {
                    this.attributeExtensions = new Dictionary<XmlQualifiedName, string>();
                }

                return this.attributeExtensions;
            }
        }

        /// <summary>
        /// Gets or sets the element extensions for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ElementExtensions")]
        internal List<ResourceMarkupExtension> DataContractElementExtensions
        {
            get
            {
                // Hands over the live list rather than a copy; null for an empty list keeps the
                // member out of the output.
                if (this.elementExtensions == null || this.elementExtensions.Count <= 0)
                {
                    return null;
                }
                else
                {
                    return this.elementExtensions;
                }
            }

            // Takes the deserialized list as is, null included.
            set { this.elementExtensions = value; }
        }

        /// <summary>
        /// Gets or sets the attribute extensions for the data contract serialization framework.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "AttributeExtensions")]
        internal IEnumerable<ResourceAttributeExtension> DataContractAttributeExtensions
        {
            get
            {
                if (this.attributeExtensions == null || this.attributeExtensions.Count <= 0)
                {
                    return null;
                }
                else
                {
                    // Flattens each dictionary entry into a ResourceAttributeExtension pair,
                    // because this member is serialized as a list of pairs rather than as the
                    // dictionary.
                    List<ResourceAttributeExtension> data = new List<ResourceAttributeExtension>(this.attributeExtensions.Count);
                    foreach (var entry in this.attributeExtensions)
                    {
                        data.Add(new ResourceAttributeExtension(entry.Key, entry.Value));
                    }

                    return data;
                }
            }

            set
            {
                if (value == null)
                {
                    return;
                }

                // Replaces the dictionary. A repeated qualified name in the input makes
                // Dictionary.Add throw ArgumentException.
                this.attributeExtensions = new Dictionary<XmlQualifiedName, string>();
                foreach (ResourceAttributeExtension extension in value)
                {
                    this.attributeExtensions.Add(extension.QualifiedName, extension.Content);
                }
            }
        }
        #endregion

        #region framework
        /// <summary>
        /// Saves all the base syndication links.
        /// </summary>
        /// <param name="links">The links to load into.</param>
        protected virtual void SaveSyndicationLinks(System.Collections.ObjectModel.Collection<SyndicationLink> links)
        {
            // note that all the marked-up syndication links are scrubbed from .Links during LoadSyndicationLinks already
            if (this.selfLink != null)
            {
                // The same stored URL is published under both the self and edit relations.
                // LoadSyndicationLink consumes the edit link without storing it, so the pair is
                // rebuilt from selfLink on every save.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.selfLink, "self", "self", "application/atom+xml;type=entry", 0));
                SyndicationHelper.SetLink(links, new SyndicationLink(this.selfLink, "edit", "edit", "application/atom+xml;type=entry", 0));
            }

            if (this.authorProfileLink != null)
            {
                // Written through SetLink as well, with a feed media type and its own relation,
                // which LoadSyndicationLink recognises on load.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.authorProfileLink, "LiveFX/AuthorProfile", "LiveFX/AuthorProfile", "application/atom+xml;type=feed", 0));
            }

            if (this.links != null)
            {
                foreach (SyndicationLink item in this.links)
                {
                    Uri absoluteLinkUri = item.BaseUri == null ? item.Uri : new Uri(item.BaseUri, item.Uri);
                    // Only URL, relation, title, media type and length are copied into the new
                    // link; SaveExpansions adds any expansion to it afterwards.
                    links.Add(new SyndicationLink(MakeBaseRelativeUrl(this.BaseUri, absoluteLinkUri), item.RelationshipType, item.Title, item.MediaType, item.Length));
                }
            }
        }

        /// <summary>
        /// Saves all the base syndication categories.
        /// </summary>
        /// <param name="categories">The categories to save in.</param>
        protected virtual void SaveSyndicationCategories(System.Collections.ObjectModel.Collection<SyndicationCategory> categories)
        {
        }

        /// <summary>
        /// Creates the resource's content.
        /// </summary>
        /// <returns>The content for this resource.</returns>
        internal virtual ResourceContent CreateContent()
        {
            // Base content type; subclasses override it to return their own ResourceContent
            // subclass, which the ResourceContent property then caches.
            return new ResourceContent();
        }

        /// <summary>
        /// Saves all the extensions - xml and attribute.
        /// </summary>
        /// <param name="mediaTypeForExtensions">The media type this item is being saved to.</param>
        /// <param name="elementExtensions">The element extensions items to write to.</param>
        /// <param name="attributeExtensions">The attribute extensions to write to.</param>
        protected virtual void SaveExtensions(string mediaTypeForExtensions, System.Collections.ObjectModel.Collection<SyndicationElementExtension> elementExtensions, Dictionary<XmlQualifiedName, string> attributeExtensions)
        {
        }

        /// <summary>
        /// Saves this Resource as a plain syndication item as application/atom+xml. 
        /// </summary>
        /// <returns>The syndication item that was created.</returns>
        public SyndicationItem ToSyndicationItem()
        {
            // Uses the Atom media type, which only the SaveExtensions hook receives; EmitJson is
            // left as it currently is.
            return this.ToSyndicationItem("application/atom+xml");
        }

        /// <summary>
        /// Saves this Resource as a syndication item of the specified media type.
        /// If the media type is not Atom or Rss, the buffers should be used to store things, like json or xml-fragments.
        /// </summary>
        /// <param name="mediaTypeForExtensions">The atom+xml or rss+xml media type to use when saving extension elements</param>
        /// <returns>The SyndicationItem to use to save this item's properties.</returns>
        internal SyndicationItem ToSyndicationItem(string mediaTypeForExtensions)
        {
            SyndicationItem item = new SyndicationItem();

            item.Id = this.Id;  // makes syndication id

            if (this.Title != null)
            {
                item.Title = new TextSyndicationContent(this.Title);
            }
            else
            {
                item.Title = null;
            }

            if (this.Summary != null)
            {
                item.Summary = new TextSyndicationContent(this.Summary);
            }
            else
            {
                item.Summary = null;
            }

            // The raw base is copied, so the base-relative links written below resolve against it
            // in the item the same way they do here.
            item.BaseUri = this.baseUri;

            // we don't have a way to define multiple authors or contributors except by using multiple copies of the property
            if (this.authors != null)
            {
                // Cloned so the returned item can be changed without altering this resource's
                // people.
                foreach (SyndicationPerson author in this.authors)
                {
                    item.Authors.Add(author.Clone());
                }
            }

            if (this.contributors != null)
            {
                foreach (SyndicationPerson contributor in this.contributors)
                {
                    item.Contributors.Add(contributor.Clone());
                }
            }

            if (this.Copyright != null)
            {
                item.Copyright = new TextSyndicationContent(this.Copyright);
            }
            else
            {
                item.Copyright = null;
            }

            // Unset dates pass through as MinValue.
            item.PublishDate = this.PublishDate;
            item.LastUpdatedTime = this.LastUpdatedTime;

            // Categories the subclass derives from its properties go in first, followed by the
            // stored ones, which are those LoadSyndicationCategory left unconsumed.
            this.SaveSyndicationCategories(item.Categories);
            if (this.categories != null)
            {
                foreach (SyndicationCategory cat in this.categories)
                {
                    item.Categories.Add(cat.Clone());
                }
            }

            // The links must be complete before SaveExpansions runs, because it only attaches
            // expansions to links already in the collection.
            this.SaveSyndicationLinks(item.Links);
            this.SaveExpansions(item.Links);

            // Content comes first, then subclass extensions through the hook, then the extensions
            // kept from a previous load or added by callers.
            this.SaveSyndicationContent(item);
            this.SaveExtensions(mediaTypeForExtensions, item.ElementExtensions, item.AttributeExtensions);

            if (this.elementExtensions != null)
            {
                foreach (ResourceMarkupExtension ext in this.elementExtensions)
                {
                    // Each kept markup extension is converted back into the
                    // SyndicationElementExtension form the formatters write.
                    item.ElementExtensions.Add(ext.ToSyndicationElementExtension());
                }
            }

            if (this.attributeExtensions != null)
            {
                foreach (var kvp in this.attributeExtensions)
                {
                    // Uses Add, so a name the SaveExtensions hook already wrote makes this throw
                    // ArgumentException.
                    item.AttributeExtensions.Add(kvp.Key, kvp.Value);
                }
            }

            return item;
        }

        /// <summary>
        /// Saves all the syndication content.
        /// </summary>
        /// <param name="item">The item to save it in.</param>        
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "QS - This method internal or private.")]
        protected virtual void SaveSyndicationContent(SyndicationItem item)
        {
            // A null content field yields null content, so an item built from an untouched
            // resource has no content element and loads back with content still null.
            item.Content = Resource.CreateXmlSyndicationContent(this.ContentMediaType, this.content);
        }

        /// <summary>
        /// Loads all the syndication links.
        /// </summary>
        /// <param name="link">The link to load.</param>
        /// <returns>Whether or not it loaded one of the links into it's properties or not.</returns>
        protected virtual bool LoadSyndicationLink(SyndicationLink link)
        {
            // Relations compare case-insensitively. Returning true tells LoadFromSyndicationItem
            // the link was consumed and must not be copied into Links; any other relation, or
            // none, returns false.
            if (!string.IsNullOrEmpty(link.RelationshipType))
            {
                if (link.RelationshipType.Equals("self", StringComparison.OrdinalIgnoreCase))
                {
                    // SelfLink stores the URL relative to BaseUri, which LoadFromSyndicationItem
                    // has already assigned at this point.
                    this.SelfLink = GetAbsoluteUri(link);

                    return true;
                }
                else if (link.RelationshipType.Equals("edit", StringComparison.OrdinalIgnoreCase))
                {
                    // Consumed and discarded because SaveSyndicationLinks recreates the edit link
                    // from selfLink.
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/AuthorProfile", StringComparison.OrdinalIgnoreCase))
                {
                    // Resolved to absolute first, then stored base-relative by the
                    // AuthorProfileLink setter.
                    this.AuthorProfileLink = GetAbsoluteUri(link);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the syndication categories into the resource.
        /// </summary>
        /// <param name="category">The category to load, if it is one of the marked up categories.</param>
        /// <returns>Whether or not it was a marked up category.</returns>
        protected virtual bool LoadSyndicationCategory(SyndicationCategory category)
        {
            // The base keeps every category; overrides return true for the ones they absorb into
            // properties.
            return false;
        }

        /// <summary>
        /// Loads all the syndication content.
        /// </summary>
        /// <param name="item">The syndication item to load from.</param>
        /// <returns>The content that was loaded.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "QS - This method internal or private.")]
        internal virtual ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            // Yields null when the item's content is not XML content or its type does not start
            // with ContentMediaType.
            return ReadFromXmlSyndicationContent<ResourceContent>(item.Content);
        }

        /// <summary>
        /// Loads an xml element extension.
        /// </summary>
        /// <param name="elementExtension">The element extension that was read</param>
        /// <returns>Whether or not it decoded a known element.</returns>
        protected virtual bool LoadElementExtension(SyndicationElementExtension elementExtension)
        {
            // The base keeps every element extension; overrides return true for the ones they
            // decode into properties.
            return false;
        }

        /// <summary>
        /// Loads an attribute extension.
        /// </summary>
        /// <param name="attributeExtension">The element extension that was read</param>
        /// <returns>Whether or not we recognized the extension.</returns>
        protected virtual bool LoadAttributeExtension(KeyValuePair<XmlQualifiedName, string> attributeExtension)
        {
            // The base keeps every attribute; overrides return true for the ones they recognise.
            return false;
        }

        /// <summary>
        /// Does stuff after loading completed but before LoadFromSyndicationItem returns.
        /// </summary>
        /// <remarks>
        /// Overrides should always call the base implementation.
        /// </remarks>
        protected virtual void OnLoadComplete()
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// Loads the properties of this resource from a syndication item.
        /// </summary>
        /// <param name="item">The syndication item to load from.</param>
        public void LoadFromSyndicationItem(SyndicationItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Every scalar is overwritten, with null where the item has none, and every list is
            // reset, so reusing an instance leaves nothing from a previous load.
            this.Id = item.Id;

            if (item.Title != null)
            {
                // Assigned through DataContractTitle so a Title override is bypassed during
                // loading.
                this.DataContractTitle = item.Title.Text;
            }
            else
            {
                this.DataContractTitle = null;
            }

            if (item.Summary != null)
            {
                this.Summary = item.Summary.Text;
            }
            else
            {
                // An RSS description with no other content may be read as text content instead.
                TextSyndicationContent text = item.Content as TextSyndicationContent;
                this.Summary = text == null ? null : text.Text;
            }

            // Must be set before the links are read, because SelfLink, AuthorProfileLink and the
            // stored links are all resolved or made relative against it.
            this.BaseUri = item.BaseUri;

            this.authors = null;
            // The list stays null when the item has no authors, matching a freshly built resource.
            if (item.Authors != null && item.Authors.Count > 0)
            {
                this.authors = new List<SyndicationPerson>();
                foreach (SyndicationPerson author in item.Authors)
                {
                    this.authors.Add(author.Clone());
                }
            }

            this.contributors = null;
            if (item.Contributors != null && item.Contributors.Count > 0)
            {
                this.contributors = new List<SyndicationPerson>();
                foreach (SyndicationPerson contributor in item.Contributors)
                {
                    this.contributors.Add(contributor.Clone());
                }
            }

            if (item.Copyright != null)
            {
                this.Copyright = item.Copyright.Text;
            }
            else
            {
                this.Copyright = null;
            }

            // Taken as given, offsets included; only the data contract view normalises to UTC.
            this.PublishDate = item.PublishDate;
            this.LastUpdatedTime = item.LastUpdatedTime;

            // marked up categories are consumed by the resource, the rest are kept
            this.categories = null;
            if (item.Categories != null && item.Categories.Count > 0)
            {
                // Created whenever the item has any categories, so it can end up empty if the hook
                // consumed all of them.
                this.categories = new List<SyndicationCategory>();
                foreach (SyndicationCategory cat in item.Categories)
                {
                    if (!this.LoadSyndicationCategory(cat))
                    {
                        this.categories.Add(cat.Clone());
                    }
                }
            }

            // marked up links are consumed by the resource, the rest are kept as absolute links
            this.links = null;
            if (item.Links != null)
            {
                foreach (SyndicationLink link in item.Links)
                {
                    if (!this.LoadSyndicationLink(link))
                    {
                        if (this.links == null)
                        {
                            this.links = new List<SyndicationLink>();
                        }

                        // Kept links are rebuilt with absolute URLs, resolved from the link's own
                        // base or else BaseUri; only URL, relation, title, media type and length
                        // carry over.
                        this.links.Add(new SyndicationLink(this.GetAbsoluteUri(link), link.RelationshipType, link.Title, link.MediaType, link.Length));
                    }
                }

                // Reads expansions from every link, including the consumed self and author profile
                // links, because LoadExpansions walks the item's full collection.
                this.LoadExpansions(item.Links);
            }

            this.content = null;
            if (item.Content != null)
            {
                // The virtual loader decides the content type; a null result leaves content null,
                // and the ResourceContent property creates it later if needed.
                this.content = this.LoadSyndicationContent(item);
            }

            this.elementExtensions = null;
            if (item.ElementExtensions != null)
            {
                foreach (SyndicationElementExtension ext in item.ElementExtensions)
                {
                    if (!this.LoadElementExtension(ext))
                    {
                        // Unrecognised element extensions are wrapped in ResourceMarkupExtension
                        // so they survive into the next ToSyndicationItem.
                        ResourceMarkupExtension markup = new ResourceMarkupExtension(ext);
                        if (this.elementExtensions == null)
                        {
                            this.elementExtensions = new List<ResourceMarkupExtension>();
                        }

                        this.elementExtensions.Add(markup);
                    }
                }
            }

            this.attributeExtensions = null;
            if (item.AttributeExtensions != null)
            {
                foreach (KeyValuePair<XmlQualifiedName, string> kvp in item.AttributeExtensions)
                {
                    // Unrecognised attributes are copied into a fresh dictionary, created only
                    // when the first one is kept.
                    if (!this.LoadAttributeExtension(kvp))
                    {
                        if (this.attributeExtensions == null)
                        {
                            this.attributeExtensions = new Dictionary<XmlQualifiedName, string>();
                        }

                        this.attributeExtensions.Add(kvp.Key, kvp.Value);
                    }
                }
            }

            // Runs last, after every field and the content are set, so overrides see the complete
            // loaded state.
            this.OnLoadComplete();
        }

        /// <summary>
        /// Loads a resource by reference from the inlined expansion of this resource.
        /// </summary>
        /// <param name="url">The url to the resource.</param>
        /// <param name="eTag">The eTag given for this resource.</param>
        /// <typeparam name="TEntry">The resource type of the expanded resource.</typeparam>
        /// <returns>The expanded resource, or null, if this resource has no expansion associated with the specified URL.</returns>
        public TEntry LoadResourceFromExpansion<TEntry>(Uri url, out string eTag) where TEntry : Resource, new()
        {
            // Cleared first so it is null whenever no expansion matches.
            eTag = null;

            url = MakeBaseRelativeUrl(this.baseUri, url);
            ExpansionInfo expansionInfo;
            if (this.expansions == null || !this.expansions.TryGetValue(url, out expansionInfo))
            {
                return null;
            }

            eTag = expansionInfo.ETag;
            // The stored ETag is returned alongside the parsed resource, even if parsing yields
            // null.
            return LoadFromExpansion<TEntry>(expansionInfo);
        }

        /// <summary>
        /// Loads a collection of resources from some expansion.
        /// </summary>
        /// <param name="url">The url to the collection resource.</param>
        /// <param name="eTag">The eTag given for this resource.</param>
        /// <typeparam name="TEntry">Type of the expanded resource collection reference.</typeparam>
        /// <returns>The expanded collection.</returns>
        public ResourceCollection<TEntry> LoadResourceCollectionFromExpansion<TEntry>(Uri url, out string eTag) where TEntry : Resource, new()
        {
            eTag = null;

            // Same key normalisation as LoadResourceFromExpansion.
            url = MakeBaseRelativeUrl(this.baseUri, url);
            ExpansionInfo expansionInfo;
            if (this.expansions == null || !this.expansions.TryGetValue(url, out expansionInfo))
            {
                return null;
            }

            eTag = expansionInfo.ETag;
            // Parsing is handed to ResourceCollection.LoadFromExpansion; only the lookup and the
            // eTag handling happen here.
            return ResourceCollection.LoadFromExpansion<TEntry>(expansionInfo);
        }

        /// <summary>
        /// Loads an inline expansion.  Can load any resource, given certain basic information as to type.
        /// </summary>
        /// <typeparam name="TEntry">The expected/known type of the resource being loaded.</typeparam>
        /// <param name="expansion">Expansion data consisting of contentbuffer, type, and etagid.</param>
        /// <returns>A Resource or null, if the resource could not be created or loaded.</returns>
        internal static TEntry LoadFromExpansion<TEntry>(ExpansionInfo expansion) where TEntry : Resource, new()
        {
            // Falls back to the shared KnownTypes list for the serializers.
            return LoadFromExpansion<TEntry>(expansion, Resource.KnownTypes);
        }

        /// <summary>
        /// Loads an inline expansion.  Can load any resource, given certain basic information as to type.
        /// </summary>
        /// <typeparam name="TEntry">The expected/known type of the resource being loaded.</typeparam>
        /// <param name="expansion">Expansion data consisting of contentbuffer, type, and etagid.</param>
        /// <param name="knownTypes">Types that are needed by the serializer for the content.</param>
        /// <returns>A Resource or null, if the resource could not be created or loaded.</returns>
        internal static TEntry LoadFromExpansion<TEntry>(ExpansionInfo expansion, IEnumerable<Type> knownTypes) where TEntry : Resource, new()
        {
            TEntry res;
            res = null;
            // The stored media type chooses the parser; a null or empty one returns null without
            // reading the buffer.
            string type = expansion.MediaType;

            if (string.IsNullOrEmpty(type))
            {
                return res;
            }

            // be forgiving of media types in general; trailing chars would fail an equality check
            if (type.StartsWith("application/json", StringComparison.InvariantCultureIgnoreCase))
            {
                // The buffer string is encoded as UTF-8 bytes because the JSON serializer reads
                // from a stream.
                using (MemoryStream stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(expansion.ExpansionBuffer)))
                {
                    res = Resource.LoadFromJson<TEntry>(stream, knownTypes);
                }
            }
            else
            {
                using (System.IO.StringReader sr = new System.IO.StringReader(expansion.ExpansionBuffer))
                {
                    XmlReaderSettings inputReaderSettings = new XmlReaderSettings();
                    // CloseInput makes disposing the reader also close the StringReader, which the
                    // outer using would close anyway.
                    inputReaderSettings.CloseInput = true;
                    // no need to validate
                    inputReaderSettings.IgnoreComments = true;
                    inputReaderSettings.IgnoreProcessingInstructions = true;
                    inputReaderSettings.IgnoreWhitespace = false;    // we need to keep whitespace for xml fragments and atom text contents
                    using (XmlReader reader = XmlReader.Create(sr, inputReaderSettings))
                    {
                        // Atom and RSS match by prefix, so parameters after the type still match.
                        // Plain XML must equal application/xml or text/xml exactly, so
                        // application/xml;charset=utf-8 falls through and the method returns null.
                        if (type.StartsWith("application/atom+xml", StringComparison.InvariantCultureIgnoreCase))
                        {
                            res = Resource.LoadFromAtom10<TEntry>(reader);
                        }
                        else if (type.StartsWith("application/rss+xml", StringComparison.InvariantCultureIgnoreCase))
                        {
                            res = Resource.LoadFromRss20<TEntry>(reader);
                        }
                        else if (type.Equals("application/xml", StringComparison.InvariantCultureIgnoreCase) || type.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase))
                        {
                            res = Resource.LoadFromPlainOldXml<TEntry>(reader, knownTypes);
                        }
                    }
                }
            }

            // Null when no branch matched the media type.
            return res;
        }

        /// <summary>
        /// Loads all the expansion links.
        /// </summary>
        internal void LoadExpansions(System.Collections.ObjectModel.Collection<SyndicationLink> links)
        {
            // Clears rather than drops the dictionary, so expansions from a previous load never
            // mix with the new ones.
            if (this.expansions != null)
            {
                this.expansions.Clear();
            }

            foreach (SyndicationLink link in links)
            {
                // Each link contributes at most one expansion.
                this.LoadExpansion(link);
            }
        }

        /// <summary>
        /// Loads an expansion from a link if it has an expansion element extension.
        /// </summary>
        /// <param name="link">The link to load the expansion from.</param>
        internal void LoadExpansion(SyndicationLink link)
        {
            // Links without element extensions carry no expansion.
            if (link.ElementExtensions == null)
            {
                return;
            }

            foreach (SyndicationElementExtension see in link.ElementExtensions)
            {
                // Only the first extension recognised as an expansion is used; any later ones on
                // the same link are ignored.
                ExpansionInfo ei = Resource.ReadExpansionElementExtension(see);
                if (ei != null)
                {
                    this.LoadExpansion(link, ei);
                    return;
                }
            }
        }

        /// <summary>
        /// Loads the expansion buffer from the expansion info.
        /// </summary>
        internal void LoadExpansion(SyndicationLink link, ExpansionInfo expansionInfo)
        {
            if (this.expansions == null)
            {
                this.expansions = new Dictionary<Uri, ExpansionInfo>();
            }

            // The key is the link's absolute URL made relative to BaseUri, the same form
            // SaveExpansions and the lookup methods compute. Dictionary.Add throws
            // ArgumentException if two links resolve to the same key.
            this.expansions.Add(Resource.MakeBaseRelativeUrl(this.BaseUri, this.GetAbsoluteUri(link)), expansionInfo);
        }

        /// <summary>
        /// Saves all the expansion links.
        /// </summary>
        private void SaveExpansions(System.Collections.ObjectModel.Collection<SyndicationLink> links)
        {
            // Nothing to attach when there are no links or no expansions.
            if (links == null || links.Count <= 0)
            {
                return;
            }

            if (this.expansions == null || this.expansions.Count <= 0)
            {
                return;
            }

            int count = links.Count;

            for (int i = 0; i < count; i++)
            {
                SyndicationLink link = links[i];
                Uri url = link.Uri;

                // Links without a URL cannot match a key and are skipped.
                if (url == null)
                {
                    continue;
                }

                // Relative URLs, such as those SaveSyndicationLinks writes, are already in key
                // form; absolute ones are converted first.
                if (url.IsAbsoluteUri)
                {
                    url = Resource.MakeBaseRelativeUrl(this.BaseUri, url);
                }

                ExpansionInfo ei = null;
                // On a match the expansion is attached as an element extension, and the link's
                // media type is replaced with the expansion's media type.
                if (this.expansions.TryGetValue(url, out ei))
                {
                    SyndicationElementExtension expandedResource = CreateExpansionElementExtension(ei);
                    link.ElementExtensions.Add(expandedResource);
                    link.MediaType = ei.MediaType;
                }
            }
        }

        /// <summary>
        /// Writes out an expansion from the expansion info element.
        /// </summary>
        /// <param name="expansionInfo">The expansion info.</param>
        /// <returns>The syndication element extension for the expansion buffer.</returns>
        internal static SyndicationElementExtension CreateExpansionElementExtension(ExpansionInfo expansionInfo)
        {
            // Need to write buffer element content
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter w = System.Xml.XmlWriter.Create(ms))
                {
                    // Writes one expansion element whose ETag and MediaType attributes appear only
                    // when non-empty, so ReadExpansionElementExtension gets null for the missing
                    // ones.
                    w.WriteStartElement(MeshConstants.Properties.Expansion.Name, MeshConstants.Properties.Expansion.Namespace);

                    if (!string.IsNullOrEmpty(expansionInfo.ETag))
                    {
                        w.WriteAttributeString("ETag", expansionInfo.ETag);
                    }

                    if (!string.IsNullOrEmpty(expansionInfo.MediaType))
                    {
                        w.WriteAttributeString("MediaType", expansionInfo.MediaType);
                    }

                    // WriteRaw inserts the buffer text unescaped as the element's inner content;
                    // ReadExpansionElementExtension recovers the same text with ReadInnerXml.
                    w.WriteRaw(expansionInfo.ExpansionBuffer);
                    w.WriteEndElement();
                }

                // The writer is disposed first so its output is flushed into the stream. The
                // stream stays open because the default writer settings do not close output, and
                // it is rewound before the element is read back.
                ms.Seek(0, SeekOrigin.Begin);
                using (XmlReader r = System.Xml.XmlReader.Create(ms))
                {
                    // The element just written becomes the extension that SaveExpansions adds to
                    // the link.
                    return new SyndicationElementExtension(r);
                }
            }
        }

        /// <summary>
        /// Gets the expansion info for an expansion element extension.
        /// </summary>
        /// <param name="see">The element extension to reader.</param>
        /// <returns>Null, if the element is not an expansion element; otherwise, the expansion information stored in it.</returns>
        internal static ExpansionInfo ReadExpansionElementExtension(SyndicationElementExtension see)
        {
            // Both name and namespace must match ordinally; anything else is not an expansion and
            // returns null.
            if (!MeshConstants.Properties.Expansion.Name.Equals(see.OuterName, StringComparison.Ordinal) || !MeshConstants.Properties.Expansion.Namespace.Equals(see.OuterNamespace, StringComparison.Ordinal))
            {
                return null;
            }

            using (XmlReader r = see.GetReader())
            {
                // Positions on the element so its attributes can be read; GetAttribute returns
                // null for an absent one.
                r.MoveToElement();
                string etag = r.GetAttribute("ETag");
                string mediaType = r.GetAttribute("MediaType");
                // Captures the inner markup as text, the same form CreateExpansionElementExtension
                // wrote with WriteRaw.
                string expansionBuffer = r.ReadInnerXml();
                return new ExpansionInfo(expansionBuffer, mediaType, etag);
            }
        }

        /// <summary>
        /// Save the resource as an Atom 1.0 formatted xml file.
        /// </summary>
        /// <param name="filePath">The file path to save to.</param>
        /// <remarks>
        /// Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null). 
        /// The only implemented sample for the LiveFx service is Plain Old Xml; 
        /// therefore, serialize/deserialize will not use the Atom 1.0 format properly.
        /// </remarks>
        public void SaveAsAtom10(string filePath)
        {
            // A null or empty path throws; FileMode.Create replaces an existing file.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            using (FileStream outputStream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsAtom10(outputStream);
            }
        }

        /// <summary>
        /// Save the Resource as an Atom 1.0 formatted xml file.
        /// </summary>
        /// <param name="stream">The file stream to save to.</param>
        /// <remarks>
        /// Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null). 
        /// The only implemented sample for the LiveFx service is Plain Old Xml; 
        /// therefore, serialize/deserialize will not use the Atom 1.0 format properly.
        /// </remarks>
        public void SaveAsAtom10(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Writes UTF-8. Disposing the writer leaves the caller's stream open, since the
            // settings do not set CloseOutput.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            using (XmlWriter outputWriter = XmlWriter.Create(stream, settings))
            {
                this.SaveAsAtom10(outputWriter);
                outputWriter.Flush();
            }
        }

        /// <summary>
        /// Save the resource as an Atom 1.0 formatted xml file.
        /// </summary>
        /// <param name="writer">The XmlWriter to save to.</param>
        /// <remarks>
        /// Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null). 
        /// The only implemented sample for the LiveFx service is Plain Old Xml; 
        /// therefore, serialize/deserialize will not use the Atom 1.0 format properly.
        /// </remarks>
        public void SaveAsAtom10(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // EmitJson is switched off for the save and stays off afterwards.
            this.EmitJson = false;
            SyndicationItem syndicationItem = this.ToSyndicationItem("application/atom+xml");
            // The formatter writes a single entry element from the item built above.
            Atom10ItemFormatter formatter = new Atom10ItemFormatter(syndicationItem);
            formatter.WriteTo(writer);
        }

        /// <summary>
        /// Saves the resource as an RSS 2.0 file.
        /// </summary>
        /// <param name="filePath">The file to save to.</param>
        public void SaveAsRss20(string filePath)
        {
            // A null or empty path throws; FileMode.Create replaces an existing file.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            using (FileStream outputStream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsRss20(outputStream);
            }
        }

        /// <summary>
        /// Saves the resource as an RSS 2.0 file.
        /// </summary>
        /// <param name="stream">The stream of the file to save to.</param>
        public void SaveAsRss20(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // UTF-8 output; the caller's stream stays open after the writer is disposed.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            using (XmlWriter outputWriter = XmlWriter.Create(stream, settings))
            {
                this.SaveAsRss20(outputWriter);
                outputWriter.Flush();
            }
        }

        /// <summary>
        /// Saves the resource as an RSS 2.0 file.
        /// </summary>
        /// <param name="writer">The writer for the file to save to.</param>
        public void SaveAsRss20(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.EmitJson = false;
            // The RSS media type reaches the SaveExtensions hook, so subclasses can write
            // extensions suited to RSS.
            SyndicationItem syndicationItem = this.ToSyndicationItem("application/rss+xml");
            Rss20ItemFormatter formatter = new Rss20ItemFormatter(syndicationItem);
            formatter.WriteTo(writer);
        }

        /// <summary>
        /// Save the resource as plaintext xml.
        /// </summary>
        /// <param name="filePath">The file path to save to.</param>
        /// <remarks>
        /// Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null). 
        /// The only implemented sample for the LiveFx service is Plain Old Xml; 
        /// therefore, serialize/deserialize will not use the Atom 1.0 format properly.
        /// </remarks>
        public void SaveAsPlainOldXml(string filePath)
        {
            // A null or empty path throws; FileMode.Create replaces an existing file.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            using (FileStream outputStream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsPlainOldXml(outputStream);
            }
        }

        /// <summary>
        /// Save the Resource as plaintext xml.
        /// </summary>
        /// <param name="stream">The file stream to save to.</param>
        /// <remarks>
        /// Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null). 
        /// The only implemented sample for the LiveFx service is Plain Old Xml; 
        /// therefore, serialize/deserialize will not use the Atom 1.0 format properly.
        /// </remarks>
        public void SaveAsPlainOldXml(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            using (XmlWriter outputWriter = XmlWriter.Create(stream, settings))
            {
                // Passes null known types, unlike LoadFromPlainOldXml(XmlReader), which supplies
                // KnownTypes.
                this.SaveAsPlainOldXml(outputWriter, null);
                outputWriter.Flush();
            }
        }

        /// <summary>
        /// Saves a resource as plain old xml.
        /// </summary>
        /// <param name="writer">The XmlWriter to save as.</param>
        public void SaveAsPlainOldXml(XmlWriter writer)
        {
            // Null known types here as well, leaving the choice to ResourceSerializerProvider.
            this.SaveAsPlainOldXml(writer, null);
        }

        /// <summary>
        /// Saves a resource as plain old xml.
        /// </summary>
        /// <param name="writer">The XmlWriter to save as.</param>
        /// <param name="knownTypes">The known types that the resource's content could serialize.</param>
        internal void SaveAsPlainOldXml(XmlWriter writer, IEnumerable<Type> knownTypes)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // With EmitJson false, UserDataBuffer and UserDataInfoset are emitted and UserData is
            // not.
            this.EmitJson = false;
            // The serializer is built for the runtime type, so the subclass's data members are
            // written too.
            DataContractSerializer ser = ResourceSerializerProvider.GetDefaultSerializer(this.GetType(), knownTypes);
            ser.WriteObject(writer, this);
        }

        /// <summary>
        /// Saves the resource as a JSON file.
        /// </summary>
        /// <param name="filePath">The file path to save to.</param>
        public void SaveAsJson(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // A null or empty path throws; FileMode.Create replaces an existing file.
            using (FileStream outputStream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsJson(outputStream);
            }
        }

        /// <summary>
        /// Saves the resource as a JSON file.
        /// </summary>
        /// <param name="outputStream">The file to save to.</param>
        public void SaveAsJson(Stream outputStream)
        {
            // Null known types, as in the stream overload of LoadFromJson.
            this.SaveAsJson(outputStream, null);
        }

        /// <summary>
        /// Saves the resource as a JSON file.
        /// </summary>
        /// <param name="outputStream">The file to save to.</param>
        /// <param name="knownTypes">the types that are acceptable for serialization of the resource's content.</param>
        internal void SaveAsJson(Stream outputStream, IEnumerable<Type> knownTypes)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            // With EmitJson true, user data goes out as UserData JSON text, converted from JXml
            // when needed, and UserDataBuffer is suppressed.
            this.EmitJson = true;
            // The serializer is built for the runtime type, so subclass members are included.
            DataContractJsonSerializer ser = ResourceSerializerProvider.GetJsonSerializer(this.GetType(), knownTypes);
            ser.WriteObject(outputStream, this);
        }

        /// <summary>
        /// Loads a resource of the specified type from a file
        /// Allows access to all elements of the file's atom:feed, all atom:entry in a resource collection, and the form of the atom:content
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load.</typeparam>
        /// <param name="filePath">The file path to load from.</param>
        /// <returns>The resource that loaded.</returns>
        /// <remarks>
        /// Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null). 
        /// The only implemented sample for the LiveFx service is Plain Old Xml; 
        /// therefore, serialize/deserialize will not use the Atom 1.0 format properly.
        /// </remarks>
        public static TResource LoadFromAtom10<TResource>(string filePath) where TResource : Resource, new()
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(filePath);
            }

            // Opened read-only with FileMode.Open, so the file must already exist.
            using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return Resource.LoadFromAtom10<TResource>(inputStream);
            }
        }

        /// <summary>
        /// Loads a resource of the specified type from a stream
        /// Allows access to all elements of the atom:feed (if there is just 1 entry), all atom:entry in a resource collection, and the form of the atom:content
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load.</typeparam>
        /// <param name="stream">The stream to load from.</param>
        /// <remarks>
        /// The input is expected to be Atom 1.0 formatted. Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null).
        /// The only implemented sample for the LiveFx service is Plain Old Xml; therefore, serialize/deserialize will not use the Atom 1.0 format properly. 
        /// </remarks>
        /// <returns>The resource that loaded.</returns>
        public static TResource LoadFromAtom10<TResource>(Stream stream) where TResource : Resource, new()
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // no need to validate
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            // These stream loaders drop insignificant whitespace, unlike LoadFromExpansion, which
            // keeps it.
            settings.IgnoreWhitespace = true;
            using (XmlReader inputReader = XmlReader.Create(stream, settings))
            {
                return Resource.LoadFromAtom10<TResource>(inputReader);
            }
        }

        /// <summary>
        /// Loads a resource of the specified type from an XmlReader
        /// Allows access to all elements of the atom:feed (if there is just 1 entry), all atom:entry in a resource collection, and the form of the atom:content
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load.</typeparam>
        /// <param name="reader">The reader to load from.</param>
        /// <remarks>
        /// The input is expected to be Atom 1.0 formatted. Custom resources could potentially have any atom:content for JsonOrXml, SOAP, or even no content (null).
        /// The only implemented sample for the LiveFx service is Plain Old Xml; therefore, serialize/deserialize will not use the Atom 1.0 format properly. 
        /// </remarks>
        /// <returns>The resource that loaded.</returns>
        public static TResource LoadFromAtom10<TResource>(XmlReader reader) where TResource : Resource, new()
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Built through the parameterless constructor, so the default title is set before
            // loading replaces it.
            TResource resource = new TResource();
            resource.LoadFromAtom10(reader);
            return resource;
        }

        /// <summary>
        /// Loads a resource from an RSS 2.0 file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load.</typeparam>
        /// <param name="filePath">The file of the resource to load from.</param>
        /// <returns>The resource that loaded.</returns>
        public static TResource LoadFromRss20<TResource>(string filePath) where TResource : Resource, new()
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(filePath);
            }

            // Opened read-only; the file must already exist.
            using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return Resource.LoadFromRss20<TResource>(inputStream);
            }
        }

        /// <summary>
        /// Loads a resource from an RSS 2.0 file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load.</typeparam>
        /// <param name="stream">The stream of the resource to load from.</param>
        /// <returns>The resource that loaded.</returns>
        public static TResource LoadFromRss20<TResource>(Stream stream) where TResource : Resource, new()
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // no need to validate
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            // Whitespace is dropped, as in the Atom stream loader.
            settings.IgnoreWhitespace = true;
            using (XmlReader inputReader = XmlReader.Create(stream, settings))
            {
                return Resource.LoadFromRss20<TResource>(inputReader);
            }
        }

        /// <summary>
        /// Loads a resource from an RSS 2.0 file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load.</typeparam>
        /// <param name="reader">The reader for the resource to load from.</param>
        /// <returns>The resource that loaded.</returns>
        public static TResource LoadFromRss20<TResource>(XmlReader reader) where TResource : Resource, new()
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Same construct-then-load sequence as the Atom reader overload.
            TResource resource = new TResource();
            resource.LoadFromRss20(reader);
            return resource;
        }

        /// <summary>
        /// Loads a Resource of type TResource from a JSON file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load. Namespace has to be compatible with the resource loading.</typeparam>
        /// <param name="filePath">The file path to load from.</param>
        /// <returns>The resource that loaded.</returns>
        public static TResource LoadFromJson<TResource>(string filePath) where TResource : Resource, new()
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // Opened read-only; the file must already exist.
            using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return Resource.LoadFromJson<TResource>(inputStream);
            }
        }

        /// <summary>
        /// Loads a Resource of type TResource from a JSON file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load. Namespace has to be compatible with the resource loading.</typeparam>
        /// <param name="inputStream">The stream to load from.</param>
        /// <returns>The resource that loaded.</returns>
        public static TResource LoadFromJson<TResource>(Stream inputStream) where TResource : Resource, new()
        {
            // Null known types, leaving the choice to ResourceSerializerProvider.
            return Resource.LoadFromJson<TResource>(inputStream, null);
        }

        /// <summary>
        /// Loads a Resource of type TResource from a plaintext xml file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load. Namespace has to be compatible with the resource loading.</typeparam>
        /// <param name="filePath">The file path to load from.</param>
        /// <returns>The resource that loaded.</returns>
        /// <remarks>
        /// The input is expected to be using DataContract attributes. 
        /// PlainOldXml resources could follow any Xml-serializable format, while the resources defined in LiveFx follow their DataContract examples.
        /// </remarks>
        public static TResource LoadFromPlainOldXml<TResource>(string filePath) where TResource : Resource, new()
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(filePath);
            }

            // Opened read-only; the file must already exist.
            using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return Resource.LoadFromPlainOldXml<TResource>(inputStream);
            }
        }

        /// <summary>
        /// Loads a Resource of type TResource from a plaintext xml file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load. Namespace has to be compatible with the resource loading.</typeparam>
        /// <param name="stream">The stream to load from.</param>
        /// <returns>The resource that loaded.</returns>
        /// <remarks>
        /// The input is expected to be using DataContract attributes. 
        /// PlainOldXml resources could follow any Xml-serializable format, while the resources defined in LiveFx follow their DataContract examples.
        /// </remarks>
        public static TResource LoadFromPlainOldXml<TResource>(Stream stream) where TResource : Resource, new()
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            // Whitespace is dropped before the data contract serializer reads.
            settings.IgnoreWhitespace = true;
            settings.IgnoreProcessingInstructions = true;
            using (XmlReader inputReader = XmlReader.Create(stream, settings))
            {
                return Resource.LoadFromPlainOldXml<TResource>(inputReader);
            }
        }

        /// <summary>
        /// Loads a Resource of type TResource from a plaintext xml file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load. Namespace has to be compatible with the resource loading.</typeparam>
        /// <param name="reader">XmlReader to load from.</param>
        /// <returns>The resource that loaded.</returns>
        /// <remarks>
        /// The input is expected to be using DataContract attributes. 
        /// PlainOldXml resources could follow any Xml-serializable format, while the resources defined in LiveFx follow their DataContract examples. 
        /// </remarks>
        public static TResource LoadFromPlainOldXml<TResource>(XmlReader reader) where TResource : Resource, new()
        {
            // Supplies the shared KnownTypes, whereas the JSON stream path passes null.
            return Resource.LoadFromPlainOldXml<TResource>(reader, Resource.KnownTypes);
        }

        /// <summary>
        /// Loads a Resource of type TResource from a plaintext xml file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load. Namespace has to be compatible with the resource loading.</typeparam>
        /// <param name="reader">XmlReader to load from.</param>
        /// <param name="knownTypes">Known types which could be necessitated for loading the resource.</param>
        /// <returns>The resource that loaded.</returns>
        internal static TResource LoadFromPlainOldXml<TResource>(XmlReader reader, IEnumerable<Type> knownTypes) where TResource : Resource, new()
        {
            // Delegates to the untyped overload and casts the result to the requested type.
            return (TResource)Resource.LoadFromPlainOldXml(reader, typeof(TResource), knownTypes);
        }

        /// <summary>
        /// Loads a Resource of type TResource from a JSON file.
        /// </summary>
        /// <typeparam name="TResource">The type of resource to load. Namespace has to be compatible with the resource loading.</typeparam>
        /// <param name="inputStream">The stream to load from.</param>
        /// <param name="knownTypes">Known types which could be necessitated for loading the resource.</param>
        /// <returns>The resource that loaded.</returns>
        internal static TResource LoadFromJson<TResource>(Stream inputStream, IEnumerable<Type> knownTypes) where TResource : Resource, new()
        {
            // Delegates to the untyped overload and casts the result to the requested type.
            return (TResource)Resource.LoadFromJson(inputStream, typeof(TResource), knownTypes);
        }

        /// <summary>
        /// Loads a resource of specified type from a stream.
        /// </summary>
        /// <param name="reader">The XmlReader for the resource.</param>
        /// <param name="resourceType">The type of resource to load.</param>
        /// <returns>The loaded resource.</returns>
        internal static Resource LoadFromAtom10(XmlReader reader, Type resourceType)
        {
            // resourceType must be a Resource subclass with a public parameterless constructor, or
            // CreateInstance or the cast throws.
            Resource res = (Resource)Activator.CreateInstance(resourceType);
            res.LoadFromAtom10(reader);
            return res;
        }

        /// <summary>
        /// Loads a resource of specified type from a stream.
        /// </summary>
        /// <param name="reader">The XmlReader for the resource.</param>
        /// <param name="resourceType">The type of resource to load.</param>
        /// <returns>The loaded resource.</returns>
        internal static Resource LoadFromRss20(XmlReader reader, Type resourceType)
        {
            // Same requirements on resourceType as the Atom overload.
            Resource res = (Resource)Activator.CreateInstance(resourceType);
            res.LoadFromRss20(reader);
            return res;
        }

        /// <summary>
        /// Parses an atom formatted entry and loads it into the resource.
        /// </summary>
        /// <param name="reader">The XmlReader for the resource.</param>
        internal void LoadFromAtom10(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The formatter reads one entry into a plain SyndicationItem, which is then copied
            // into this resource through the same path the SyndicationItem constructor uses.
            Atom10ItemFormatter formatter = new Atom10ItemFormatter(typeof(SyndicationItem));
            formatter.ReadFrom(reader);
            this.LoadFromSyndicationItem(formatter.Item);
        }

        /// <summary>
        /// Parses an Rss formatted item and loads it into the resource.
        /// </summary>
        /// <param name="reader">The XmlReader for the resource.</param>
        internal void LoadFromRss20(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The RSS formatter reads one item; loading then follows the same path as Atom.
            Rss20ItemFormatter formatter = new Rss20ItemFormatter(typeof(SyndicationItem));
            formatter.ReadFrom(reader);
            this.LoadFromSyndicationItem(formatter.Item);
        }

        /// <summary>
        /// Loads a resource of specified type from a stream.
        /// </summary>
        /// <param name="inputStream">The stream to load from.</param>
        /// <param name="respresentationType">The type of resource to load.</param>
        /// <param name="knownTypes">Types that are needed in order to deserialize the content of the resource.</param>
        /// <returns>A resource loaded from the stream.</returns>
        internal static Resource LoadFromJson(Stream inputStream, Type respresentationType, IEnumerable<Type> knownTypes)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }

            // Deserializes straight into the requested type without LoadFromSyndicationItem, so
            // OnLoadComplete is not called on this path.
            DataContractJsonSerializer ser = ResourceSerializerProvider.GetJsonSerializer(respresentationType, knownTypes);
            return (Resource)ser.ReadObject(inputStream);
        }

        /// <summary>
        /// Loads a resource of specified type from a stream.
        /// </summary>
        /// <param name="reader">The XmlReader for the resource.</param>
        /// <param name="respresentationType">The type of resource to load.</param>
        /// <param name="knownTypes">Types that are needed in order to deserialize the content of the resource.</param>
        /// <returns>A resource loaded from the stream.</returns>
        internal static Resource LoadFromPlainOldXml(XmlReader reader, Type respresentationType, IEnumerable<Type> knownTypes)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Like the JSON path, this bypasses LoadFromSyndicationItem and its hooks; the result
            // is cast to Resource.
            DataContractSerializer ser = ResourceSerializerProvider.GetDefaultSerializer(respresentationType, knownTypes);
            return (Resource)ser.ReadObject(reader);
        }

        /// <summary>
        /// Turns the stored buffer back into a T, choosing the converter by the stored infoset:
        /// Json buffers go through JSonConvertor and anything else through JXmlConvertor. Throws
        /// InvalidOperationException when the class disallows user data, and returns default(T)
        /// without creating content when there is no content or the buffer is empty.
        /// </summary>
        internal T GetUserDataHelper<T>()
        {
            if (!this.AllowUserData)
            {
                throw new InvalidOperationException("This class does not support user data.");
            }

            if (this.IsContentNull || string.IsNullOrEmpty(this.content.UserDataBuffer))
            {
                return default(T);
            }
            else
            {
                if (this.content.UserDataInfoset == Infoset.Json)
                {
                    return JSonConvertor.ToObject<T>(this.content.UserDataBuffer);
                }
                else
                {
                    return JXmlConvertor.ToObject<T>(this.content.UserDataBuffer);
                }
            }
        }

        /// <summary>
        /// Always stores the value as JXml, whatever infoset was there before, so JSON text set
        /// earlier through UserData is replaced and re-marked. The AllowUserData check runs first,
        /// then a null value throws ArgumentNullException.
        /// </summary>
        internal void SetUserDataHelper<T>(T userData)
        {
            if (!this.AllowUserData)
            {
                throw new InvalidOperationException("This class does not support user data.");
            }

            if (userData == null)
            {
                throw new ArgumentNullException("userData");
            }

            this.ResourceContent.UserDataBuffer = JXmlConvertor.FromObject(userData);
            this.ResourceContent.UserDataInfoset = Infoset.JXml;
        }

        /// <summary>
        /// Creates an xml syndication content item to store in the syndication content item.
        /// </summary>
        /// <param name="mimeType">The media type of the xml content.</param>
        /// <param name="content">The content to store.</param>
        /// <returns>The content that was created.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is an internal method with null input validation")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is an internal method with null input validation")]
        internal static XmlSyndicationContent CreateXmlSyndicationContent(string mimeType, object content)
        {
            // Null content returns null, so ToSyndicationItem leaves the item's Content unset.
            if (content == null)
            {
                return null;
            }

            // The serializer is chosen for the runtime type of content, so a subclass's content is
            // written with its own contract, labelled with the given media type.
            return new XmlSyndicationContent(mimeType, new SyndicationElementExtension(content, ResourceSerializerProvider.GetDefaultSerializer(content.GetType())));
        }

        /// <summary>
        /// Instance form that checks against this resource's ContentMediaType.
        /// </summary>
        internal T ReadFromXmlSyndicationContent<T>(SyndicationContent content) where T : ResourceContent
        {
            return Resource.ReadFromXmlSyndicationContent<T>(this.ContentMediaType, content);
        }

        internal static T ReadFromXmlSyndicationContent<T>(string mimeType, SyndicationContent content) where T : ResourceContent
        {
            // Only XML content is accepted; any other content kind returns null.
            XmlSyndicationContent xmlContent = content as XmlSyndicationContent;
            if (xmlContent == null)
            {
                return null;
            }

            // With a non-empty mimeType, content lacking a type or with one not starting with it
            // is rejected. Example: application/xml accepts application/xml and
            // application/xml;type=x, but not text/xml.
            if (!string.IsNullOrEmpty(mimeType))
            {
                if (string.IsNullOrEmpty(xmlContent.Type))
                {
                    return null;
                }

                if (!xmlContent.Type.StartsWith(mimeType, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            DataContractSerializer s = ResourceSerializerProvider.GetDefaultSerializer(typeof(T));
            // Content built from an extension object is deserialized from that extension;
            // otherwise the content's own reader is used.
            if (xmlContent.Extension != null)
            {
                return xmlContent.Extension.GetObject<T>(s);
            }
            else
            {
                return xmlContent.ReadContent<T>(s);
            }
        }

        /// <summary>
        /// Returns a base url for either the resourceUrl or the searchUrl based on the url passed in.
        /// </summary>
        /// <param name="baseUri">The search url to return a base url for.</param>
        /// <param name="url">The resource or search url to return a base url for.</param>
        /// <returns>Returns the base address of the search url.</returns>
        internal static Uri MakeBaseRelativeUrl(Uri baseUri, Uri url)
        {
            if (url == null)
            {
                return null;
            }

            // A relative URL is taken as already relative to baseUri and returned unchanged, but
            // only when there is a base to resolve it against; without one it throws
            // InvalidOperationException.
            if (!url.IsAbsoluteUri)
            {
                if (baseUri == null)
                {
                    throw new InvalidOperationException("url has to be absolute if baseUri is null.");
                }

                return url;
            }

            if (baseUri != null)
            {
                url = baseUri.MakeRelativeUri(url);
            }

            // With no base, an absolute URL stays absolute.
            return url;
        }

        /// <summary>
        /// Gets the absolute url from a possibly related url.
        /// </summary>
        /// <param name="baseUri">The base url</param>
        /// <param name="relative">The relative url</param>
        /// <returns>Absolute url of the passed relative url.</returns>
        internal static Uri GetAbsoluteUri(Uri baseUri, Uri relative)
        {
            if (relative == null)
            {
                return null;
            }

            // Null stays null and absolute URLs pass through; only relative ones are combined with
            // baseUri.
            if (relative.IsAbsoluteUri)
            {
                return relative;
            }

            return new Uri(baseUri, relative);
        }

        /// <summary>
        /// Gets the absolute url for a syndication link.
        /// </summary>
        /// <param name="link">The link to get the absolute url for.</param>
        /// <returns>The absolute url.</returns>
        internal Uri GetAbsoluteUri(SyndicationLink link)
        {
            // A link with no URL resolves to null.
            if (link == null || link.Uri == null)
            {
                return null;
            }

            if (link.Uri.IsAbsoluteUri)
            {
                return link.Uri;
            }

            // The link's own BaseUri is preferred over the resource's, matching how
            // SaveSyndicationLinks resolves stored links.
            if (link.BaseUri != null)
            {
                return new Uri(link.BaseUri, link.Uri);
            }

            return new Uri(this.BaseUri, link.Uri);
        }

        /// <summary>
        /// Copies the links used in this resource into a new collection.
        /// </summary>
        /// <returns>The links collection that was created.</returns>
        internal ICollection<SyndicationLink> CloneLinks()
        {
            // Produces the links as they would be saved, relative to BaseUri and without
            // expansions, because SaveExpansions is not called here.
            Collection<SyndicationLink> links = new Collection<SyndicationLink>();
            this.SaveSyndicationLinks(links);
            return links;
        }

        /// <summary>
        /// Chooses a title for the resource if one is not set.
        /// </summary>
        /// <returns>The closest relevant title that can be put in this resource's title element.</returns>
        public override string ToString()
        {
            // Falls back to object.ToString, which returns the full type name, when the title is
            // null or empty.
            if (!string.IsNullOrEmpty(this.Title))
            {
                return this.Title;
            }
            else
            {
                return base.ToString();
            }
        }
        #endregion         //// methods

        /// <summary>
        /// The DataContract-compatible representation of an extension.
        /// </summary>
        [DataContract(Namespace = "http://user.windows.net", Name = "ResourceAttributeExtension")]
        internal class ResourceAttributeExtension
        {
            /// <summary>
            /// The attribute's qualified name, which becomes the dictionary key again when the
            /// setter rebuilds the dictionary.
            /// </summary>
            [DataMember(EmitDefaultValue = false, Name = "Name")]
            public XmlQualifiedName QualifiedName;

            /// <summary>
            /// The attribute value, stored as the dictionary value.
            /// </summary>
            [DataMember(EmitDefaultValue = false, Name = "Content")]
            public string Content;

            /// <summary>
            /// Built by the DataContractAttributeExtensions getter, one instance per dictionary
            /// entry.
            /// </summary>
            public ResourceAttributeExtension(XmlQualifiedName qualifiedName, string content)
            {
                this.QualifiedName = qualifiedName;
                this.Content = content;
            }
        }
    }
}
