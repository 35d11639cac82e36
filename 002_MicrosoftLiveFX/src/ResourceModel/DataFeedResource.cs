/*
 * Models a data feed and converts it to and from a syndication item through the base Resource load
 * and save hooks. Four URLs for the feed's entries, sync entries, media resources and media
 * staging area travel as links, stored relative to BaseUri and resolved when read. Type travels as
 * a category under the feed scheme. HandlerType, IsGhosted and Roles live in a
 * DataFeedResourceContent created by CreateContent and read back from the item's content element.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// Represents a Mesh Data Feed
	/// </summary>
	[DataContractAttribute(Name = "DataFeed", Namespace = "http://user.windows.net")]
	public sealed class DataFeedResource : Resource {
		/// <summary>Type of the data feed object: an abstract set of data that share a common uniform schema.</summary>
		private string type;

		#region Constructor Methods

		/// <summary>
		/// Constructor for the Data Feed
		/// </summary>
		public DataFeedResource() {
		}

		/// <summary>
		/// Constructor for Data Feed
		/// </summary>
		/// <param name="title">Title of the feed</param>
		public DataFeedResource(string title) : base(title) {
		}

		/// <summary>
		/// Constructs a DataFeedResource from a SyndicationItem.
		/// </summary>
		/// <param name="source">The SyndicationItem to populate the Resource from.</param>
		public DataFeedResource(SyndicationItem source)
			: base(source) {
		}

		#endregion

		#region JSON members

		/// <summary>
		/// Data entries link
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "DataEntriesLink")]
		internal Uri dataEntriesLink;
		public Uri DataEntriesLink {
			get {
				// The field holds the value from MakeBaseRelativeUrl for the current BaseUri, and
				// the getter resolves it with GetAbsoluteUri; the other three links work the same
				// way.
				return GetAbsoluteUri(this.BaseUri, this.dataEntriesLink);
			}
			internal set { this.dataEntriesLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>
		/// Sync entries link
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "SyncEntriesLink")]
		internal Uri syncEntriesLink;
		public Uri SyncEntriesLink {
			get {
				return GetAbsoluteUri(this.BaseUri, this.syncEntriesLink);
			}
			internal set { this.syncEntriesLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>
		/// Media Resources link
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "MediaResourcesLink")]
		internal Uri mediaResourcesLink;
		public Uri MediaResourcesLink {
			get {
				return GetAbsoluteUri(this.BaseUri, this.mediaResourcesLink);
			}
			internal set { this.mediaResourcesLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>
		/// Media Staging Area link
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "MediaStagingAreaLink")]
		internal Uri mediaStagingAreaLink;
		public Uri MediaStagingAreaLink {
			get {
				return GetAbsoluteUri(this.BaseUri, this.mediaStagingAreaLink);
			}
			internal set { this.mediaStagingAreaLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		/// <summary>Type of the data feed object: an abstract set of data that share a common uniform schema.</summary>
		[DataMember(EmitDefaultValue = false, Name = "Type")]
		public string Type {
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// Handler type assigned to the feed.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "HandlerType")]
		public string HandlerType {
			get {
				// Reads return null when there is no content object; the setter writes to the
				// content object directly.
				return this.IsContentNull ? null : this.Content.HandlerType;
			}
			set {
				this.Content.HandlerType = value;
			}
		}

		/// <summary>
		/// Whether the feed is ghosted from the main feed listing.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "IsGhosted")]
		public bool IsGhosted {
			// Unlike HandlerType, both accessors go straight to the content object, so they need
			// content to exist. Because of EmitDefaultValue = false, a value of false is never
			// serialized.
			get { return this.Content.IsGhosted; }
			set { this.Content.IsGhosted = value; }
		}

		[DataMember(EmitDefaultValue = false, Name = "Roles")]
		internal Collection<Role> RolesForSerialization {
			// An empty collection is reported as null so that EmitDefaultValue = false leaves it
			// out. For example, a feed whose Roles holds zero items writes no Roles member.
			get {
				if (this.IsContentNull) {
					return null;
				}
				Collection<Role> roles = this.Content.Roles;
				return roles != null && roles.Count > 0 ? roles : null;
			}
			set {
				// Replaces the content's collection outright, including with null; Roles then
				// recreates an empty one on its next read.
				this.Content.Roles = value;
			}
		}

		#endregion

		#region Runtime Properties

		/// <summary>
		/// Contextual assignments for the current user to the feed and the general
		/// roles that exist within the feed. This collection is not serialized to XML.
		/// </summary>
		public Collection<Role> Roles {
			get {
				// Creates an empty collection on first use so callers can add roles directly; a
				// collection left empty is still omitted by RolesForSerialization.
				if (!(this.Content.Roles != null)) {
					this.Content.Roles = new Collection<Role>();
				}
				return this.Content.Roles;
			}
		}

		#endregion
	

		#region Not Directly Mesh User (internal members)

		/// <summary>
		/// The Resource Content object
		/// </summary>
		private DataFeedResourceContent Content {
			get { return (DataFeedResourceContent)this.ResourceContent; }
		}
		#endregion Not Directly Mesh User (internal members)

		#region Resource Members

		/// <summary>
		/// Save Syndication Links
		/// </summary>
		/// <param name="links">Syndication Item</param>
		protected override void SaveSyndicationLinks(Collection<SyndicationLink> links) {
			// Links are written only for the URLs that are set. The entry and sync collections are
			// marked as Atom feeds, while the two media links carry no media type.
			if (this.dataEntriesLink != null) {
				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.dataEntriesLink, "LiveFX/DataEntries", "LiveFX/DataEntries", "application/atom+xml;type=feed", 0));
			}

			if (this.syncEntriesLink != null) {
				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.syncEntriesLink, "LiveFX/FeedSync", "LiveFX/FeedSync", "application/atom+xml;type=feed", 0));
			}

			if (this.mediaResourcesLink != null) {
				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.mediaResourcesLink, "LiveFX/MediaResources", "LiveFX/MediaResources", null, 0));
			}

			if (this.mediaStagingAreaLink != null) {
				SyndicationHelper.SetLink(links,
					new SyndicationLink(this.mediaStagingAreaLink, "LiveFX/MediaStagingArea", "LiveFX/MediaStagingArea", null, 0));
			}

			// The base class adds its links after the feed-specific ones.
			base.SaveSyndicationLinks(links);
		}

		/// <summary>
		/// Create the Content object for this class
		/// </summary>
		/// <see cref="Resource.CreateContent"/>
		internal override ResourceContent CreateContent() {
			return new DataFeedResourceContent();
		}

		/// <summary>
		/// Load syndication link with type awareness
		/// </summary>
		/// <param name="link">Syndication link to load</param>
		/// <returns>True if the link was loaded, false otherwise</returns>
		protected override bool LoadSyndicationLink(SyndicationLink link) {
			// The four relation names are matched ignoring case; a repeated link overwrites the
			// earlier value, and anything else goes to the base class.
			if (!string.IsNullOrEmpty(link.RelationshipType)) {
				if (link.RelationshipType.Equals("LiveFX/DataEntries", StringComparison.OrdinalIgnoreCase)) {
					this.DataEntriesLink = this.GetAbsoluteUri(link);
					return true;
				} else if (link.RelationshipType.Equals("LiveFX/FeedSync", StringComparison.OrdinalIgnoreCase)) {
					this.SyncEntriesLink = this.GetAbsoluteUri(link);
					return true;
				} else if (link.RelationshipType.Equals("LiveFX/MediaResources", StringComparison.OrdinalIgnoreCase)) {
					this.MediaResourcesLink = this.GetAbsoluteUri(link);
					return true;
				} else if (link.RelationshipType.Equals("LiveFX/MediaStagingArea", StringComparison.OrdinalIgnoreCase)) {
					this.MediaStagingAreaLink = this.GetAbsoluteUri(link);
					return true;
				}
			}

			return base.LoadSyndicationLink(link);
		}

		/// <summary>
		/// Core method to load content from a syndication item
		/// </summary>
		/// <param name="item">The syndication item from which to load content.</param>
		/// <returns>The loaded content</returns>
		internal override ResourceContent LoadSyndicationContent(SyndicationItem item) {
			// Feed fields always come from the item's content element; there is no media-link
			// variant as there is for entries.
			return this.ReadFromXmlSyndicationContent<DataFeedResourceContent>(item.Content);
		}

		/// <summary>
		/// Save syndication categories
		/// </summary>
		/// <param name="categories">Syndication category collection to save to</param>
		protected override void SaveSyndicationCategories(Collection<SyndicationCategory> categories) {
			const string DataFeedCategory = "http://user.windows.net/DataEntries";

			// A null or empty Type writes no category; otherwise name and label are both the Type
			// string, under a scheme distinct from the data-entry scheme.
			if (!string.IsNullOrEmpty(this.Type)) {
				SyndicationHelper.UpdateCategory(categories,
					new SyndicationCategory(this.Type, DataFeedCategory, this.Type));
			}

			base.SaveSyndicationCategories(categories);
		}

		/// <summary>
		/// Load syndication category with type awareness
		/// </summary>
		/// <param name="category">Syndication category to load</param>
		/// <returns>True if the category was loaded, false otherwise</returns>
		protected override bool LoadSyndicationCategory(SyndicationCategory category) {
			const string DataFeedCategory = "http://user.windows.net/DataEntries";

			// Only categories under the feed scheme set Type; others are handed to the base class.
			if (string.Equals(category.Scheme, DataFeedCategory, StringComparison.OrdinalIgnoreCase)) {
				this.Type = category.Name;
				return true;
			}

			return base.LoadSyndicationCategory(category);
		}


		#endregion
		#region DataFeedResource Description
		/// <summary>
		/// Metadata description for this type
		/// </summary>
		private static ResourceDescription Description;
		#endregion
	}
}
