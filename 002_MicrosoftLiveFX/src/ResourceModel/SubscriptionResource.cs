/*
 * Models a subscription as a resource whose only link points to its notification queue and whose
 * content carries an expiration duration in seconds and an entity tag. The link is kept relative
 * to BaseUri and read back absolute. The SaveSyndicationLinks and LoadSyndicationLink overrides
 * write it to and read it from the item's links under the relation LiveFX/Notifications. The two
 * content values live in a SubscriptionResourceContent, which CreateContent makes and
 * LoadSyndicationContent reads from an item's XML content. The getters return defaults when there
 * is no content.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// An resource that represents an instance of a web subscription.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "Subscription")]
    public sealed class SubscriptionResource : Resource
    {
        /// <summary>
        /// Pairs the NotificationQueueLink property with the LiveFX/Notifications relation in the
        /// resource description.
        /// </summary>
        private static ResourceDescription Description = new
            ResourceDescription(Resource.BaseDescription.Name, typeof(SubscriptionResource), typeof(Resource), true, null)
            .AddProperty(new LinkPropertyDescription("NotificationQueueLink", "LiveFX/Notifications"));

        /// <summary>
        /// Notification queue link.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "NotificationQueueLink")]
        internal Uri notificationQueueLink;

        /// <summary>
        /// Initializes a new instance of the SubscriptionResource class.
        /// </summary>
        public SubscriptionResource()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SubscriptionResource class from the raw syndication item.
        /// </summary>
        /// <param name="source">The source syndication item.</param>
        /// <remarks>
        /// Used by server-side serialization code.
        /// </remarks>
        public SubscriptionResource(SyndicationItem source)
            : base(source)
        {
        }

        /// <summary>
        /// Gets or sets the expiration duration (in secconds) of the subscription.
        /// </summary>
        /// <remarks>
        /// Read-only from client perspective.
        /// </remarks>
        [DataMember(EmitDefaultValue = false, Name = "Timeout")]
        public short ExpirationDuration
        {
            get
            {
                // With no content the getter returns 0 and does not create content.
                if (this.IsContentNull)
                {
                    return 0;
                }

                return this.Content.ExpirationDuration;
            }

            internal set
            {
                // Writes through Content, which casts ResourceContent to the subscription content
                // type.
                this.Content.ExpirationDuration = value;
            }
        }

        /// <summary>
        /// Gets or sets the ETag (entity tag) of the subscription.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ETag")]
        public string ResourceEntityTag
        {
            get
            {
                // No content means no ETag, so null is returned.
                if (this.IsContentNull)
                {
                    return null;
                }

                return this.Content.ResourceEntityTag;
            }

            internal set
            {
                this.Content.ResourceEntityTag = value;
            }
        }

        /// <summary>
        /// Gets or sets the link of the notification queue.
        /// </summary>
        public Uri NotificationQueueLink
        {
            get
            {
                return Resource.GetAbsoluteUri(this.BaseUri, this.notificationQueueLink);
            }

            set
            {
                // Stored relative to BaseUri through MakeBaseRelativeUrl and turned absolute again
                // by the getter.
                this.notificationQueueLink = Resource.MakeBaseRelativeUrl(this.BaseUri, value);
            }
        }

        /// <summary>
        /// Creates a resource content for subscription.
        /// </summary>
        /// <returns>The resource content.</returns>
        internal override ResourceContent CreateContent()
        {
            return new SubscriptionResourceContent();
        }

        /// <summary>
        /// Gets the resource content in the specified type.
        /// </summary>
        private SubscriptionResourceContent Content
        {
            get
            {
                // The cast holds because both CreateContent and LoadSyndicationContent supply
                // SubscriptionResourceContent; any other content type would throw
                // InvalidCastException.
                return (SubscriptionResourceContent)this.ResourceContent;
            }
        }

        /// <summary>
        /// Saves the notification queue link.
        /// </summary>
        /// <param name="links">An SyndicationItem.Links.</param>
        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            if (this.notificationQueueLink != null)
            {
                // SetLink replaces an existing link of this relation instead of adding a second
                // one, and the link is typed as an Atom feed. Base links are saved afterwards.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.notificationQueueLink, "LiveFX/Notifications", "LiveFX/Notifications", "application/atom+xml;type=feed", 0));
            }

            base.SaveSyndicationLinks(links);
        }

        /// <summary>
        /// Loads the notification queue link.
        /// </summary>
        /// <param name="link">A SyndicationLink.</param>
        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            // The relation is matched ignoring case. Once a queue link is set, later links of the
            // same relation fall through to the base handler, and true is returned only for the
            // link taken here.
            if (!string.IsNullOrEmpty(link.RelationshipType) 
                && link.RelationshipType.Equals("LiveFX/Notifications", StringComparison.OrdinalIgnoreCase)
                && this.notificationQueueLink == null)
            {
                // The link is first resolved to an absolute Uri, then the property setter makes it
                // base-relative for storage.
                this.NotificationQueueLink = this.GetAbsoluteUri(link);
                return true;
            }

            return base.LoadSyndicationLink(link);
        }

        /// <summary>
        /// Rebuilds the content of this resource from its underlying syndication item.
        /// </summary>
        internal override ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            // Content is read from the item's XML content as the subscription content type.
            return this.ReadFromXmlSyndicationContent<SubscriptionResourceContent>(item.Content);
        }
    }
}
