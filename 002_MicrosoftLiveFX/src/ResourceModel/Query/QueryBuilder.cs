/*
 * Holds query options ($top, $skip, $filter, $orderBy, $expand) as a name-to-value dictionary and
 * writes them out as a query string. The constructors add only the options that were given,
 * treating negative numbers and null or empty strings as absent, and AddExpand merges further
 * $expand values. The static helpers attach a query string to an absolute base URL, replacing any
 * query string the URL already had.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    // System
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Represents a query. Provides utility methods to build a Url out
    /// of the query.
    /// </summary>
    internal sealed class QueryBuilder : Dictionary<string, object>
    {
        /// <summary>
        /// Separator placed between the values of the $expand
        /// query option.
        /// </summary>
        internal const string ExpandQueryValueSeparator = ",";

        /// <summary>
        /// Creates a new query specifying just the $top query option.
        /// </summary>
        /// <param name="top">Value of $top query option.</param>
        public QueryBuilder(int top)
            : this(top, -1, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Creates a new query specifying just the $top and $skip
        /// query options.
        /// </summary>
        /// <param name="top">Value of $top query option.</param>
        /// <param name="skip">Value of $skip query option.</param>
        public QueryBuilder(int top, int skip)
            : this(top, skip, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Creates a new query specifying $top, $skip, $filter and
        /// $orderBy query options.
        /// </summary>
        /// <param name="top">Value of $top query option.</param>
        /// <param name="skip">Value of $skip query option.</param>
        /// <param name="filter">Value of $filter query option.</param>
        /// <param name="orderBy">Value of $orderBy query option.</param>
        public QueryBuilder(int top, int skip, string filter, string orderBy)
            : this(top, skip, filter, orderBy, string.Empty)
        {
        }

        /// <summary>
        /// Creates a new query specifying the $top and $expand
        /// query options. This constructor is useful when the caller
        /// wishes to use the $expand query option on resources within
        /// a collection.
        /// </summary>
        /// <param name="top">Value of $top query option.</param>
        /// <param name="expand">Value of $expand query option.</param>
        public QueryBuilder(int top, string expand)
            : this(top, -1, string.Empty, string.Empty, expand)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="QueryBuilder"/> with
        /// an expand query option.
        /// </summary>
        /// <param name="expand">Value of the $expand query option.</param>
        public QueryBuilder(string expand)
            : this(-1, -1, string.Empty, string.Empty, expand)
        {
        }

        /// <summary>
        /// Creates a new query specifying $top, $skip, $filter,
        /// $orderBy and $expand query options.
        /// </summary>
        /// <param name="top">Value of $top query option.</param>
        /// <param name="skip">Value of $skip query option.</param>
        /// <param name="filter">Value of $filter query option.</param>
        /// <param name="orderBy">Value of $orderBy query option.</param>
        /// <param name="expand">Value of $expand query option.</param>
        public QueryBuilder(int top, int skip, string filter, string orderBy, string expand)
        {
            // The shorter constructors pass -1 to leave $top or $skip out; 0 is kept, so
            // QueryBuilder(0) writes $top=0.
            if (top >= 0)
            {
                this.Add("$top", top);
            }

            if (skip >= 0)
            {
                this.Add("$skip", skip);
            }

            // Empty strings are skipped; for example, QueryBuilder(10, 5, "", "Name") holds only
            // $top, $skip and $orderBy.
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
        /// Returns a string representation of the current query.
        /// </summary>
        /// <returns>Returns a string representation of the current query</returns>
        public override string ToString()
        {
            // Pairs are joined as key=value with '&' and no leading '?'; values are appended
            // through their own ToString without URL escaping, so a builder holding $top=10 and
            // $skip=5 can give "$top=10&$skip=5".
            StringBuilder stringBuilder = new StringBuilder();
            foreach (KeyValuePair<string, object> queryOption in this)
            {
                // Entries with an empty key or a null value, which Add or the indexer can still
                // insert, are left out of the string.
                if (string.IsNullOrEmpty(queryOption.Key) || queryOption.Value == null)
                {
                    continue;
                }

                // The '&' goes only between pairs, never before the first or after the last.
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append("&");
                }

                stringBuilder.Append(queryOption.Key);
                stringBuilder.Append("=");
                stringBuilder.Append(queryOption.Value);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Adds to the current expand specification for the query.
        /// </summary>
        /// <param name="expand">Value of the expand query option.</param>
        public void AddExpand(string expand)
        {
            object expandValue;
            // An existing $expand is extended with a comma; for example, "Contacts" plus
            // "Profiles" gives "Contacts,Profiles". A stored null, empty or non-string value is
            // replaced by the new value.
            if (this.TryGetValue("$expand", out expandValue))
            {
                string previousValue = expandValue as string;
                if (string.IsNullOrEmpty(previousValue))
                {
                    previousValue = expand;
                }
                else
                {
                    previousValue += ExpandQueryValueSeparator + expand;
                }

                this["$expand"] = previousValue;
            }
            else
            {
                // Add cannot collide here because the key was just found to be missing; the value
                // is stored as given, even when null.
                this.Add("$expand", expand);
            }
        }

        #region Internal static methods

        /// <summary>
        /// Builds a Url from the specified base Url and query.
        /// </summary>
        /// <param name="baseUrl">Base Url on which the specifed query is to be applied.</param>
        /// <param name="query">Query to be applied on the specified base Url.</param>
        /// <returns>A new Url combining the specifed base Url and query.</returns>
        internal static Uri BuildUrl(Uri baseUrl, string query)
        {
            if (null == baseUrl)
            {
                throw new ArgumentNullException("baseUrl");
            }

            if (!baseUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("baseUrl must be absolute");
            }

            // An empty query returns the base URL unchanged, keeping any query or fragment it
            // already had.
            if (string.IsNullOrEmpty(query))
            {
                return baseUrl;
            }

            string newUri = baseUrl.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.UriEscaped);
            newUri = QueryBuilder.AddTrailingSlash(newUri) + "?" + query;
            return new Uri(newUri);
        }

        /// <summary>
        /// Ensures that the specified path or URL ends with a single
        /// trailing slash.
        /// </summary>
        /// <param name="path">Path or URL to add a trailing slash to.</param>
        /// <returns>
        /// The path or URL if it already has a trailing slash or the same path
        /// or URL with a trailing slash added.
        /// </returns>
        internal static string AddTrailingSlash(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // Null or empty input becomes "/".
                return "/";
            }

            // if path does not end with / then append an / 
            if (path[path.Length - 1] != '/')
            {
                // For example, "a/b" becomes "a/b/", while a path that already ends in a slash
                // comes back unchanged.
                return path + "/";
            }

            return path;
        }
        #endregion
    }
}
