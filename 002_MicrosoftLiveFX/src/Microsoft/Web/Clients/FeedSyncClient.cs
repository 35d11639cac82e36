/*
 * FeedSync operations against a feed store: synchronizing posts a whole feed of FeedSync items to
 * the collection and returns the merged feed the service answers with; a media upload posts raw
 * media to a staging area and returns the edit-media link of the media link entry the service
 * answers with, which addresses the staged media itself.
 */
using System;
using System.IO;
using System.ServiceModel.Syndication;

namespace Microsoft.Web.Clients
{
    public static class FeedSyncClient
    {
        public static SyndicationFeed SynchronizeFeed(Uri url, SyndicationFeed feed, SyndicationOperationContext context)
        {
            context.SetAcceptHeaders<SyndicationFeed>();
            Stream body = HttpClient.Send(url, "POST", stream => context.SerializeFeed(feed, stream), context);
            return AtomPubClient.IsEmpty(body) ? null : (SyndicationFeed)context.DeserializeFeed(body);
        }

        public static void SynchronizeFeedAsync(Uri url, SyndicationFeed feed, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationFeed> callback)
        {
            HttpClient.Async(() => SynchronizeFeed(url, feed, context), context, callback);
        }

        public static SyndicationLink UploadMediaResource(Uri url, Stream mediaResource, SyndicationOperationContext context)
        {
            Stream body = HttpClient.Send(url, "POST", stream => mediaResource.CopyTo(stream), context);
            if (!context.WasOperationSuccessful || AtomPubClient.IsEmpty(body))
            {
                return null;
            }

            foreach (SyndicationLink link in ((SyndicationItem)context.DeserializeEntry(body)).Links)
            {
                if (string.Equals(link.RelationshipType, "edit-media", StringComparison.OrdinalIgnoreCase))
                {
                    return new SyndicationLink(new Uri(url, link.Uri), "edit-media", null, context.RequestContentType, 0);
                }
            }

            return null;
        }

        public static void UploadMediaResourceAsync(Uri url, Stream mediaResource, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationLink> callback)
        {
            HttpClient.Async(() => UploadMediaResource(url, mediaResource, context), context, callback);
        }
    }
}
