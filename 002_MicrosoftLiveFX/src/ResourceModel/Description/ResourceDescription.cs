/*
 * Builds serializable descriptions of a resource's address template: query options, authentication
 * and concurrency settings, relationships, subscription flag, supported operations, and an XML
 * schema exported from the resource type's data contract. The base constructor fills the parts
 * every resource shares. The collection, document and entry constructors then append their own
 * query options and operations, so each list runs base entries first, then derived ones. Each
 * ResourceOperationDescription fills its media types, status codes and headers from its method
 * name. The save methods write a description as XML through a data contract serializer or as JSON,
 * and the file-path overloads create or overwrite the file first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Microsoft.LiveFX.ResourceModel.Description
{
    /// <summary>
    /// Base of the three resource kinds. All constructors are internal, so only this assembly
    /// creates descriptions. The Order values fix element order within this class; the data
    /// contract serializer writes base members before derived ones, so a derived member with the
    /// same Order number still comes after these.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceDescription")]
    public abstract class ResourceDescription
    {
        /// <summary>
        /// Internal so the collection subclass can append its options after the three common ones.
        /// EmitDefaultValue false drops the element only when the list is null, and the constructor
        /// never leaves it null.
        /// </summary>
        [DataMember(Name = "QueryParameters", EmitDefaultValue = false, Order = 3)]
        internal List<QueryParameter> queryParameters = new List<QueryParameter>();

        [DataMember(Name = "UriTemplate", EmitDefaultValue = false, Order = 1)]
        private string template;

        /// <summary>
        /// EmitDefaultValue is left on, so this is written even when it holds the enum's zero
        /// value; the same goes for ConcurrencyControl and IsSubscribable.
        /// </summary>
        [DataMember(Name = "AuthenticationModel", Order = 2)]
        private AuthenticationOptions authentication;

        /// <summary>
        /// The initializer is always overwritten by the constructor argument; the document kind
        /// passes None.
        /// </summary>
        [DataMember(Name = "ConcurrencyControl", Order = 4)]
        private ConcurrencyControlOptions concurrencyOptions = ConcurrencyControlOptions.Optimistic;

        /// <summary>
        /// Filled once from the rels array and exposed only as freshly converted links.
        /// </summary>
        [DataMember(Name = "Relationships", EmitDefaultValue = false, Order = 5)]
        private List<Relationship> relationships = new List<Relationship>();

        /// <summary>
        /// Internal so subclasses can add their methods after OPTIONS, which the base constructor
        /// always puts first.
        /// </summary>
        [DataMember(Name = "SupportedMethods", EmitDefaultValue = false, Order = 7)]
        internal List<ResourceOperationDescription> operationsMetadata = new List<ResourceOperationDescription>();

        [DataMember(Name = "IsSubscribable", Order = 8)]
        private bool isSubscribable;

        /// <summary>
        /// Only this element is serialized. The parsed XmlSchema below has no DataMember, and
        /// deserialization does not run the constructor, so after a read ResourceSchema is null
        /// while this element is restored.
        /// </summary>
        [DataMember(Name = "ResourceSchema", EmitDefaultValue = false, Order = 20)]
        private XmlElement resourceSchemaElement;
        private XmlSchema resourceSchema;

        /// <summary>
        /// rels must not be null, because AddRange throws on a null array. If resourceType cannot
        /// be exported as a data contract, both schema fields stay null.
        /// </summary>
        internal ResourceDescription(string template, Type resourceType, Relationship[] rels, bool isSubscribable, AuthenticationOptions authentication, ConcurrencyControlOptions concurrencyOptions)
        {
            this.template = template;            
            this.isSubscribable = isSubscribable;
            this.authentication = authentication;
            this.concurrencyOptions = concurrencyOptions;
            this.relationships.AddRange(rels);

            // Names must stay unique across base and subclass additions, because QueryParameters
            // copies them into a dictionary whose Add throws on a repeated key.
            queryParameters.Add(new QueryParameter("$expand", "<name of the link relationship>"));
            queryParameters.Add(new QueryParameter("$format", "json, pox, xml, atom, rss"));
            queryParameters.Add(new QueryParameter("$callback", "json-p callback name"));
            
            // OPTIONS gets only the five common media types. The null reaches the params parameter
            // as a null array, which the operation constructor skips.
            operationsMetadata.Add(new ResourceOperationDescription("OPTIONS", null));
            // Runs after the lists are filled and sets resourceSchema through the out argument.
            this.resourceSchemaElement = GetSchemaFromType(resourceType, out this.resourceSchema);
        }

        /// <summary>
        /// Each subclass answers these either from its own serialized fields or with a fixed false.
        /// </summary>
        public abstract bool IsOfflineEditable { get; }
        public abstract bool SupportsPagination { get; }
        public abstract bool SuportsIncrementalReads { get; }
        public abstract bool IsExtensible { get; }

        public string Template
        {
            get { return this.template; }
        }

        /// <summary>
        /// The same constant for every description; it has no DataMember, so it is not serialized.
        /// </summary>
        public string Version
        {
            get { return "0.1"; }
        }

        /// <summary>
        /// Builds a new dictionary on every read, so editing the result never changes the
        /// description. For a collection it holds eight entries: the three common options plus the
        /// five the collection constructor adds.
        /// </summary>
        public IDictionary<string, string> QueryParameters
        {
            get
            {
                IDictionary<string, string> values = new Dictionary<string, string>();
                foreach (QueryParameter qp in queryParameters)
                {
                    values.Add(qp.Name, qp.Values);
                }

                return values;
            }
        }

        /// <summary>
        /// A read-only wrapper over the live list, not a copy, so operations added later by a
        /// subclass constructor show through it.
        /// </summary>
        public ReadOnlyCollection<ResourceOperationDescription> Operations
        {
            get { return this.operationsMetadata.AsReadOnly(); }
        }

        public ConcurrencyControlOptions ConcurrencyControlOptions
        {
            get { return this.concurrencyOptions; }
        }

        public bool IsSubscribable
        {
            get { return this.isSubscribable; }
        }

        /// <summary>
        /// Null when the type could not be exported or after deserialization, as noted for the
        /// element field.
        /// </summary>
        public XmlSchema ResourceSchema
        {
            get { return this.resourceSchema; }
        }

        public string Authentication
        {
            get
            {
                Attribute[] attribs = (Attribute[])this.authentication.GetType().GetField(this.authentication.ToString()).GetCustomAttributes(typeof(EnumMemberAttribute), true);
                if (attribs != null && attribs.Length > 0)
                {
                    return ((EnumMemberAttribute)attribs[0]).Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Converts every stored relationship again on each read and returns a new list in stored
        /// order.
        /// </summary>
        public ReadOnlyCollection<SyndicationLink> Relationships
        {
            get
            {
                List<SyndicationLink> returnValue = new List<SyndicationLink>();
                foreach (Relationship r in relationships)
                {
                    returnValue.Add(r.ToSyndicationLink());
                }
                return returnValue.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns the first exported schema in the root element's namespace as an XmlElement, and
        /// the same schema object through the out parameter. If the type cannot be exported, or
        /// nothing was exported, both results are null.
        /// </summary>
        private static XmlElement GetSchemaFromType(Type type, out XmlSchema resourceSchema)
        {
            resourceSchema = null;
            XsdDataContractExporter exporter = new XsdDataContractExporter();
            if (!exporter.CanExport(type))
            {
                return null;
            }

            exporter.Export(type);
            if (exporter.Schemas.Count == 0)
            {
                return null;
            }

            // Only schemas in the root element's namespace are considered. Schemas for referenced
            // types in other namespaces are left out.
            XmlQualifiedName name = exporter.GetRootElementName(type);
            string ns = name.Namespace;
            XmlDocument doc = new XmlDocument();
            foreach (XmlSchema schema in exporter.Schemas.Schemas(ns))
            {
                resourceSchema = schema;
                // Writing the schema to memory and loading it back turns it into an XmlDocument
                // whose root element can be stored in the serialized field. Flush pushes buffered
                // output into the stream, and Seek rewinds it so Load reads the whole document.
                using (Stream memoryStream = new MemoryStream())
                using (XmlWriter writer = XmlWriter.Create(memoryStream))
                {
                    schema.Write(writer);
                    writer.Flush();
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    doc.Load(memoryStream);
                    // Keeps only the first matching schema. Breaking out of the using blocks still
                    // disposes the writer and the stream.
                    break;
                }
            }

            // Null when no schema in that namespace existed, because then the loop body never ran.
            return doc.DocumentElement;
        }

        /// <summary>
        /// An empty path throws ArgumentNullException, just like a null one. FileMode.Create
        /// truncates an existing file.
        /// </summary>
        public void SaveAsPlainOldXml(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsPlainOldXml(fileStream);
            }
        }

        /// <summary>
        /// Same path checks and overwrite behaviour as the XML file overload.
        /// </summary>
        public void SaveAsJSon(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsJSon(fileStream);
            }
        }

        /// <summary>
        /// Writes UTF-8 with no XML declaration. XmlWriterSettings leaves CloseOutput false, so
        /// disposing the writer leaves the caller's stream open.
        /// </summary>
        public void SaveAsPlainOldXml(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                this.SaveAsPlainOldXml(writer);
                writer.Flush();
            }
        }

        /// <summary>
        /// The caller owns the writer and any settings on it; nothing here closes or flushes it.
        /// </summary>
        public void SaveAsPlainOldXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Built for the runtime subclass type plus Resource.KnownTypes, so the root element
            // carries the subclass's contract name, such as ResourceEntryDescription.
            DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(this.GetType());
            serializer.WriteObject(writer, this);
        }

        public void SaveAsJSon(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The JSON path builds a serializer for the runtime type alone, without the extra
            // known types the XML path adds.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(this.GetType());
            serializer.WriteObject(stream, this);
        }
    }

    /// <summary>
    /// Collection resource. It adds filtering, paging and sorting options, and its operations come
    /// out in the order OPTIONS, POST, GET.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceCollectionDescription")]
    internal sealed class ResourceCollectionDescription : ResourceDescription
    {
        [DataMember(Name = "IsOfflineEditable", Order = 8)]
        private bool offlineEditable;

        [DataMember(Name = "SupportsPaginatedReads", Order = 9)]
        private bool supportsPaginatedReads;

        [DataMember(Name = "SupportsIncrementalReads", Order = 10)]
        private bool supportsIncrementalReads;

        internal ResourceCollectionDescription(string template, Type resourceType, Relationship[] rels, bool isExtensible, bool isSubscribable, bool offlineEditable, bool supportsPaginatedReads, bool supportsIncrementalReads, AuthenticationOptions authentication, ConcurrencyControlOptions concurrencyOptions)
            : base(template, resourceType, rels, isSubscribable, authentication, concurrencyOptions)
        {                        
            // These three flags are serialized after all base members and returned by the matching
            // overrides.
            this.offlineEditable = offlineEditable;
            this.supportsIncrementalReads = supportsIncrementalReads;
            this.supportsPaginatedReads = supportsPaginatedReads;

            // Collection-only options, appended after $expand, $format and $callback.
            this.queryParameters.Add(new QueryParameter("$filter", "<where clause of the query>"));
            this.queryParameters.Add(new QueryParameter("$skip", "<number of pages of a collection you want to skip>"));
            this.queryParameters.Add(new QueryParameter("$top", "<number of top pages you want to fetch>"));
            this.queryParameters.Add(new QueryParameter("$orderBy", "<sort by a property name>"));
            this.queryParameters.Add(new QueryParameter("desc", "<sort by descending on a property name>"));

            // POST adds the entry media type and GET the feed type, each after the five common
            // types, so each operation lists six media types.
            this.operationsMetadata.Add(new ResourceOperationDescription("POST", new MediaType[] { MediaType.AtomEntry }));
            this.operationsMetadata.Add(new ResourceOperationDescription("GET", new MediaType[] { MediaType.AtomFeed }));
        }

        public override bool IsOfflineEditable
        {
            get { return this.offlineEditable; }
        }

        public override bool SupportsPagination
        {
            get { return this.supportsPaginatedReads; }
        }

        public override bool SuportsIncrementalReads
        {
            get { return this.supportsIncrementalReads; }
        }

        /// <summary>
        /// Always false for collections, whatever the constructor was given.
        /// </summary>
        public override bool IsExtensible
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Document resource. Authentication is fixed to UserAndDelegatedAuth and concurrency to None,
    /// all four capability flags are false, and the operations are OPTIONS then GET.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceDocumentDescription")]
    internal sealed class ResourceDocumentDescription : ResourceDescription
    {
        internal ResourceDocumentDescription(string template, Type resourceType, Relationship[] rels, bool isSubscribable)
            : base(template, resourceType, rels, isSubscribable, AuthenticationOptions.UserAndDelegatedAuth, ConcurrencyControlOptions.None)
        {            
            // GET adds the service-document media type to the five common ones.
            this.operationsMetadata.Add(new ResourceOperationDescription("GET", new MediaType[] { MediaType.ServiceDocument }));
        }

        public override bool IsOfflineEditable
        {
            get { return false; }
        }

        public override bool SupportsPagination
        {
            get { return false; }
        }

        public override bool SuportsIncrementalReads
        {
            get { return false; }
        }

        public override bool IsExtensible
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Entry resource. Its operations are OPTIONS, GET, PUT, DELETE. Beyond the base members, only
    /// the extensibility flag is stored and serialized.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceEntryDescription")]
    internal sealed class ResourceEntryDescription : ResourceDescription
    {
        [DataMember(Name = "IsExtensible", Order = 9)]
        private bool isExtensible;

        internal ResourceEntryDescription(string template, Type resourceType, Relationship[] rels, bool isExtensible, bool isSubscribable, AuthenticationOptions authentication, ConcurrencyControlOptions concurrencyOptions)
            : base(template, resourceType, rels, isSubscribable, authentication, concurrencyOptions)
        {
            this.isExtensible = isExtensible;
            
            this.operationsMetadata.Add(new ResourceOperationDescription("GET", new MediaType[] { MediaType.AtomEntry }));
            this.operationsMetadata.Add(new ResourceOperationDescription("PUT", new MediaType[] { MediaType.AtomEntry }));
            // DELETE passes null and so keeps only the five common media types.
            this.operationsMetadata.Add(new ResourceOperationDescription("DELETE", null));
        }

        public override bool IsOfflineEditable
        {
            get { return false; }
        }

        public override bool SupportsPagination
        {
            get { return false; }
        }

        public override bool SuportsIncrementalReads
        {
            get { return false; }
        }

        public override bool IsExtensible
        {
            get { return this.isExtensible; }
        }
    }

    /// <summary>
    /// One HTTP method with its media types, expected status codes and request and response
    /// headers. The constructor fills all of these from the method name, and nothing changes them
    /// afterwards except the internal mediaTypes list.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceOperation")]
    public sealed class ResourceOperationDescription
    {
        [DataMember(Name = "Name", Order = 1)]
        private string name;

        [DataMember(Name = "MediaTypes", EmitDefaultValue = false, Order = 2)]
        internal List<MediaType> mediaTypes = new List<MediaType>();

        [DataMember(Name = "ExpectedStatusCodes", Order = 3)]
        private List<StatusCodes> supportedStatusCodes = new List<StatusCodes>();

        [DataMember(Name = "CommonRequestHeaders", Order = 4)]
        private List<RequestHeader> supportedRequestHeaders = new List<RequestHeader>();

        [DataMember(Name = "CommonResponseHeaders", Order = 5)]
        private List<ResponseHeader> supportedResponseHeaders = new List<ResponseHeader>();

        /// <summary>
        /// Every operation starts with the same five media types, then any extra ones in the given
        /// order. Status codes always begin with OK and InternalServerError.
        /// </summary>
        internal ResourceOperationDescription(string name, params MediaType[] additionalMediaTypes)
        {
            this.name = name;

            mediaTypes.Add(MediaType.JSon);
            mediaTypes.Add(MediaType.PlainOldXml);
            mediaTypes.Add(MediaType.BinaryXml);
            mediaTypes.Add(MediaType.RSS);
            mediaTypes.Add(MediaType.Atom);

            // A null or empty array adds nothing. Extra types are appended without checking for
            // repeats.
            if (additionalMediaTypes != null && additionalMediaTypes.Length > 0)
            {
                foreach (MediaType mediaType in additionalMediaTypes)
                {
                    mediaTypes.Add(mediaType);
                }
            }

            supportedStatusCodes.Add(StatusCodes.OK);
            supportedStatusCodes.Add(StatusCodes.InternalServerError);

            // Names are compared case-sensitively. A name outside GET, POST, PUT and DELETE, such
            // as OPTIONS, ends with just OK and InternalServerError, the Authorization and Cookie
            // request headers, and the SetCookie response header.
            if (this.name == "GET")
            {
                // Counting the common headers added at the end, GET ends with six request headers
                // and six response headers.
                supportedRequestHeaders.Add(RequestHeader.Accept);
                supportedRequestHeaders.Add(RequestHeader.ContentLength);
                supportedRequestHeaders.Add(RequestHeader.ContentType);
                supportedRequestHeaders.Add(RequestHeader.IfModifiedSince);

                supportedResponseHeaders.Add(ResponseHeader.ETag);
                supportedResponseHeaders.Add(ResponseHeader.Location);
                supportedResponseHeaders.Add(ResponseHeader.ContentLocation);
                supportedResponseHeaders.Add(ResponseHeader.ContentLength);
                supportedResponseHeaders.Add(ResponseHeader.ContentType);
            }
            else if (this.name == "POST")
            {
                // POST expects OK, InternalServerError and Created.
                supportedStatusCodes.Add(StatusCodes.Created);

                supportedRequestHeaders.Add(RequestHeader.Accept);
                supportedRequestHeaders.Add(RequestHeader.Slug);
                supportedRequestHeaders.Add(RequestHeader.ParentId);
                supportedRequestHeaders.Add(RequestHeader.SyncBy);
                supportedRequestHeaders.Add(RequestHeader.SyncId);
                supportedRequestHeaders.Add(RequestHeader.ContentLength);
                supportedRequestHeaders.Add(RequestHeader.ContentType);
                supportedRequestHeaders.Add(RequestHeader.ContentLength);
                supportedRequestHeaders.Add(RequestHeader.ContentType);

                supportedResponseHeaders.Add(ResponseHeader.ETag);
                supportedResponseHeaders.Add(ResponseHeader.Location);
                supportedResponseHeaders.Add(ResponseHeader.ContentLocation);
                supportedResponseHeaders.Add(ResponseHeader.ContentLength);
                supportedResponseHeaders.Add(ResponseHeader.ContentType);
            }
            else if (this.name == "PUT")
            {
                // PUT expects OK, InternalServerError and PreconditionFailed, and lists IfMatch
                // plus two content request headers before the common ones.
                supportedStatusCodes.Add(StatusCodes.PreconditionFailed);

                supportedRequestHeaders.Add(RequestHeader.IfMatch);
                supportedRequestHeaders.Add(RequestHeader.ContentLength);
                supportedRequestHeaders.Add(RequestHeader.ContentType);
                supportedResponseHeaders.Add(ResponseHeader.ETag);
                supportedResponseHeaders.Add(ResponseHeader.Location);
                supportedResponseHeaders.Add(ResponseHeader.ContentLocation);
                supportedResponseHeaders.Add(ResponseHeader.ContentLength);
                supportedResponseHeaders.Add(ResponseHeader.ContentType);
            }
            else if (this.name == "DELETE")
            {
                // DELETE declares no content headers, so its only response header is SetCookie.
                supportedStatusCodes.Add(StatusCodes.PreconditionFailed);
                supportedRequestHeaders.Add(RequestHeader.IfMatch);
            }

            // Added for every method, so these always come last in both header lists.
            supportedRequestHeaders.Add(RequestHeader.Authorization);
            supportedRequestHeaders.Add(RequestHeader.Cookie);
            supportedResponseHeaders.Add(ResponseHeader.SetCookie);
        }

        public string OperationName
        {
            get { return name; }
        }

        public ReadOnlyCollection<string> MediaTypes
        {
            get
            {
                List<string> medias = new List<string>();
                foreach (MediaType m in this.mediaTypes)
                {
                    Attribute[] attribs = (Attribute[])m.GetType().GetField(m.ToString()).GetCustomAttributes(typeof(EnumMemberAttribute), true);
                    if (attribs != null && attribs.Length > 0 && attribs[0] is EnumMemberAttribute)
                    {
                        EnumMemberAttribute member = attribs[0] as EnumMemberAttribute;
                        medias.Add(member.Value);
                    }
                }

                return medias.AsReadOnly();
            }
        }

        public ReadOnlyCollection<System.Net.HttpStatusCode> SupportedStatusCodes
        {
            get
            {
                List<System.Net.HttpStatusCode> statusCodes = new List<System.Net.HttpStatusCode>();
                foreach (StatusCodes code in this.supportedStatusCodes)
                {
                    System.Net.HttpStatusCode httpCode = (System.Net.HttpStatusCode)Convert.ChangeType(code, typeof(int), null);
                    statusCodes.Add(httpCode);
                }

                return statusCodes.AsReadOnly();
            }
        }

        public ReadOnlyCollection<System.Net.HttpRequestHeader> SupportedRequestHeaders
        {
            get
            {
                List<System.Net.HttpRequestHeader> headers = new List<System.Net.HttpRequestHeader>();
                foreach (RequestHeader header in this.supportedRequestHeaders)
                {
                    System.Net.HttpRequestHeader httpHeader = (System.Net.HttpRequestHeader)Convert.ChangeType(header, typeof(int));
                    headers.Add(httpHeader);
                }

                return headers.AsReadOnly();
            }
        }

        public ReadOnlyCollection<System.Net.HttpResponseHeader> SupportedResponseHeaders
        {
            get
            {
                List<System.Net.HttpResponseHeader> headers = new List<System.Net.HttpResponseHeader>();
                foreach (ResponseHeader header in this.supportedResponseHeaders)
                {
                    System.Net.HttpResponseHeader httpHeader = (System.Net.HttpResponseHeader)Convert.ChangeType(header, typeof(int));
                    headers.Add(httpHeader);
                }

                return headers.AsReadOnly();
            }
        }
    }
}
