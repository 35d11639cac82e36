/*
 * Models a device, and converts it to and from a syndication item through the base Resource hooks.
 * The online, remote-connection and local flags and the device type live in a
 * MeshDeviceResourceContent. Only the subscription URL travels as a link, stored relative to
 * BaseUri. All setters are internal, so outside callers can only read a device's state.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// Represents a Mesh Device
	/// </summary>
	[DataContractAttribute(Name = "Device", Namespace = "http://user.windows.net")]
	public sealed class MeshDeviceResource : Resource {
		/// <summary>
		/// Default device type
		/// </summary>
		public const string DefaultType = "computer";

		#region Properties

		/// <summary>
		/// Whether the device is currently online
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name = "IsOnline")]
		public bool IsOnline {
			get {
				// With no content object each flag reads as false; because of EmitDefaultValue =
				// false, a false flag is never serialized.
				return this.IsContentNull ? false : this.Content.IsOnline;
			}
			internal set {
				this.Content.IsOnline = value;
			}
		}

		/// <summary>
		/// Whether a remote connection exists from the device - if so, all the relays 
		/// that are pointing to this device will be registered
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name = "IsRemoteConnectionActive")]
		public bool IsRemoteConnectionActive {
			get {
				return this.IsContentNull ? false : this.Content.IsRemoteConnectionActive;
			}
			internal set {
				this.Content.IsRemoteConnectionActive = value;
			}
		}

		/// <summary>
		/// Whether the device is the current machine
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name="IsLocal")]
		public bool IsLocal {
 			get {
				return this.IsContentNull ? false : this.Content.IsLocal;
			}
			internal set {
				this.Content.IsLocal = value;
			}
		}

		/// <summary>
		/// Type of the device
		/// </summary>
 		[DataMember(EmitDefaultValue=false, Name="Type")]
		public string Type {
			get {
				// New content starts with DefaultType, but content read by DataContractSerializer
				// skips that initializer, so a missing Type element reads back as null.
				return this.IsContentNull ? null : this.Content.Type;
			}
			internal set {
				this.Content.Type = value;
			}
		}

		/// <summary>
		/// Link to the user-owned resource - this is the subscription that the device
		/// is a part of
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name="SubscriptionLink")]
		internal Uri subscriptionLink;
		public Uri SubscriptionLink {
			// The field holds the value from MakeBaseRelativeUrl for the current BaseUri, and the
			// getter resolves it against the current BaseUri.
			get { return GetAbsoluteUri(this.BaseUri, this.subscriptionLink); }
			internal set { this.subscriptionLink = MakeBaseRelativeUrl(this.BaseUri, value); }
		}

		#endregion

		#region Constructor Methods

		/// <summary>
		/// Constructor for the Device Resource
		/// </summary>
		public MeshDeviceResource() {
		}

		/// <summary>
		/// Constructor for Mesh Device Resource
		/// </summary>
		/// <param name="title">Title of the device</param>
		public MeshDeviceResource(string title)
			: base(title) {
		}

		/// <summary>
		/// Constructs a MeshDeviceResource from a SyndicationItem. A Resource is 
		/// created by deserializing the specific extensions from the 
		/// specified SyndicationItem.
		/// </summary>
		/// <param name="source">The SyndicationItem to populate the Mesh Resource from.</param>
		public MeshDeviceResource(SyndicationItem source)
			: base(source) {
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// The Resource Content object
		/// </summary>
		private MeshDeviceResourceContent Content {
			get { return (MeshDeviceResourceContent)this.ResourceContent; }
		}

		#endregion

		#region Resource Members

		/// <summary>
		/// Save Syndication Links
		/// </summary>
		/// <param name="links">Syndication Item</param>
		protected override void SaveSyndicationLinks(System.Collections.ObjectModel.Collection<SyndicationLink> links) {
			if (this.subscriptionLink != null) {
				// Written only when set, and marked as an Atom feed link.
				SyndicationHelper.SetLink(links, new SyndicationLink(this.subscriptionLink, "LiveFX/Subscription", "LiveFX/Subscription", "application/atom+xml;type=feed", 0));
			}

			base.SaveSyndicationLinks(links);
		}

		/// <summary>
		/// Load syndication link with type awareness
		/// </summary>
		/// <param name="link">Syndication link to load</param>
		/// <returns>True if the link was loaded, false otherwise</returns>
		protected override bool LoadSyndicationLink(SyndicationLink link) {
			if (!string.IsNullOrEmpty(link.RelationshipType)) {
				// Matched ignoring case; other relations go to the base class.
				if (link.RelationshipType.Equals("LiveFX/Subscription", StringComparison.OrdinalIgnoreCase)) {
					this.SubscriptionLink = this.GetAbsoluteUri(link);
					return true;
				}
			}

			return base.LoadSyndicationLink(link);
		}

		/// <summary>
		/// Create the Content object for this class
		/// </summary>
		/// <see cref="Resource.CreateContent"/>
		internal override ResourceContent CreateContent() {
			return new MeshDeviceResourceContent();
		}

		/// <summary>
		/// Core method to load content from a syndication item
		/// </summary>
		/// <param name="item">The syndication item from which to load content.</param>
		/// <returns>The loaded content</returns>
		internal override ResourceContent LoadSyndicationContent(SyndicationItem item) {
			// Device fields are read as XML from the item's content element.
			return this.ReadFromXmlSyndicationContent<MeshDeviceResourceContent>(item.Content);
		}
		#endregion
		#region MeshDeviceResource Description
		/// <summary>
		/// Metadata description for this type
		/// </summary>
		private static ResourceDescription Description;
		#endregion
	}
}
