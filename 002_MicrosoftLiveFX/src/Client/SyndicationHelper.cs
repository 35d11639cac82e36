/*
 * Static helpers for Atom syndication objects: fixed-format UTC date parsing and formatting, plus
 * find, replace, append and remove operations on link and category collections keyed by
 * relationship type or scheme. Public overloads taking an item or feed clone the link and stamp
 * its relationship type, then call the collection-level helpers. Links may carry an xml:base
 * attribute; when they do, that base must be absolute and the link itself relative. The URI
 * helpers resolve or split a link using its own xml:base first and the caller's base second.
 */
namespace Microsoft.LiveFX.Client
{
    using System;
    using System.Collections.Generic;
    using Microsoft.LiveFX.Client;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.ServiceModel.Syndication;
    using System.Xml.Serialization;

    internal static class SyndicationHelper
    {
        internal static bool TryParse(string str, ref DateTime dt)
        {
            if (!String.IsNullOrEmpty(str))
            {
                try
                {
                    // Only the exact pattern of date, a T, time to whole seconds, then Z is
                    // accepted; fractions or offsets fail and return false. The style flags make
                    // the parsed value a UTC DateTime.
                    dt = DateTime.ParseExact(str, "yyyy-MM-ddTHH:mm:ssZ", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    return true;
                }
                catch (FormatException)
                {
                }
                catch (ArgumentNullException)
                {
                }
            }

            // On failure dt keeps the value the caller passed by ref.
            return false;
        }

        internal static string DateTimeToUtcString(DateTime dt)
        {
            // Utc values are formatted as they are; Local and Unspecified values go through
            // ToUniversalTime, which treats Unspecified as local time.
            if (dt.Kind == DateTimeKind.Utc)
            {
                return dt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            }

            return dt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        private static SyndicationLink FindLink(Collection<SyndicationLink> links, string relType)
        {
            foreach (SyndicationLink link in links)
            {
                if (link.RelationshipType == relType)
                {
                    return link;
                }
            }

            return null;
        }

        private static Collection<SyndicationLink> FindLinks(Collection<SyndicationLink> links, string relType)
        {
            Collection<SyndicationLink> results = new Collection<SyndicationLink>();
            foreach (SyndicationLink link in links)
            {
                if (link.RelationshipType == relType)
                {
                    // The results are new links that carry only the URI; relationship type,
                    // attributes and other properties of the matched links are not copied.
                    results.Add(new SyndicationLink(link.Uri));
                }
            }

            return results;
        }

        private static void RemoveLink(Collection<SyndicationLink> links, string relType)
        {
            for (int index = links.Count - 1; index >= 0; index--)
            {
                if (links[index].RelationshipType == relType)
                {
                    links.RemoveAt(index);
                }
            }
        }

        private static void UpdateLink(Collection<SyndicationLink> links, Uri baseUri, SyndicationLink value, string relType)
        {
            if (value != null)
            {
                SetLink(links, value);
            }
            else
            {
                RemoveLink(links, relType);
            }
        }

        internal static void SetLink(Collection<SyndicationLink> links, SyndicationLink link)
        {
            string baseStr;
            Uri baseUri;
            // A link with an xml:base must pair an absolute base with a relative URI, otherwise it
            // is rejected before the collection is touched.
            if (link.AttributeExtensions.TryGetValue(LiveConstants.XmlConstants.XmlBase, out baseStr) && !string.IsNullOrEmpty(baseStr))
            {
                baseUri = new System.Uri(baseStr);
                if(!baseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                if(link.Uri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }
            }

            bool updated = false;

            // Only the first link with the same relationship type is replaced; if none exists the
            // link is appended.
            for (int linkCount = links.Count, linkIndex = 0; linkIndex < linkCount; linkIndex++)
            {
                if (links[linkIndex].RelationshipType == link.RelationshipType)
                {
                    links[linkIndex] = link;
                    updated = true;
                    break;
                }
            }

            if (updated == false)
            {
                links.Add(link);
            }
        }

        internal static void AddLink(Collection<SyndicationLink> links, SyndicationLink link)
        {
            string baseStr;
            if (link.AttributeExtensions.TryGetValue(LiveConstants.XmlConstants.XmlBase, out baseStr) && !string.IsNullOrEmpty(baseStr))
            {
                Uri baseUri = new System.Uri(baseStr);
                if (!baseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                if (link.Uri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }
            }

            // Unlike SetLink, this always appends, so several links may share one relationship
            // type.
            links.Add(link);
        }

        internal static SyndicationLink FindLink(SyndicationItem item, string relType)
        {
            Debug.Assert(item != null, "This helper is provided for convenience and so it should not validate the arguments");
            return FindLink(item.Links, relType);
        }

        internal static Collection<SyndicationLink> FindLinks(SyndicationItem item, string relType)
        {
            Debug.Assert(item != null, "This helper is provided for convenience and so it should not validate the arguments");
            return FindLinks(item.Links, relType);
        }

        internal static void UpdateLink(SyndicationItem item, SyndicationLink value, string relType)
        {
            Debug.Assert(item != null, "This helper is provided for convenience and so it should not validate the arguments");
            SyndicationLink link = value;
            if (value != null)
            {
                // The caller's link is cloned before its relationship type is overwritten, so the
                // value passed in is not changed. A null value removes links of that type instead.
                link = value.Clone();
                link.RelationshipType = relType;
            }

            UpdateLink(item.Links, item.BaseUri, link, relType);
        }

        internal static SyndicationLink FindLink(SyndicationFeed feed, string relType)
        {
            Debug.Assert(feed != null, "This helper is provided for convenience and so it should not validate the arguments");
            return FindLink(feed.Links, relType);
        }

        internal static void UpdateLink(SyndicationFeed feed, SyndicationLink value, string relType)
        {
            Debug.Assert(feed != null, "This helper is provided for convenience and so it should not validate the arguments");
            SyndicationLink link = value;
            if (value != null)
            {
                link = value.Clone();
                link.RelationshipType = relType;
            }

            UpdateLink(feed.Links, feed.BaseUri, link, relType);
        }

        internal static SyndicationCategory FindCategory(IEnumerable<SyndicationCategory> categories, string scheme)
        {
            foreach (SyndicationCategory category in categories)
            {
                // Schemes match without regard to case.
                if (string.Compare(category.Scheme, scheme, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return category;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null both when no category has the scheme and when the matched category's name
        /// is null.
        /// </summary>
        internal static string FindCategoryName(Collection<SyndicationCategory> categories, string scheme)
        {
            SyndicationCategory category = FindCategory(categories, scheme);
            if (category != null)
            {
                return category.Name;
            }

            return null;
        }

        internal static void UpdateCategory(Collection<SyndicationCategory> categories, SyndicationCategory category)
        {
            bool updated = false;
            for (int categoryCount = categories.Count, categoryIdx = 0; categoryIdx < categoryCount; categoryIdx++)
            {
                // Replaces the first category whose scheme matches, ignoring case, or appends when
                // none does.
                if (string.Compare(categories[categoryIdx].Scheme, category.Scheme, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    categories[categoryIdx] = category;
                    updated = true;
                    break;
                }
            }

            if (updated == false)
            {
                categories.Add(category);
            }
        }

        internal static Uri GetAbsoluteUri(Uri baseUri, SyndicationLink link)
        {
            if(link == null)
            {
                throw new ArgumentException("link");
            }

            // Resolution order: an absolute link is returned as is, then the link's own xml:base,
            // then the caller's base. Each base used must be absolute, otherwise an
            // ArgumentException is thrown.
            if (link.Uri.IsAbsoluteUri)
            {
                return link.Uri;
            }

            string strBase;
            if (link.AttributeExtensions.TryGetValue(LiveConstants.XmlConstants.XmlBase, out strBase) && !string.IsNullOrEmpty(strBase))
            {
                Uri linkBaseUri = new System.Uri(strBase);
                if (!linkBaseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                return new Uri(linkBaseUri, link.Uri);
            }

            if (baseUri == null || !baseUri.IsAbsoluteUri)
            {
                throw new ArgumentException("baseUri");
            }

            return new Uri(baseUri, link.Uri);
        }

        internal static void GetUriComponents(Uri baseUri, SyndicationLink link, out string strBase, out string strPath)
        {
            // Both outputs start empty, and they stay that way when the link is null; for an
            // absolute link only strPath is filled.
            strBase = string.Empty;
            strPath = string.Empty;
            if (link == null)
            {
                return;
            }

            strPath = link.Uri.ToString();
            if (link.Uri.IsAbsoluteUri)
            {
                return;
            }

            // When the link has its own xml:base, strBase is set to that attribute's raw text by
            // TryGetValue, and the caller's base is ignored.
            if (link.AttributeExtensions.TryGetValue(LiveConstants.XmlConstants.XmlBase, out strBase) && !string.IsNullOrEmpty(strBase))
            {
                Uri linkBaseUri = new System.Uri(strBase);
                if (!linkBaseUri.IsAbsoluteUri)
                {
                    throw new ArgumentException("link");
                }

                return;
            }

            if (baseUri == null || !baseUri.IsAbsoluteUri)
            {
                throw new ArgumentException("baseUri");
            }

            strBase = baseUri.ToString();
        }
    }
}
