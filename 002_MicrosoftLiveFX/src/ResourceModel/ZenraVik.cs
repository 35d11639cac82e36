/*
 * Models storage-service data as DataContract types that travel as plain XML or JSON and also
 * inside Atom syndication items. Resource-derived classes keep their values in a separate content
 * object made by CreateContent, and their properties return defaults while that content is absent;
 * each class maps its own link relations to and from SyndicationLink lists, storing URLs relative
 * to BaseUri. FederatedStorageResource is built from an AtomPub service document: it checks the
 * first workspace, reads the user from that workspace's first extension, records the MeshObjects
 * collection link and caches any inline expansion, so a feed can later be loaded from the cache.
 * The profile and invitation types hold data only, and most of their setters are internal.
 */
namespace Microsoft.LiveFX.ResourceModel {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.ServiceModel.Syndication;
    using System.ServiceModel.Web;
    using System.Text;
    using System.Xml;
    using Microsoft.LiveFX;
    using Microsoft.LiveFX.ResourceModel;
    using Microsoft.LiveFX.ResourceModel.Description;
    using Microsoft.Web.AtomPub;
    using ServiceDocument = Microsoft.Web.AtomPub.ServiceDocument;
    using Workspace = Microsoft.Web.AtomPub.Workspace;
    [DataContract(Namespace="http://user.windows.net", Name="MeshObjectActivity")]
    public sealed class MeshObjectActivityResource : Resource {
        [DataMember(EmitDefaultValue=false, Name="MaxAge")]
        public short MaxAge {
            get {
                if (this.IsContentNull) {
                    return 0;
                }
                return this.Content.MaxAge;
            }
            // Writes straight into Content, so the content object has to exist before this setter
            // runs.
            internal set {
                this.Content.MaxAge = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="MemberLink")]
        internal Uri memberLink;
        public MeshObjectActivityResource() {
        }
        public MeshObjectActivityResource(string title) : 
                base(title) {
        }
        public MeshObjectActivityResource(SyndicationItem source) : 
                base(source) {
        }
        /// <summary>
        /// Not a data member itself; DataContractActivityTime below carries it on the wire.
        /// DateTimeOffset.MinValue here stands for "no content".
        /// </summary>
        public DateTimeOffset ActivityTime {
            get {
                if (this.IsContentNull) {
                    return DateTimeOffset.MinValue;
                }
                return this.Content.ActivityTime;
            }
            set {
                this.Content.ActivityTime = value;
            }
        }
        /// <summary>
        /// Wire form of ActivityTime as a UTC DateTime. The offset is dropped on write and restored
        /// as zero on read, so 10:00+02:00 is written as 08:00 and reads back as 08:00+00:00: the
        /// same instant with a different offset.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Name="ActivityTime")]
        internal DateTime DataContractActivityTime {
            get {
                return this.ActivityTime.UtcDateTime;
            }
            set {
                this.ActivityTime = new DateTimeOffset(value, TimeSpan.Zero);
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Type")]
        public string Type {
            get {
                if (this.IsContentNull) {
                    return null;
                }
                return this.Content.Type;
            }
            set {
                this.Content.Type = value;
            }
        }
        /// <summary>
        /// The getter resolves the stored relative link against the current BaseUri, so the result
        /// follows BaseUri whenever BaseUri changes. The setter stores the link relative to the
        /// BaseUri in force at that moment.
        /// </summary>
        public Uri MemberLink {
            get {
                return GetAbsoluteUri(this.BaseUri, this.memberLink);
            }
            internal set {
                this.memberLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        internal override bool AllowUserData {
            get {
                return true;
            }
        }
        /// <summary>
        /// Casts whatever content the base class holds. CreateContent and LoadSyndicationContent
        /// both produce MeshObjectActivityResourceContent, which keeps this cast valid.
        /// </summary>
        MeshObjectActivityResourceContent Content {
            get {
                return ((MeshObjectActivityResourceContent)(this.ResourceContent));
            }
        }
        /// <summary>
        /// Both user-data methods pass straight to the base helpers with the same type argument T.
        /// </summary>
        public T GetUserData<T>() {
            return this.GetUserDataHelper<T>();
        }
        public void SetUserData<T>(T userData) {
            this.SetUserDataHelper<T>(userData);
        }
        /// <summary>
        /// Adds a "LiveFX/Member" entry link only when a member link is set, then lets the base add
        /// its own links. The final 0 is the SyndicationLink length argument.
        /// </summary>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links) {
            if (this.memberLink != null) {
                SyndicationHelper.SetLink(links, new SyndicationLink(memberLink, "LiveFX/Member", "LiveFX/Member", "application/atom+xml;type=entry", 0));
            }
            base.SaveSyndicationLinks(links);
        }
        /// <summary>
        /// Claims a link whose relation is "LiveFX/Member" (case-insensitive) and returns true, so
        /// the base does not process it as well. Every other link goes to the base.
        /// </summary>
        protected override bool LoadSyndicationLink(SyndicationLink link) {
            if (!String.IsNullOrEmpty(link.RelationshipType) && link.RelationshipType.Equals("LiveFX/Member", StringComparison.OrdinalIgnoreCase)) {
                this.MemberLink = this.GetAbsoluteUri(link);
                return true;
            }
            return base.LoadSyndicationLink(link);
        }
        internal override ResourceContent CreateContent() {
            return new MeshObjectActivityResourceContent();
        }
        internal override ResourceContent LoadSyndicationContent(SyndicationItem item) {
            // Reads the Atom item's content as XML into the activity content type. This is the
            // counterpart of the links handled above.
            return base.ReadFromXmlSyndicationContent<MeshObjectActivityResourceContent>(item.Content);
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="ActivityContent")]
    sealed class MeshObjectActivityResourceContent : ResourceContent {
        [DataMember(EmitDefaultValue=false, Name="MaxAge")]
        internal short MaxAge;
        [DataMember(EmitDefaultValue=false, Name="Type")]
        internal string Type;
        /// <summary>
        /// MinValue is the "unset" marker. Its UtcDateTime equals default(DateTime), so an unset
        /// time is left out of the serialized form.
        /// </summary>
        internal DateTimeOffset ActivityTime = DateTimeOffset.MinValue;
        [DataMember(EmitDefaultValue=false, Name="ActivityTime")]
        internal DateTime DataContractActivityTime {
            get {
                return this.ActivityTime.UtcDateTime;
            }
            set {
                this.ActivityTime = new DateTimeOffset(value, TimeSpan.Zero);
            }
        }
        public MeshObjectActivityResourceContent() {
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="ExpansionInfo")]
    class ExpansionInfo {
        [DataMember(EmitDefaultValue=false, Name="ExpansionBuffer")]
        internal string ExpansionBuffer;
        [DataMember(EmitDefaultValue=false, Name="Expansion")]
        internal object Expansion;
        [DataMember(EmitDefaultValue=false, Name="MediaType")]
        internal string MediaType;
        /// <summary>
        /// ETag of the cached copy. LoadResourceCollectionFromExpansion hands it back to its caller
        /// through the out parameter.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Name="ETag")]
        internal string ETag;
        internal ExpansionInfo(string expansionBuffer, string mediaType, string eTag) {
            this.ExpansionBuffer = expansionBuffer;
            this.Expansion = null;
            this.MediaType = mediaType;
            this.ETag = eTag;
        }
        internal ExpansionInfo(object expansion, string mediaType, string eTag) {
            this.ExpansionBuffer = null;
            this.Expansion = expansion;
            this.MediaType = mediaType;
            this.ETag = eTag;
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="FederatedStorage")]
    sealed class FederatedStorageResource {
        [DataMember(EmitDefaultValue=false, Name="Name")]
        public readonly string Name;
        [DataMember(EmitDefaultValue=false, Name="User")]
        internal ProvisionedUser user;
        [DataMember(EmitDefaultValue=false, Name="BaseUri")]
        internal Uri baseUri;
        [DataMember(EmitDefaultValue=false, Name="MeshObjectsLink")]
        internal Uri meshObjectsLink;
        [DataMember(EmitDefaultValue=false, Name="Expansions")]
        internal Dictionary<Uri, ExpansionInfo> expansions;
        static ResourceDescription Description;
        /// <summary>
        /// Set only by the constructor and not a data member. An instance read back from plain XML
        /// or JSON is made without running a constructor, so it has no service document here.
        /// </summary>
        readonly ServiceDocument underlyingDocument;
        public FederatedStorageResource(ServiceDocument document) {
            if (document == null) {
                throw new ArgumentNullException("document");
            }
            // The document must have a non-null first workspace with at least one collection and
            // at least one element extension; anything less is rejected before any state is set.
            if (((((document.Workspaces == null) || (document.Workspaces.Count < 1)) || (document.Workspaces[0] == null)) || ((document.Workspaces[0].Collections == null) || (document.Workspaces[0].Collections.Count < 1))) || ((document.Workspaces[0].ElementExtensions == null) || (document.Workspaces[0].ElementExtensions.Count < 1))) {
                throw new ArgumentException("invalid service document");
            }
            this.underlyingDocument = document;
            this.baseUri = document.BaseUri;
            Workspace workspace = document.Workspaces[0];
            // The first extension of the first workspace must deserialize as a ProvisionedUser. A
            // null result is treated as an invalid document.
            DataContractSerializer extensionDeserializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(ProvisionedUser));
            this.user = ((ProvisionedUser)(ReadFromExtension(workspace.ElementExtensions[0], extensionDeserializer)));
            if (this.user == null) {
                throw new ArgumentException("invalid service document");
            }
            this.Name = workspace.Title.Text;
            // Only a collection whose title is exactly "MeshObjects" (case-sensitive) is used. Its
            // link is stored relative to the document base, and the expansion cached for it is
            // stored under that same relative URL.
            foreach (Microsoft.Web.AtomPub.ResourceCollection collection in workspace.Collections) {
                string entryName = collection.Title.Text.ToString();
                if ((entryName != null) 
                            && (entryName == "MeshObjects")) {
                    this.meshObjectsLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                    this.LoadExpansion(this.meshObjectsLink, collection.ElementExtensions);
                }
            }
        }
        /// <summary>
        /// Returns null with eTag null when nothing is cached for the URL. The URL is first made
        /// base-relative, so an absolute URL and its relative form find the same cache entry.
        /// </summary>
        public ResourceCollection<TEntry> LoadResourceCollectionFromExpansion<TEntry>(Uri url, out string eTag) where TEntry : Resource, new() {
            eTag = null;
            url = Resource.MakeBaseRelativeUrl(this.baseUri, url);
            ExpansionInfo expanded;
            if ((this.expansions == null) || !this.expansions.TryGetValue(url, out expanded)) {
                return null;
            }
            eTag = expanded.ETag;
            return ResourceCollection.LoadFromExpansion<TEntry>(expanded);
        }
        /// <summary>
        /// Parses an AtomPub service document and then runs the same checks the public constructor
        /// applies.
        /// </summary>
        public static FederatedStorageResource LoadFromAtom10(XmlReader reader) {
            ServiceDocument tempServiceDocument = new ServiceDocument();
            tempServiceDocument.ReadFrom(reader);
            return new FederatedStorageResource(tempServiceDocument);
        }
        public static FederatedStorageResource LoadFromPlainOldXml(XmlReader reader) {
            return LoadFromPlainOldXml(reader, null);
        }
        /// <summary>
        /// knownTypes is passed through so derived data-contract types can be read. The public
        /// overload passes null.
        /// </summary>
        internal static FederatedStorageResource LoadFromPlainOldXml(XmlReader reader, IEnumerable<Type> knownTypes) {
            DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(FederatedStorageResource), knownTypes);
            return ((FederatedStorageResource)(serializer.ReadObject(reader)));
        }
        public static FederatedStorageResource LoadFromJson(Stream inputStream) {
            return LoadFromJson(inputStream, null);
        }
        internal static FederatedStorageResource LoadFromJson(Stream inputStream, IEnumerable<Type> knownTypes) {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(FederatedStorageResource), knownTypes);
            return ((FederatedStorageResource)(serializer.ReadObject(inputStream)));
        }
        public static FederatedStorageResource FromServiceDocument(ServiceDocument document) {
            return new FederatedStorageResource(document);
        }
        public void SaveAsPlainOldXml(XmlWriter writer) {
            this.SaveAsPlainOldXml(writer, null);
        }
        internal void SaveAsPlainOldXml(XmlWriter writer, IEnumerable<Type> knownTypes) {
            DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(FederatedStorageResource), knownTypes);
            serializer.WriteObject(writer, this);
        }
        public void SaveAsJson(Stream outputStream) {
            this.SaveAsJson(outputStream, null);
        }
        internal void SaveAsJson(Stream outputStream, IEnumerable<Type> knownTypes) {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(FederatedStorageResource), knownTypes);
            serializer.WriteObject(outputStream, this);
        }
        /// <summary>
        /// Writes the service document kept from construction. An instance made by plain XML or
        /// JSON deserialization holds none.
        /// </summary>
        public void SaveAsAtom10(XmlWriter writer) {
            this.underlyingDocument.WriteTo(writer);
        }
        public ServiceDocument ToServiceDocument() {
            return this.underlyingDocument;
        }
        internal static FederatedStorageResource LoadFromExpansion(ExpansionInfo expansion) {
            return LoadFromExpansion(expansion, Resource.KnownTypes);
        }
        /// <summary>
        /// Chooses the parser from the media type. Example: "application/json; charset=utf-8"
        /// starts with "application/json" and goes to JSON, while "text/xml; charset=utf-8" is not
        /// an exact match for "text/xml" and returns null. A null or empty type also returns null.
        /// </summary>
        internal static FederatedStorageResource LoadFromExpansion(ExpansionInfo expansion, IEnumerable<Type> knownTypes) {
            FederatedStorageResource result = null;
            string mediaType = expansion.MediaType;
            if (String.IsNullOrEmpty(mediaType)) {
                return result;
            }
            if (mediaType.StartsWith("application/json", StringComparison.InvariantCultureIgnoreCase)) {
                // Only ExpansionBuffer is parsed; the Expansion object field is not read here. The
                // text is encoded as UTF-8 for the JSON serializer.
                using (System.IO.MemoryStream jsonStream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(expansion.ExpansionBuffer))) {
                    result = LoadFromJson(jsonStream, knownTypes);
                }
            }
            else {
                using (System.IO.StringReader textReader = new System.IO.StringReader(expansion.ExpansionBuffer)) {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // CloseInput makes disposing the XmlReader also close the StringReader.
                    // Comments and processing instructions are skipped, while whitespace is kept.
                    settings.CloseInput = true;
                    settings.IgnoreComments = true;
                    settings.IgnoreProcessingInstructions = true;
                    settings.IgnoreWhitespace = false;
                    using (XmlReader reader = XmlReader.Create(textReader, settings)) {
                        // Atom service types are matched by prefix, but XML types must match
                        // "text/xml" or "application/xml" exactly; any other type leaves the
                        // result null.
                        if (mediaType.StartsWith("application/atomsvc+xml", StringComparison.InvariantCultureIgnoreCase)) {
                            result = LoadFromAtom10(reader);
                        }
                        else {
                            if ((mediaType.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase) || mediaType.Equals("application/xml", StringComparison.InvariantCultureIgnoreCase))) {
                                result = LoadFromPlainOldXml(reader, knownTypes);
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Resolves the stored relative link against BaseUri, the same pattern the Resource link
        /// properties use.
        /// </summary>
        public Uri MeshObjectsLink {
            get {
                return Resource.GetAbsoluteUri(this.BaseUri, this.meshObjectsLink);
            }
        }
        public ProvisionedUser User {
            get {
                return this.user;
            }
        }
        public Uri BaseUri {
            get {
                return this.baseUri;
            }
        }
        /// <summary>
        /// Lazily creates the dictionary, so writers never see null. Readers use the field
        /// directly, so a lookup on a missing cache does not create one.
        /// </summary>
        internal Dictionary<Uri, ExpansionInfo> Expansions {
            get {
                if (this.expansions == null) {
                    this.expansions = new Dictionary<Uri, ExpansionInfo>();
                }
                return this.expansions;
            }
        }
        /// <summary>
        /// Disposes the extension's reader once the deserializer has consumed it.
        /// </summary>
        static object ReadFromExtension(SyndicationElementExtension extension, DataContractSerializer deserializer) {
            using (XmlReader reader = extension.GetReader()) {
                return deserializer.ReadObject(reader);
            }
        }
        /// <summary>
        /// Caches only the first extension that Resource.ReadExpansionElementExtension turns into
        /// an ExpansionInfo and ignores the rest. Dictionary.Add throws ArgumentException if the
        /// URL is already cached.
        /// </summary>
        void LoadExpansion(Uri url, Collection<SyndicationElementExtension> extensions) {
            if ((extensions == null) || (extensions.Count <= 0)) {
                return;
            }
            foreach (SyndicationElementExtension extension in extensions) {
                ExpansionInfo resourceCollectionExpansion = Resource.ReadExpansionElementExtension(extension);
                if (resourceCollectionExpansion != null) {
                    this.Expansions.Add(url, resourceCollectionExpansion);
                    return;
                }
            }
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="GeneralProfile")]
    public sealed class GeneralProfile : ProfileBase {
        string firstName;
        string lastName;
        string personalStatusMessage;
        Uri thumbnailImageLink;
        internal GeneralProfile() {
        }
        [DataMember(EmitDefaultValue=false, Name="FirstName")]
        public string FirstName {
            get {
                return this.firstName;
            }
            internal set {
                this.firstName = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="LastName")]
        public string LastName {
            get {
                return this.lastName;
            }
            internal set {
                this.lastName = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="PersonalStatusMessage")]
        public string PersonalStatusMessage {
            get {
                return this.personalStatusMessage;
            }
            internal set {
                this.personalStatusMessage = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="ThumbnailImageLink")]
        public Uri ThumbnailImageLink {
            get {
                return this.thumbnailImageLink;
            }
            internal set {
                this.thumbnailImageLink = value;
            }
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="InstalledApplication")]
    public sealed class InstalledApplicationResource : Resource {
        [DataMember(EmitDefaultValue=false, Name="ApplicationLink")]
        internal Uri applicationLink;
        [DataMember(EmitDefaultValue=false, Name="ApplicationInstancesLink")]
        internal Uri applicationInstancesLink;
        static ResourceDescription Description;
        public InstalledApplicationResource() {
        }
        public InstalledApplicationResource(string title) : 
                base(title) {
        }
        public InstalledApplicationResource(SyndicationItem source) : 
                base(source) {
        }
        /// <summary>
        /// The setter stores the link relative to the BaseUri in force at that moment, and the
        /// getter resolves it against the current BaseUri.
        /// </summary>
        public Uri ApplicationLink {
            get {
                return GetAbsoluteUri(this.BaseUri, this.applicationLink);
            }
            set {
                this.applicationLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        public Uri ApplicationInstancesLink {
            get {
                return GetAbsoluteUri(this.BaseUri, this.applicationInstancesLink);
            }
            internal set {
                this.applicationInstancesLink = MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Version")]
        public int Version {
            get {
                if (this.IsContentNull) {
                    return 1;
                }
                return this.Content.Version;
            }
            set {
                this.Content.Version = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Offers")]
        internal Collection<ApplicationOffer> DataContractOffers {
            get {
                if (((this.IsContentNull || (this.Content.Offers == null)) || (this.Content.Offers.Count <= 0))) {
                    return null;
                }
                return this.Content.Offers;
            }
            set {
                this.Content.Offers = value;
            }
        }
        /// <summary>
        /// Creates an empty collection on first access so callers can add offers to it directly.
        /// Unlike the other getters it does not check IsContentNull.
        /// </summary>
        public Collection<ApplicationOffer> Offers {
            get {
                if ((this.Content.Offers == null)) {
                    this.Content.Offers = new Collection<ApplicationOffer>();
                }
                return this.Content.Offers;
            }
            internal set {
                this.Content.Offers = value;
            }
        }
        InstalledApplicationResourceContent Content {
            get {
                return ((InstalledApplicationResourceContent)(this.ResourceContent));
            }
        }
        internal override ResourceContent CreateContent() {
            return new InstalledApplicationResourceContent();
        }
        internal override ResourceContent LoadSyndicationContent(SyndicationItem item) {
            return base.ReadFromXmlSyndicationContent<InstalledApplicationResourceContent>(item.Content);
        }
        /// <summary>
        /// Writes an entry link for the application and a feed link for its instances, each only
        /// when set, then lets the base add its own links.
        /// </summary>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links) {
            if ((this.applicationLink != null)) {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.applicationLink, "LiveFX/Application", "LiveFX/Application", "application/atom+xml;type=entry", 0));
            }
            if ((this.applicationInstancesLink != null)) {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.applicationInstancesLink, "LiveFX/ApplicationInstances", "LiveFX/ApplicationInstances", "application/atom+xml;type=feed", 0));
            }
            base.SaveSyndicationLinks(links);
        }
        /// <summary>
        /// The first link of each relation wins. Once a link is set, a later duplicate of the same
        /// relation is not claimed here and goes to the base, so only one value is kept.
        /// </summary>
        protected override bool LoadSyndicationLink(SyndicationLink link) {
            if (!String.IsNullOrEmpty(link.RelationshipType)) {
                if (link.RelationshipType.Equals("LiveFX/Application", StringComparison.OrdinalIgnoreCase)) {
                    if ((this.applicationLink == null)) {
                        this.ApplicationLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
                else {
                    if ((link.RelationshipType.Equals("LiveFX/ApplicationInstances", StringComparison.OrdinalIgnoreCase) && (this.applicationInstancesLink == null))) {
                        this.ApplicationInstancesLink = this.GetAbsoluteUri(link);
                        return true;
                    }
                }
            }
            return base.LoadSyndicationLink(link);
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="InstalledApplicationMetadata")]
    sealed class InstalledApplicationMetadata : ResourceContent {
        [DataMember(EmitDefaultValue=false, Name="ApplicationMeshObjectId")]
        internal string ApplicationMeshObjectId;
        [DataMember(EmitDefaultValue=false, Name="Name")]
        internal string Name;
        [DataMember(EmitDefaultValue=false, Name="RootDocument")]
        internal string RootDocument;
        [DataMember(EmitDefaultValue=false, Name="Offers")]
        internal Collection<ApplicationOffer> Offers;
        [DataMember(EmitDefaultValue=false, Name="Version")]
        internal int Version = 1;
        [DataMember(EmitDefaultValue=false, Name="InstancesIds")]
        internal List<string> InstancesIds;
        [DataMember(EmitDefaultValue=false, Name="ApplicationInstanceMappingUrls")]
        internal List<string> ApplicationInstanceMappingUrls;
        public InstalledApplicationMetadata() {
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="InstalledApplicationResourceContent")]
    sealed class InstalledApplicationResourceContent : ResourceContent {
        [DataMember(EmitDefaultValue=false, Name="Offers")]
        internal Collection<ApplicationOffer> Offers;
        [DataMember(EmitDefaultValue=false, Name="Version")]
        internal int Version = 1;
        public InstalledApplicationResourceContent() {
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="InterestsProfile")]
    public sealed class InterestsProfile : ProfileBase {
        InterestsProfile.MaritalStatusType maritalStatus;
        string interestedIn;
        string hometown;
        string placesLived;
        InterestsProfile.HumorType humor;
        InterestsProfile.FashionType fashion;
        InterestsProfile.MusicType music;
        string favoriteQuote;
        internal InterestsProfile() {
        }
        [DataMember(EmitDefaultValue=false, Name="MaritalStatus")]
        public InterestsProfile.MaritalStatusType MaritalStatus {
            get {
                return this.maritalStatus;
            }
            internal set {
                this.maritalStatus = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="InterestedIn")]
        public string InterestedIn {
            get {
                return this.interestedIn;
            }
            internal set {
                this.interestedIn = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Hometown")]
        public string Hometown {
            get {
                return this.hometown;
            }
            internal set {
                this.hometown = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="PlacesLived")]
        public string PlacesLived {
            get {
                return this.placesLived;
            }
            internal set {
                this.placesLived = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Humor")]
        public InterestsProfile.HumorType Humor {
            get {
                return this.humor;
            }
            internal set {
                this.humor = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Fashion")]
        public InterestsProfile.FashionType Fashion {
            get {
                return this.fashion;
            }
            internal set {
                this.fashion = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Music")]
        public InterestsProfile.MusicType Music {
            get {
                return this.music;
            }
            internal set {
                this.music = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="FavoriteQuote")]
        public string FavoriteQuote {
            get {
                return this.favoriteQuote;
            }
            internal set {
                this.favoriteQuote = value;
            }
        }
        [DataContract(Namespace="http://user.windows.net", Name="FashionType")]
        public enum FashionType {
            [EnumMember()]
            Unspecified = 0,
            [EnumMember()]
            Classic = 1,
            [EnumMember()]
            Trendy = 2,
            [EnumMember()]
            Designer = 3,
            [EnumMember()]
            Outdoorsy = 4,
            [EnumMember()]
            Unique = 5,
        }
        [DataContract(Namespace="http://user.windows.net", Name="HumorType")]
        public enum HumorType {
            [EnumMember()]
            Unspecified = 0,
            [EnumMember()]
            Campy = 1,
            [EnumMember()]
            Sarcastic = 2,
            [EnumMember()]
            Clever = 3,
            [EnumMember()]
            Friendly = 4,
            [EnumMember()]
            Goofy = 5,
            [EnumMember()]
            Obscure = 6,
            [EnumMember()]
            Raunchy = 7,
        }
        [DataContract(Namespace="http://user.windows.net", Name="MaritalStatusType")]
        public enum MaritalStatusType {
            [EnumMember()]
            Unspecified = 0,
            [EnumMember()]
            Single = 1,
            [EnumMember()]
            Married = 2,
            [EnumMember()]
            Committed = 3,
            [EnumMember()]
            Divorced = 4,
            [EnumMember()]
            Separated = 5,
            [EnumMember()]
            InARelationship = 6,
        }
        [DataContract(Namespace="http://user.windows.net", Name="MusicType")]
        public enum MusicType {
            [EnumMember()]
            Unspecified = 0,
            [EnumMember()]
            Eighties = 1,
            [EnumMember()]
            HipHop = 2,
            [EnumMember()]
            Dance = 3,
            [EnumMember()]
            Rock = 4,
            [EnumMember()]
            Country = 5,
            [EnumMember()]
            Top40 = 6,
            [EnumMember()]
            Classical = 7,
        }
    }
    [DataContract(Namespace="http://user.windows.net", Name="Invitation")]
    public sealed class Invitation {
        string email;
        string invitedBy;
        bool allowAnyoneToAccept;
        /// <summary>
        /// MinValue marks "no expiry set".
        /// </summary>
        DateTimeOffset expires = DateTimeOffset.MinValue;
        string meshObjectName;
        string meshObjectType;
        string meshObjectDescription;
        string secret;
        Uri userInterfaceLink;
        Uri acceptanceLink;
        Uri acceptInvitationLink;
        Uri declineInvitationLink;
        public Invitation() {
        }
        [DataMember(EmitDefaultValue=false, Name="Email")]
        public string Email {
            get {
                return this.email;
            }
            set {
                this.email = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="InvitedBy")]
        public string InvitedBy {
            get {
                return this.invitedBy;
            }
            internal set {
                this.invitedBy = value;
            }
        }
        /// <summary>
        /// False is the default, so false is never written and reads back as false when absent.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Name="AllowAnyoneToAccept")]
        public bool AllowAnyoneToAccept {
            get {
                return this.allowAnyoneToAccept;
            }
            set {
                this.allowAnyoneToAccept = value;
            }
        }
        /// <summary>
        /// Wire form of Expires in UTC. MinValue converts to default(DateTime) and is left out. Any
        /// other value reads back at offset zero, so 18:00-05:00 is written as 23:00 and returns as
        /// 23:00+00:00.
        /// </summary>
        [DataMember(EmitDefaultValue=false, Name="Expires")]
        internal DateTime DataContractExpires {
            get {
                return this.expires.UtcDateTime;
            }
            set {
                this.expires = new DateTimeOffset(value, TimeSpan.Zero);
            }
        }
        /// <summary>
        /// Not a data member; only DataContractExpires above is serialized, so the offset is not
        /// kept across serialization.
        /// </summary>
        public DateTimeOffset Expires {
            get {
                return this.expires;
            }
            set {
                this.expires = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="MeshObjectName")]
        public string MeshObjectName {
            get {
                return this.meshObjectName;
            }
            internal set {
                this.meshObjectName = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="MeshObjectType")]
        public string MeshObjectType {
            get {
                return this.meshObjectType;
            }
            internal set {
                this.meshObjectType = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="MeshObjectDescription")]
        public string MeshObjectDescription {
            get {
                return this.meshObjectDescription;
            }
            internal set {
                this.meshObjectDescription = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="Secret")]
        public string Secret {
            get {
                return this.secret;
            }
            internal set {
                this.secret = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="UserInterfaceLink")]
        public Uri UserInterfaceLink {
            get {
                return this.userInterfaceLink;
            }
            internal set {
                this.userInterfaceLink = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="AcceptanceLink")]
        public Uri AcceptanceLink {
            get {
                return this.acceptanceLink;
            }
            internal set {
                this.acceptanceLink = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="AcceptInvitationLink")]
        public Uri AcceptInvitationLink {
            get {
                return this.acceptInvitationLink;
            }
            internal set {
                this.acceptInvitationLink = value;
            }
        }
        [DataMember(EmitDefaultValue=false, Name="DeclineInvitationLink")]
        public Uri DeclineInvitationLink {
            get {
                return this.declineInvitationLink;
            }
            internal set {
                this.declineInvitationLink = value;
            }
        }
    }
}
