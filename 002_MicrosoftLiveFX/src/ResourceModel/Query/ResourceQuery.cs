/*
 * Wraps a resource collection URL as a LINQ query: the provider rewrites the stored expression
 * into a request URI, and Execute or ExecuteAsync reads the Atom feed with a context that carries
 * the ticket, token or cookies. The response is then checked and stored as a resource collection
 * together with its item count and entity tag. Results are read through a nested enumerator that
 * walks the stored page and then follows next links, running a copy of the query for each page.
 * When the service reports a timed-out, truncated query, the partial page is kept and the query
 * operators are replayed in memory over it. Entries, ResourceCollection and Count all need a prior
 * execution.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    // System
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    // ResourceModel
    using Microsoft.LiveFX.ResourceModel.Description;

    /// <summary>
    /// Class that represents a query on a bunch of collection resources
    /// </summary>
    /// <typeparam name="TResource">resource type to query on</typeparam>
    public sealed class ResourceQuery<TResource> : IOrderedQueryable<TResource> where TResource : Resource, new()
    {
        /// <summary>
        /// Provider associated with this query
        /// </summary>
        private readonly ResourceQueryProvider<TResource> provider;

        /// <summary>
        /// App Authentication token for the query
        /// </summary>
        private readonly string authToken;

        /// <summary>
        /// Authentication Token type
        /// </summary>
        private readonly AuthenticationTokenType authTokenType;

        /// <summary>
        /// Cookies needed to authenticate the query if not passing in auth tokens
        /// </summary>
        private readonly CookieContainer cookies;

        /// <summary>
        /// Should this query retry on failure (since the service will
        /// return results for queries whose processing timed out on the
        /// server)
        /// </summary>
        private bool retryOnFailure = true;

        /// <summary>
        /// Entity tag associated with this query
        /// </summary>
        private string eTag = String.Empty;

        /// <summary>
        /// Count associated with this query
        /// </summary>
        private int count = -1;

        /// <summary>
        /// Was the query un-modified
        /// </summary>
        private bool notModified = true;

        /// <summary>
        /// The expression corresponding to this query
        /// </summary>
        private Expression queryExpression;

        /// <summary>
        /// Should this query return delta responses
        /// </summary>
        private bool loadDeltas;

        /// <summary>
        /// &lt;Resource-Collection&gt; object corresponding to the response for this query
        /// </summary>
        private ResourceCollection<TResource> resourceCollection;

        /// <summary>
        /// Constructs a new ResourceQuery
        /// </summary>
        /// <param name="credential">Network credentials to use for authentication</param>
        /// <param name="serviceUrl">Url of the resource collection</param>
        public ResourceQuery(NetworkCredential credential, Uri serviceUrl)
            : this(serviceUrl)
        {
            // The chained constructor has already run when this check executes, so a null or
            // relative serviceUrl is rejected there, and the expression and provider exist before
            // the credential is inspected.
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            if (serviceUrl == null)
            {
                throw new ArgumentNullException("serviceUrl");
            }

            if (!serviceUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("ServiceUrl needs to be absolute", "serviceUrl");
            }

            string reason;
            // A fresh GUID is passed on each call to GetTicket; a null or empty ticket becomes an
            // InvalidOperationException, with the service's reason appended when one is returned,
            // so the constructor never finishes without a ticket.
            string ticket = WindowsLiveIdentity.GetTicket(serviceUrl, credential, Guid.NewGuid().ToString(), out reason);
            if (string.IsNullOrEmpty(ticket))
            {
                string message;
                if (!string.IsNullOrEmpty(reason))
                {
                    message = string.Format("Authentication request failed.\r\nReason: {0}", reason);
                }
                else
                {
                    message = string.Format("Authentication request failed.");
                }

                throw new InvalidOperationException(message);
            }

            // authTokenType is not set here, so it keeps the enum's default value, and that value
            // decides which header CreateQueryContext uses for the ticket.
            this.authToken = ticket;
        }

        /// <summary>
        /// Constructs a new ResourceQuery
        /// </summary>
        /// <param name="cookies">Cookies needed for authentication</param>
        /// <param name="serviceUrl">Url of the resource collection</param>
        public ResourceQuery(CookieContainer cookies, Uri serviceUrl)
            : this(serviceUrl)
        {
            if (cookies == null)
            {
                throw new ArgumentNullException("cookies");
            }

            // authToken stays null for this constructor; the cookie container is attached to every
            // request that CreateQueryContext builds.
            this.cookies = cookies;
        }

        /// <summary>
        /// Constructs a ResourceQuery
        /// </summary>
        /// <param name="serviceUrl">url of service</param>
        private ResourceQuery(Uri serviceUrl) : this(serviceUrl, true) 
        { 
        }

        /// <summary>
        /// Constructs a ResourceQuery
        /// </summary>
        /// <param name="serviceUrl">url of service</param>
        /// <param name="allowQueries">should query params be allowed</param>
        private ResourceQuery(Uri serviceUrl, bool allowQueries)
        {
            if (serviceUrl == null)
            {
                throw new ArgumentNullException("serviceUrl");
            }

            // All constructors in this class pass true, so a service URL that carries its own
            // query string is accepted; with false, any query string is rejected.
            if (!allowQueries && !String.IsNullOrEmpty(serviceUrl.Query))
            {
                throw new ArgumentException(ResourceModelMessages.QueryNotAllowed(serviceUrl, serviceUrl.Query), "serviceUrl");
            }

            // The root expression is a ResourceSetExpression holding the URL as a string constant;
            // Translate writes this node straight to a URI, and later LINQ operators wrap it.
            this.queryExpression = new ResourceSetExpression(typeof(IOrderedQueryable<TResource>), null, Expression.Constant(serviceUrl.ToString()));
            // The provider keeps a reference back to this query, and its CreateQuery calls change
            // this same instance instead of producing a new one.
            this.provider = new ResourceQueryProvider<TResource>(this);
        }

        /// <summary>
        /// Constructs a new ResourceQuery
        /// </summary>
        /// <param name="authToken">Authentication token to use for this service</param>
        /// <param name="tokenType">Token Type</param>
        /// <param name="serviceUrl">Service URL to query</param>
        public ResourceQuery(string authToken, AuthenticationTokenType tokenType, Uri serviceUrl)
            : this(serviceUrl)
        {
            // A null token and an empty token both raise ArgumentNullException before the token
            // type is stored.
            if (String.IsNullOrEmpty(authToken))
            {
                throw new ArgumentNullException("authToken");
            }

            this.authToken = authToken;
            this.authTokenType = tokenType;
        }        

        /// <summary>
        /// Constructs a new ResourceQuery
        /// </summary>
        /// <param name="serviceUrl">Service url to be used</param>
        /// <param name="source">Source to copy properties from</param>
        internal ResourceQuery(Uri serviceUrl, ResourceQuery<TResource> source) : this(serviceUrl, true)
        {
            // Used for next-page queries: authentication, the delta flag and the retry flag are
            // copied, while the entity tag, count and results start fresh, so the page request
            // carries no If-None-Match header.
            this.loadDeltas = source.loadDeltas;
            this.retryOnFailure = source.retryOnFailure;
            this.authToken = source.authToken;
            this.authTokenType = source.authTokenType;
            this.cookies = source.cookies;
        }

        /// <summary>
        /// Has the query been executed
        /// </summary>
        public bool HasExecuted
        {
            get
            {
                // Execution is tracked only by whether a collection is stored; a failed execution
                // clears it through StoreResults(null, ...), so HasExecuted turns false again.
                return (this.resourceCollection != null);
            }
        }

        /// <summary>
        /// Gets the result from executing the query
        /// </summary>
        public IEnumerable<TResource> Entries
        {
            get
            {
                if (!this.HasExecuted)
                {
                    throw new InvalidOperationException(ResourceModelMessages.QueryNotExecuted);
                }

                // A new ResourceEnumerator is returned on each call; enumerating it starts at the
                // first stored page and can issue further requests for next pages.
                return new ResourceEnumerator(this);
            }
        }

        /// <summary>
        /// Gets a Resource-Collection object
        /// </summary>
        public ResourceCollection<TResource> ResourceCollection
        {
            get
            {
                if (!this.HasExecuted)
                {
                    throw new InvalidOperationException(ResourceModelMessages.QueryNotExecuted);
                }

                return this.resourceCollection;
            }
        }

        /// <summary>
        /// Gets or sets the Load Deltas
        /// </summary>
        public bool LoadDeltas
        {
            get
            {
                return this.loadDeltas;
            }
            set
            {
                this.loadDeltas = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the query should be retry on failure.
        /// </summary>
        public bool RetryOnFailure
        {
            get
            {
                return this.retryOnFailure;
            }
            set 
            {
                this.retryOnFailure = value;
            }
        }

        /// <summary>
        /// Gets or sets the Entity Tag of the query result
        /// </summary>
        public string EntityTag
        {
            get
            {
                return this.eTag;
            }
            set
            {
                this.eTag = value;
            }
        }

        /// <summary>
        /// Gets the Count of results of the query
        /// </summary>
        public int Count
        {
            get
            {
                if (!this.HasExecuted)
                {
                    throw new InvalidOperationException(ResourceModelMessages.QueryNotExecuted);
                }

                // Holds -1 when the response had no parsable LiveFX-Total-Item-Count header,
                // otherwise the number that header gave.
                return this.count;
            }
        }

        /// <summary>
        /// Gets a value indicating if the query was un-modified
        /// </summary>
        internal bool NotModified
        {
            get
            {
                // Starts true before any execution; StoreResults sets it to false, and only a 304
                // response to an already executed query sets it back to true.
                return this.notModified;
            }
        }

        #region IOrderedQueryable Members

        /// <summary>
        /// Element type of the query
        /// </summary>
        Type IQueryable.ElementType
        {
            get
            {
                return typeof(TResource);
            }
        }

        /// <summary>
        /// Gets the expected result type of the query when executed.
        /// </summary>
        Expression IQueryable.Expression
        {
            get
            {
                // Holds the root set expression until CreateQuery or SetExpression replaces it
                // with the composed LINQ expression.
                return this.queryExpression;
            }
        }

        /// <summary>
        /// Gets the query provider that is associated with this data source.
        /// </summary>
        IQueryProvider IQueryable.Provider
        {
            get
            {
                return this.provider;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Gets an enumerator to iterate the elements of this collection
        /// </summary>
        /// <returns>An IEnumerator based on the query</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<TResource>)this).GetEnumerator();
        }

        #endregion

        #region IEnumerable<TResource> Members

        /// <summary>
        /// Gets an enumerator to iterate the elements of this collection
        /// </summary>
        /// <returns>An enumerator based on the query</returns>
        IEnumerator<TResource> IEnumerable<TResource>.GetEnumerator()
        {
            if (!this.HasExecuted)
            {
                // The query runs only on the first enumeration; later enumerations reuse the
                // stored pages and do not refresh them unless Execute is called again.
                this.Execute();
            }

            return this.Entries.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Gets the string corresponding to the resource
        /// </summary>
        /// <returns>
        /// String corresponding to the resource
        /// </returns>
        public override string ToString()
        {
            // Translates the current expression on every call without contacting the service.
            return this.ToUri().AbsoluteUri;
        }

        /// <summary>
        /// Translates the query to its corresponding uri
        /// </summary>
        /// <returns>Uri corresponding to the query</returns>
        public Uri ToUri()
        {
            return this.provider.Translate(this.queryExpression).Uri;
        }
        
        /// <summary>
        /// Executes the query
        /// </summary>
        /// <returns>Result of the query</returns>
        public IEnumerable<TResource> Execute()
        {
            // The context is made before translation so that the catch block below can pass it to
            // StoreResults even when translation throws.
            var context = this.CreateQueryContext();

            try
            {
                // Translate the expression into a Uri
                TranslateResult translateResult = this.provider.Translate(this.queryExpression);

                // Translation must yield an absolute URI because AtomPubClient receives the URI
                // directly, with no base address.
                if (null == translateResult ||
                    null == translateResult.Uri ||
                    !translateResult.Uri.IsAbsoluteUri)
                {
                    throw new InvalidOperationException(ResourceModelMessages.QueryTranslationFailed);
                }

                // The context is set not to throw on HTTP errors, so a failure status comes back
                // here and is judged by ReExecuteIfRequiredAndStoreResults.
                var responseFeed = Microsoft.Web.Clients.AtomPubClient.ReadCollectionResource(translateResult.Uri, context);
                this.ReExecuteIfRequiredAndStoreResults(responseFeed, context);
            }
            catch
            {
                // Any failure clears the stored collection, count and entity tag before
                // rethrowing, so a failed run leaves the query looking unexecuted.
                this.StoreResults(null, context);
                throw;
            }

            return this.Entries;
        }

        /// <summary>
        /// Executes query on the server asynchronously
        /// </summary>
        /// <param name="callback">
        /// Callback to be called when the query completes.
        /// </param>
        public void ExecuteAsync(Action<IEnumerable<TResource>, Exception> callback)
        {
            // Translate the expression into a Uri
            TranslateResult translateResult = this.provider.Translate(this.queryExpression);

            // Unlike Execute, a translation failure here is thrown to the caller synchronously and
            // never reaches the callback.
            if (null == translateResult ||
                null == translateResult.Uri ||
                !translateResult.Uri.IsAbsoluteUri)
            {
                throw new InvalidOperationException(ResourceModelMessages.QueryTranslationFailed);
            }

            var context = this.CreateQueryContext();

            // On completion the callback receives either the entries or the exception, with the
            // other argument null; the captured context, not the lambda's second parameter, is the
            // one inspected.
            Microsoft.Web.Clients.AtomPubClient.ReadCollectionResourceAsync(
                translateResult.Uri,
                context,
                (responseFeed, c) =>
                {
                    Exception exception = null;
                    IEnumerable<TResource> value = null;
                    try
                    {
                        this.ReExecuteIfRequiredAndStoreResults(responseFeed, context);
                        value = this.Entries;
                    }
                    catch (Exception e)
                    {
                        // Failures clear the stored results as in Execute, then go to the callback
                        // instead of being thrown.
                        this.StoreResults(null, context);
                        exception = e;
                    }
                    finally
                    {
                        // Because it sits in finally, the callback runs even when storing results
                        // threw; an exception thrown by the callback itself propagates out of the
                        // completion handler.
                        callback(value, exception);
                    }
                });
        }

        /// <summary>
        /// Sets the expression used by the query
        /// </summary>
        /// <param name="expression">Expression implementing the query</param>
        public void SetExpression(Expression expression)
        {
            if (null == expression)
            {
                throw new ArgumentNullException("expression");
            }

            // The expression's element type must be exactly TResource, so a query whose select
            // clause projects to any other type is refused here.
            Type elementType = TypeSystem.GetElementType(expression.Type);
            if (elementType != typeof(TResource))
            {
                throw new ArgumentException("This query provider can only be used with expressions whose type is " + typeof(TResource) + ". Please ensure that the expression in the 'select' clause of your query is of this type.");
            }

            // Replaces the expression in place; the earlier expression is lost and any stored
            // results are left as they were.
            this.queryExpression = expression;
        }

        /// <summary>
        /// Creates a syndication operation context for the query
        /// </summary>
        /// <returns>A new SyndicationOperationContext</returns>
        private Microsoft.Web.Clients.SyndicationOperationContext CreateQueryContext()
        {
            // Each request asks for an Atom feed and maps the response to a SyndicationFeed.
            var context = new Microsoft.Web.Clients.SyndicationOperationContext(
                typeof(System.ServiceModel.Syndication.SyndicationFeed),
                new string[] { "application/atom+xml;type=feed" });

            // Uses a 60-second timeout and follows redirects; with ThrowOnError false, error
            // statuses are left for the caller to check.
            context.DefaultTimeout = TimeSpan.FromSeconds(60);
            context.ThrowOnError = false;
            context.AllowAutoRedirect = true;

            // For Liveletoken the token goes both into the Authorization value and into the
            // LiveFX-Local-Authenticator header; every other token type is sent in the
            // AppDelegationToken header.
            if (this.authTokenType == AuthenticationTokenType.Liveletoken)
            {
                context.Authorization = this.authToken;
                context.RequestHeaders["LiveFX-Local-Authenticator"] = this.authToken;
            }
            else
            {
                context.RequestHeaders["AppDelegationToken"] = this.authToken;
            }

            // Assigned on every request; it is null for the token and ticket constructors.
            context.RequestCookies = this.cookies;

            // A stored entity tag makes this a conditional request, so the service can answer 304
            // Not Modified; the tag is empty before the first successful execution and after a
            // failure.
            if (!string.IsNullOrEmpty(this.EntityTag))
            {
                context.IfNoneMatch.Add(this.EntityTag);

                if (this.loadDeltas)
                {
                    // Asks, through the A-IM delta header, for a feed that includes tombstones for
                    // removed entries, and only when an entity tag exists to compare against.
                    context.RequestHeaders["A-IM"] = "feed-with-tombstones";
                }
            }

            return context;
        }

        /// <summary>
        /// Re-Executes the query if required
        /// </summary>
        /// <param name="responseFeed">the result returned by the previous ReadCollectionResource call</param>
        /// <param name="context">Context instance used to perform the previous ReadCollectionResource call</param>
        private void ReExecuteIfRequiredAndStoreResults(System.ServiceModel.Syndication.SyndicationFeed responseFeed, Microsoft.Web.Clients.SyndicationOperationContext context)
        {
            // On a 304, an executed query keeps its previous results and only flags NotModified; a
            // query not yet executed, such as one whose EntityTag was set by the caller, stores
            // whatever feed came back, or an empty collection.
            if (context.StatusCode == System.Net.HttpStatusCode.NotModified)
            {
                if (this.HasExecuted)
                {
                    this.notModified = true;
                }
                else
                {
                    this.StoreResults(
                        (responseFeed == null) ? new ResourceCollection<TResource>() : new ResourceCollection<TResource>(responseFeed),
                        context);
                }
            }
            else if (context.StatusCode != System.Net.HttpStatusCode.OK || responseFeed == null)
            {
                // Any status other than 200 or 304, or a 200 without a feed, is treated as a
                // failure.
                string statusCodeAsString = null;
                string statusDescription = null;

                // A service-specific error in the response, when present, supplies the code and
                // message; otherwise the HTTP status and its description are used, and the
                // transport exception becomes the inner exception.
                var extendedError = ExceptionUtility.GetExtendedError(context);
                if (extendedError == null)
                {
                    statusCodeAsString = context.StatusCode.ToString();
                    statusDescription = context.StatusDescription;
                }
                else
                {
                    statusCodeAsString = extendedError.Code.ToString();
                    statusDescription = extendedError.Message;
                }

                throw new System.InvalidOperationException(
                    ResourceModelMessages.QueryExecutionFailed(statusCodeAsString, statusDescription),
                    context.Exception);
            }
            else
            {
                // A missing or unparsable header leaves the flag false, so both flags default to
                // false.
                bool truncated;
                bool.TryParse(context.ResponseHeaders["LiveFX-Too-Many-Items"], out truncated);

                bool timedOut;
                bool.TryParse(context.ResponseHeaders["LiveFX-Query-Execution-Failure"], out timedOut);

                // The retry path is taken only when the service reports both a timeout and a
                // truncated result and RetryOnFailure is set; a timeout alone, or with retries
                // off, throws with the service's failure description.
                if (timedOut)
                {
                    if (!truncated || !this.RetryOnFailure)
                    {
                        string description = context.ResponseHeaders["LiveFX-Query-Execution-Failure-Description"];
                        throw new InvalidOperationException(description);
                    }
                    else
                    {
                        // The partial page must be stored first, because ResourceEnumerator reads
                        // ResourceCollection, which throws unless a collection is stored.
                        this.StoreResults(new ResourceCollection<TResource>(responseFeed), context);

                        IEnumerable<TResource> currentResult = new ResourceEnumerator(this);
                        IQueryable<TResource> unwrapQuery = currentResult.AsQueryable();
                        // The modifier swaps each server-side resource set node in the expression
                        // for the in-memory query's expression, so the remaining operators, such
                        // as filters and orderings, run through LINQ to Objects over the entries
                        // already returned.
                        LocalExpressionModifier localExpressionModifier = new LocalExpressionModifier(unwrapQuery);

                        // unwrap the expression to get the expression corresponding to the data source.
                        Expression unwrappedExpression = localExpressionModifier.Modify(this.queryExpression);

                        // Create the a query corresponding to this modifier query
                        IQueryable<TResource> modifierQuery = unwrapQuery.Provider.CreateQuery<TResource>(unwrappedExpression);

                        // Remove all of the next and previous links from the original feed
                        for (int i = responseFeed.Links.Count - 1; i >= 0; i--)
                        {
                            // Walks backward so that RemoveAt does not shift links still to be
                            // visited; next and previous links are stripped from the feed before
                            // it is wrapped a second time below.
                            var link = responseFeed.Links[i];
                            if (String.Compare(link.RelationshipType, "next", System.StringComparison.OrdinalIgnoreCase) == 0 ||
                                String.Compare(link.RelationshipType, "previous", System.StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                responseFeed.Links.RemoveAt(i);
                            }
                        }

                        // Replaces the collection stored above; this second StoreResults
                        // recomputes the count and entity tag from the same context.
                        this.StoreResults(new ResourceCollection<TResource>(responseFeed, modifierQuery), context);
                    }
                }
                else
                {
                    // A normal 200 response with no timeout is stored as it came back.
                    this.StoreResults(new ResourceCollection<TResource>(responseFeed), context);
                }
            }
        }

        /// <summary>
        /// Stores the result of the query
        /// </summary>
        /// <param name="responseCollection">the collection resource returned</param>
        /// <param name="context">
        /// SyndicationOperationContext instance that was used for 
        /// the most recent ReadCollectionResource call
        /// </param>
        private void StoreResults(ResourceCollection<TResource> responseCollection, Microsoft.Web.Clients.SyndicationOperationContext context)
        {
            // Every store clears NotModified, including the failure path.
            this.notModified = false;
            if (responseCollection != null)
            {
                this.resourceCollection = responseCollection;
                // int.TryParse writes 0 on failure, so the count is reset to -1 to mark it
                // unknown; for example, a header of "42" gives 42 and a missing header gives -1.
                if (!int.TryParse(context.ResponseHeaders["LiveFX-Total-Item-Count"], out this.count))
                {
                    this.count = -1;
                }

                // The response ETag becomes the entity tag for the next conditional request built
                // by CreateQueryContext.
                this.EntityTag = context.ETag;
            }
            else
            {
                // A null collection means failure: results, count and entity tag are all cleared,
                // so HasExecuted becomes false.
                this.resourceCollection = null;
                this.count = -1;
                this.EntityTag = String.Empty;
            }
        }

        /// <summary>
        /// Resource Enumerator
        /// </summary>
        private sealed class ResourceEnumerator : IEnumerable<TResource>
        {
            /// <summary>
            /// The query associated with this enumerator
            /// </summary>
            private readonly ResourceQuery<TResource> initialQuery;

            /// <summary>
            /// Constructs a new ResourceEnumerator
            /// </summary>
            /// <param name="initialQuery">Initial query</param>
            internal ResourceEnumerator(ResourceQuery<TResource> initialQuery)
            {
                this.initialQuery = initialQuery;
            }

            /// <summary>
            /// Returns IEnumerator for the query
            /// </summary>
            /// <returns>IEnumerator for the query</returns>
            public IEnumerator<TResource> GetEnumerator()
            {
                // Each enumerator starts independently from the initial query, so two enumerations
                // can each fetch the later pages.
                return new ResourceEnumeration(this.initialQuery);
            }

            /// <summary>
            /// Returns IEnumerator for the query
            /// </summary>
            /// <returns>IEnumerator for the query</returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }         
        }

        /// <summary>
        /// The enumeration implementation
        /// </summary>
        private sealed class ResourceEnumeration : IEnumerator<TResource>
        {
            /// <summary>
            /// The initial query that this enumerator is enumerating
            /// </summary>
            private readonly ResourceQuery<TResource> initialQuery;

            /// <summary>
            /// The current query being enumerated
            /// </summary>
            private ResourceQuery<TResource> currentQuery;

            /// <summary>
            /// The current index
            /// </summary>
            private int currentIndex = -1;

            /// <summary>
            /// The current entry being enumerated
            /// </summary>
            private TResource currentItem = default(TResource);

            /// <summary>
            /// Constructs a ResourceEnumeration instance
            /// </summary>
            /// <param name="initialQuery">Initial query that this
            /// enumerator is going to enumerate</param>
            internal ResourceEnumeration(ResourceQuery<TResource> initialQuery)
            {
                this.initialQuery = initialQuery;
                // Starts positioned before the first item of the initial query's stored page.
                this.Reset();
            }

            #region IEnumerator<TResource> Members

            /// <summary>
            /// Returns the current TResource
            /// </summary>
            public TResource Current
            {
                get
                {
                    // Before the first MoveNext, and after MoveNext returns false, currentItem
                    // holds its default, so reading Current throws.
                    if (currentItem == null)
                    {
                        throw new System.InvalidOperationException("Please call MoveNext() and make sure that it returns true before trying to access this property");
                    }

                    return this.currentItem;
                }
            }

            #endregion

            #region IDisposable Members
            /// <summary>
            /// Disposes the current object
            /// </summary>
            public void Dispose()
            {
                // nothing to dispose
            }

            #endregion

            #region IEnumerator Members
            /// <summary>
            /// Gets the current item being enumerated
            /// </summary>
            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            /// <summary>
            /// Moves to the next item
            /// </summary>
            /// <returns>
            /// true - if there is another item
            /// false - otherwise
            /// </returns>
            public bool MoveNext()
            {
                // The page is exhausted when the next index reaches the item count; for example,
                // with 3 items, indexes 0, 1 and 2 are returned, and on the fourth call 2 + 1 = 3
                // turns to the next link.
                if (this.currentIndex + 1 >= this.currentQuery.ResourceCollection.Items.Count)
                {
                    this.currentItem = default(TResource);
                    // No next link means this was the last page, so false is returned and Current
                    // can no longer be read.
                    Uri nextUri = this.currentQuery.ResourceCollection.NextLink;
                    if (null == nextUri)
                    {
                        return false;
                    }

                    // The new query copies authentication and the delta flag from the current
                    // page's query, not from the initial query's later state.
                    ResourceQuery<TResource> nextQuery = new ResourceQuery<TResource>(nextUri, this.currentQuery);
                    // Later pages never use the in-memory retry, so a timed-out, truncated page
                    // throws instead.
                    nextQuery.RetryOnFailure = false;
                    // Execute runs synchronously inside MoveNext and throws on failure, which ends
                    // the enumeration with that exception.
                    nextQuery.Execute();
                    // currentQuery moves to the new page while the initial query's stored results
                    // stay unchanged, so Reset can return to them without refetching.
                    this.currentQuery = nextQuery;
                    this.currentIndex = -1;

                    // The recursion handles empty pages: a page with no items but a next link
                    // fetches again, one stack frame per empty page.
                    return this.MoveNext();
                }

                this.currentIndex++;
                this.currentItem = this.currentQuery.ResourceCollection.Items[this.currentIndex];
                return true;
            }

            /// <summary>
            /// Resets the enumeration back to the beginning
            /// </summary>
            public void Reset()
            {
                // Reset only rewinds to the first page already stored; it issues no request.
                this.currentQuery = this.initialQuery;
                this.currentIndex = -1;
                this.currentItem = default(TResource);
            }
            #endregion
        }

        /// <summary>
        /// The query modifier used when executing a query in local memory is expensive
        /// </summary>
        private sealed class LocalExpressionModifier : ExpressionVisitor
        {
            /// <summary>
            /// The query that should be used instead of the 
            /// actual expression that represents the query modifier
            /// </summary>
            private readonly IQueryable<TResource> query;

            /// <summary>
            /// Constructs a new query modifier for the specified query
            /// </summary>
            /// <param name="query">The query to visit</param>
            internal LocalExpressionModifier(IQueryable<TResource> query)
            {
                this.query = query;
            }

            /// <summary>
            /// Modifies the result expression in the query
            /// </summary>
            /// <param name="exp">The original expression</param>
            /// <returns>The modified expression</returns>
            internal Expression Modify(Expression exp)
            {
                // Returns a copy of the tree with the substitutions made by Visit below.
                return this.Visit(exp);
            }

            /// <summary>
            /// Replaces resource set expressions with the expression of the local query
            /// </summary>
            /// <param name="exp">expression to visit</param>
            /// <returns>
            /// the local query expression for resource set expressions, otherwise the visited expression
            /// </returns>
            internal override Expression Visit(Expression exp)
            {
                if (exp == null)
                {
                    return null;
                }

                // NodeType is read as a ResourceExpressionType so the model's custom node kinds
                // are recognized; each of the four cases is replaced, subtree and all, by the
                // local query's root, while other nodes are visited normally so their children can
                // still be replaced.
                switch ((ResourceExpressionType)exp.NodeType)
                {
                    case ResourceExpressionType.RootResourceSet:
                    case ResourceExpressionType.KeyPredicate:
                    case ResourceExpressionType.ResourceNavigationProperty:
                    case ResourceExpressionType.ResourceNavigationPropertySingleton:
                        return this.query.Expression;

                    default:
                        return base.Visit(exp);
                }
            }
        }
    }
}
