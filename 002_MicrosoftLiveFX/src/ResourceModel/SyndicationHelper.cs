/*
 * Shared helpers for Atom items and feeds: reading and writing second-precision UTC timestamps,
 * finding, replacing, adding and removing links by relationship type, finding and replacing
 * categories by scheme, and resolving relative links. Link lookups compare relationship types
 * exactly, while category lookups ignore case. Relative links resolve first against an xml:base
 * attribute on the link itself and only then against the base URI the caller passes. SetLink and
 * AddLink store a link that carries xml:base only when that base is absolute and the link is
 * relative.
 */
namespace Microsoft.LiveFX.ResourceModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.ServiceModel.Syndication;

    /// <summary>
    /// Syndication Item Helper.
    /// </summary>
    internal static class SyndicationHelper
    {
        /// <summary>
        /// Try to parse to string to datetime.
        /// </summary>
        /// <param name="str">The string to parse.</param>
        /// <param name="dt">The parsed DateTime.</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        internal static bool TryParse(string str, ref DateTime dt)
        {
            // Null or empty input returns false at once without touching dt.
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    // Accepts only the exact pattern with whole seconds and a trailing Z, so
                    // fractional seconds or numeric offsets fail. The parsed time is taken as UTC
                    // and returned with Kind Utc.
                    dt = DateTime.ParseExact(str, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (ArgumentNullException)
                {
                }
            }

            // On failure dt keeps whatever value the caller passed in.
            return false;
        }

        internal static string DateTimeToUtcString(DateTime dt)
        {
            // UTC values are formatted as they are, while Local and Unspecified values go through
            // ToUniversalTime, which treats Unspecified as local time. Sub-second parts are
            // dropped, so a value that round-trips through TryParse loses its milliseconds.
            if (dt.Kind == DateTimeKind.Utc)
            {
                return dt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }
            else
            {
                return dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Find the first link with the given type in the given SyndicationItem.
        /// <returns>the first link found; otherwise, null.</returns>
        /// </summary>
        private static SyndicationLink FindLink(Collection<SyndicationLink> links, string relType)
        {
            foreach (SyndicationLink link in links)
            {
                // Relationship types are compared with the string equality operator, which is
                // ordinal and case-sensitive, and the first match is returned.
                if (link.RelationshipType == relType)
                {
                    return link;
                }
            }

            return null;
        }

        /// <summary>
        /// Find the links with the given type in the given SyndicationItem.
        /// <returns>the links found; otherwise, null.</returns>
        /// </summary>
        private static Collection<SyndicationLink> FindLinks(Collection<SyndicationLink> links, string relType)
        {
            Collection<SyndicationLink> foundLinks = new Collection<SyndicationLink>();

            foreach (SyndicationLink link in links)
            {
                if (link.RelationshipType == relType)
                {
                    // Each match is copied as a new link holding only its Uri, so relationship
                    // type, title, media type and attribute extensions such as xml:base are not
                    // carried over. With no match the result is an empty collection, not null.
                    foundLinks.Add(new SyndicationLink(link.Uri));
                }
            }

            return foundLinks;
        }

        /// <summary>
        /// Removes all links with the given type from the given SyndicationItem.
        /// </summary>
        private static void RemoveLink(Collection<SyndicationLink> links, string relType)
        {
            // The index only moves on when nothing was removed, because RemoveAt shifts the next
            // link into slot i and that link must be checked too.
            for (int i = 0; i < links.Count; /* don't increment here */)
            {
                if (links[i].RelationshipType == relType)
                {
                    links.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Replaces all links in a SyndicationItem that match the given type with the specified URI.
        /// </summary>
        private static void UpdateLink(Collection<SyndicationLink> links, Uri baseUri, SyndicationLink value, string relType)
        {
            // A non-null value replaces the first link of its own relationship type or is
            // appended; null removes every link of relType.
            if (value != null)
            {
                SyndicationHelper.SetLink(links, value);
            }
            else
            {
                SyndicationHelper.RemoveLink(links, relType);
            }
        }

        internal static void SetLink(Collection<SyndicationLink> links, SyndicationLink link)
        {
            string xmlBase;
            // A link with a non-empty xml:base attribute is accepted only when that base parses as
            // absolute and its own Uri is relative. Otherwise ArgumentException is thrown before
            // the collection is touched.
            if (link.AttributeExtensions.TryGetValue(WlcConstants.XmlConstants.XmlBase, out xmlBase) && !string.IsNullOrEmpty(xmlBase))
            {
                //
                // link is in a reletive link
                // Also need to make sure that the baseUri is an absolute uri
                //
                Uri baseUri = new Uri(xmlBase);
                if (!baseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                if (link.Uri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }
            }

            // replace link if exists
            bool replaced = false;
            int count = links.Count;
            // Only the first link with the same relationship type is replaced, so later duplicates
            // stay. Example: links of types alternate and edit plus a new edit link still give two
            // links, the second now being the new one.
            for (int i = 0; i < count; i++)
            {
                if (links[i].RelationshipType == link.RelationshipType)
                {
                    links[i] = link;
                    replaced = true;
                    break;
                }
            }

            if (!replaced)
            {
                links.Add(link);
            }
        }

        /// <summary>
        /// Runs the same xml:base check as SetLink, but the link is always appended, so several
        /// links of one type can exist.
        /// </summary>
        internal static void AddLink(Collection<SyndicationLink> links, SyndicationLink link)
        {
            string xmlBase;
            if (link.AttributeExtensions.TryGetValue(WlcConstants.XmlConstants.XmlBase, out xmlBase) && !string.IsNullOrEmpty(xmlBase))
            {
                //
                // link is in a reletive link
                // Also need to make sure that the baseUri is an absolute uri
                //
                Uri baseUri = new Uri(xmlBase);
                if (!baseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                if (link.Uri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }
            }

            links.Add(link);
        }

        internal static SyndicationLink FindLink(SyndicationItem item, string relType)
        {
            return FindLink(item.Links, relType);
        }

        internal static Collection<SyndicationLink> FindLinks(SyndicationItem item, string relType)
        {
            return FindLinks(item.Links, relType);
        }

        internal static void UpdateLink(SyndicationItem item, SyndicationLink value, string relType)
        {
            SyndicationLink link = value;
            if (value != null)
            {
                // The caller's link is cloned before its relationship type is set to relType, so
                // the caller's object stays unchanged.
                link = value.Clone();
                link.RelationshipType = relType;
            }

            // A null value is passed on as null, which removes all links of relType.
            SyndicationHelper.UpdateLink(item.Links, item.BaseUri, link, relType);
        }

        internal static SyndicationLink FindLink(SyndicationFeed feed, string relType)
        {
            return FindLink(feed.Links, relType);
        }

        internal static void UpdateLink(SyndicationFeed feed, SyndicationLink value, string relType)
        {
            SyndicationLink link = value;
            if (value != null)
            {
                // Same cloning as for items, applied to the feed's links.
                link = value.Clone();
                link.RelationshipType = relType;
            }

            SyndicationHelper.UpdateLink(feed.Links, feed.BaseUri, link, relType);
        }

        /// <summary>
        /// Find the category with the specified scheme from the give collection.
        /// </summary>
        /// <param name="categories">The collection of SyndicationCategory.</param>
        /// <param name="scheme">Scheme to be found.</param>
        /// <returns>The SyndicationCategory found, otherwise, null.</returns>
        internal static SyndicationCategory FindCategory(System.Collections.Generic.IEnumerable<SyndicationCategory> categories, string scheme)
        {
            foreach (SyndicationCategory category in categories)
            {
                // Schemes are compared by ordinal ignoring case, and two null schemes count as
                // equal. Only the first match is returned.
                if (string.Compare(category.Scheme, scheme, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return category;
                }
            }

            return null;
        }

        /// <summary>
        /// Find the category with the specified scheme from the give collection.
        /// </summary>
        /// <param name="categories">The collection of SyndicationCategory.</param>
        /// <param name="scheme">Scheme to be found.</param>
        /// <returns>The SyndicationCategory found, otherwise, null.</returns>
        internal static string FindCategoryName(Collection<SyndicationCategory> categories, string scheme)
        {
            // Returns null both when no category matches and when the matching category has a null
            // name.
            SyndicationCategory category = FindCategory(categories, scheme);
            if (category != null)
            {
                return category.Name;
            }

            return null;
        }

        /// <summary>
        /// Update the category in the category collection, if not exists, add a new one.
        /// </summary>
        /// <param name="categories">The collection of SyndicationCategory.</param>
        /// <param name="category">The category to be added or changed.</param>
        internal static void UpdateCategory(Collection<SyndicationCategory> categories, SyndicationCategory category)
        {
            bool found = false;
            int count = categories.Count;
            for (int i = 0; i < count; i++)
            {
                // Replaces the first category whose scheme matches ignoring case, keeping its
                // position; with no match the category is appended.
                if (string.Compare(categories[i].Scheme, category.Scheme, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    categories[i] = category;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                categories.Add(category);
            }
        }

        /// <summary>
        /// Gets the absolute uri from a SyndicationLink.
        /// </summary>
        /// <param name="link">The syndication link to read from.</param>
        /// <returns>The absolute uri.</returns>
        internal static Uri GetAbsoluteUri(Uri baseUri, SyndicationLink link)
        {
            if (link == null)
            {
                throw new ArgumentException("link");
            }

            // An absolute link Uri is returned as is, without looking at xml:base or baseUri.
            if (link.Uri.IsAbsoluteUri)
            {
                return link.Uri;
            }

            string xmlBase;
            // Next the link's own xml:base is used, and it must be absolute.
            if (link.AttributeExtensions.TryGetValue(WlcConstants.XmlConstants.XmlBase, out xmlBase) && !string.IsNullOrEmpty(xmlBase))
            {
                //
                // link is in a reletive link
                // Also need to make sure that the baseUri is an absolute uri
                //
                Uri realBaseUri = new Uri(xmlBase);
                if (!realBaseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                // Combines base and relative link by standard Uri resolution, so a base that does
                // not end in a slash has its last segment replaced.
                return new Uri(realBaseUri, link.Uri);
            }

            //
            // link is a relative link
            // base uri has to be absolute in this case that there is an absolute url to combined with
            //
            if (baseUri == null || !baseUri.IsAbsoluteUri)
            {
                // Reached only for a relative link without xml:base, so an absolute baseUri is
                // required to resolve it.
                throw new ArgumentException("baseUri");
            }

            return new Uri(baseUri, link.Uri);
        }

        /// <summary>
        /// Get the components of the link, as the first step toward constructing an ENTRY
        /// </summary>
        /// <remarks>
        /// This exposes the module-specific encoding of an ENTRY
        /// </remarks>
        internal static void GetUriComponents(Uri baseUri, SyndicationLink link, out string strBase, out string strPath)
        {
            // Both outputs start empty, so a null link yields two empty strings.
            strBase = string.Empty;
            strPath = string.Empty;
            if (link == null)
            {
                return;
            }

            // strPath always holds the link's own Uri text, relative or absolute, and strBase
            // stays empty for an absolute link.
            strPath = link.Uri.ToString();
            if (link.Uri.IsAbsoluteUri)
            {
                return;
            }

            string xmlBase;
            if (link.AttributeExtensions.TryGetValue(WlcConstants.XmlConstants.XmlBase, out xmlBase) && !string.IsNullOrEmpty(xmlBase))
            {
                //
                // link is in a reletive link
                // Also need to make sure that the baseUri is an absolute uri
                //
                Uri realBaseUri = new Uri(xmlBase);
                if (!realBaseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                // The raw xml:base text is returned, not the parsed Uri's string form, and it
                // takes precedence over baseUri.
                strBase = xmlBase;
                return;
            }

            //
            // link is a relative link
            // base uri has to be absolute in this case that there is an absolute url to combined with
            //
            if (baseUri == null || !baseUri.IsAbsoluteUri)
            {
                throw new ArgumentException("baseUri");
            }

            // Falls back to the caller's base only when the link has no xml:base of its own.
            strBase = baseUri.ToString();
        }
    }
}
