/*
 * Collects service query options ($top, $skip, $filter, $orderBy and $expand) as dictionary
 * entries and joins them into a query string. The constructors add only the options that were
 * given, treating negative numbers and null or empty strings as absent. AddExpand merges further
 * expand values with commas. BuildUrl joins a base URL's scheme, user info, host, port and path
 * with the query string and drops the base's own query and fragment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// Helper to build the query payload sent to the mesh service
    ///  with values that get appended to the url for querying and
    /// can cascade down through the query hierarchy.
    /// </summary>
    internal sealed class QueryBuilder : Dictionary<string, object>
    {
        /// <summary>
        /// Separator between expand values; AddExpand also joins with a comma.
        /// </summary>
        internal const string ExpandQueryValueSeparator = ",";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="top">$top value</param>
        public QueryBuilder(int top)
            : this(top, -1, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="top">$top value</param>
        /// <param name="skip">$skip value</param>
        public QueryBuilder(int top, int skip)
            : this(top, skip, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="top">$top value</param>
        /// <param name="skip">$skip value</param>
        /// <param name="filter">$filter value</param>
        /// <param name="orderBy">$orderBy value</param>
        public QueryBuilder(int top, int skip, string filter, string orderBy)
            : this(top, skip, filter, orderBy, string.Empty)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="top">$top value</param>
        /// <param name="expand">$expand value</param>
        public QueryBuilder(int top, string expand)
            : this(top, -1, string.Empty, string.Empty, expand)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expand">$expand Value</param>
        public QueryBuilder(string expand)
            : this(-1, -1, string.Empty, string.Empty, expand)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="top">$top Value</param>
        /// <param name="skip">$skip Value</param>
        /// <param name="filter">$filter Value</param>
        /// <param name="orderBy">$orderBy Value</param>
        /// <param name="expand">$expand Value</param>
        public QueryBuilder(int top, int skip, string filter, string orderBy, string expand)
        {
            // A negative value means absent, which is why the shorter constructors pass -1. Zero
            // is a real value and is added, so QueryBuilder(0) gives $top=0.
            if (top >= 0)
            {
                this.Add("$top", top);
            }

            if (skip >= 0)
            {
                this.Add("$skip", skip);
            }

            // Null and empty strings both count as absent.
            if (!string.IsNullOrEmpty(filter))
            {
                this.Add("$filter", filter);
            }

            if (!string.IsNullOrEmpty(orderBy))
            {
                this.Add("$orderBy", orderBy);
            }

            if (!string.IsNullOrEmpty(expand))
            {
                this.Add("$expand", expand);
            }
        }

        /// <summary>
        /// Returns the "k=v" entries separated by "&" for sending to server
        /// </summary>
        /// <returns>string representing the query</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1305", 
            Justification = "Shouldn't be automatically culture dependent.")]
        public override string ToString()
        {
            // Pairs are written in the dictionary's enumeration order. Entries with a null value
            // or an empty key are skipped. For example, QueryBuilder(10, 5, "a eq 1", "") gives
            // $top=10, $skip=5 and $filter=a eq 1 joined by ampersands.
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in this)
            {
                if (!string.IsNullOrEmpty(pair.Key) && (pair.Value != null))
                {
                    if (builder.Length > 0)
                    {
                        builder.Append("&");
                    }

                    builder.Append(pair.Key);
                    builder.Append("=");
                    // Values are appended through their ToString result without escaping.
                    builder.Append(pair.Value);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Adds the $expand values to the expandString building them up as interesting items 
        /// are expanded.  This is the convenience version for known criteria lists for query
        /// generics off the Resource type.
        /// </summary>
        /// <param name="expand"> Expanded value to add</param>
        public void AddExpand(string expand)
        {
            object currentExpand;
            // An existing entry is extended, so $expand=A followed by AddExpand("B") gives A,B. An
            // entry holding null or an empty string is replaced, and when there is no entry the
            // key is added.
            if (this.TryGetValue("$expand", out currentExpand))
            {
                string updatedExpand = currentExpand as string;
                if (string.IsNullOrEmpty(updatedExpand))
                {
                    updatedExpand = expand;
                }
                else
                {
                    updatedExpand = updatedExpand + ExpandQueryValueSeparator + expand;
                }

                this["$expand"] = updatedExpand;
            }
            else
            {
                this.Add("$expand", expand);
            }
        }

        /// <summary>
        /// Builds an absolute URL from an absolute base URL and a query.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings",
            Justification = "Need to merge two strings intelligently.")]
        public static Uri BuildUrl(Uri baseUrl, string query)
        {
            if (baseUrl == null)
            {
                throw new ArgumentNullException("baseUrl");
            }
            // A null base URL and a relative one are rejected, because the path and host are taken
            // from the base.
            if (!baseUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("baseUrl must be absolute");
            }
            // An empty query returns the base URL unchanged, including any query or fragment it
            // had. Otherwise the base's query and fragment are dropped, the path gets a trailing
            // slash, and the new query follows. For example, a base path /items with query x=1 and
            // the query $top=5 gives /items/?$top=5.
            if (string.IsNullOrEmpty(query))
            {
                return baseUrl;
            }
            
            // Get the components we need out of the base url, ignoring query and fragment.
            string urlString = baseUrl.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host |
            UriComponents.Port | UriComponents.Path, UriFormat.UriEscaped);
            
            // Now append the query to it as an unescaped string.
            return new Uri(AddTrailingSlash(urlString) + "?" + query);
        }

        /// <summary>
        /// Add trailing slash to a url string if it does not have one.
        /// </summary>
        public static string AddTrailingSlash(string path)
        {
            // Null and empty both become a single slash. Otherwise a slash is appended only when
            // the last character is not one already, so a/b becomes a/b/ and a/b/ stays as it is.
            if (string.IsNullOrEmpty(path))
            {
                return @"/";
            }
            if (path[path.Length - 1] != '/')
            {
                return path + @"/";
            }

            return path;
        }
    }
}
