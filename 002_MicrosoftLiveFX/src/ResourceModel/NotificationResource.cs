/*
 * Models a notification delivered for a subscription: a link to the resource it concerns, plus a
 * type and an optional watermark held in NotificationResourceContent. The resource link is stored
 * relative to BaseUri, saved as an Atom entry link with the relation LiveFX/Resource, and loaded
 * back from the first link of that relation. CreateContent makes content for new notifications,
 * and LoadSyndicationContent reads it from the item's XML content. The getters give defaults
 * without content, and the setters are internal, so outside this assembly a notification is
 * read-only.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// An resource that represents a subscription notification.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "Notification")]
    public sealed class NotificationResource : Resource
    {
        /// <summary>
        /// The type of a notification.
        /// </summary>
        [DataContract(Namespace = "http://user.windows.net", Name = "NotificationType")]
        public enum NotificationType
        {
            /// <summary>
            /// System has the explicit value -1. EnumMember without a Value means each member is
            /// serialized by its name.
            /// </summary>
            [EnumMember]
            System = -1,

            /// <summary>
            /// The resource was updated.
            /// </summary>
            [EnumMember]
            ResourceChanged = 0,

            /// <summary>
            /// The subscriptions is completely lost, need to re-subscribe to the host resource.
            /// </summary>
            [EnumMember]
            AllSubscriptionsLost = 1,

            /// <summary>
            /// The subscription of a resource is lost, need to re-subscribe to the host resource.
            /// </summary>
            [EnumMember]
            SubscriptionLost = 2,
        }

        /// <summary>
        /// Resource description for a notification.
        /// </summary>
        private static ResourceDescription Description = new ResourceDescription(
            Resource.BaseDescription.Name,
            typeof(NotificationResource),
            typeof(Resource),
            true,
            null)
            .AddProperty(new LinkPropertyDescription("ResourceLink", "LiveFX/Resource"));

        /// <summary>
        /// The resource link.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ResourceLink")]
        internal Uri resourceLink;

        /// <summary>
        /// Initializes a new instance of the NotificationResource class.
        /// </summary>
        public NotificationResource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the NotificationResource from the specified source item.
        /// </summary>
        /// <param name="source">The source item.</param>
        /// <remarks>
        /// Used by serialization code.
        /// </remarks>
        public NotificationResource(SyndicationItem source)
            : base(source)
        {
        }

        /// <summary>
        /// Gets the resource link.
        /// </summary>
        public Uri ResourceLink
        {
            get
            {
                // Rebuilt as absolute from the stored relative link and BaseUri.
                return Resource.GetAbsoluteUri(this.BaseUri, this.resourceLink);
            }

            internal set
            {
                // Stored relative through MakeBaseRelativeUrl.
                this.resourceLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>
        /// Gets the watermark, it's optional.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Watermark")]
        public string Watermark
        {
            get
            {
                // Null only when there is no content. New content starts its watermark as an empty
                // string, so a fresh notification returns empty, not null.
                if (this.IsContentNull)
                {
                    return null;
                }

                return this.Content.Watermark;
            }

            internal set
            {
                this.Content.Watermark = value;
            }
        }

        /// <summary>
        /// Gets the notification type of a notification.
        /// </summary>
        [DataMember(Name = "Type")]
        public NotificationType Type
        {
            // The Type data member lacks EmitDefaultValue false, so the type is always written,
            // even when it is ResourceChanged.
            get
            {
                if (this.IsContentNull)
                {
                    // Without content the type reads as ResourceChanged, which is 0 and so also
                    // the enum's default.
                    return NotificationResource.NotificationType.ResourceChanged;
                }

                return this.Content.Type;
            }

            internal set
            {
                this.Content.Type = value;
            }
        }

        /// <summary>
        /// Gets the resource content in the specified type.
        /// </summary>
        private NotificationResourceContent Content 
        {
            get
            {
                // Valid because CreateContent and LoadSyndicationContent both supply
                // NotificationResourceContent; another content type would throw
                // InvalidCastException.
                return (NotificationResourceContent)this.ResourceContent;
            }
        }

        /// <summary>
        /// Creates a resource content for notification.
        /// </summary>
        /// <returns>The resource content.</returns>
        internal override ResourceContent CreateContent()
        {
            return new NotificationResourceContent();
        }

        /// <summary>
        /// Rebuilds the content of this resource from its underlying syndication item.
        /// </summary>
        internal override ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            // Reads the type and watermark from the item's XML content.
            return this.ReadFromXmlSyndicationContent<NotificationResourceContent>(item.Content);
        }

        /// <summary>
        /// Saves the resource link.
        /// </summary>
        /// <param name="links">An SyndicationItem.Links.</param>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            if (this.resourceLink != null)
            {
                // Written only when a resource link is set, replacing any link of the same
                // relation, and typed as an Atom entry rather than a feed. Base links follow.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.resourceLink, "LiveFX/Resource", "LiveFX/Resource", "application/atom+xml;type=entry", 0));
            }

            base.SaveSyndicationLinks(links);
        }

        /// <summary>
        /// Loads the resource link from the syndication item's links.
        /// </summary>
        /// <param name="link">a syndication link.</param>
        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            // The relation is matched ignoring case. Only the first matching link is taken, and
            // any others go to the base handler.
            if (!string.IsNullOrEmpty(link.RelationshipType)
                && link.RelationshipType.Equals("LiveFX/Resource", StringComparison.OrdinalIgnoreCase)
                && this.resourceLink == null)
            {
                // Resolved to absolute first, then stored relative by the internal setter.
                this.ResourceLink = this.GetAbsoluteUri(link);
                return true;
            }

            return base.LoadSyndicationLink(link);
        }
    }
}
