/*
 * Defines script statements that each run one HTTP operation against a resource service: creating
 * an entry from a resource, creating a media entry from an external media URL, and deleting an
 * entry or a media entry. The abstract base validates the statement, evaluates its bindings,
 * builds a WebOperation and hands it to the executor's IWebOperationService along with
 * OnWebOperationCompleted as the completion callback. That callback copies status, headers,
 * cookies and error onto the statement and converts any body into the subclass's expected response
 * type. Subclasses choose only the operation type, the response type, and the property name under
 * which the shared target URL is serialized and validated. Settable options are frozen once the
 * statement is compiled. The update statements send a changed resource to its own SelfLink, or
 * the content of an external media URL to an existing media resource.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.ServiceModel.Syndication;
    using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

    /// <summary>
    /// Provides base functionality for all web operations statements over Live Resource Model.
    /// </summary>
    [DataContract(Name = "WebOperation", Namespace = "http://user.windows.net")]
    public abstract class WebOperationStatement : Statement
    {
        #region Fields

        /// <summary>
        /// Shared target of every operation. It has no DataMember of its own, so each subclass
        /// serializes it through its own URL property: CollectionUrl, EntryUrl or MediaResourceUrl.
        /// </summary>
        internal Uri targetUrl;

        /// <summary>
        /// Request body passed unchanged to the WebOperation. A Resource stored here is also
        /// checked for triggers in Validate; the create-media statement leaves it null and sends
        /// the external media URL instead.
        /// </summary>
        [DataMember(Name = "Request", EmitDefaultValue = false)]
        protected internal object request;

        /// <summary>
        /// The RequestHeaders setter and the conditional-header setters build this with a
        /// case-insensitive comparer, so "if-match" and "If-Match" address one entry.
        /// </summary>
        [DataMember(Name = "RequestHeaders", EmitDefaultValue = false)]
        internal Dictionary<string, string> requestHeaders;

        /// <summary>
        /// Because EmitDefaultValue is false, a false value is left out of the serialized form.
        /// </summary>
        [DataMember(Name = "MethodOverride", EmitDefaultValue = false)]
        internal bool methodOverride;

        /// <summary>
        /// Converted response body, assigned only by OnWebOperationCompleted; the typed subclasses
        /// cast it back in their Response property.
        /// </summary>
        [DataMember(Name = "Response", EmitDefaultValue = false)]
        protected internal object response;

        /// <summary>
        /// The LastModified, Location and ETag getters read from this map.
        /// </summary>
        [DataMember(Name = "ResponseHeaders", EmitDefaultValue = false)]
        internal Dictionary<string, string> responseHeaders;

        [DataMember(Name = "ResponseCookies", EmitDefaultValue = false)]
        private CookieCollection responseCookies;

        internal HttpStatusCode statusCode;

        /// <summary>
        /// Serialized form of statusCode: null (left out) before any response, because some
        /// serializers write the enum's zero default and then fail on it, as it names no status.
        /// </summary>
        [DataMember(Name = "StatusCode", EmitDefaultValue = false)]
        private HttpStatusCode? DataContractStatusCode
        {
            get { return this.statusCode == 0 ? (HttpStatusCode?)null : this.statusCode; }
            set { this.statusCode = value ?? 0; }
        }

        [DataMember(Name = "StatusDescription", EmitDefaultValue = false)]
        internal string statusDescription;

        /// <summary>
        /// Any non-null error makes WasOperationSuccessful false, whatever the status code.
        /// </summary>
        [DataMember(Name = "Error", EmitDefaultValue = false)]
        internal ErrorResource error;

        /// <summary>
        /// Defaults to true, so a failed or unconvertible response throws from
        /// OnWebOperationCompleted unless the script turns this off.
        /// </summary>
        [DataMember(Name = "ThrowOnError", EmitDefaultValue = false)]
        internal bool throwOnError = true;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Leaves every field at its initializer: throwOnError is true and there is no target URL.
        /// The subclasses' parameterless constructors chain to this one.
        /// </summary>
        internal WebOperationStatement()
        {
        }

        /// <summary>
        /// A null target URL is accepted here so that a binding can supply it later; the
        /// subclasses' Validate methods require either the URL or such a binding.
        /// </summary>
        internal WebOperationStatement(string name, Uri targetUrl, object request, IDictionary<string, string> requestHeaders, bool throwOnError, StatementBinding[] bindings)
            : base(name)
        {
            if (targetUrl != null && !targetUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("Absolute Url needs to be specified.", "targetUrl");
            }

            this.targetUrl = targetUrl;
            this.request = request;
            // Goes through the property setter so the caller's dictionary is copied into a
            // case-insensitive one instead of being kept by reference.
            this.RequestHeaders = requestHeaders;
            this.throwOnError = throwOnError;

            // Bindings are optional; a null array skips AddBindings entirely.
            if (bindings != null)
            {
                this.AddBindings(bindings);
            }
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the target URL of web operation.
        /// </summary>
        protected internal Uri TargetUrl
        {
            get { return this.targetUrl; }
            internal set { this.targetUrl = value; }
        }

        /// <summary>
        /// Gets the the collection of headers to include in web request.
        /// </summary>
        public IDictionary<string, string> RequestHeaders
        {
            get { return this.requestHeaders; }
            internal set
            {
                // Copies the given map rather than aliasing it, so later changes by the caller do
                // not reach the request; null clears all headers.
                if (value != null)
                {
                    this.requestHeaders = new Dictionary<string, string>(value, StringComparer.InvariantCultureIgnoreCase);
                }
                else
                {
                    this.requestHeaders = null;
                }
            }
        }

        /// <summary>
        /// Gets the If-Match tag to specify in the web request.
        /// </summary>
        public string IfMatch
        {
            get
            {
                // The empty string is what comes back when no header map exists at all.
                string ifMatch = string.Empty;
                if (this.requestHeaders != null)
                {
                    this.requestHeaders.TryGetValue("If-Match", out ifMatch);
                }

                return ifMatch;
            }

            internal set
            {
                // Conditional headers can only change before the statement is compiled; after that
                // any set throws NotSupportedException.
                if (this.IsCompiled)
                {
                    throw new NotSupportedException();
                }

                // Creates the map on first use, with the same case-insensitive comparer the
                // RequestHeaders setter uses.
                if (this.requestHeaders == null)
                {
                    this.requestHeaders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                }

                // Indexer assignment overwrites an existing If-Match value instead of throwing on
                // a duplicate key.
                this.requestHeaders["If-Match"] = value;
            }
        }

        /// <summary>
        /// Gets the If-None-Match tag to specify in the web request.
        /// </summary>
        public string IfNoneMatch
        {
            get
            {
                string ifMatch = string.Empty;
                if (this.requestHeaders != null)
                {
                    this.requestHeaders.TryGetValue("If-None-Match", out ifMatch);
                }

                return ifMatch;
            }

            internal set
            {
                // Same compile-time freeze and on-demand map creation as IfMatch, but writing the
                // If-None-Match entry.
                if (this.IsCompiled)
                {
                    throw new NotSupportedException();
                }

                if (this.requestHeaders == null)
                {
                    this.requestHeaders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                }

                this.requestHeaders["If-None-Match"] = value;
            }
        }

        /// <summary>
        /// Gets the If-Modified-Since tag to specify in the web request.
        /// </summary>
        public DateTime IfModifiedSince
        {
            get
            {
                // DateTime.MinValue comes back when there is no header map, no If-Modified-Since
                // entry, or text that DateTime.TryParse rejects, since a failed parse also yields
                // MinValue.
                DateTime ifModifiedSince = DateTime.MinValue;
                string ifModifiedSinceString = string.Empty;
                if (this.requestHeaders != null &&
                    this.requestHeaders.TryGetValue("If-Modified-Since", out ifModifiedSinceString))
                {
                    DateTime.TryParse(ifModifiedSinceString, out ifModifiedSince);
                }

                return ifModifiedSince;
            }

            internal set
            {
                if (this.IsCompiled)
                {
                    throw new NotSupportedException();
                }

                if (this.requestHeaders == null)
                {
                    this.requestHeaders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                }

                // Stored with DateTime.ToString() in the current culture, the same culture the
                // getter's DateTime.TryParse uses to read it back.
                this.requestHeaders["If-Modified-Since"] = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use Http Post Tunneling as opposed to Http Put for update operation on resource.
        /// </summary>
        public bool MethodOverride
        {
            get
            {
                return this.methodOverride;
            }

            internal set
            {
                // MethodOverride and ThrowOnError follow the same rule: they are writable only
                // until the statement is compiled.
                if (this.IsCompiled)
                {
                    throw new NotSupportedException();
                }

                this.methodOverride = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to throw an exception if web operation fails.
        /// </summary>
        public bool ThrowOnError
        {
            get
            {
                return this.throwOnError;
            }

            internal set
            {
                if (this.IsCompiled)
                {
                    throw new NotSupportedException();
                }

                this.throwOnError = value;
            }
        }

        /// <summary>
        /// Gets the collection of headers returned from web operation.
        /// </summary>
        public IDictionary<string, string> ResponseHeaders
        {
            get { return this.responseHeaders; }
            internal set
            {
                if (value != null)
                {
                    // Like the request map, the response headers are copied into a
                    // case-insensitive dictionary, so lookups such as "ETag" or "Location" match
                    // whatever casing the service returned.
                    this.responseHeaders = new Dictionary<string, string>(value, StringComparer.InvariantCultureIgnoreCase);
                }
                else
                {
                    this.responseHeaders = null;
                }
            }
        }

        /// <summary>
        /// Gets the collection of cookies returned from the web operation.
        /// </summary>
        public CookieCollection ResponseCookies
        {
            get { return this.responseCookies; }
            internal set { this.responseCookies = value; }
        }

        /// <summary>
        /// Gets the LastModified tag in response to web operation.
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                // MinValue means either that no Last-Modified header came back or that its text
                // could not be parsed.
                DateTime lastModified = DateTime.MinValue;
                string lastModifiedString;
                if (this.responseHeaders != null &&
                    this.responseHeaders.TryGetValue("Last-Modified", out lastModifiedString))
                {
                    DateTime.TryParse(lastModifiedString, out lastModified);
                }

                return lastModified;
            }
        }

        /// <summary>
        /// Gets the Location tag in response to web operation.
        /// </summary>
        public string Location
        {
            get
            {
                string location = string.Empty;
                if (this.responseHeaders != null)
                {
                    this.responseHeaders.TryGetValue("Location", out location);
                }

                return location;
            }
        }

        /// <summary>
        /// Gets or sets the status code in response to web operation.
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get { return this.statusCode; }
            internal set { this.statusCode = value; }
        }

        /// <summary>
        /// Gets or sets the status description in response to web operation.
        /// </summary>
        public string StatusDescription
        {
            get { return this.statusDescription; }
            internal set { this.statusDescription = value; }
        }

        /// <summary>
        /// Gets the ETag in response to web operation.
        /// </summary>
        public string ETag
        {
            get
            {
                string eTag = string.Empty;
                if (this.responseHeaders != null)
                {
                    this.responseHeaders.TryGetValue("ETag", out eTag);
                }

                return eTag;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the operation was successful.
        /// </summary>
        public bool WasOperationSuccessful
        {
            // Success means no recorded error and a 2xx status. For example, 200 and 204 pass
            // while 304 and 404 fail. Before any response arrives statusCode is zero, so this
            // reads false.
            get { return this.Error == null && this.statusCode >= HttpStatusCode.OK && this.statusCode < HttpStatusCode.MultipleChoices; }
        }

        /// <summary>
        /// Gets the error in response to web operation.
        /// </summary>
        public ErrorResource Error
        {
            get { return this.error; }
            internal set { this.error = value; }
        }

        #endregion Public Properties

        #region Properties

        /// <summary>
        /// Tells the WebOperation which kind of HTTP request to build; each sealed subclass returns
        /// a fixed value.
        /// </summary>
        internal abstract WebOperationType WebOperationType { get; }

        // This determines the type of response we expect from the request.
        internal abstract Type ResponseResourceType { get; }

        /// <summary>
        /// The operation currently in flight. Execute sets it; the completion callback, Abort and
        /// Dispose clear it. A null value therefore means there is nothing to cancel or finish.
        /// </summary>
        internal WebOperation WebOperation { get; set; }

        #endregion Properties

        /// <summary>
        /// Adds to the base validation the rule that a Resource request carries none of the six
        /// pre/post create, update or delete triggers. A null or non-Resource request passes this
        /// check.
        /// </summary>
        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            // A web operation cannot be executed if there are any triggers
            // specified on the resource request.
            Resource resourceRequest = this.request as Resource;
            if (resourceRequest != null)
            {
                if (resourceRequest.Triggers.PreCreateTrigger != null ||
                    resourceRequest.Triggers.PostCreateTrigger != null ||
                    resourceRequest.Triggers.PreUpdateTrigger != null ||
                    resourceRequest.Triggers.PostUpdateTrigger != null ||
                    resourceRequest.Triggers.PreDeleteTrigger != null ||
                    resourceRequest.Triggers.PostDeleteTrigger != null)
                {
                    errors.Add(new ValidationError(this, "Trigger can not be associated with a resource which is being modified using meshscripts."));
                }
            }

            return errors.AsReadOnly();
        }

        /// <summary>
        /// Starts the operation and returns Executing while the request is pending.
        /// OnWebOperationCompleted, passed to ProcessRequest as the callback, later produces the
        /// Closed status.
        /// </summary>
        internal override StatementExecutionStatus Execute()
        {
            if (this.Executor == null)
            {
                throw new InvalidOperationException("ScriptExecutor is not set for this statement.");
            }

            this.Trace(string.Format("Executing {0} '{1}'.", this.GetType().FullName, this.name), false);

            // Bindings are evaluated before the WebOperation is built, so bound values for the
            // target URL or request are already in the fields that CreateWebOperation reads.
            if (!ScriptBindingEvaluator.EvaluateBindings(this))
            {
                string message = string.Format("Bindings could not be evaluated for {0} '{1}'", this.GetType().FullName, this.name);
                this.Trace(message, true);
                throw new ArgumentException(message);
            }

            IWebOperationService webOperationService = this.Executor.GetService<IWebOperationService>();
            if (webOperationService == null)
            {
                throw new InvalidOperationException("ScriptWebOperationService could not be found.");
            }

            this.WebOperation = this.CreateWebOperation();
            // A false return means the service did not take the request. The statement then closes
            // at once, and this method never calls the completion callback itself.
            if (!webOperationService.ProcessRequest(this.Executor, this.WebOperation, this.OnWebOperationCompleted))
            {
                this.WebOperation = null;
                return StatementExecutionStatus.Closed;
            }

            return StatementExecutionStatus.Executing;
        }

        internal override StatementExecutionStatus Abort(Exception error, Statement exceptionSource)
        {
            // Cancels the underlying request if one is running. Clearing WebOperation afterwards
            // makes a later completion callback skip all response handling and simply return
            // Closed.
            if (this.WebOperation != null && this.WebOperation.OperationContext != null)
            {
                this.WebOperation.OperationContext.Abort();
            }

            this.WebOperation = null;
            return StatementExecutionStatus.Closed;
        }

        internal override void Dispose()
        {
            base.Dispose();
            // After the base cleanup, disposal cancels any in-flight request the same way Abort
            // does.
            if (this.WebOperation != null && this.WebOperation.OperationContext != null)
            {
                this.WebOperation.OperationContext.Abort();
            }

            this.WebOperation = null;
        }

        /// <summary>
        /// The default request carries only the operation type, target URL and request object; the
        /// create-media statement overrides this to add streaming and slug settings.
        /// </summary>
        internal virtual WebOperation CreateWebOperation()
        {
            return new WebOperation(this, this.WebOperationType, this.targetUrl, this.request);
        }

        /// <summary>
        /// Takes ownership of the finished operation by clearing WebOperation first. It then copies
        /// the response metadata onto this statement and, for a 2xx or 304 result, turns any body
        /// into ResponseResourceType. If Abort already cleared the operation, or it has no context,
        /// nothing is recorded and Closed is returned.
        /// </summary>
        internal virtual StatementExecutionStatus OnWebOperationCompleted()
        {
            this.Trace("WebOperation completed.", false);

            WebOperation webOperation = this.WebOperation;
            this.WebOperation = null;

            if (webOperation != null && webOperation.OperationContext != null)
            {
                // Response metadata is copied onto this statement before the outcome is checked,
                // so it stays readable even when the failure branch below throws.
                webOperation.SetResponseProperties(this);

                // Only attempt to process response body if web operation was successful
                if (webOperation.OperationContext.WasOperationSuccessful ||
                    webOperation.OperationContext.StatusCode == HttpStatusCode.NotModified)
                {
                    // Set the response properties in the statement
                    webOperation.SetResponseProperties(this);
                    if (webOperation.ResponseBody != null)
                    {
                        // A body that arrives for a statement expecting none, such as the delete
                        // statements whose ResponseResourceType is null, always throws, whatever
                        // ThrowOnError says.
                        if (this.ResponseResourceType == null)
                        {
                            throw new InvalidOperationException("ResponseResourceType must not be null when ResponseBody is expected.");
                        }

                        // Check if we need to convert from SyndicationItem to Resource
                        if (this.ResponseResourceType.IsAssignableFrom(webOperation.ResponseBody.GetType()))
                        {
                            this.response = webOperation.ResponseBody;
                        }
                        else if (webOperation.ResponseBody is SyndicationItem)
                        {
                            // Needs a public parameterless constructor on the response type; for
                            // TResource the new() constraint on CreateResourceStatement guarantees
                            // one.
                            Resource resource = (Resource)Activator.CreateInstance(this.ResponseResourceType);
                            resource.LoadFromSyndicationItem((SyndicationItem)webOperation.ResponseBody);
                            this.response = resource;
                        }
                        else
                        {
                            // With throwOnError false, the response field keeps whatever it held
                            // before and the statement still closes normally.
                            string message = string.Format("WebOperation failed. {0}", "Could not convert response body to either Microsoft.LiveFX.ResourceModel.Resource or System.ServiceModel.Syndication.SyndicationItem.");
                            this.Trace(message, true);
                            if (this.throwOnError)
                            {
                                throw new InvalidOperationException("Could not convert response body to either Microsoft.LiveFX.ResourceModel.Resource or System.ServiceModel.Syndication.SyndicationItem.");
                            }
                        }
                    }
                }
                else
                {
                    // Failure path: the message combines the status with the recorded error's
                    // message, and the exception is thrown only when throwOnError is set.
                    HttpStatusCode status = webOperation != null && webOperation.OperationContext != null ? webOperation.OperationContext.StatusCode : HttpStatusCode.InternalServerError;
                    string message = string.Format("Web operation failed with status {0}. {1}", status, this.Error != null ? this.Error.Message : string.Empty);
                    this.Trace(message, true);
                    if (this.throwOnError)
                    {
                        throw new InvalidOperationException(message);
                    }
                }
            }

            return StatementExecutionStatus.Closed;
        }

        /// <summary>
        /// Rewinds source when it is seekable, then copies it into dest in 1024-byte chunks until
        /// Read returns 0. A 2500-byte stream is written as 1024, 1024 and 452 bytes. A
        /// non-seekable source is copied from its current position, and neither stream is closed or
        /// flushed here.
        /// </summary>
        internal static void CopyStream(Stream source, Stream dest)
        {
            byte[] buffer = new byte[1024];
            if (source.CanSeek)
            {
                source.Seek(0, SeekOrigin.Begin);
            }

            int bytesRead = source.Read(buffer, 0, buffer.Length);
            while (bytesRead > 0)
            {
                dest.Write(buffer, 0, bytesRead);
                bytesRead = source.Read(buffer, 0, buffer.Length);
            }
        }
    }

    /// <summary>
    /// Provides functionality to create a MediaResource using web operation over Live Resource Model.
    /// </summary>
    [DataContract(Name = "CreateMediaResource", Namespace = "http://user.windows.net")]
    public sealed class CreateMediaResourceStatement : WebOperationStatement
    {
        #region Fields

        /// <summary>
        /// Location of the media content. This value, not the request field, is handed to the
        /// WebOperation as its request object.
        /// </summary>
        [DataMember(Name = "ExternalMediaUrl", EmitDefaultValue = false)]
        internal Uri externalMediaUrl;

        /// <summary>
        /// Slug for the new media entry. When it is null or empty, the slug comes from the last
        /// path segment of the external URL.
        /// </summary>
        [DataMember(Name = "MediaResourceName", EmitDefaultValue = false)]
        internal string mediaResourceName;

        #endregion Fields

        #region Constructors

        internal CreateMediaResourceStatement()
        {
        }

        /// <summary>
        /// Passes null as the base request because the media content is identified by
        /// externalMediaUrl instead.
        /// </summary>
        internal CreateMediaResourceStatement(string name, Uri collectionUrl, Uri externalMediaUrl, string mediaResourceName, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, collectionUrl, null, requestHeaders, throwOnError, bindings)
        {
            this.externalMediaUrl = externalMediaUrl;
            this.mediaResourceName = mediaResourceName;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets or sets the collectionUrl for the media resource to create.
        /// </summary>
        [DataMember(Name = "CollectionUrl", EmitDefaultValue = false)]
        public Uri CollectionUrl
        {
            // Exposes the base target URL under the name CollectionUrl, which is also the
            // serialized member name.
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        /// <summary>
        /// Gets the external Url pointing to media resource.
        /// </summary>
        public Uri ExternalMediaUrl
        {
            get { return this.externalMediaUrl; }
            internal set { this.externalMediaUrl = value; }
        }

        /// <summary>
        /// Gets the media resource name (Slug) to create the media resource with.
        /// </summary>
        public string MediaResourceName
        {
            get { return this.mediaResourceName; }
            internal set { this.mediaResourceName = value; }
        }

        /// <summary>
        /// Gets the response from web operation as a resource instance.
        /// </summary>
        public DataEntryResource Response
        {
            // The cast succeeds for null or a DataEntryResource, the type OnWebOperationCompleted
            // stores for this statement.
            get { return (DataEntryResource)this.response; }
            internal set { this.response = value; }
        }

        #endregion Public Properties

        #region Properties

        internal override WebOperationType WebOperationType
        {
            get { return WebOperationType.CreateMediaEntry; }
        }

        internal override Type ResponseResourceType
        {
            // Responses are expected as DataEntryResource, converted from a SyndicationItem when
            // needed.
            get { return typeof(DataEntryResource); }
        }

        #endregion Properties

        #region Methods

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            // Each required URL may be left null only if a property binding with its name exists,
            // because bindings fill it in during Execute.
            if (this.CollectionUrl == null && FindPropertyBinding("CollectionUrl") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "CollectionUrl")));
            }

            if (this.ExternalMediaUrl == null && FindPropertyBinding("ExternalMediaUrl") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "ExternalMediaUrl")));
            }

            return errors.AsReadOnly();
        }

        internal override WebOperation CreateWebOperation()
        {
            // The static builder takes the operation type as a parameter; this statement passes
            // CreateMediaEntry.
            return CreateMediaResourceWebOperation(this, this.targetUrl, this.externalMediaUrl, this.mediaResourceName, WebOperationType.CreateMediaEntry);
        }

        /// <summary>
        /// Builds a media upload whose content comes from the external media URL. It turns off
        /// automatic redirects, sets the content type to application/octet-stream, and adds a slug
        /// and a LiveFX-Safe-Agent header of "1".
        /// </summary>
        internal static WebOperation CreateMediaResourceWebOperation(WebOperationStatement statement, Uri targetUrl, Uri externalMediaUrl, string mediaResourceName, WebOperationType operationType)
        {
            WebOperation webOperation = new WebOperation(statement, operationType, targetUrl, externalMediaUrl);
            webOperation.OperationContext.AllowAutoRedirect = false;

            // Only enable writeStreamBuffering for the Url targeting the mock local service
            if (!targetUrl.IsLoopback)
            {
                // Non-loopback targets send the upload in chunks without buffering it in memory;
                // loopback targets keep the default buffering.
                webOperation.OperationContext.SendChunked = true;
                webOperation.OperationContext.AllowWriteStreamBuffering = false;
            }

            // Use the media resource name as slug, or else the last segment of the external media Url
            if (string.IsNullOrEmpty(mediaResourceName))
            {
                if (externalMediaUrl != null && externalMediaUrl.Segments.Length > 0)
                {
                    webOperation.OperationContext.Slug = Uri.EscapeDataString(externalMediaUrl.Segments[externalMediaUrl.Segments.Length - 1]);
                }
            }
            else
            {
                // A supplied name is used as the slug exactly as given, with no escaping.
                webOperation.OperationContext.Slug = mediaResourceName;
            }

            webOperation.OperationContext.RequestHeaders["LiveFX-Safe-Agent"] = "1";
            webOperation.OperationContext.RequestContentType = "application/octet-stream";

            return webOperation;
        }

        #endregion Methods
    }

    /// <summary>
    /// Provides functionality to create an Any Resource using web operation over Live Resource Model.
    /// </summary>
    /// <typeparam name="TResource">The type of the resource.</typeparam>
    [DataContract(Name = "CreateResourceOf{0}", Namespace = "http://user.windows.net")]
    public sealed class CreateResourceStatement<TResource> : WebOperationStatement where TResource : Resource, new()
    {
        #region Constructors

        internal CreateResourceStatement()
        {
        }

        /// <summary>
        /// Passes the typed resource as the base request, which puts it through the trigger check
        /// in the base Validate.
        /// </summary>
        internal CreateResourceStatement(string name, Uri collectionUrl, TResource request, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, collectionUrl, request, requestHeaders, throwOnError, bindings)
        {
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the collectionUrl for the resource to create.
        /// </summary>
        [DataMember(Name = "CollectionUrl", EmitDefaultValue = false)]
        public Uri CollectionUrl
        {
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        /// <summary>
        /// Gets the request body to perform operation with.
        /// </summary>
        public TResource Request
        {
            // Casts the untyped base field back to TResource.
            get { return (TResource)this.request; }
            internal set { this.request = value; }
        }

        /// <summary>
        /// Gets the response from web operation as a resource instance.
        /// </summary>
        public TResource Response
        {
            get { return (TResource)this.response; }
            internal set { this.response = value; }
        }

        #endregion Public Properties

        #region Properties

        internal override WebOperationType WebOperationType
        {
            get { return WebOperationType.CreateEntry; }
        }

        internal override Type ResponseResourceType
        {
            // Because this is TResource, OnWebOperationCompleted creates a TResource when the
            // service returns a SyndicationItem.
            get { return typeof(TResource); }
        }

        #endregion Properties

        #region Methods

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            // Both the collection URL and the resource to create must be set or bound; each one
            // that is missing adds its own error.
            if (this.CollectionUrl == null && FindPropertyBinding("CollectionUrl") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "CollectionUrl")));
            }

            if (this.Request == null && FindPropertyBinding("Request") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "Request")));
            }

            return errors.AsReadOnly();
        }

        #endregion Methods
    }

    /// <summary>
    /// Provides functionality to update an Any Resource using web operation over Live Resource Model.
    /// </summary>
    /// <typeparam name="TResource">The type of the resource.</typeparam>
    [DataContract(Name = "UpdateResourceOf{0}", Namespace = "http://user.windows.net")]
    public sealed class UpdateResourceStatement<TResource> : WebOperationStatement where TResource : Resource, new()
    {
        #region Constructors

        internal UpdateResourceStatement()
        {
        }

        /// <summary>
        /// Takes no URL: the entry is updated at the address the request resource carries.
        /// </summary>
        internal UpdateResourceStatement(string name, TResource request, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, null, request, requestHeaders, throwOnError, bindings)
        {
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the resource, with its changes, to update.
        /// </summary>
        public TResource Request
        {
            get { return (TResource)this.request; }
            internal set { this.request = value; }
        }

        /// <summary>
        /// Gets the response from web operation as a resource instance.
        /// </summary>
        public TResource Response
        {
            get { return (TResource)this.response; }
            internal set { this.response = value; }
        }

        #endregion Public Properties

        #region Properties

        internal override WebOperationType WebOperationType
        {
            get { return WebOperationType.UpdateEntry; }
        }

        internal override Type ResponseResourceType
        {
            get { return typeof(TResource); }
        }

        #endregion Properties

        #region Methods

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            if (this.Request == null && FindPropertyBinding("Request") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "Request")));
            }

            return errors.AsReadOnly();
        }

        /// <summary>
        /// The target is the request's SelfLink, read when the statement runs so that a bound
        /// request is used.
        /// </summary>
        internal override WebOperation CreateWebOperation()
        {
            return new WebOperation(this, this.WebOperationType, this.Request.SelfLink, this.request);
        }

        #endregion Methods
    }

    /// <summary>
    /// Provides functionality to update a MediaResource using web operation over Live Resource Model.
    /// </summary>
    [DataContract(Name = "UpdateMediaResource", Namespace = "http://user.windows.net")]
    public sealed class UpdateMediaResourceStatement : WebOperationStatement
    {
        #region Fields

        /// <summary>
        /// Location of the new media content, handed to the WebOperation as its request object.
        /// </summary>
        [DataMember(Name = "ExternalMediaUrl", EmitDefaultValue = false)]
        internal Uri externalMediaUrl;

        /// <summary>
        /// Slug for the media; when null or empty, the last path segment of the external URL.
        /// </summary>
        [DataMember(Name = "MediaResourceName", EmitDefaultValue = false)]
        internal string mediaResourceName;

        #endregion Fields

        #region Constructors

        internal UpdateMediaResourceStatement()
        {
        }

        internal UpdateMediaResourceStatement(string name, Uri mediaResourceUrl, Uri externalMediaUrl, string mediaResourceName, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, mediaResourceUrl, null, requestHeaders, throwOnError, bindings)
        {
            this.externalMediaUrl = externalMediaUrl;
            this.mediaResourceName = mediaResourceName;
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the Url of the media resource to update.
        /// </summary>
        [DataMember(Name = "MediaResourceUrl", EmitDefaultValue = false)]
        public Uri MediaResourceUrl
        {
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        /// <summary>
        /// Gets the external Url pointing to the new media content.
        /// </summary>
        public Uri ExternalMediaUrl
        {
            get { return this.externalMediaUrl; }
            internal set { this.externalMediaUrl = value; }
        }

        /// <summary>
        /// Gets the media resource name (Slug) to update the media resource with.
        /// </summary>
        public string MediaResourceName
        {
            get { return this.mediaResourceName; }
            internal set { this.mediaResourceName = value; }
        }

        #endregion Public Properties

        #region Properties

        internal override WebOperationType WebOperationType
        {
            get { return WebOperationType.UpdateMediaEntry; }
        }

        internal override Type ResponseResourceType
        {
            // The media upload answers without a body.
            get { return null; }
        }

        #endregion Properties

        #region Methods

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            if (this.MediaResourceUrl == null && FindPropertyBinding("MediaResourceUrl") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "MediaResourceUrl")));
            }

            if (this.ExternalMediaUrl == null && FindPropertyBinding("ExternalMediaUrl") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "ExternalMediaUrl")));
            }

            return errors.AsReadOnly();
        }

        internal override WebOperation CreateWebOperation()
        {
            return CreateMediaResourceStatement.CreateMediaResourceWebOperation(this, this.targetUrl, this.externalMediaUrl, this.mediaResourceName, WebOperationType.UpdateMediaEntry);
        }

        #endregion Methods
    }

    /// <summary>
    /// Provides functionality to delete an Any Resource using web operation over Live Resource Model.
    /// </summary>
    [DataContract(Name = "DeleteResource", Namespace = "http://user.windows.net")]
    public sealed class DeleteResourceStatement : WebOperationStatement
    {
        #region Constructors

        internal DeleteResourceStatement()
        {
        }

        /// <summary>
        /// A delete sends no body, so the base request is null and the base trigger check never
        /// applies.
        /// </summary>
        internal DeleteResourceStatement(string name, Uri entryUrl, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, entryUrl, null, requestHeaders, throwOnError, bindings)
        {
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the entryUrl for the resource to invoke delete operation on.
        /// </summary>
        [DataMember(Name = "EntryUrl", EmitDefaultValue = false)]
        public Uri EntryUrl
        {
            // EntryUrl is the base target URL, under the name used for serialization and
            // validation.
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        #endregion Public Properties

        #region properties

        internal override Microsoft.LiveFX.ResourceModel.Scripting.Runtime.WebOperationType WebOperationType
        {
            get { return WebOperationType.DeleteEntry; }
        }

        internal override Type ResponseResourceType
        {
            // Null means no response body is expected; if one arrives anyway,
            // OnWebOperationCompleted throws.
            get { return null; }
        }

        #endregion properties

        #region Methods

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            if (this.EntryUrl == null && FindPropertyBinding("EntryUrl") == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "EntryUrl")));
            }

            return errors.AsReadOnly();
        }

        #endregion Methods
    }

    /// <summary>
    /// Provides functionality to delete a MediaResource using web operation over Live Resource Model.
    /// </summary>
    [DataContract(Name = "DeleteMediaResource", Namespace = "http://user.windows.net")]
    public sealed class DeleteMediaResourceStatement : WebOperationStatement
    {
        #region Constructors

        internal DeleteMediaResourceStatement()
        {
        }

        /// <summary>
        /// Like the entry delete, this sends no request body; only the media resource URL and
        /// headers are passed to the base.
        /// </summary>
        internal DeleteMediaResourceStatement(string name, Uri mediaResourceUrl, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, mediaResourceUrl, null, requestHeaders, throwOnError, bindings)
        {
        }

        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets the mediaResourceUrl for the media resource to invoke delete operation on.
        /// </summary>
        [DataMember(Name = "MediaResourceUrl", EmitDefaultValue = false)]
        public Uri MediaResourceUrl
        {
            // MediaResourceUrl is the base target URL, under the name used for serialization and
            // validation.
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        #endregion Public Properties

        #region Properties

        internal override Microsoft.LiveFX.ResourceModel.Scripting.Runtime.WebOperationType WebOperationType
        {
            get { return WebOperationType.DeleteMediaEntry; }
        }

        internal override Type ResponseResourceType
        {
            // No response body is expected for a media delete, as with DeleteResourceStatement.
            get { return null; }
        }

        #endregion Properties

        #region methods

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            // MediaResourceUrl may be left null only when a binding for that property exists.
            if (this.MediaResourceUrl == null && FindPropertyBinding("MediaResourceUrl") == null)
            {
                errors.Add(new ValidationError(this.GetType().FullName, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "MediaResourceUrl")));
            }

            return errors.AsReadOnly();
        }

        #endregion methods
    }
}
