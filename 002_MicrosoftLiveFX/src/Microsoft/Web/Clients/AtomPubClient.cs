/*
 * The Atom Publishing Protocol operations: read the service document, read a collection (GET feed),
 * create an entry (POST an entry, or raw media, to a collection), read, update (PUT) and delete an
 * entry at its edit link, and read or replace media. Each call first lets the context fill in the
 * content type, Accept type and result type it expects, then goes through HttpClient; a failure is
 * reported through the context, and the result is then null.
 */
using System;
using System.IO;
using System.ServiceModel.Syndication;

namespace Microsoft.Web.Clients
{
    public static class AtomPubClient
    {
        public static Microsoft.Web.AtomPub.ServiceDocument ReadServiceDocument(Uri url, SyndicationOperationContext context)
        {
            context.SetAcceptHeaders<Microsoft.Web.AtomPub.ServiceDocument>();
            Stream body = HttpClient.Send(url, "GET", null, context);
            return IsEmpty(body) ? null : (Microsoft.Web.AtomPub.ServiceDocument)context.DeserializeServiceDocument(body);
        }

        public static SyndicationFeed ReadCollectionResource(Uri url, SyndicationOperationContext context)
        {
            context.SetAcceptHeaders<SyndicationFeed>();
            Stream body = HttpClient.Send(url, "GET", null, context);
            return IsEmpty(body) ? null : (SyndicationFeed)context.DeserializeFeed(body);
        }

        public static void ReadCollectionResourceAsync(Uri url, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationFeed> callback)
        {
            HttpClient.Async(() => ReadCollectionResource(url, context), context, callback);
        }

        public static void ReadEntryResourceAsync(Uri url, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationItem> callback)
        {
            HttpClient.Async(() => SendEntry(url, "GET", null, context), context, callback);
        }

        public static SyndicationItem CreateEntryResource(Uri url, SyndicationItem entry, SyndicationOperationContext context)
        {
            return SendEntry(url, "POST", stream => context.SerializeEntry(entry, stream), context);
        }

        /// <summary>
        /// Posts raw media to a media collection; the service answers with the new media link entry.
        /// </summary>
        public static SyndicationItem CreateEntryResource(Uri url, Stream mediaResource, SyndicationOperationContext context)
        {
            return SendEntry(url, "POST", stream => mediaResource.CopyTo(stream), context);
        }

        public static void CreateEntryResourceAsync(Uri url, SyndicationItem entry, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationItem> callback)
        {
            HttpClient.Async(() => CreateEntryResource(url, entry, context), context, callback);
        }

        public static void CreateEntryResourceAsync(Uri url, Stream mediaResource, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationItem> callback)
        {
            HttpClient.Async(() => CreateEntryResource(url, mediaResource, context), context, callback);
        }

        /// <summary>
        /// Creates a media entry for media kept elsewhere: fetches the media from its address and
        /// posts its bytes to the media collection.
        /// </summary>
        public static void CreateEntryResourceAsync(Uri url, Uri externalMediaUrl, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationItem> callback)
        {
            HttpClient.Async(() => CreateEntryResource(url, HttpClient.Send(externalMediaUrl, "GET", null, new SyndicationOperationContext()), context), context, callback);
        }

        public static SyndicationItem UpdateEntryResource(SyndicationItem entry, SyndicationOperationContext context)
        {
            return SendEntry(EditLink(entry), "PUT", stream => context.SerializeEntry(entry, stream), context);
        }

        public static void UpdateEntryResourceAsync(SyndicationItem entry, SyndicationOperationContext context, SyndicationResourceCallback<SyndicationItem> callback)
        {
            HttpClient.Async(() => UpdateEntryResource(entry, context), context, callback);
        }

        public static void DeleteEntryResource(SyndicationItem entry, SyndicationOperationContext context)
        {
            HttpClient.Send(EditLink(entry), "DELETE", null, context);
        }

        public static void DeleteEntryResourceAsync(SyndicationItem entry, SyndicationOperationContext context, Action<SyndicationOperationContext> callback)
        {
            HttpClient.Async(() => HttpClient.Send(EditLink(entry), "DELETE", null, context), context, (body, c) => callback(c));
        }

        public static Stream ReadMediaResource(Uri url, SyndicationOperationContext context)
        {
            return HttpClient.Send(url, "GET", null, context);
        }

        public static void ReadMediaResourceAsync(Uri url, SyndicationOperationContext context, SyndicationResourceCallback<Stream> callback)
        {
            HttpClient.Async(() => ReadMediaResource(url, context), context, callback);
        }

        public static void UpdateMediaResourceAsync(Uri url, Stream mediaResource, SyndicationOperationContext context, Action<SyndicationOperationContext> callback)
        {
            HttpClient.Async(() => HttpClient.Send(url, "PUT", stream => mediaResource.CopyTo(stream), context), context, (body, c) => callback(c));
        }

        private static SyndicationItem SendEntry(Uri url, string method, Action<Stream> writeBody, SyndicationOperationContext context)
        {
            context.SetAcceptHeaders<SyndicationItem>();
            Stream body = HttpClient.Send(url, method, writeBody, context);
            return IsEmpty(body) ? null : (SyndicationItem)context.DeserializeEntry(body);
        }

        internal static bool IsEmpty(Stream body)
        {
            return body == null || body.Length == 0;
        }

        /// <summary>
        /// The entry's edit link, resolved against the link's or the entry's base.
        /// </summary>
        private static Uri EditLink(SyndicationItem entry)
        {
            foreach (SyndicationLink link in entry.Links)
            {
                if (string.Equals(link.RelationshipType, "edit", StringComparison.OrdinalIgnoreCase) && link.Uri != null)
                {
                    return link.Uri.IsAbsoluteUri ? link.Uri : new Uri(link.BaseUri ?? entry.BaseUri, link.Uri);
                }
            }

            throw new ArgumentException("The entry has no edit link.", "entry");
        }
    }
}
