/*
 * FeedSync operations against a feed store: synchronizing posts a whole feed of FeedSync items to
 * the collection and returns the merged feed the service answers with; a media upload posts raw
 * media to a staging area and returns, as an edit-media link, the address the service gives in its
 * Location header.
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
            HttpClient.Send(url, "POST", stream => mediaResource.CopyTo(stream), context);
            if (!context.WasOperationSuccessful || string.IsNullOrEmpty(context.Location))
            {
                return null;
            }

            return new SyndicationLink(new Uri(url, context.Location), "edit-media", null, context.RequestContentType, 0);
        }

        public static void UploadMediaResourceAsync(Uri url, Stream mediaResource, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationLink> callback)
        {
            HttpClient.Async(() => UploadMediaResource(url, mediaResource, context), context, callback);
        }
    }
}
