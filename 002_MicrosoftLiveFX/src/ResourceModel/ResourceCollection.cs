/*
 * A feed of resources: the feed's id, title, description, update time, base and links, and its
 * entries loaded as resources of one type. Like a single Resource it is loaded from and saved as
 * Atom 1.0 or RSS 2.0 (through a SyndicationFeed) and as plain XML or JSON (through the data
 * contract serializers). Links are kept absolute; the self, next and subscription links are found
 * among them by relation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceCollection")]
    public abstract class ResourceCollection
    {
        /// <summary>
        /// Internal, so types outside this assembly cannot derive from it;
        /// ResourceCollection&lt;TEntry&gt; below is the subclass that carries the data.
        /// </summary>
        internal ResourceCollection()
        {
        }

        /// <summary>
        /// Builds an Atom feed of the collection and its entries.
        /// </summary>
        public abstract SyndicationFeed ToSyndicationFeed();

        /// <summary>
        /// Loads a collection from an inline expansion, choosing the format by its media type as
        /// Resource.LoadFromExpansion does; null for a type it does not know.
        /// </summary>
        internal static ResourceCollection<TEntry> LoadFromExpansion<TEntry>(ExpansionInfo expansion) where TEntry : Resource, new()
        {
            string type = expansion.MediaType;
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            // Media types are matched by prefix and ignoring case, so parameters pass through. For
            // example, "application/json; charset=utf-8" is read as JSON and
            // "application/atom+xml;type=feed" as Atom.
            if (type.StartsWith("application/json", StringComparison.InvariantCultureIgnoreCase))
            {
                // The JSON serializer reads a stream, so the buffered text is encoded to UTF-8
                // bytes first.
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(expansion.ExpansionBuffer)))
                {
                    return ResourceCollection<TEntry>.LoadFromJson(stream);
                }
            }

            using (XmlReader reader = XmlReader.Create(new StringReader(expansion.ExpansionBuffer)))
            {
                if (type.StartsWith("application/atom+xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ResourceCollection<TEntry>.LoadFromAtom10(reader);
                }
                else if (type.StartsWith("application/rss+xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ResourceCollection<TEntry>.LoadFromRss20(reader);
                }
                else if (type.Equals("application/xml", StringComparison.InvariantCultureIgnoreCase) || type.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ResourceCollection<TEntry>.LoadFromPlainOldXml(reader);
                }
            }

            // Reached for every other type, including plain XML with parameters such as "text/xml;
            // charset=utf-8", because that branch compares whole strings rather than prefixes.
            return null;
        }
    }

    /// <summary>
    /// A collection whose entries are TEntry resources.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceCollectionOf{0}")]
    public sealed class ResourceCollection<TEntry> : ResourceCollection where TEntry : Resource, new()
    {
        /// <summary>
        /// EmitDefaultValue = false leaves null fields out of the XML and JSON, so an absent
        /// element reads back as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Id")]
        private string id;

        [DataMember(EmitDefaultValue = false, Name = "Title")]
        private string title;

        [DataMember(EmitDefaultValue = false, Name = "Description")]
        private string description;

        /// <summary>
        /// This is a value type, so with EmitDefaultValue = false it is omitted only when it equals
        /// default(DateTimeOffset).
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "LastUpdatedTime")]
        private DateTimeOffset lastUpdatedTime;

        [DataMember(EmitDefaultValue = false, Name = "BaseUri")]
        private Uri baseUri;

        /// <summary>
        /// The data contract serializers create objects without running constructors or field
        /// initializers. After reading XML or JSON that has no Links element, this field is
        /// therefore null, which is why Links and FindLink guard with ??.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Links")]
        private List<Link> links = new List<Link>();

        /// <summary>
        /// The entries; query and script code filter this list in place.
        /// </summary>
        [DataMember(Name = "Entries")]
        internal List<TEntry> entries = new List<TEntry>();

        public ResourceCollection()
        {
        }

        public ResourceCollection(SyndicationFeed feed)
            : this(feed, null)
        {
        }

        /// <summary>
        /// Takes the feed's details and, when entries is given, those entries instead of the feed's
        /// own items.
        /// </summary>
        public ResourceCollection(SyndicationFeed feed, IEnumerable<TEntry> entries)
        {
            this.id = feed.Id;
            // Title and Description are text contents that may be absent; only their text is kept.
            this.title = feed.Title == null ? null : feed.Title.Text;
            this.description = feed.Description == null ? null : feed.Description.Text;
            this.lastUpdatedTime = feed.LastUpdatedTime;
            this.baseUri = feed.BaseUri;
            foreach (SyndicationLink link in feed.Links)
            {
                Uri uri = link.Uri;
                // A relative link is resolved against its own base, or failing that the feed's.
                // For example, link "b" under a base ending in "/a/" becomes ".../a/b". When
                // neither base exists, the link is kept relative.
                if (uri != null && !uri.IsAbsoluteUri && (link.BaseUri ?? this.baseUri) != null)
                {
                    uri = new Uri(link.BaseUri ?? this.baseUri, uri);
                }

                this.links.Add(new Link(null, uri, link.RelationshipType, link.Title, link.MediaType, link.Length));
            }

            // Given entries replace the feed's items entirely, and the items are then not read at
            // all, even when entries is empty.
            if (entries != null)
            {
                this.entries.AddRange(entries);
                return;
            }

            foreach (SyndicationItem item in feed.Items)
            {
                TEntry entry = new TEntry();
                // Each item becomes a fresh TEntry, which the new() constraint allows, and is
                // filled by the entry's own loader.
                entry.LoadFromSyndicationItem(item);
                this.entries.Add(entry);
            }
        }

        public string Id
        {
            get { return this.id; }
        }

        public string Title
        {
            get { return this.title; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public DateTimeOffset LastUpdatedTime
        {
            get { return this.lastUpdatedTime; }
        }

        public Uri BaseUri
        {
            get { return this.baseUri; }
        }

        public Uri SelfLink
        {
            get { return this.FindLink("self"); }
        }

        /// <summary>
        /// The address of the next page of the collection, or null on the last page.
        /// </summary>
        public Uri NextLink
        {
            get { return this.FindLink("next"); }
        }

        public Uri SubscriptionLink
        {
            get { return this.FindLink("LiveFX/Subscription"); }
        }

        public ReadOnlyCollection<SyndicationLink> Links
        {
            // Builds new SyndicationLink objects on every read, so changing them does not change
            // the collection's stored links.
            get { return new ReadOnlyCollection<SyndicationLink>((this.links ?? new List<Link>()).ConvertAll(link => link.ToSyndicationLink())); }
        }

        public IList<TEntry> Items
        {
            // Returns the live list, not a copy: adding or removing here changes what later saves
            // write.
            get { return this.entries; }
        }

        public override SyndicationFeed ToSyndicationFeed()
        {
            return this.ToSyndicationFeed("application/atom+xml");
        }

        public static ResourceCollection<TEntry> LoadFromAtom10(XmlReader reader)
        {
            Atom10FeedFormatter formatter = new Atom10FeedFormatter();
            formatter.ReadFrom(reader);
            // The constructor then resolves relative links against the feed's base and loads each
            // item as a TEntry.
            return new ResourceCollection<TEntry>(formatter.Feed);
        }

        public static ResourceCollection<TEntry> LoadFromRss20(XmlReader reader)
        {
            Rss20FeedFormatter formatter = new Rss20FeedFormatter();
            formatter.ReadFrom(reader);
            return new ResourceCollection<TEntry>(formatter.Feed);
        }

        public static ResourceCollection<TEntry> LoadFromPlainOldXml(XmlReader reader)
        {
            // Reads the data contract form that SaveAsPlainOldXml writes, through the serializer
            // ResourceSerializerProvider gives for this closed type.
            return (ResourceCollection<TEntry>)ResourceSerializerProvider.GetDefaultSerializer(typeof(ResourceCollection<TEntry>)).ReadObject(reader);
        }

        public static ResourceCollection<TEntry> LoadFromJson(Stream stream)
        {
            return (ResourceCollection<TEntry>)ResourceSerializerProvider.GetJsonSerializer(typeof(ResourceCollection<TEntry>)).ReadObject(stream);
        }

        public void SaveAsAtom10(XmlWriter writer)
        {
            // The media type handed down lets each entry build its item for the format being
            // written.
            new Atom10FeedFormatter(this.ToSyndicationFeed("application/atom+xml")).WriteTo(writer);
        }

        public void SaveAsRss20(XmlWriter writer)
        {
            new Rss20FeedFormatter(this.ToSyndicationFeed("application/rss+xml")).WriteTo(writer);
        }

        public void SaveAsPlainOldXml(XmlWriter writer)
        {
            // Each entry's EmitJson flag is cleared before writing so the entries write their
            // non-JSON form. The flag stays cleared after the call.
            this.SetEmitJson(false);
            ResourceSerializerProvider.GetDefaultSerializer(this.GetType()).WriteObject(writer, this);
        }

        public void SaveAsJson(Stream stream)
        {
            // Turns EmitJson on for every entry before serializing, so the entries write their
            // JSON form; the flag stays on afterwards.
            this.SetEmitJson(true);
            ResourceSerializerProvider.GetJsonSerializer(this.GetType()).WriteObject(stream, this);
        }

        private SyndicationFeed ToSyndicationFeed(string mediaType)
        {
            // Feed output also needs entries in their non-JSON form, so this resets a flag that a
            // previous SaveAsJson left on.
            this.SetEmitJson(false);
            List<SyndicationItem> items = new List<SyndicationItem>();
            foreach (TEntry entry in this.entries)
            {
                items.Add(entry.ToSyndicationItem(mediaType));
            }

            // The third argument, the feed's alternate link, is left null; links come only from
            // this.Links below and are already absolute.
            SyndicationFeed feed = new SyndicationFeed(this.title, this.description, null, this.id, this.lastUpdatedTime, items);
            feed.BaseUri = this.baseUri;
            foreach (SyndicationLink link in this.Links)
            {
                feed.Links.Add(link);
            }

            return feed;
        }

        private void SetEmitJson(bool emitJson)
        {
            foreach (TEntry entry in this.entries)
            {
                entry.EmitJson = emitJson;
            }
        }

        /// <summary>
        /// Returns the first link whose relation matches, ignoring case, or null when none matches
        /// or links is null. With two "next" links, the earlier one wins.
        /// </summary>
        private Uri FindLink(string relationshipType)
        {
            foreach (Link link in this.links ?? new List<Link>())
            {
                if (string.Equals(link.RelationshipType, relationshipType, StringComparison.OrdinalIgnoreCase))
                {
                    return link.Uri;
                }
            }

            return null;
        }
    }
}
