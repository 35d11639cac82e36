/*
 * Carries one HTTP operation from its settings to its result. Callers set headers, credentials,
 * proxy, cookies, cache, redirect and timeout options on the context. SetRequest copies them onto
 * an HttpWebRequest made by CreateWebRequest, and SetResponse copies status, headers, cookies and
 * content details back. The Serialize and Deserialize methods then turn bodies into objects and
 * back, choosing Atom, RSS, plain XML or JSON from the request content type, the response content
 * type or, failing that, the first Accept type. TypeToDeserialize, KnownTypes and the Accept list
 * are shared by all of these, and SetAcceptHeaders<T> fills them from the expected result type
 * before a call.
 */
namespace Microsoft.Web.Clients {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Net;
  using System.Net.Cache;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Json;
  using System.ServiceModel.Syndication;
  using System.Text;
  using System.Threading;
  using System.Xml;

  /// <summary>
  /// This class is used to hold all the state relevant to an operation of
  /// a SyndicationClient or AppClient.
  /// </summary>
  public class SyndicationOperationContext : IDisposable {
    #region Constants
    /// <summary>
    /// Default content type for entries on the wire
    /// </summary>
    public const string DefaultEntryContentType = "application/atom+xml";

    /// <summary>
    /// Default content type for feeds on the wire
    /// </summary>
    public const string DefaultFeedContentType = "application/atom+xml";

    /// <summary>
    /// Default content type for service documents on the wire
    /// </summary>
    public const string DefaultServiceDocumentContentType = "application/atomsvc+xml";

    /// <summary>
    /// Default content type for category documents on the wire
    /// </summary>
    public const string DefaultCategoryDocumentContentType = "application/atomcat+xml";
    #endregion

    #region Fields
    /// <summary>
    /// Type handed to the formatters and data-contract serializers. When it is null, each Serialize
    /// or Deserialize method fills in its own default and leaves it stored here, so later calls on
    /// the same context reuse it.
    /// </summary>
    private Type typeToDeserialize;
    /// <summary>
    /// Extra types passed as-is to both data-contract serializers; it may stay null.
    /// </summary>
    private Type[] knownTypes;
    /// <summary>
    /// Set by Dispose; once true, CreateWebRequest throws ObjectDisposedException and further
    /// Dispose calls return without doing anything.
    /// </summary>
    private bool isDisposed;

    /// <summary>
    /// Created on the first read of RequestHeaders. SetRequest copies it onto the request only when
    /// it holds at least one header.
    /// </summary>
    private WebHeaderCollection requestHeaders;

    /// <summary>
    /// These four strings are written by SetRequest only when they are not null, so null means the
    /// request keeps its own value.
    /// </summary>
    private string acceptEncoding;
    private string authorization;
    private string userAgent;
    private string expect;
    /// <summary>
    /// Range unit passed to AddRange. When null or empty, no Range header is added and rangeFrom
    /// and rangeTo are ignored.
    /// </summary>
    private string rangeSpecifier;
    private string requestContentType;
    /// <summary>
    /// Applied as the request's CookieContainer only when not null.
    /// </summary>
    private CookieContainer requestCookies;
    private bool methodOverride;

    /// <summary>
    /// Set by SetRequest; IsBusy, Abort, SetException and the logger calls all read it.
    /// </summary>
    private HttpWebRequest request;
    private IAsyncResult asyncResult;
    /// <summary>
    /// Null until CachePolicy is first read, which then substitutes a NoCacheNoStore policy.
    /// </summary>
    private RequestCachePolicy cachePolicy;
    private bool sendChunked;
    private ICredentials credentials;
    private IWebProxy proxy;
    /// <summary>
    /// Set by Abort before the request is touched, so it reads true even when no request existed
    /// yet.
    /// </summary>
    private bool aborted;
    /// <summary>
    /// Written only through SetException.
    /// </summary>
    private Exception exception;
    private bool unsafeAuthenticatedConnectionSharing;

    /// <summary>
    /// Created lazily and later replaced wholesale by SetResponse with the response's own
    /// collection.
    /// </summary>
    private WebHeaderCollection responseHeaders;
    private string statusDescription;
    private string responseContentType;
    private string responseContentEncoding;
    private CookieCollection responseCookies;
    private string responseContentLocation;
    private string location;
    private IHttpRequestLogger logger;
    private bool throwOnError;

    /// <summary>
    /// Starts empty rather than null. An empty list leaves the request's Accept header untouched,
    /// while a null list, which only internal code can set, makes SetRequest clear it.
    /// </summary>
    private List<string> acceptHeaderTypes = new List<string>(0);
    /// <summary>
    /// DateTime.MinValue is the marker for "send no If-Modified-Since header".
    /// </summary>
    private DateTime ifModifiedSince = DateTime.MinValue;
    /// <summary>
    /// Same rule as the Accept list: null clears If-Match, an empty list sends nothing, and
    /// otherwise the values are joined with commas.
    /// </summary>
    private List<string> ifMatch = new List<string>(0);
    private List<string> ifNoneMatch = new List<string>(0);
    /// <summary>
    /// Both start at -1 and are used only when SetRange supplies a non-empty specifier.
    /// </summary>
    private int rangeFrom = -1;
    private int rangeTo = -1;
    /// <summary>
    /// Negative means the request's ContentLength is left alone; SetRequest applies only values of
    /// zero or more.
    /// </summary>
    private long requestContentLength = -1;
    /// <summary>
    /// MinValue, or any span of zero or less, leaves HttpWebRequest.Timeout at its own default; see
    /// the conversion in SetRequest.
    /// </summary>
    private TimeSpan defaultTimeout = TimeSpan.MinValue;
    /// <summary>
    /// These four values are copied onto every request unconditionally, so they are the effective
    /// defaults.
    /// </summary>
    private bool allowAutoRedirect = true;
    private bool allowWriteStreamBuffering = true;
    private bool keepAlive = true;
    private int maximumAutomaticRedirections = 50;
    /// <summary>
    /// An empty string means no connection group is assigned to the request.
    /// </summary>
    private string connectionGroupName = string.Empty;
    /// <summary>
    /// Null means the service point limit is never touched; ConnectionLimit reports this state as
    /// 0.
    /// </summary>
    private int? connectionLimit = null;
    /// <summary>
    /// Starts as OK, so before any response WasOperationSuccessful is true unless an exception was
    /// recorded.
    /// </summary>
    private HttpStatusCode statusCode = HttpStatusCode.OK;
    /// <summary>
    /// -1 means unknown. SetResponse and the Deserialize methods overwrite it.
    /// </summary>
    private long responseContentLength = -1;
    private DateTime lastModified = DateTime.MinValue;
    #endregion

    #region internal fields
    /// <summary>
    /// Round-tripped to the caller through UserState; no method in this class interprets it.
    /// </summary>
    internal object userState;
    /// <summary>
    /// Scratch array exposed through Buffer; this class only stores it.
    /// </summary>
    internal byte[] buffer;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="SyndicationOperationContext"/> class.
    /// </summary>
    public SyndicationOperationContext()
      : this(string.Empty, new String[] { }) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SyndicationOperationContext"/> class.
    /// </summary>
    /// <param name="typeToDeserialize">Type to expect in response.</param>
    /// <param name="acceptHeaderTypes">List of types clients expects in response.</param>
    public SyndicationOperationContext(Type typeToDeserialize, params string[] acceptHeaderTypes)
      : this(null, string.Empty, typeToDeserialize, acceptHeaderTypes) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SyndicationOperationContext"/> class.
    /// </summary>
    /// <param name="requestContentType"> Content Type of request to be written on the wire.
    ///     Note that this is different from MIME types on the response.</param>
    /// <param name="acceptHeaderTypes">List of types clients expects in response.</param>
    /// <remarks>
    ///   This method constructs a <see cref="SyndicationOperationContext" /> that should be used
    ///   when the shape of the response cannot be determined in advance.
    /// </remarks>
    public SyndicationOperationContext(string requestContentType, params string[] acceptHeaderTypes)
      : this(null, requestContentType, null, acceptHeaderTypes) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SyndicationOperationContext"/> class.
    /// </summary>
    /// <param name="requestContentType">Content Type of request to be written on the wire.
    ///     Note that this is different from MIME types on the response.</param>
    /// <param name="typeToDeserialize">Type to expect in response.</param>
    /// <param name="acceptHeaderTypes">List of types clients expects in response.</param>
    /// <remarks>
    ///   This method constructs a <see cref="SyndicationOperationContext" /> that should be used
    ///   when the desired shape of the response is known (typically in the case of a <see cref="AtomEntry" />
    ///   or <see cref="AtomFeed" />).
    /// </remarks>
    public SyndicationOperationContext(string requestContentType, Type typeToDeserialize, params string[] acceptHeaderTypes)
      : this(null, requestContentType, typeToDeserialize, acceptHeaderTypes) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SyndicationOperationContext"/> class.
    /// </summary>
    /// <param name="userState">State to round trip through Client.</param>
    /// <param name="requestContentType">Content Type of request to be written on the wire.
    ///     Note that this is different from MIME types on the response.</param>
    /// <param name="typeToDeserialize">Type to expect in response.</param>
    /// <param name="acceptHeaderTypes">List of types clients expects in response.</param>
    public SyndicationOperationContext(object userState, string requestContentType, Type typeToDeserialize, params string[] acceptHeaderTypes) {
      // Every public constructor funnels here. The Accept types are appended to the list created
      // by the field initializer rather than replacing it.
      this.typeToDeserialize = typeToDeserialize;
      this.requestContentType = requestContentType;
      this.userState = userState;
      // An explicit null in place of the params array adds nothing, and the Accept list stays
      // empty.
      if (acceptHeaderTypes != null) {
        AcceptHeaderTypes.AddRange(acceptHeaderTypes);
      }

      // When no request content type was given, the first Accept type doubles as it. Example:
      // (null, "", null, "application/json", "text/xml") leaves RequestContentType as
      // application/json, and SerializeEntry then takes the JSON path.
      if (acceptHeaderTypes != null && acceptHeaderTypes.Length > 0 && String.IsNullOrEmpty(RequestContentType)) {
        this.requestContentType = acceptHeaderTypes[0];
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SyndicationOperationContext"/> class.
    /// </summary>
    /// <param name="logger"> Instance of <see cref="IHttpRequestLogger" /> implementation </param>
    internal SyndicationOperationContext(IHttpRequestLogger logger)
      : this() {
      // Chains to the parameterless constructor first, so the context starts with an empty content
      // type and an empty Accept list before the logger is attached.
      this.logger = logger;
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Explicit interface implementation, so callers must cast to IDisposable or use a using block
    /// to dispose the context.
    /// </summary>
    void IDisposable.Dispose() {
      this.Dispose(true);
    }

    /// <summary>
    /// Dispose any unsubscribed resources.
    /// </summary>
    /// <param name="disposing">Indicates if this method is running in sync with Dispose</param>
    protected void Dispose(bool disposing) {
      // A second Dispose returns quietly.
      if (this.isDisposed) {
        return;
      }

      // Dispose of any unmanaged resources for which we have ownership
      if (this.errorResponseStream != null) {
        // Once assigned, the error response stream belongs to this context, so it is closed here
        // and the field is cleared.
        this.errorResponseStream.Dispose();
        this.errorResponseStream = null;
      }

      if (disposing) {
        // Suppresses finalization only on the explicit dispose path.
        GC.SuppressFinalize(this);
      }

      // Set last, after the stream is released. From here on CreateWebRequest refuses to create
      // new requests.
      this.isDisposed = true;
    }
    #endregion
    #region Properties

    /// <summary>
    /// Gets the exception that caused the previous operation to fail.
    /// </summary>
    /// <value>
    /// Returns null if there was no exception.
    /// </value>
    /// <remarks>
    /// Only async operations will get set with an exception.  Syncronous operations will instead
    /// the exception directly.
    /// </remarks>
    public Exception Exception {
      // Filled only through SetException.
      get { return this.exception; }
    }

    /// <summary>
    /// Gets any state that was provided from the request.
    /// </summary>
    /// <value>
    /// User state as specified on the request.
    /// </value>
    public object UserState {
      get { return this.userState; }
    }

    /// <summary>
    /// Sets the exception that caused the request to fail
    /// </summary>
    /// <param name="exception"> Exception that caused the request to fail </param>
    internal void SetException(Exception exception) {
      // Stored even when null, which clears an earlier failure. Only a non-null exception is
      // logged, together with whatever request is currently held.
      this.exception = exception;

      if (exception != null && this.logger != null) {
        this.logger.LogException(this.request, exception);
      }
    }

    /// <summary>
    /// Gets/sets instance of logging class <see cref="IHttpRequestLogger" />
    /// </summary>
    internal IHttpRequestLogger Logger {
      get { return this.logger; }
      set { this.logger = value; }
    }

    private Stream errorResponseStream;
    /// <summary>
    /// Gets the stream with the error response. This is useful while
    /// using the client in ThrowOnError = false mode to fetch
    /// the error response and convert to a desired type as parsed data.
    /// </summary>
    /// <value> Stream containing the error response </value>
    public Stream ErrorResponseStream {
      // Stays null unless the client assigns it; Dispose closes whatever stream is held here.
      get { return this.errorResponseStream; }
      internal set { this.errorResponseStream = value; }
    }

    /// <summary>
    /// Gets/sets the byte array into which the response will be read
    /// </summary>
    /// <value> Byte array into which the response will be read </value>
    internal byte[] Buffer {
      get { return this.buffer; }
      set { this.buffer = value; }
    }

    /// <summary>
    /// Gets/sets whether to throw an exception in case of failure of an operation
    /// </summary>
    /// <value> Flag indicating whether to throw an exception in case of failure </value>
    public bool ThrowOnError {
      get { return this.throwOnError; }
      set { this.throwOnError = value; }
    }

    /// <summary>
    /// Gets or sets the UnsafeAuthenticatedConnectionSharing flag.
    /// </summary>
    /// <value>
    /// Returns Whether the UnsafeAuthenticatedConnectionSharing flag is set or not
    /// </value>
    /// <remarks>
    /// This flag is needed for NTLM and Kerberos Authentication.
    /// </remarks>
    public bool UnsafeAuthenticatedConnectionSharing {
      get { return this.unsafeAuthenticatedConnectionSharing; }
      set { this.unsafeAuthenticatedConnectionSharing = value; }
    }

    /// <summary>
    /// Gets or sets the cookies associated given to the request.
    /// </summary>
    /// <value>
    /// Returns CookieContainer containing the cookies associated with this request.
    /// </value>
    public CookieContainer RequestCookies {
      get { return this.requestCookies; }
      set { this.requestCookies = value; }
    }

    /// <summary>
    /// Gets or sets the cookies associated with the response.
    /// </summary>
    /// <value>
    /// Returns CookieCollection containing the cookies returned with the response.
    /// </value>
    public CookieCollection ResponseCookies {
      get { return this.responseCookies; }
      internal set { this.responseCookies = value; }
    }

    /// <summary>
    /// Gets a value indicating if the operation was succesfull.
    /// </summary>
    /// <value>
    /// Returns flag indicating whether an operation was succesfull
    /// </value>
    public bool WasOperationSuccessful {
      // Success needs both no recorded exception and a 2xx status. Example: 201 Created gives
      // true, 304 Not Modified gives false, and a fresh context gives true because statusCode
      // starts as OK.
      get { return this.Exception == null && (int)StatusCode >= 200 && (int)StatusCode < 300; }
    }

    /// <summary>
    /// Gets or sets the request headers to be sent on the request.
    /// </summary>
    /// <value>
    /// Returns  request headers.
    /// </value>
    public WebHeaderCollection RequestHeaders {
      get {
        // Lazily creates the collection, so this getter never returns null. Reading it alone does
        // not make SetRequest copy anything, because an empty collection is skipped.
        if (this.requestHeaders == null) {
          this.requestHeaders = new WebHeaderCollection();
        }
        return this.requestHeaders;
      }

      // Assigning null is allowed; the next read creates a fresh, empty collection.
      set { this.requestHeaders = value; }
    }

    /// <summary>
    /// Gets the response headers received in the response.
    /// </summary>
    /// <value>
    /// Returns response headers.
    /// </value>
    public WebHeaderCollection ResponseHeaders {
      get {
        // Lazy like RequestHeaders. SetResponse later replaces this collection with the response's
        // own, discarding anything written earlier, such as an ETag value.
        if (this.responseHeaders == null) {
          this.responseHeaders = new WebHeaderCollection();
        }

        return this.responseHeaders;
      }

      internal set { this.responseHeaders = value; }
    }

    /// <summary>
    /// Gets or sets the accept header values that are set in the request.
    /// </summary>
    /// <value>
    /// Value for Accept header that is sent in response. Null if no accept
    /// header is were sent in request.
    /// </value>
    public List<string> AcceptHeaderTypes {
      // The same list is read by SetRequest, SetAcceptHeaders<T>,
      // DoesAcceptHeaderContainMediaTypes and GetResponseContentType, and callers may add to it
      // directly.
      get { return this.acceptHeaderTypes; }
      internal set { this.acceptHeaderTypes = value; }
    }

    /// <summary>
    /// Gets or sets the Accept-Encoding header to be sent on the request.
    /// </summary>
    /// <value>
    /// Returns accept-encoding to be sent.
    /// </value>
    public string AcceptEncoding {
      get { return this.acceptEncoding; }
      set { this.acceptEncoding = value; }
    }

    /// <summary>
    /// Gets or sets the authorization header to be sent on the request.
    /// </summary>
    /// <value>
    /// Returns authorization with which to make the network call.
    /// </value>
    public string Authorization {
      get { return this.authorization; }
      set { this.authorization = value; }
    }

    /// <summary>
    /// Gets or sets the user-agent header to be sent on the request.
    /// </summary>
    /// <value>
    /// Returns the user-agent to identify the client making a network call.
    /// </value>
    public string UserAgent {
      get { return this.userAgent; }
      set { this.userAgent = value; }
    }

    /// <summary>
    /// Gets or sets the Expect header to be sent on the request.
    /// </summary>
    /// <value>
    /// Returns a value for the Expect http header to send on a network call.
    /// </value>
    public string Expect {
      get { return this.expect; }
      set { this.expect = value; }
    }

    /// <summary>
    /// Gets or sets the If-None-Modify-Since header to be sent on the request.
    /// </summary>
    /// <value>
    /// Returns date time for the network call to check against.
    /// </value>
    public DateTime IfModifiedSince {
      // Leave at DateTime.MinValue to send no If-Modified-Since header.
      get { return this.ifModifiedSince; }
      set { this.ifModifiedSince = value; }
    }

    /// <summary>
    /// Gets or sets the entity tags that should be used to optimistically
    /// control access to a resource.
    /// </summary>
    /// <value>
    /// Returns entity tags.
    /// </value>
    public List<string> IfMatch {
      // Setting null clears any If-Match header on the request; an empty list sends none.
      get { return this.ifMatch; }
      set { this.ifMatch = value; }
    }

    /// <summary>
    /// Gets or sets entity tags that should be passed as the If-None-Match header
    /// in order to perform a conditional GET.
    /// </summary>
    /// <value>
    /// Returns entity tags.
    /// </value>
    public List<string> IfNoneMatch {
      // Setting null clears any If-None-Match header on the request; an empty list sends none.
      get { return this.ifNoneMatch; }
      set { this.ifNoneMatch = value; }
    }

    /// <summary>
    /// Gets/sets Content type of request to be written on the wire.
    /// Note that this is different from MIME types on the response.
    /// </summary>
    /// <value>
    /// Returns request content type.
    /// </value>
    public string RequestContentType {
      // Chooses the wire format in SerializeEntry and SerializeFeed by prefix match.
      // SetAcceptHeaders<T> fills it only when it is null or empty.
      get { return this.requestContentType; }
      set { this.requestContentType = value; }
    }

    /// <summary>
    /// Gets/sets Content length of request to be written on the wire
    /// </summary>
    /// <value>
    /// Returns request content length property.
    /// </value>
    public long RequestContentLength {
      // Applied to the request only when zero or greater; the default of -1 leaves ContentLength
      // unset.
      get { return this.requestContentLength; }
      set { this.requestContentLength = value; }
    }

    /// <summary>
    /// Sets the range to retrieve 
    /// </summary>
    /// <param name="rangeSpecifier"> String giving specifier for range </param>
    /// <param name="from"> Start of range </param>
    /// <param name="to"> End of range </param>
    public void SetRange(string rangeSpecifier, int from, int to) {
      // Only stored here. SetRequest passes all three to AddRange when the specifier is not empty.
      // Example: SetRange("bytes", 0, 499) asks for the first 500 bytes.
      this.rangeSpecifier = rangeSpecifier;
      this.rangeFrom = from;
      this.rangeTo = to;
    }

    /// <summary>
    /// Gets the entity tag associated with the response.
    /// </summary>
    /// <value>
    /// Returns the entity tag on the response message.
    /// </value>
    public string ETag {
      // Reads through ResponseHeaders, so it is null until a response carrying an ETag header has
      // been recorded.
      get { return this.ResponseHeaders[HttpResponseHeader.ETag]; }
      internal set { this.ResponseHeaders[HttpResponseHeader.ETag] = value; }
    }

    /// <summary>
    /// Gets the last modified date time associated with the response.
    /// </summary>
    /// <value>
    /// Returns the last modified date time on the response message.
    /// </value>
    public DateTime LastModified {
      // Set by SetResponse, either from the response property or from the parsed Last-Modified
      // header.
      get { return this.lastModified; }
      internal set { this.lastModified = value; }
    }

    /// <summary>
    /// Gets the Location header on the response message.
    /// </summary>
    /// <value>
    /// Returns the location header on the response message.
    /// </value>
    public string Location {
      get { return this.location; }
      internal set { this.location = value; }
    }

    /// <summary>
    /// Gets the Content-Location header on the response message.
    /// </summary>
    /// <value>
    /// Returns the content-location header on the response message.
    /// </value>
    public string ResponseContentLocation {
      get { return this.responseContentLocation; }
      internal set { this.responseContentLocation = value; }
    }

    /// <summary>
    /// Gets the content encoding associated with the response.
    /// </summary>
    /// <value>
    /// Returns the content encoding associated with the response.
    /// </value>
    public string ResponseContentEncoding {
      get { return this.responseContentEncoding; }
      internal set { this.responseContentEncoding = value; }
    }

    /// <summary>
    /// Gets the content length associated with the response.
    /// </summary>
    /// <value>
    /// Gets the content length associated with the response.
    /// </value>
    public long ResponseContentLength {
      get { return this.responseContentLength; }
      internal set { this.responseContentLength = value; }
    }

    /// <summary>
    /// Gets or sets the connection limit on connection to a single endpoint.
    /// </summary>
    /// <value>
    /// Returns the connection limit, or 0 if none was set.
    /// </value>
    public int ConnectionLimit {
      // Maps the unset state to 0. Setting any value, including 0, marks it as set, so SetRequest
      // writes it to the service point.
      get { return this.connectionLimit == null ? 0 : this.connectionLimit.Value; }
      set { this.connectionLimit = value; }
    }

    /// <summary>
    /// Gets or sets the Keep-Alive header to be sent with the request.
    /// </summary>
    /// <value>
    /// Returns a value for the Keep-Alive http header to send on a network call.
    /// </value>
    public bool KeepAlive {
      // Copied to the request every time; defaults to true.
      get { return this.keepAlive; }
      set { this.keepAlive = value; }
    }

    /// <summary>
    /// Gets the MIME type associated with the response.
    /// </summary>
    /// <value>
    /// Returns the MIME type associated with the response.
    /// </value>
    public string ResponseContentType {
      get { return this.responseContentType; }
      internal set { this.responseContentType = value; }
    }

    /// <summary>
    /// Gets the response vary field describing which request headers will cause
    /// the response contents to vary.
    /// </summary>
    /// <value>
    /// Returns the response vary field.
    /// </value>
    public string Vary {
      // Like ETag, this reads through ResponseHeaders and is null until a response with a Vary
      // header is recorded.
      get { return this.ResponseHeaders[HttpResponseHeader.Vary]; }
      internal set { this.ResponseHeaders[HttpResponseHeader.Vary] = value; }
    }

    /// <summary>
    /// Gets or sets the maximum number of redirects allowed.
    /// </summary>
    /// <value>
    /// Returns the maximum number of redirects allowed.
    /// </value>
    public int MaximumAutomaticRedirections {
      // Copied to the request unconditionally; the default is 50.
      get { return this.maximumAutomaticRedirections; }
      set { this.maximumAutomaticRedirections = value; }
    }

    /// <summary>
    /// Gets or sets whether or not to use a POST request and add a X-Method override 
    /// header on the request for methods otherwise unsupported by some user agents.
    /// </summary>
    /// <value>
    /// Returns whether or not to override the method
    /// </value>
    public bool MethodOverride {
      get { return this.methodOverride; }
      set { this.methodOverride = value; }
    }

    /// <summary>
    /// Gets or sets the cache policy used for the corresponding request.
    /// </summary>
    /// <value>
    /// Returns cache policy used for corresponding request.
    /// </value>
    public RequestCachePolicy CachePolicy {
      get {
        // A null policy is replaced on read with NoCacheNoStore. Every request set up through
        // SetRequest therefore gets an explicit cache policy, even when the caller never set one.
        if (this.cachePolicy == null) {
          this.cachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        }

        return this.cachePolicy;
      }

      // Setting null restores the NoCacheNoStore default at the next read.
      set { this.cachePolicy = value; }
    }

    /// <summary>
    /// Gets or sets the connection group name of the corresponding request.
    /// </summary>
    /// <value>
    /// Returns connection group name.
    /// </value>
    public string ConnectionGroupName {
      // A null or empty name is not applied to the request.
      get { return this.connectionGroupName; }
      set { this.connectionGroupName = value; }
    }

    /// <summary>
    /// Gets or sets the HTTP status code returned with the response.
    /// </summary>
    /// <value>
    /// Returns the HTTP status code returned with the response.
    /// </value>
    public HttpStatusCode StatusCode {
      get { return this.statusCode; }
      internal set { this.statusCode = value; }
    }

    /// <summary>
    /// Gets status description returned with the response.
    /// </summary>
    /// <value>
    /// Returns the status description returned with the response.
    /// </value>
    public string StatusDescription {
      get { return this.statusDescription; }
      internal set { this.statusDescription = value; }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Gets or sets the default timeout for the synchronous and asynchronous operations. 
    /// By default no timeout is applied to the request. Setting TimeSpan.Zero timeout 
    /// will not imply infinite timeout.
    /// </summary>
    /// <value> Returns the timeout for TimeSpan </value>
    public TimeSpan DefaultTimeout {
      // SetRequest applies only positive values, so the MinValue default and TimeSpan.Zero both
      // leave the request's own timeout.
      get { return this.defaultTimeout; }
      set { this.defaultTimeout = value; }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether the request should follow redirection responses.
    /// </summary>
    /// <value> Returns a value indicating whether to auto-redirect when HTTP redirection responses are received.
    /// True if the request automatically follows redirection responses from the Internet resource else false.
    /// The default value is True.
    /// </value>
    public bool AllowAutoRedirect {
      get { return this.allowAutoRedirect; }
      set { this.allowAutoRedirect = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to buffer data sent to the server.
    /// </summary>
    /// <value>
    /// True if buffering of data to be sent to the Internet resource is enabled
    /// otherwise false. The default value is true.</value>
    public bool AllowWriteStreamBuffering {
      get { return this.allowWriteStreamBuffering; }
      set { this.allowWriteStreamBuffering = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to send data in segments to the Internet resource.
    /// </summary>
    /// <value> True if data in segments is sent to the Internet resource otherwise false. The default value is false.
    /// </value>
    public bool SendChunked {
      get { return this.sendChunked; }
      set { this.sendChunked = value; }
    }

    /// <summary>
    /// Gets or sets proxy information for this request.
    /// </summary>
    /// <value> Returns proxy information for this request. If this property is 
    /// a null reference, no proxy is used.</value>
    public IWebProxy Proxy {
      get { return this.proxy; }
      set { this.proxy = value; }
    }

    /// <summary>
    /// Gets the credentials that are associated with this request.
    /// </summary>
    /// <value> Returns the Authentication credentials associated with the request.
    /// There are no default credentials.
    /// </value>
    public ICredentials Credentials {
      get { return this.credentials; }
      set { this.credentials = value; }
    }

    /// <summary>
    /// Gets a value indicating whether the operation returned a
    /// HTTP 304 response.
    /// </summary>
    /// <value>
    /// Returns a value indicating whether the initiating operation returned a 
    /// status of 304 - unmodified.
    /// </value>
    public bool IsModified {
      // True exactly when the recorded status is 304 Not Modified.
      get { return this.StatusCode == HttpStatusCode.NotModified; }
    }

    /// <summary>
    /// Gets a value indicating whether the operation was cancelled.
    /// </summary>
    /// <value>
    /// Returns a value indicating whether the initiating operation was cancelled.
    /// </value>
    public bool IsCancelled {
      // Reads the flag that Abort sets; nothing in this class resets it.
      get { return this.aborted; }
    }

    /// <summary>
    /// Gets a value indicating whether the context is currently involved in a request.
    /// </summary>
    /// <value>
    /// Returns a value indicating whether the context is currently involved in a request.
    /// </value>
    public bool IsBusy {
      // True once SetRequest has stored a request.
      get { return this.request != null; }
    }

    /// <summary>
    /// Aborts the HTTP request on this operation.
    /// </summary>
    /// <remarks>
    /// If the SyndicationOperationContext was used with the asynchronous methods, the completion handler
    /// will be called.
    /// </remarks>
    public void Abort() {
      // The flag is set before the request is touched, so a context aborted before any request
      // still reports IsCancelled.
      this.aborted = true;
      if (this.request != null) {
        // Any exception from HttpWebRequest.Abort is swallowed, so Abort itself never throws.
        try {
          this.request.Abort();
        } catch {
        }
      }
    }
    #endregion Public Methods
    #region Internal Methods
    /// <summary>
    /// Gets or sets an asynchronous completion information.
    /// </summary>
    /// <value>
    /// Returns an instance of System.IAsyncResult informaton.
    /// </value>
    internal virtual IAsyncResult AsyncResult {
      get { return this.asyncResult; }
      set { this.asyncResult = value; }
    }

    /// <summary>
    /// Gets the HttpWebRequest instance that is being used for the current web request operation.
    /// </summary>
    /// <value>
    /// Returns an instance of the web request operation.
    /// </value>
    internal HttpWebRequest Request {
      get { return this.request; }
    }
    #endregion

    #region helpers
    /// <summary>
    /// Create a web request instance
    /// </summary>
    /// <param name="url"> The URI of the Internet Resource to use in 
    /// Web Request instance.</param>
    /// <returns> instance of HttpWebRequest<see cref="HttpWebRequest"/></returns>
    internal HttpWebRequest CreateWebRequest(Uri url) {
      // The URI must use a scheme whose WebRequest is an HttpWebRequest, such as http or https;
      // otherwise the cast throws InvalidCastException.
      if (this.isDisposed) {
        throw new ObjectDisposedException(typeof(SynchronizationContext).Name,
          "SyndicationOperationContext was previously disposed");
      }

      return (HttpWebRequest)WebRequest.Create(url);
    }

    /// <summary>
    /// Sets the corresponding fields in the instance based on the 
    /// HTTP response message parameters.
    /// </summary>
    /// <param name="response"> HTTP response message instance
    /// <see cref="HttpWebResponse"/></param>
    internal void SetResponse(HttpWebResponse response) {
      // The logger sees the raw response before any field is copied from it.
      if (response == null) {
        throw new ArgumentNullException("response");
      }

      if (this.logger != null) {
        this.logger.LogResponse(this.request, response);
      }

      this.StatusCode = response.StatusCode;
      this.StatusDescription = response.StatusDescription;
      this.ResponseContentLength = response.ContentLength;
      // HttpWebResponse reports -1 when the length is unknown, and the raw Content-Length header
      // is then tried. Example: a header of "512" gives 512, while a missing or unparsable header
      // leaves -1.
      if (this.ResponseContentLength == -1) {
        var contentLengthStr = response.Headers[HttpResponseHeader.ContentLength];
        long resultLength = 0;
        if (!string.IsNullOrEmpty(contentLengthStr)) {
          if (long.TryParse(contentLengthStr, out resultLength)) {
            this.ResponseContentLength = resultLength;
          }
        }
      }

      // Falls back to the raw Content-Type header when the property is null or empty.
      this.ResponseContentType = response.ContentType;
      if (string.IsNullOrEmpty(this.ResponseContentType)) {
        this.ResponseContentType = response.Headers[HttpResponseHeader.ContentType];
      }

      this.ResponseContentEncoding = response.ContentEncoding;
      // Takes the response's own value first, then overrides it when the raw Last-Modified header
      // parses with DateTime.TryParse. When parsing fails, the first value stands.
      this.LastModified = response.LastModified;

      var lastModifiedDateTimeValue = DateTime.MinValue;
      if (DateTime.TryParse(response.Headers[HttpResponseHeader.LastModified], out lastModifiedDateTimeValue)) {
        this.LastModified = lastModifiedDateTimeValue;
      }

      // The whole header collection is adopted, which makes ETag and Vary readable through
      // ResponseHeaders and lets GetResponseContentType trust ResponseContentType.
      if (response.Headers != null) {
        this.ResponseHeaders = response.Headers;

        this.Location = response.Headers[HttpResponseHeader.Location];
        this.ResponseContentLocation = response.Headers[HttpResponseHeader.ContentLocation];
      }

      // Cookies are replaced only when the response supplies a collection.
      if (response.Cookies != null) {
        this.ResponseCookies = response.Cookies;
      }
    }

    /// <summary>
    /// Sets the System.Net.HttpWebRequest instance internally. The caller is responsible for the request'
    /// method and other fields.
    /// </summary>
    /// <param name="request"> HTTP request instance</param>
    /// <param name="method"> HTTP Method type - GET, PUT, POST etc</param>
    internal void SetRequest(HttpWebRequest request, string method) {
      // Must run before the request is sent, because it stores the request for Abort, IsBusy and
      // logging and copies every option onto it.
      if (request == null) {
        throw new ArgumentNullException("request");
      }

      this.request = request;
      // The header collection goes on first. The specific headers below are written after it, so
      // they take precedence over same-named entries the caller placed in RequestHeaders.
      if (this.requestHeaders != null && this.requestHeaders.Count > 0) {
        this.request.Headers = this.RequestHeaders;
      }

      // Null clears Accept, an empty list leaves it as it is, and otherwise the values are joined
      // with commas in list order. Example: [application/atom+xml, text/xml] becomes
      // "application/atom+xml,text/xml".
      if (this.acceptHeaderTypes == null) {
        request.Accept = null;
      } else if (this.acceptHeaderTypes.Count > 0) {
        request.Accept = string.Join(",", this.acceptHeaderTypes.ToArray());
      }

      if (this.acceptEncoding != null) {
        request.Headers[HttpRequestHeader.AcceptEncoding] = this.acceptEncoding;
      }

      if (this.authorization != null) {
        request.Headers[HttpRequestHeader.Authorization] = this.authorization;
      }

      if (this.userAgent != null) {
        request.UserAgent = this.userAgent;
      }

      if (this.expect != null) {
        request.Expect = this.expect;
      }

      // DateTime.MinValue is the "not set" marker.
      if (this.ifModifiedSince != DateTime.MinValue) {
        request.IfModifiedSince = this.ifModifiedSince;
      }

      // Example: an If-Match list holding two tags is sent as one header with the tags joined by a
      // comma and no spaces.
      if (this.ifMatch == null) {
        request.Headers[HttpRequestHeader.IfMatch] = null;
      } else if (this.ifMatch.Count > 0) {
        request.Headers[HttpRequestHeader.IfMatch] = string.Join(",", this.ifMatch.ToArray());
      }

      if (this.ifNoneMatch == null) {
        request.Headers[HttpRequestHeader.IfNoneMatch] = null;
      } else if (this.ifNoneMatch.Count > 0) {
        request.Headers[HttpRequestHeader.IfNoneMatch] = string.Join(",", this.ifNoneMatch.ToArray());
      }

      // The content type is written whenever it is not null, including the empty string that the
      // parameterless constructor stores.
      if (this.requestContentType != null) {
        request.ContentType = this.requestContentType;
      }

      // Copied unconditionally, so the context's values replace the request's own every time.
      request.KeepAlive = this.KeepAlive;
      request.UnsafeAuthenticatedConnectionSharing = this.UnsafeAuthenticatedConnectionSharing;

      if (!string.IsNullOrEmpty(this.ConnectionGroupName)) {
        this.request.ConnectionGroupName = this.ConnectionGroupName;
      }

      // These four are also copied unconditionally: redirects on, buffering on, chunking off and
      // 50 redirects unless the caller changed them.
      this.request.AllowAutoRedirect = this.allowAutoRedirect;
      this.request.AllowWriteStreamBuffering = this.allowWriteStreamBuffering;
      this.request.SendChunked = this.sendChunked;
      this.request.MaximumAutomaticRedirections = this.maximumAutomaticRedirections;

      // Credentials, proxy and cookies are applied only when set, so a null value leaves whatever
      // the request already has.
      if (this.Credentials != null) {
        this.request.Credentials = this.Credentials;
      }

      if (this.Proxy != null) {
        this.request.Proxy = this.Proxy;
      }

      // The CachePolicy getter never returns null, so this branch always runs.
      if (this.CachePolicy != null) {
        this.request.CachePolicy = this.CachePolicy;
      }

      if (this.RequestCookies != null) {
        this.request.CookieContainer = this.RequestCookies;
      }

      // Only an explicitly set limit is pushed. It changes the service point shared by every
      // request to that endpoint, not just this request.
      if (this.connectionLimit != null && this.request.ServicePoint != null) {
        this.request.ServicePoint.ConnectionLimit = this.ConnectionLimit;
      }

      if (this.requestContentLength >= 0) {
        request.ContentLength = this.requestContentLength;
      }

      if (!string.IsNullOrEmpty(this.rangeSpecifier)) {
        request.AddRange(this.rangeSpecifier, this.rangeFrom, this.rangeTo);
      }

      this.request.Method = method;

      // Converts the timeout to whole milliseconds for HttpWebRequest.Timeout. Example: 30 seconds
      // becomes 30000. Spans whose millisecond count cannot fit in an int, such as
      // TimeSpan.MaxValue, map to Int32.MaxValue, and zero or negative spans are skipped.
      TimeSpan timeout = this.DefaultTimeout;
      if (timeout.TotalMilliseconds > 0) {
        if (this.DefaultTimeout == TimeSpan.MaxValue || timeout.TotalMilliseconds >= Int32.MaxValue) {
          this.request.Timeout = Int32.MaxValue;
        } else {
          this.request.Timeout = (int)this.DefaultTimeout.TotalMilliseconds;
        }
      }

      // Logging comes last, so the logger sees the request with every option applied.
      if (this.logger != null) {
        this.logger.LogRequest(request);
      }
    }
    #endregion
    #region Not in OM yet
    /// <summary>
    /// The Get Slug field for a new Media Resource Entry
    /// </summary>
    /// <value>
    /// Returns the value of the slug http header.
    /// </value>
    public string Slug {
      // Stored in RequestHeaders, so setting it makes that collection non-empty and SetRequest
      // will copy it. Reading it also creates the collection.
      get { return this.RequestHeaders["Slug"]; }
      set { this.RequestHeaders["Slug"] = value; }
    }
    #endregion
    #region Deserialize
    /// <summary>
    /// Gets the type that was passed in by the syndication operation implementation to be used
    /// as the expected type of the syndication document that will be returned as a response 
    /// to the operation invoked.
    /// </summary>
    /// <value>Returns the type to deserialize.</value>
    public Type TypeToDeserialize {
      // May be filled by a constructor, SetAcceptHeaders<T> or the default chosen by the first
      // Serialize or Deserialize call, whichever happens first.
      get { return this.typeToDeserialize; }
      internal set { this.typeToDeserialize = value; }
    }

    /// <summary>
    /// Gets or sets the array of known types that will be set by the caller 
    /// on the operation context in order to pass down custom types that could be
    /// passed in the various custom extensions.
    /// </summary>
    /// <value>Returns known types.</value>
    public Type[] KnownTypes {
      get { return this.knownTypes; }
      set { this.knownTypes = value; }
    }

    /// <summary>
    /// Checks if one of the specified mediatypes exists in accept headers
    /// </summary>
    /// <param name="mediaTypes">List of Media Types</param>
    /// <returns> Returns whether any of the specified Media Types exists in Accept headers</returns>
    internal bool DoesAcceptHeaderContainMediaTypes(string[] mediaTypes) {
      // Compares whole values while ignoring case, not prefixes. Example: an Accept value of
      // "application/json" matches "APPLICATION/JSON" but not "application/json; charset=utf-8". A
      // null Accept list gives false.
      if (this.acceptHeaderTypes != null) {
        foreach (var acceptHeader in this.acceptHeaderTypes) {
          foreach (var mediaType in mediaTypes) {
            if (acceptHeader.Equals(mediaType, StringComparison.InvariantCultureIgnoreCase)) {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>Serializes an entry.</summary>
    /// <param name="entry">Entry to serialize.</param>
    /// <param name="stream">Stream to write to.</param>
    internal void SerializeEntry(object entry, Stream stream) {
      if (entry == null) {
        throw new ArgumentNullException("entry");
      }

      if (stream == null) {
        throw new ArgumentNullException("stream");
      }

      // If the typeToDeserialize is supported but the entry is not..
      if (!(entry is SyndicationItem) && !IsSupportedForSerialization(entry)) {
        throw new ArgumentException("entry cannot be serialized.");
      }

      // The entry's runtime type becomes the serializer type only when none was set. A type
      // already chosen by SetAcceptHeaders<T> or a constructor wins, and the choice stays stored
      // on the context.
      if (this.typeToDeserialize == null) {
        this.typeToDeserialize = entry.GetType();
      }

      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Encoding = Encoding.UTF8;
      // CloseOutput false leaves the caller's stream open after the writer is disposed, so the
      // caller can still send or rewind it.
      settings.CloseOutput = false;
      settings.Indent = true;
      // The format follows RequestContentType by prefix. Atom and RSS need an actual
      // SyndicationItem; any other object, even with an Atom content type, falls through to the
      // XML and JSON checks and, if those fail, throws. Example: a [DataContract] entry with
      // application/atom+xml throws InvalidOperationException.
      if (IsAtomEntry(this.RequestContentType) && entry is SyndicationItem) {
        SyndicationItemFormatter formatter = new Atom10ItemFormatter((SyndicationItem)entry);
        using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
          formatter.WriteTo(writer);
          // Flushing inside the using block pushes the buffered XML to the stream before the
          // writer is disposed.
          writer.Flush();
        }
      } else if (IsRss(this.RequestContentType) && entry is SyndicationItem) {
        SyndicationItemFormatter formatter = new Rss20ItemFormatter((SyndicationItem)entry);
        using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
          formatter.WriteTo(writer);
          writer.Flush();
        }
      } else if (IsPox(this.RequestContentType)) {
        // Plain XML uses the stored type and KnownTypes, so the entry must be that type or one the
        // serializer knows.
        DataContractSerializer ds = new DataContractSerializer(this.typeToDeserialize, this.KnownTypes);
        using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
          ds.WriteObject(writer, entry);
          writer.Flush();
        }
      } else if (IsJson(this.RequestContentType)) {
        DataContractJsonSerializer ds = new DataContractJsonSerializer(this.typeToDeserialize, this.KnownTypes);
        // JSON is written straight to the stream without an XmlWriter, so the indent and UTF-8
        // settings above do not apply.
        ds.WriteObject(stream, entry);
      } else {
        throw new InvalidOperationException("unsupported format");
      }
    }

    /// <summary>Deserializes entry.</summary>
    /// <param name="stream">Stream to read the entry from.</param>
    /// <returns>Instance of required entry.</returns>
    internal object DeserializeEntry(Stream stream) {
      if (stream == null) {
        throw new ArgumentNullException("stream");
      }

      // Defaults to SyndicationItem and stores it, so later calls on this context reuse that type
      // rather than their own defaults.
      if (this.typeToDeserialize == null) {
        this.typeToDeserialize = typeof(SyndicationItem);
      }

      // The format is chosen from the response content type, or from the first Accept type when no
      // response was recorded; see GetResponseContentType.
      string contentType = this.GetResponseContentType();
      object entry = null;
      if (IsAtomEntry(contentType)) {
        // The Atom and RSS formatters create an instance of the stored type, which must derive
        // from SyndicationItem.
        SyndicationItemFormatter formatter = new Atom10ItemFormatter(this.typeToDeserialize);
        // XmlReader.Create with no settings leaves the stream open, unlike the reader used for
        // service documents.
        using (XmlReader reader = XmlReader.Create(stream)) {
          formatter.ReadFrom(reader);
          entry = formatter.Item;
        }
      } else if (IsRss(contentType)) {
        SyndicationItemFormatter formatter = new Rss20ItemFormatter(this.typeToDeserialize);
        using (XmlReader reader = XmlReader.Create(stream)) {
          formatter.ReadFrom(reader);
          entry = formatter.Item;
        }
      } else if (IsPox(contentType)) {
        DataContractSerializer ds = new DataContractSerializer(this.typeToDeserialize, this.KnownTypes);
        using (XmlReader reader = XmlReader.Create(stream)) {
          entry = ds.ReadObject(reader);
        }
      } else if (IsJson(contentType)) {
        DataContractJsonSerializer ds = new DataContractJsonSerializer(this.typeToDeserialize, this.KnownTypes);
        entry = ds.ReadObject(stream);
      } else {
        throw new InvalidOperationException("unsupported format");
      }

      // When the stream is a DelegatingStream, its BytesRead value replaces ResponseContentLength
      // after parsing, overriding the value that SetResponse took from the headers.
      var delegatingStream = stream as DelegatingStream;
      if (delegatingStream != null) {
        this.ResponseContentLength = delegatingStream.BytesRead;
      }

      return entry;
    }

    /// <summary>Serializes a feed.</summary>
    /// <param name="feed">Feed to serialize.</param>
    /// <param name="stream">Stream to write to.</param>
    internal void SerializeFeed(object feed, Stream stream) {
      if (feed == null) {
        throw new ArgumentNullException("feed");
      }

      if (stream == null) {
        throw new ArgumentNullException("stream");
      }

      // If the typeToDeserialize is supported but the entry is not..
      if (!(feed is SyndicationFeed) && !IsSupportedForSerialization(feed)) {
        throw new ArgumentException("feed cannot be serialized.");
      }

      // The feed's runtime type is used only when no type was set, and it stays stored for later
      // calls.
      if (this.typeToDeserialize == null) {
        this.typeToDeserialize = feed.GetType();
      }

      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Encoding = Encoding.UTF8;
      settings.CloseOutput = false;
      settings.Indent = true;
      // Same selection as SerializeEntry, but Atom and RSS require a SyndicationFeed. The Atom
      // feed and entry content types are the same string, so the calling method, not the content
      // type, decides between entry and feed.
      if (IsAtomFeed(this.RequestContentType) && feed is SyndicationFeed) {
        SyndicationFeedFormatter formatter = new Atom10FeedFormatter((SyndicationFeed)feed);
        using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
          formatter.WriteTo(writer);
          writer.Flush();
        }
      } else if (IsRss(this.RequestContentType) && feed is SyndicationFeed) {
        SyndicationFeedFormatter formatter = new Rss20FeedFormatter((SyndicationFeed)feed);
        using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
          formatter.WriteTo(writer);
          writer.Flush();
        }
      } else if (IsPox(this.RequestContentType)) {
        DataContractSerializer ds = new DataContractSerializer(this.typeToDeserialize, this.KnownTypes);
        using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
          ds.WriteObject(writer, feed);
          writer.Flush();
        }
      } else if (IsJson(this.RequestContentType)) {
        DataContractJsonSerializer ds = new DataContractJsonSerializer(this.typeToDeserialize, this.KnownTypes);
        // As with entries, JSON output bypasses the XmlWriter settings.
        ds.WriteObject(stream, feed);
      } else {
        throw new InvalidOperationException("unsupported format");
      }
    }

    /// <summary>Deserializes feed</summary>
    /// <param name="stream">Stream to read the entry from.</param>
    /// <returns>Instance of required feed.</returns>
    internal object DeserializeFeed(Stream stream) {
      if (stream == null) {
        throw new ArgumentNullException("stream");
      }

      // Defaults to SyndicationFeed. The object cast makes the null test a plain reference
      // comparison.
      if ((object)this.typeToDeserialize == null) {
        this.typeToDeserialize = typeof(SyndicationFeed);
      }

      string contentType = this.GetResponseContentType();
      object feed = null;
      if (IsAtomFeed(contentType)) {
        // The Atom and RSS formatters need the stored type to derive from SyndicationFeed.
        SyndicationFeedFormatter formatter = new Atom10FeedFormatter(this.typeToDeserialize);
        using (XmlReader reader = XmlReader.Create(stream)) {
          formatter.ReadFrom(reader);
          feed = formatter.Feed;
        }
      } else if (IsRss(contentType)) {
        SyndicationFeedFormatter formatter = new Rss20FeedFormatter(this.typeToDeserialize);
        using (XmlReader reader = XmlReader.Create(stream)) {
          formatter.ReadFrom(reader);
          feed = formatter.Feed;
        }
      } else if (IsPox(contentType)) {
        DataContractSerializer ds = new DataContractSerializer(this.typeToDeserialize, this.KnownTypes);
        using (XmlReader reader = XmlReader.Create(stream)) {
          feed = ds.ReadObject(reader);
        }
      } else if (IsJson(contentType)) {
        DataContractJsonSerializer ds = new DataContractJsonSerializer(this.typeToDeserialize, this.KnownTypes);
        feed = ds.ReadObject(stream);
      } else {
        throw new InvalidOperationException("unsupported format");
      }

      var delegatingStream = stream as DelegatingStream;
      if (delegatingStream != null) {
        // Same BytesRead override as in DeserializeEntry.
        this.ResponseContentLength = delegatingStream.BytesRead;
      }

      return feed;
    }

    /// <summary>Deserializes service document</summary>
    /// <param name="stream">Stream to read the service document from.</param>
    /// <returns>Instance of required service document.</returns>
    internal object DeserializeServiceDocument(Stream stream) {
      if (stream == null) {
        throw new ArgumentNullException("stream");
      }

      // Defaults to the ServiceDocument type, which the formatter branch below creates.
      if (this.typeToDeserialize == null) {
        this.typeToDeserialize = typeof(Microsoft.Web.AtomPub.ServiceDocument);
      }

      string contentType = this.GetResponseContentType();
      object serviceDocument = null;
      // An empty content type, which occurs when there is neither a response type nor an Accept
      // type, is treated as a service document. Otherwise the case-sensitive prefix must be
      // application/atomsvc+xml; for example, "application/atomsvc+xml; charset=utf-8" takes this
      // branch.
      if (string.IsNullOrEmpty(contentType) || contentType.StartsWith(SyndicationOperationContext.DefaultServiceDocumentContentType)) {
        Microsoft.Web.AtomPub.ServiceDocumentFormatter formatter = new Microsoft.Web.AtomPub.ServiceDocumentFormatter(typeToDeserialize);
        // CreateXmlReader closes the stream when the reader is disposed and skips comments and
        // whitespace, so the stream cannot be read again afterwards.
        using (XmlReader reader = CreateXmlReader(stream)) {
          formatter.ReadFrom(reader);
          serviceDocument = formatter.ServiceDocument;
        }
      } else if (IsPox(contentType)) {
        DataContractSerializer ds = new DataContractSerializer(this.typeToDeserialize, this.KnownTypes);
        using (XmlReader reader = CreateXmlReader(stream)) {
          serviceDocument = ds.ReadObject(reader);
        }
      } else if (IsJson(contentType)) {
        DataContractJsonSerializer ds = new DataContractJsonSerializer(this.typeToDeserialize, this.KnownTypes);
        serviceDocument = ds.ReadObject(stream);
      } else {
        // Unlike the other readers, this message includes the offending content type.
        throw new InvalidOperationException(string.Format("Unsupported format: {0}", contentType));
      }

      var delegatingStream = stream as DelegatingStream;
      if (delegatingStream != null) {
        this.ResponseContentLength = delegatingStream.BytesRead;
      }

      return serviceDocument;
    }

    /// <summary>
    /// Reads a category document by the same rules as DeserializeServiceDocument. It defaults to
    /// CategoryDocument and takes the formatter path for an empty content type or an
    /// application/atomcat+xml prefix. Unlike the service document reader, it leaves the stream
    /// open.
    /// </summary>
    internal object DeserializeCategoryDocument(Stream stream) {
      if (stream == null) {
        throw new ArgumentNullException("stream");
      }

      if (this.typeToDeserialize == null) {
        this.typeToDeserialize = typeof(Microsoft.Web.AtomPub.CategoryDocument);
      }

      string contentType = this.GetResponseContentType();
      object categoryDocument = null;
      if (string.IsNullOrEmpty(contentType) || contentType.StartsWith(SyndicationOperationContext.DefaultCategoryDocumentContentType)) {
        Microsoft.Web.AtomPub.CategoryDocumentFormatter formatter = new Microsoft.Web.AtomPub.CategoryDocumentFormatter(typeToDeserialize);
        using (XmlReader reader = XmlReader.Create(stream)) {
          formatter.ReadFrom(reader);
          categoryDocument = formatter.CategoryDocument;
        }
      } else if (IsPox(contentType)) {
        DataContractSerializer ds = new DataContractSerializer(this.typeToDeserialize, this.KnownTypes);
        using (XmlReader reader = XmlReader.Create(stream)) {
          categoryDocument = ds.ReadObject(reader);
        }
      } else if (IsJson(contentType)) {
        DataContractJsonSerializer ds = new DataContractJsonSerializer(this.typeToDeserialize, this.KnownTypes);
        categoryDocument = ds.ReadObject(stream);
      } else {
        throw new InvalidOperationException("unsupported format");
      }

      var delegatingStream = stream as DelegatingStream;
      if (delegatingStream != null) {
        this.ResponseContentLength = delegatingStream.BytesRead;
      }

      return categoryDocument;
    }

    /// <summary>
    /// Reader settings used only for service documents; CloseInput true hands ownership of the
    /// stream to the reader.
    /// </summary>
    private static XmlReader CreateXmlReader(Stream stream) {
      XmlReaderSettings readerSettings = new XmlReaderSettings();
      readerSettings.CloseInput = true;
      readerSettings.IgnoreComments = true;
      readerSettings.IgnoreWhitespace = true;
      return XmlReader.Create(stream, readerSettings);
    }

    /// <summary>
    /// Uses ResponseContentType only once response headers have been recorded. Otherwise it falls
    /// back to the first Accept type, and it returns an empty string when both are absent. Example:
    /// before any response, with Accept [application/json], it returns application/json, so
    /// deserialization takes the JSON path.
    /// </summary>
    private string GetResponseContentType() {
      string contentType = string.Empty;
      // ResponseHeaders never returns null, so the real test is whether the collection has
      // entries.
      if (this.ResponseHeaders != null && this.ResponseHeaders.Count > 0 && !string.IsNullOrEmpty(this.ResponseContentType)) {
        contentType = this.ResponseContentType;
      } else if (this.AcceptHeaderTypes != null && this.AcceptHeaderTypes.Count > 0) {
        contentType = this.AcceptHeaderTypes[0];
      }

      return contentType;
    }
    #endregion Deserialize

    #region common
    /// <summary>
    /// Checks the runtime type: IXmlSerializable qualifies, as does DataContractAttribute among the
    /// type's custom attributes.
    /// </summary>
    private static bool IsSupportedForSerialization(object o) {
      if (o is System.Xml.Serialization.IXmlSerializable) {
        return true;
      }

      var customAttributes = o.GetType().GetCustomAttributes(true);
      if (customAttributes != null && customAttributes.Length > 0) {
        foreach (object obj in customAttributes) {
          if (obj is DataContractAttribute) {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Case-sensitive prefix checks. Any parameters after the base type still match, so
    /// application/atom+xml;type=feed also passes this entry test.
    /// </summary>
    private static bool IsAtomEntry(string mimeType) {
      return mimeType.StartsWith(SyndicationOperationContext.DefaultEntryContentType) ||
              mimeType.StartsWith(SyndicationOperationContext.DefaultEntryContentType + ";type=entry");
    }

    /// <summary>
    /// Case-sensitive prefix checks. The base type is the same string as for entries, so any Atom
    /// content type passes here.
    /// </summary>
    private static bool IsAtomFeed(string mimeType) {
      return mimeType.StartsWith(SyndicationOperationContext.DefaultFeedContentType) ||
              mimeType.StartsWith(SyndicationOperationContext.DefaultFeedContentType + ";type=feed");
    }

    /// <summary>
    /// Case-sensitive prefix match, so parameters such as a charset after the type are allowed.
    /// </summary>
    private static bool IsRss(string mimeType) {
      return mimeType.StartsWith("application/rss+xml");
    }

    /// <summary>
    /// Both text/xml and application/xml count as plain XML and lead to the DataContractSerializer
    /// path.
    /// </summary>
    private static bool IsPox(string mimeType) {
      return mimeType.StartsWith("text/xml") || mimeType.StartsWith("application/xml");
    }

    /// <summary>
    /// Case-sensitive prefix match; parameters after the type are allowed.
    /// </summary>
    private static bool IsJson(string mimeType) {
      return mimeType.StartsWith("application/json");
    }
    #endregion

    /// <summary>
    /// Prepares the context for a typed call. It maps T to a default media type, uses that type as
    /// the request content type when none is set, adds it to the Accept list if absent, and sets T
    /// as the type to deserialize when none is set. Example: T = SyndicationFeed gives
    /// application/atom+xml, while a plain data class gives text/xml.
    /// </summary>
    internal void SetAcceptHeaders<T>() {
      string defaultAcceptHeader = string.Empty;
      // Entries and feeds share the same default media type, so either branch yields
      // application/atom+xml.
      if (typeof(SyndicationItem).IsAssignableFrom(typeof(T))) {
        defaultAcceptHeader = DefaultEntryContentType;
      } else if (typeof(SyndicationFeed).IsAssignableFrom(typeof(T))) {
        defaultAcceptHeader = DefaultFeedContentType;
      } else if (typeof(Microsoft.Web.AtomPub.ServiceDocument).IsAssignableFrom(typeof(T))) {
        defaultAcceptHeader = DefaultServiceDocumentContentType;
      } else if (typeof(Microsoft.Web.AtomPub.CategoryDocument).IsAssignableFrom(typeof(T))) {
        defaultAcceptHeader = DefaultCategoryDocumentContentType;
      } else {
        defaultAcceptHeader = "text/xml";
      }

      // A content type already chosen by the constructor, including one copied from the first
      // Accept type, is kept.
      if (string.IsNullOrEmpty(this.RequestContentType)) {
        this.RequestContentType = defaultAcceptHeader;
      }

      // Contains keeps repeated calls from adding the type twice. The type is appended after any
      // types the caller supplied, so when the list already had entries it is not the first Accept
      // type that GetResponseContentType falls back to.
      if ((this.AcceptHeaderTypes != null) && (!this.AcceptHeaderTypes.Contains(defaultAcceptHeader))) {
        this.AcceptHeaderTypes.Add(defaultAcceptHeader);
      }

      // A type given explicitly to a constructor is kept.
      if (this.TypeToDeserialize == null) {
        this.TypeToDeserialize = typeof(T);
      }
    }
  }
}
