/*
 * Models one entry of a data feed and converts it to and from a syndication item by overriding the
 * base Resource hooks for links, categories, element extensions and content. Type travels as a
 * category, and the media, thumbnail, web-ready and parent URLs travel as links. ParentId and
 * MediaResource live in a DataEntryResourceContent. When an edit-media link is present the entry
 * is a media link entry: its content element becomes a URL to the media, and its own fields move
 * into a Properties element extension. FeedSync data, including conflicting versions of the entry,
 * is kept in one Sync object and carried as a sync element extension, with the nested
 * ConflictItemFormatter turning each conflict into or out of a DataEntryResource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;
using Microsoft.Internal.Web.Utils;
using Microsoft.LiveFX.Client;
using Microsoft.LiveFX.ResourceModel.Description;
using Microsoft.Web.FeedSync;
using FeedSync = Microsoft.Web.FeedSync;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// Represents a single entry in a Mesh Data Feed
	/// </summary>
	[DataContractAttribute(Name = "DataEntry", Namespace = "http://user.windows.net")]
	public sealed class DataEntryResource : Resource, IFeedSyncItem {
		/// <summary>
		/// Type of the data entry
		/// </summary>
		private string type;
		/// <summary>
		/// Kept on the entry itself rather than in content; SaveSyndicationCategories and
		/// LoadSyndicationCategory carry it as a category under the data-entry scheme.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "Type")]
		public string Type {
			get { return this.type; }
			set { this.type = value; }
		}

		#region Properties

		/// <summary>
		/// Determines whether the Media Link Entry
		/// </summary>
		public bool IsMediaLinkEntry {
			// This flag switches both LoadDataEntryResourceContent and SaveSyndicationContent
			// between the inline content element and the Properties element extension, and it
			// makes ContentMediaType report the media's type.
			get { return this.editMediaLink != null; }
		}

		/// <summary>
		/// Edit media link
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "EditMediaLink")]
		internal Uri editMediaLink;
		/// <summary>
		/// The field holds whatever MakeBaseRelativeUrl returns for the current BaseUri, and the
		/// getter passes it back through GetAbsoluteUri. SaveSyndicationLinks writes the stored
		/// field, not the getter's value. The three link properties below follow the same pattern.
		/// </summary>
		public Uri EditMediaLink {
			get { return GetAbsoluteUri(this.BaseUri, this.editMediaLink); }
			internal set { this.editMediaLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>
		/// Thumbnail image link
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "ThumbnailImageLink")]
		internal Uri thumbnailImageLink;
		public Uri ThumbnailLink {
			get { return GetAbsoluteUri(this.BaseUri, this.thumbnailImageLink); }
			internal set { this.thumbnailImageLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>
		/// WebReadyImage link
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "WebreadyImageLink")]
		internal Uri webreadyImageLink;
		public Uri WebReadyImageLink {
			get { return GetAbsoluteUri(this.BaseUri, this.webreadyImageLink); }
			internal set { this.webreadyImageLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>
		/// Link to the data entry resource of the parent entry of this entry
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "ParentEntryLink")]
		internal Uri parentEntryLink;
		public Uri ParentEntryLink {
			get { return GetAbsoluteUri(this.BaseUri, this.parentEntryLink); }
			internal set { this.parentEntryLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>
		/// Parent identifier
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "ParentId")]
		public string ParentId {
			get {
				// Returns null when no content object exists; the setter writes straight into the
				// content object without that check.
				return this.IsContentNull ? null : this.Content.ParentId;
			}
			set {
				this.Content.ParentId = value;
			}
		}

		/// <summary>
		/// Information regarding the media resource
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name="MediaResource")]
		public MediaResource MediaResource {
			get {
				// Stored in the content object, so for a media link entry it is serialized inside
				// the Properties extension, not beside the media URL.
				return this.IsContentNull ? null : this.Content.MediaResource;
			}
			internal set {
				this.Content.MediaResource = value;
			}
		}

		#endregion

		#region FeedSync

		/// <summary>
		/// Feed sync object for the entry
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "Sync")]
		internal FeedSync.DataContract.Sync DataContractSync {
			// Each read builds a new data-contract wrapper from the sync field, and each write
			// converts the wrapper back with ToSync; null maps to null in both directions.
			get {
				if (this.sync == null) {
					return null;
				}

				return new FeedSync.DataContract.Sync(this.sync);
			}

			set {
				if (value == null) {
					this.sync = null;
				} else {
					this.sync = value.ToSync();
				}
			}
		}
		/// <summary>
		/// Shared by Sync, DataContractSync, IsSyncEntry, EmitJson, SaveExtensions and
		/// LoadElementExtension; a non-null value is what makes the entry a sync entry.
		/// </summary>
		private FeedSync.Sync sync;
		public FeedSync.Sync Sync {
			get { return this.sync; }
			set { this.sync = value; }
		}

		/// <summary>
		/// Determines if the current <see cref="DataEntryResource"/> is a sync entry.
		/// </summary>
		public bool IsSyncEntry { 
			get { return this.sync != null; } 
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for the data entry resource
		/// </summary>
		public DataEntryResource() {
		}

		/// <summary>
		/// Constructor for Data Entry Resource
		/// </summary>
		/// <param name="title">Title of the entry</param>
		public DataEntryResource(string title) : base(title) {
		}

		/// <summary>
		/// Constructs a DataEntryResource from a SyndicationItem. A Resource is created by deserializing the specific extensions from the 
		/// specified SyndicationItem.
		/// </summary>
		/// <param name="source">The SyndicationItem to populate the Mesh Resource from.</param>
		public DataEntryResource(SyndicationItem source)
			: base(source) {
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// The Resource Content object
		/// </summary>
		private DataEntryResourceContent Content {
			get { return (DataEntryResourceContent)this.ResourceContent; }
		}

		#endregion

		#region User Data Methods

		/// <summary>
		/// Gets arbitrary user data set with SetUserData
		/// </summary>
		/// <typeparam name="T">Type of the data. It is required to be serializable using 
		/// the default WCF DataContractSerializer.</typeparam>
		/// <returns></returns>
		public T GetUserData<T>() {
			return this.GetUserDataHelper<T>();
		}

		/// <summary>
		/// Sets arbitrary user data.
		/// This data is not downloaded until it is first requested by the user.
		/// This data is persisted on the server and is available for client applications 
		/// to consume.
		/// </summary>
		/// <typeparam name="T">Type of the data. It is required to be serializable using 
		/// the default WCF DataContractSerializer.</typeparam>
		/// <param name="userData">The data to be set on the Resource.</param>
		public void SetUserData<T>(T userData) {
			this.SetUserDataHelper(userData);
		}

		#endregion

		#region Not Directly Mesh User (internal members)

		/// <summary>
		/// Determines whether the given syndication element extension is the FeedSync extension
		/// </summary>
		/// <param name="elementExtension">Element extension for the syndication item</param>
		/// <returns>Whether the given element extension is the FeedSync element</returns>
		internal static bool IsSyncElementExtension(SyndicationElementExtension elementExtension) {
			// The namespace is compared ignoring case, while the local name must be exactly "sync"
			// under ordinal comparison; a null extension never matches.
			return elementExtension != null &&
				string.Compare(elementExtension.OuterNamespace, "http://feedsync.org/2007/feedsync", StringComparison.OrdinalIgnoreCase) == 0 &&
				string.CompareOrdinal(elementExtension.OuterName, "sync") == 0;
		}

		/// <summary>
		/// Determines whether the given syndication element extension is the Mesh property extension
		/// </summary>
		/// <param name="elementExtension">Element extension for the syndication item</param>
		/// <returns>Whether the given element extension is the Mesh property element</returns>
		internal static bool IsMeshPropertyElementExtension(SyndicationElementExtension elementExtension) {
			// Same matching rule as the sync check: case-insensitive namespace, exact local name
			// "Properties".
			return elementExtension != null &&
				   string.Compare(elementExtension.OuterNamespace, "http://user.windows.net", StringComparison.OrdinalIgnoreCase) == 0 &&
				   string.CompareOrdinal(elementExtension.OuterName, "Properties") == 0;
		}

		/// <summary>
		/// Loads the content from the given <see cref="SyndicationItem"/>
		/// </summary>
		/// <param name="item">The <see cref="SyndicationItem"/> from which to load content.</param>
		/// <param name="isMediaLinkEntry">Whether the entry is a media link entry</param>
		/// <returns>The loaded content.</returns>
		internal static DataEntryResourceContent LoadDataEntryResourceContent(SyndicationItem item, bool isMediaLinkEntry) {
			// For a media link entry the item's content element only points at the media, so the
			// entry's own fields must come from the Properties extension.
			if (isMediaLinkEntry) {
				int index = 0;
				// The index tracks the extension's position so that the matching one can be
				// removed by position.
				foreach (SyndicationElementExtension elementExtension in item.ElementExtensions) {
					if (IsMeshPropertyElementExtension(elementExtension)) {
						XmlSyndicationContent contentExtension =
							new XmlSyndicationContent("application/xml", elementExtension);
						// Removes the Properties element so later extension handling of the same
						// item no longer sees it. The removal happens inside the foreach, but the
						// return follows at once, so the enumerator never advances over the
						// changed collection.
						item.ElementExtensions.RemoveAt(index);
						return ReadFromXmlSyndicationContent<DataEntryResourceContent>("application/xml", contentExtension);
					}

					index++;
				}
			} else {
				// For an ordinary entry the fields are read from the item's content element as
				// XML.
				return ReadFromXmlSyndicationContent<DataEntryResourceContent>("application/xml", item.Content);
			}

			// Reached only for a media link entry whose item has no Properties extension; the
			// caller then gets no content.
			return null;
		}
		#endregion Not Directly Mesh User (internal members)

		#region Resource Members

		/// <summary>
		/// Content type of the Resource whose content is defined inside the main content - used only
		/// internally as we handle updating hte content type when writing the Mesh Entry as such.
		/// </summary>
		override internal string ContentMediaType {
			get {
				// For a media entry whose MediaResource reports, say, an image type, that type is
				// what SaveSyndicationContent puts on the URL content; without a MediaResource the
				// base type is used.
				if (this.IsMediaLinkEntry && this.MediaResource != null) {
					return this.MediaResource.MediaType;
				}

				return base.ContentMediaType;
			}
		}

		/// <summary>
		/// Do we allow arbitrary user authored data on this entry
		/// </summary>
		internal override bool AllowUserData {
			get { return true; }
		}

		/// <summary>
		/// Should the Content be emitted as JSON
		/// </summary>
		/// <see cref="ResourceContent.EmitJson"/>
		override internal bool EmitJson {
			get {
				return base.EmitJson;
			}
			set {
				base.EmitJson= value;

				// Conflict entries are serialized inside this entry, so they are switched to the
				// same format. The foreach cast throws InvalidCastException if a conflict is not a
				// DataEntryResource; conflicts read through ConflictItemFormatter.ReadXml always
				// are.
				if (this.sync != null && this.sync.Conflicts != null) {
					 foreach (DataEntryResource entry in this.sync.Conflicts) {
					  	entry.EmitJson = value;
					 }
				 }
			}
		}

		/// <summary>
		/// Create the Content object for this class
		/// </summary>
		/// <see cref="Resource.CreateContent"/>
		override internal ResourceContent CreateContent() {
			// The private Content property casts ResourceContent to DataEntryResourceContent,
			// which holds only because this override creates that type.
			return new DataEntryResourceContent();
		}

		/// <summary>
		/// Clears the media related information on the Resource
		/// </summary>
		public void ClearMedia() {
			// Both values are cleared through their setters; IsMediaLinkEntry and ContentMediaType
			// depend on them.
			this.EditMediaLink = null;
			this.MediaResource = null;
		}

		/// <summary>
		/// Called when the Load of the resource has been completed
		/// </summary>
		/// <see cref="Resource.OnLoadComplete"/>
		override protected void OnLoadComplete() {
			base.OnLoadComplete();
		}

		/// <summary>
		/// Core method to load content from a syndication item
		/// </summary>
		/// <param name="item">The syndication item from which to load content.</param>
		/// <returns>The loaded content</returns>
		override internal ResourceContent LoadSyndicationContent(SyndicationItem item) {
			// The choice depends on editMediaLink at the moment of the call, so the Properties
			// extension is used only if the edit-media link has already been loaded.
			return DataEntryResource.LoadDataEntryResourceContent(item, this.IsMediaLinkEntry);
		}

		/// <summary>
		/// Save syndication content for the item
		/// </summary>
		/// <param name="item">Atom Syndication Item</param>
		override protected void SaveSyndicationContent(SyndicationItem item) {
			if (this.IsMediaLinkEntry) {
				// The content element becomes a reference to the resolved edit-media URL, labelled
				// with the media type chosen by ContentMediaType.
				UrlSyndicationContent urlContent = new UrlSyndicationContent(this.EditMediaLink, this.ContentMediaType);
				item.Content = urlContent;

				// The entry's own fields are written under the Properties name so that
				// LoadDataEntryResourceContent can find them again when the item is read back.
				SyndicationElementExtension contentExtension =
					new SyndicationElementExtension("Properties", "http://user.windows.net", this.Content,
						ResourceSerializerProvider.GetDefaultSerializer(this.Content.GetType()));
				item.ElementExtensions.Add(contentExtension);
			} else {
				base.SaveSyndicationContent(item);
			}
		}

		/// <summary>
		/// Save syndication links
		/// </summary>
		/// <param name="links">Syndication link collection</param>
		override protected void SaveSyndicationLinks(Collection<SyndicationLink> links) {
			if (this.editMediaLink != null) {
				// The link title is the media's name when media information exists, otherwise the
				// relation name itself.
				string title = (this.MediaResource != null) ? this.MediaResource.Name : "edit-media";

				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.editMediaLink, "edit-media", title, "application/atom+xml;type=entry", 0));
			}

			if (this.thumbnailImageLink != null) {
				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.thumbnailImageLink, "thumbnail", "thumbnail", string.Empty, 0));
			}

			if (this.webreadyImageLink != null) {
				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.webreadyImageLink, "webready", "webready", string.Empty, 0));
			}

			if (this.parentEntryLink != null) {
				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.parentEntryLink, "LiveFX/Parent", "LiveFX/Parent", "application/atom+xml;type=entry", 0));
			}

			// Type-specific links are set first and the base class adds its own afterwards.
			base.SaveSyndicationLinks(links);
		}

		/// <summary>
		/// Load syndication link with type awareness
		/// </summary>
		/// <param name="link">Syndication link to load</param>
		/// <returns>True if the link was loaded, false otherwise</returns>
		override protected bool LoadSyndicationLink(SyndicationLink link) {
			if (!string.IsNullOrEmpty(link.RelationshipType)) {
				if (link.RelationshipType.Equals("edit-media", StringComparison.OrdinalIgnoreCase)) {
					// Only the first edit-media link is taken; any later one is handed to the base
					// class.
					if (this.editMediaLink == null) {
						this.EditMediaLink = this.GetAbsoluteUri(link);
						return true;
					}
				} else if (link.RelationshipType.Equals("LiveFX/Conflicts", StringComparison.OrdinalIgnoreCase)) {
					// Conflict links are kept unchanged in the Links collection instead of being
					// stored in a dedicated field.
					this.Links.Add(link);
					return true;
				} else if (link.RelationshipType.Equals("thumbnail", StringComparison.OrdinalIgnoreCase)) {
					// Repeated thumbnail, web-ready or parent links overwrite one another, so the
					// last one read wins.
					this.ThumbnailLink = this.GetAbsoluteUri(link);
					return true;
				} else if (link.RelationshipType.Equals("webready", StringComparison.OrdinalIgnoreCase)) {
					this.WebReadyImageLink = this.GetAbsoluteUri(link);
					return true;
				} else if (link.RelationshipType.Equals("LiveFX/Parent", StringComparison.OrdinalIgnoreCase)) {
					this.ParentEntryLink = this.GetAbsoluteUri(link);
					return true;
				}
			}

			// Links with no relation type, or with one not listed above, are handed to the base
			// class.
			return base.LoadSyndicationLink(link);
		}

		/// <summary>
		/// Save syndication extensions without mesh extensions
		/// </summary>
		/// <param name="mediaTypeForExtensions">Media type for extensions</param>
		/// <param name="elementExtensions">Syndication element extensions</param>
		/// <param name="attributeExtensions">Syndication attribute extensions</param>
		override protected void SaveExtensions(string mediaTypeForExtensions, Collection<SyndicationElementExtension> elementExtensions, Dictionary<XmlQualifiedName, string> attributeExtensions) {
			if (this.sync != null) {
				// The sync data is written as XML into a string buffer and then read back, because
				// a SyndicationElementExtension is built here from an XmlReader.
				StringBuilder stringBuilder = new StringBuilder();

				using (XmlWriter syncWriter = XmlWriter.Create(stringBuilder)) {
					syncWriter.WriteStartElement("sx", "sync", "http://feedsync.org/2007/feedsync");
					// Conflicting entries are written in the same syndication format as the entry
					// itself. For example, an RSS media type makes each conflict be saved as RSS
					// 2.0 by ConflictItemFormatter.WriteXml.
					this.sync.ConflictItemFormatter = new ConflictItemFormatter(mediaTypeForExtensions);
					((System.Xml.Serialization.IXmlSerializable)this.sync).WriteXml(syncWriter);
					syncWriter.WriteEndElement();
				}

				using (StringReader stringReader = new StringReader(stringBuilder.ToString())) {
					using (XmlReader syncReader = XmlReader.Create(stringReader)) {
						elementExtensions.Add(new SyndicationElementExtension(syncReader));
					}
				}
			}

			// The sync extension is added before the base class writes the remaining extensions.
			base.SaveExtensions(mediaTypeForExtensions, elementExtensions, attributeExtensions);
		}

		/// <summary>
		/// Load element extension with type awareness
		/// </summary>
		/// <param name="elementExtension">Element extension to load</param>
		/// <returns>True if the given element extension was loaded, false otherwise</returns>
		override protected bool LoadElementExtension(SyndicationElementExtension elementExtension) {
			// Only the sync element is claimed; returning false leaves any other extension to the
			// caller.
			if (!IsSyncElementExtension(elementExtension)) {
				return false;
			}

			// Cleared first so that if reading throws, the entry is left without sync data instead
			// of keeping the previous value.
			this.sync = null;

			using (XmlReader reader = elementExtension.GetReader()) {
				// The formatter is created without a media type, which is the reading mode; each
				// conflict it reads becomes a new DataEntryResource.
				this.sync = new FeedSync.Sync(new ConflictItemFormatter(), reader);
			}

			// A constructor call never yields null, so this always returns true once reading
			// succeeds.
			return this.sync != null;
		}

		/// <summary>
		/// Save syndication categories
		/// </summary>
		/// <param name="categories">Syndication category collection to save to</param>
		override protected void SaveSyndicationCategories(Collection<SyndicationCategory> categories) {
			const string DataEntryCategory = "http://user.windows.net/DataEntry";

			// A null or empty Type writes no category; otherwise the category's name and label are
			// both the Type string.
			if (!string.IsNullOrEmpty(this.Type)) {
				SyndicationHelper.UpdateCategory(categories,
					new SyndicationCategory(this.Type, DataEntryCategory, this.Type));
			}

			base.SaveSyndicationCategories(categories);
		}

		/// <summary>
		/// Load syndication category with type awareness
		/// </summary>
		/// <param name="category">Syndication category to load</param>
		/// <returns>True if the category was loaded, false otherwise</returns>
		override protected bool LoadSyndicationCategory(SyndicationCategory category) {
			const string DataEntryCategory = "http://user.windows.net/DataEntry";

			// The scheme is compared ignoring case, and the category's name becomes Type;
			// categories under other schemes go to the base class.
			if (string.Equals(category.Scheme, DataEntryCategory, StringComparison.OrdinalIgnoreCase)) {
				this.Type = category.Name;
				return true;
			}

			return base.LoadSyndicationCategory(category);
		}

		#endregion

		#region Conflict Item Formatter

		/// <summary>
		/// Writer used to write Conflict Items out
		/// </summary>
		private sealed class ConflictItemFormatter : IConflictItemFormatter {
			/// <summary>The media type to produce when serializing.</summary>
			private readonly string mediaType;

			/// <summary>
			/// Initializes a new instance of the <see cref="ConflictItemFormatter"/> class.
			/// </summary>
			/// <remarks>
			/// This constructor is suitable for reading.
			/// </remarks>
			internal ConflictItemFormatter()
				: this(null) {
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ConflictItemFormatter"/> class.
			/// </summary>
			/// <param name="mediaType">The media type for serializion, or empty string/null for reading.</param>
			internal ConflictItemFormatter(string mediaType) {
				// A null or empty media type makes WriteXml fall back to Atom 1.0.
				this.mediaType = mediaType;
			}

			public IFeedSyncItem ReadXml(XmlReader reader) {
				var syndicationItem = SyndicationItem.Load(reader);
				var item = new DataEntryResource();
				// Loading through a fresh DataEntryResource means every conflict read from the
				// sync data is a DataEntryResource, which the EmitJson setter relies on.
				item.LoadFromSyndicationItem(syndicationItem);
				return item;
			}

			public void WriteXml(IFeedSyncItem item, XmlWriter writer) {
				// Only the start of the media type is compared, so
				// "application/atom+xml;type=entry" selects Atom. A type with neither the Atom nor
				// the RSS prefix throws ArgumentException. The cast throws if the item is not a
				// DataEntryResource.
				if (string.IsNullOrEmpty(this.mediaType) || this.mediaType.StartsWith("application/atom+xml", StringComparison.OrdinalIgnoreCase)) {
					((DataEntryResource)item).SaveAsAtom10(writer);
				} else if (this.mediaType.StartsWith("application/rss+xml", StringComparison.OrdinalIgnoreCase)) {
					((DataEntryResource)item).SaveAsRss20(writer);
				} else {
					throw new ArgumentException(string.Format("Only {0} or {1} are supported as media types.", "application/atom+xml", "application/rss+xml"), "mediaType");
				}
			}
		}

		#endregion
		#region DataEntryResource Description
		/// <summary>
		/// Metadata description for this type
		/// </summary>
		private static ResourceDescription Description;
		#endregion
	}
}
