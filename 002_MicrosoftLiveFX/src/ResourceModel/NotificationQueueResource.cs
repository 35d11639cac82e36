/*
 * Models a notification queue: a resource with a link from which new notifications are fetched,
 * and content holding a watermark and an expiration duration in seconds. The notifications link is
 * kept relative to BaseUri, saved as an Atom feed link with the relation LiveFX/Notifications, and
 * loaded from the first such link on the item. The watermark has a public setter, while the
 * expiration duration and link are set only inside the assembly. All content values read as
 * defaults when there is no content.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// An resource that represents a notification queue.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "NotificationQueue")]
    public sealed class NotificationQueueResource : Resource
    {
        /// <summary>
        /// ResourceDescription of NotificationQueue.
        /// </summary>
        private static ResourceDescription Description = new ResourceDescription(
            Resource.BaseDescription.Name,
            typeof(NotificationQueueResource),
            typeof(Resource),
            true,
            null)
            .AddProperty(new LinkPropertyDescription("NotificationsLink", "LiveFX/Notifications"));

        /// <summary>
        /// Address used to get new notification.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "NotificationsLink")]
        internal Uri notificationsLink;

        /// <summary>
        /// Initializes a new instance of the NotificationQueueResource class.
        /// </summary>
        public NotificationQueueResource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the NotificationQueueResource class.
        /// </summary>
        /// <param name="source">The source syndication item.</param>
        /// <remarks>
        /// Used by server-side serialization code.
        /// </remarks>
        public NotificationQueueResource(SyndicationItem source)
            : base(source)
        {
        }
        
        /// <summary>
        /// Gets or sets the watermark.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Watermark")]
        public string Watermark
        {
            get
            {
                // Null when there is no content.
                if (this.IsContentNull)
                {
                    return null;
                }

                return this.Content.Watermark;
            }

            set
            {
                // Unlike the notification's watermark, this setter is public.
                this.Content.Watermark = value;
            }
        }

        /// <summary>
        /// Gets or sets the expiration duration in seconds.
        /// </summary>
        /// <remarks>
        /// Read-only on client.
        /// </remarks>
        [DataMember(EmitDefaultValue = false, Name = "ExpirationDuration")]
        public short ExpirationDuration
        {
            get
            {
                if (this.IsContentNull)
                {
                    // Without content the duration reads as 0.
                    return 0;
                }

                return this.Content.ExpirationDuration;
            }

            internal set
            {
                this.Content.ExpirationDuration = value;
            }
        }

        /// <summary>
        /// Gets the notification link.
        /// GET URL of notification queue
        /// </summary>
        public Uri NotificationsLink
        {
            get
            {
                // Rebuilt as absolute from the stored relative link and BaseUri on each call.
                return Resource.GetAbsoluteUri(this.BaseUri, this.notificationsLink);
            }

            internal set
            {
                // Stored relative through MakeBaseRelativeUrl. The setter is internal, so only
                // this assembly sets the link.
                this.notificationsLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>
        /// Gets the content of NotificationQueue.
        /// </summary>
        private NotificationQueueResourceContent Content 
        {
            get
            {
                // The cast holds because CreateContent and LoadSyndicationContent both supply
                // NotificationQueueResourceContent; another type would throw InvalidCastException.
                return (NotificationQueueResourceContent)this.ResourceContent;
            }
        }

        /// <summary>
        /// Saves the notifications link.
        /// </summary>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            if (this.notificationsLink != null)
            {
                // Uses the same LiveFX/Notifications relation and feed media type as a
                // subscription's queue link. SetLink replaces any existing one, then base links
                // are saved.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.notificationsLink, "LiveFX/Notifications", "LiveFX/Notifications", "application/atom+xml;type=feed", 0));
            }

            base.SaveSyndicationLinks(links);
        }

        /// <summary>
        /// Load the notifications link.
        /// </summary>
        /// <param name="link">A SyndicationLink.</param>
        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            // The relation is matched ignoring case. Once a link is stored, later matches fall
            // through to the base handler.
            if (!string.IsNullOrEmpty(link.RelationshipType)
                && link.RelationshipType.Equals("LiveFX/Notifications", StringComparison.OrdinalIgnoreCase)
                && this.notificationsLink == null)
            {
                // Resolved to absolute, then made base-relative again by the setter.
                this.NotificationsLink = this.GetAbsoluteUri(link);
                return true;
            }

            return base.LoadSyndicationLink(link);
        }

        /// <summary>
        /// Rebuilds the content of this resource from its underlying syndication item.
        /// </summary>
        internal override ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            // The watermark and expiration duration are read from the item's XML content.
            return this.ReadFromXmlSyndicationContent<NotificationQueueResourceContent>(item.Content);
        }

        /// <summary>
        /// Creates a resource content for notification queue.
        /// </summary>
        /// <returns>The resource content.</returns>
        internal override ResourceContent CreateContent()
        {
            return new NotificationQueueResourceContent();
        }
    }
}
