/*
 * Wraps an AtomPub service document and takes from its first workspace the links to the user's
 * mesh, profiles, contacts and scripts, matched by collection title and stored relative to the
 * base URI. For every collection but Script, the first expansion extension found is kept in a
 * dictionary keyed by that relative link, so resources can later be built from it. Loading from
 * Atom keeps the source document for writing back. Plain XML and JSON go through data contract
 * serializers, and all three forms can be saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Syndication;
using System.Xml;
using Microsoft.LiveFX.ResourceModel.Description;
using ServiceDocument = Microsoft.Web.AtomPub.ServiceDocument;
using Workspace = Microsoft.Web.AtomPub.Workspace;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Service Document Resource.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "Service")]
    public sealed class ServiceDocumentResource
    {
        /// <summary>
        /// BaseUri of the service document.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "BaseUri")]
        internal Uri baseUri;

        /// <summary>
        /// MeshLink, a link to the Mesh of the user.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "MeshLink")]
        internal Uri meshLink;

        /// <summary>
        /// ProfilesLink, a link to the UserProfile of the user.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ProfilesLink")]
        internal Uri profilesLink;

        /// <summary>
        /// ContactsLink, a link to the UserContact of the user.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ContactsLink")]
        internal Uri contactsLink;

        /// <summary>
        /// ScriptLink, a link to the Scripts of the user.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ScriptLink")]
        internal Uri scriptLink;

        /// <summary>
        /// Expansion information for collections.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Expansions")]
        internal Dictionary<Uri, ExpansionInfo> expansions;

        /// <summary>
        /// Registers this type under the base resource name and pairs each public link property
        /// with its relation name: mesh, script, profiles and contacts.
        /// </summary>
        private static ResourceDescription Description = new
            ResourceDescription(Resource.BaseDescription.Name, typeof(ServiceDocumentResource), typeof(Resource), true, null)
            .AddProperty(new LinkPropertyDescription("MeshLink", "mesh"))
            .AddProperty(new LinkPropertyDescription("ScriptLink", "script"))
            .AddProperty(new LinkPropertyDescription("ProfilesLink", "profiles"))
            .AddProperty(new LinkPropertyDescription("ContactsLink", "contacts"));

        /// <summary>
        /// The underlying Atom service document.
        /// </summary>
        private readonly ServiceDocument underlyingDocument;

        /// <summary>
        /// Initializes a new instance of the ServiceDocumentResource class
        /// </summary>
        /// <param name="document">The underlying Atom service document.</param>
        public ServiceDocumentResource(ServiceDocument document)
        {
            // A null document fails here, before any Workspaces access.
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Only the first workspace is read, and it must have at least one collection; anything
            // less is rejected with ArgumentException before any field is set.
            if (document.Workspaces == null
                || document.Workspaces.Count < 1
                || document.Workspaces[0] == null
                || document.Workspaces[0].Collections == null
                || document.Workspaces[0].Collections.Count < 1)
            {
                throw new ArgumentException("invalid service document");
            }

            // The source document is kept as given. Only this constructor sets it, since it is not
            // a data member, and SaveAsAtom10 and ToServiceDocument hand it back.
            this.underlyingDocument = document;
            this.baseUri = document.BaseUri;
            Workspace workspace = document.Workspaces[0];
            // Collections are matched by exact, case-sensitive title, and unknown titles are
            // skipped, so a link with no matching collection stays null. If two collections share
            // a title, the later one's link replaces the earlier.
            foreach (Microsoft.Web.AtomPub.ResourceCollection collection in workspace.Collections)
            {
                switch (collection.Title.Text.ToString())
                {
                    case "Mesh":
                        // Links are stored relative to baseUri through MakeBaseRelativeUrl. The
                        // link properties turn them back through GetAbsoluteUri, and expansion
                        // lookups use the same relative form as their key.
                        this.meshLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.meshLink, collection.ElementExtensions);
                        break;

                    case "Profiles":
                        this.profilesLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.profilesLink, collection.ElementExtensions);
                        break;

                    case "Contacts":
                        this.contactsLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        this.LoadExpansion(this.contactsLink, collection.ElementExtensions);
                        break;

                    // Script collections get a link but no expansion lookup.
                    case "Script":
                        this.scriptLink = Resource.MakeBaseRelativeUrl(this.baseUri, collection.Uri);
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the MeshResource from the expansion info.
        /// </summary>
        /// <returns>The loaded MeshResource.</returns>
        public MeshResource LoadMeshResourceFromExpansion()
        {
            ExpansionInfo expansion;
            // A null dictionary means no collection had an expansion, since the dictionary is only
            // created when one is added.
            if (expansions == null || meshLink == null || !expansions.TryGetValue(meshLink, out expansion))
            {
                return null;
            }

            return MeshResource.LoadFromExpansion(expansion);
        }

        /// <summary>
        /// Loads the ResourceCollection from the expansion info.
        /// </summary>
        /// <returns>The loaded ResourceCollection.</returns>
        public ResourceCollection<TEntry> LoadResourceCollectionFromExpansion<TEntry>(Uri url, out string eTag)
            where TEntry : Resource, new()
        {
            // The out value is cleared first so callers see null whenever no expansion is found.
            eTag = null;
            // The caller's URL is brought into the same base-relative form the constructor used,
            // so it can match the stored keys.
            url = Resource.MakeBaseRelativeUrl(this.baseUri, url);
            ExpansionInfo expansion;
            if (expansions == null || !expansions.TryGetValue(url, out expansion))
            {
                return null;
            }

            // The ETag comes from the same expansion entry the collection is built from.
            eTag = expansion.ETag;
            return ResourceCollection.LoadFromExpansion<TEntry>(expansion);
        }

        /// <summary>
        /// Loads resources from the given XmlReader.
        /// </summary>
        /// <param name="reader">The XmlReader to read from.</param>
        /// <returns>The loaded resources.</returns>
        public static ServiceDocumentResource LoadFromAtom10(XmlReader reader)
        {
            // Parses the Atom service document and then runs it through the constructor, so the
            // same workspace and collection checks apply.
            ServiceDocument source = new ServiceDocument();
            source.ReadFrom(reader);

            return new ServiceDocumentResource(source);
        }

        /// <summary>
        /// Loads resources from the given XmlReader.
        /// </summary>
        /// <param name="reader">The XmlReader to read from.</param>
        /// <returns>The loaded resources.</returns>
        public static ServiceDocumentResource LoadFromPlainOldXml(XmlReader reader)
        {
            // Passes no extra known types.
            return LoadFromPlainOldXml(reader, null);
        }

        /// <summary>
        /// Loads resources from the given XmlReader.
        /// </summary>
        /// <param name="reader">The XmlReader to read from.</param>
        /// <returns>The loaded resources.</returns>
        internal static ServiceDocumentResource LoadFromPlainOldXml(XmlReader reader, IEnumerable<Type> knownTypes)
        {
            // The serializer comes from ResourceSerializerProvider for this type plus any extra
            // known types. Reading does not run the constructor, so the fields come only from the
            // data members and the underlying Atom document is not set.
            DataContractSerializer ds = ResourceSerializerProvider.GetDefaultSerializer(
                typeof(ServiceDocumentResource),
                knownTypes);

            return (ServiceDocumentResource)ds.ReadObject(reader);

        }

        /// <summary>
        /// Loads resources from the given Stream.
        /// </summary>
        /// <param name="inputStream">The Stream to read from.</param>
        /// <returns>The loaded resources.</returns>
        public static ServiceDocumentResource LoadFromJson(Stream inputStream)
        {
            return LoadFromJson(inputStream, null);
        }

        /// <summary>
        /// Loads resources from the given Stream.
        /// </summary>
        /// <param name="inputStream">The Stream to read from.</param>
        /// <returns>The loaded resources.</returns>
        internal static ServiceDocumentResource LoadFromJson(Stream inputStream, IEnumerable<Type> knownTypes)
        {
            // JSON reading uses the same data member names as the XML contract, including the
            // Expansions dictionary keyed by Uri.
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(ServiceDocumentResource),
                knownTypes);
            return (ServiceDocumentResource)ds.ReadObject(inputStream);
        }

        /// <summary>
        /// Behaves the same as the constructor and throws the same exceptions.
        /// </summary>
        public static ServiceDocumentResource FromServiceDocument(ServiceDocument document)
        {
            return new ServiceDocumentResource(document);
        }

        /// <summary>
        /// Saves the service document as Plain-Old-Xml.
        /// </summary>
        /// <param name="writer">The XmlWriter to write to.</param>
        public void SaveAsPlainOldXml(XmlWriter writer)
        {
            this.SaveAsPlainOldXml(writer, null);
        }

        /// <summary>
        /// Saves the service document as Plain-Old-Xml.
        /// </summary>
        /// <param name="writer">The XmlWriter to write to.</param>
        internal void SaveAsPlainOldXml(XmlWriter writer, IEnumerable<Type> knownTypes)
       {
            // Writes the current field values, not the Atom document, so links and expansions
            // appear under their data member names.
            DataContractSerializer ds = ResourceSerializerProvider.GetDefaultSerializer(typeof(ServiceDocumentResource), knownTypes);
            ds.WriteObject(writer, this);
       }

        /// <summary>
        /// Saves the service document as JSON.
        /// </summary>
        /// <param name="outputStream">The Stream to write to.</param>
        public void SaveAsJson(Stream outputStream)
        {
            this.SaveAsJson(outputStream, null);
        }

        /// <summary>
        /// Saves the service document as JSON.
        /// </summary>
        /// <param name="outputStream">The Stream to write to.</param>
        internal void SaveAsJson(Stream outputStream, IEnumerable<Type> knownTypes)
        {
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(ServiceDocumentResource),
                knownTypes);
            ds.WriteObject(outputStream, this);
        }

        /// <summary>
        /// Saves the service document as ATOM 1.0.
        /// </summary>
        /// <param name="writer">The XmlWriter to write to.</param>
        public void SaveAsAtom10(XmlWriter writer)
        {
            // Writes the document kept from construction; the link fields and expansions held here
            // are not written back into it. One read from plain XML or JSON has none and writes
            // the document built from them.
            (this.underlyingDocument ?? this.CreateServiceDocument()).WriteTo(writer);
        }

        /// <summary>
        /// Converts the ServiceDocumentResource into an ATOM Service Document
        /// </summary>
        /// <returns>An instance of the ServiceDocument</returns>
        public ServiceDocument ToServiceDocument()
        {
            // Returns the same instance this object holds, or, when it was read from plain XML or
            // JSON, a new one with a collection for each link and its expansion.
            return this.underlyingDocument ?? this.CreateServiceDocument();
        }

        /// <summary>
        /// Builds an Atom service document from the links and expansions: one workspace holding a
        /// collection, titled as the constructor matches it, for each link that is set.
        /// </summary>
        private ServiceDocument CreateServiceDocument()
        {
            Workspace workspace = new Workspace();
            foreach (KeyValuePair<string, Uri> link in new Dictionary<string, Uri> { { "Mesh", this.meshLink }, { "Profiles", this.profilesLink }, { "Contacts", this.contactsLink }, { "Script", this.scriptLink } })
            {
                if (link.Value != null)
                {
                    Microsoft.Web.AtomPub.ResourceCollection collection = new Microsoft.Web.AtomPub.ResourceCollection { Title = new TextSyndicationContent(link.Key), Link = Resource.GetAbsoluteUri(this.baseUri, link.Value) };
                    ExpansionInfo expansion;
                    if (this.expansions != null && this.expansions.TryGetValue(link.Value, out expansion))
                    {
                        collection.ElementExtensions.Add(Resource.CreateExpansionElementExtension(expansion));
                    }

                    workspace.Collections.Add(collection);
                }
            }

            ServiceDocument document = new ServiceDocument { BaseUri = this.baseUri };
            ((System.ServiceModel.Syndication.ServiceDocument)document).Workspaces.Add(workspace);
            return document;
        }

        /// <summary>
        /// Gets the MeshLink of service doc.
        /// </summary>
        public Uri MeshLink
        {
            // Computed on each call from the stored relative link and baseUri.
            get { return Resource.GetAbsoluteUri(this.baseUri, this.meshLink); }
        }

        /// <summary>
        /// Gets the BaseUri of service doc.
        /// </summary>
        public Uri BaseUri
        {
            get { return this.baseUri; }
        }

        /// <summary>
        /// Gets the ScriptLink of service doc.
        /// </summary>
        public Uri ScriptLink
        {
            get { return Resource.GetAbsoluteUri(this.baseUri, this.scriptLink); }
        }

        /// <summary>
        /// Gets the profiles link (i.e. UserProfile) of the user.
        /// </summary>
        public Uri ProfilesLink
        {
            get { return Resource.GetAbsoluteUri(this.baseUri, this.profilesLink); }
        }

        /// <summary>
        /// Gets the contacts link (i.e. UserContact) of the user.
        /// </summary>
        public Uri ContactsLink
        {
            get { return Resource.GetAbsoluteUri(this.baseUri, this.contactsLink); }
        }

        /// <summary>
        /// Expansion data for this service document.
        /// </summary>
        internal Dictionary<Uri, ExpansionInfo> Expansions
        {
            // Created on first access, so LoadExpansion builds it only when an expansion is
            // actually found.
            get
            {
                if (expansions == null)
                {
                    expansions = new Dictionary<Uri, ExpansionInfo>();
                }

                return expansions;
            }
        }

        /// <summary>
        /// Reads from the given extension.
        /// </summary>
        /// <param name="extension">the extension to read from.</param>
        private static object ReadFromExtension(SyndicationElementExtension extension, DataContractSerializer deserializer)
        {
            // The reader from the extension is disposed once the deserializer has read the object
            // from it.
            using (XmlReader r = extension.GetReader())
            {
                return deserializer.ReadObject(r);
            }
        }

        /// <summary>
        /// Loads expansion info from the given extension.
        /// </summary>
        /// <param name="url">The url that this expansion is for.</param>
        /// <param name="extensions">The list of extensions to search.</param>
        private void LoadExpansion(Uri url, Collection<SyndicationElementExtension> extensions)
        {
            // A collection with no extensions adds nothing.
            if (extensions == null
                || extensions.Count <= 0)
            {
                return;
            }

            foreach (SyndicationElementExtension extension in extensions)
            {
                // Extensions that are not expansions yield null and are passed over. The first one
                // that yields an expansion is stored and the rest are ignored.
                ExpansionInfo expansion = Resource.ReadExpansionElementExtension(extension);
                if (expansion != null)
                {
                    // Dictionary.Add throws ArgumentException if the same relative link already
                    // has an entry, as when two collections resolve to one URL.
                    this.Expansions.Add(url, expansion);
                    return;
                }
            }
        }
    }
}
