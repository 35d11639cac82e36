/*
 * Models one HTTP request made for a web-operation statement and carries its results back. The
 * constructor checks the address and body type, then copies the statement's headers and
 * conditional-request settings into a syndication operation context, skipping any header named in
 * the blocked request table. SetResponseProperties later copies status and cookies back and turns
 * an unsuccessful result into an error resource with the best message available. It also exposes
 * only the response headers found in neither the blocked nor the special table. The HTTP verb is
 * derived from the operation type.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Collections.Generic;

    using System.IO;
    using System.Net;
    using System.ServiceModel.Syndication;
    using System.Xml;
    using Microsoft.Web.Clients;

    internal sealed class WebOperation
    {
        /// <summary>
        /// Keys are matched case-insensitively, so a script header "content-type" is filtered the
        /// same as "Content-Type"; only the keys are consulted here and the enum values are never
        /// read.
        /// </summary>
        private static Dictionary<string, HttpRequestHeader> BlockedRequestHeaders;
        private static Dictionary<string, HttpResponseHeader> SpecialResponseHeaders;
        private static Dictionary<string, HttpResponseHeader> BlockedResponseHeaders;

        /// <summary>
        /// Runs once before first use; Add throws on a duplicate key, so each name, compared
        /// without case, may appear only once per table.
        /// </summary>
        static WebOperation()
        {
            // Initialize blocked request headers dictionary.
            BlockedRequestHeaders = new Dictionary<string, HttpRequestHeader>(StringComparer.InvariantCultureIgnoreCase);
            // Any request header named here is silently skipped when a statement's headers are
            // copied into the operation context.
            BlockedRequestHeaders.Add("Accept", HttpRequestHeader.Accept);
            BlockedRequestHeaders.Add("Cookie", HttpRequestHeader.Expect);
            BlockedRequestHeaders.Add("Expect", HttpRequestHeader.Expect);
            BlockedRequestHeaders.Add("Host", HttpRequestHeader.Host);
            BlockedRequestHeaders.Add("Proxy-Authorization", HttpRequestHeader.ProxyAuthorization);
            BlockedRequestHeaders.Add("Range", HttpRequestHeader.Range);
            BlockedRequestHeaders.Add("Referer", HttpRequestHeader.Referer);
            BlockedRequestHeaders.Add("TE", HttpRequestHeader.Te);
            BlockedRequestHeaders.Add("User-Agent", HttpRequestHeader.UserAgent);
            BlockedRequestHeaders.Add("Content-Encoding", HttpRequestHeader.ContentEncoding);
            BlockedRequestHeaders.Add("Content-Length", HttpRequestHeader.ContentLength);
            BlockedRequestHeaders.Add("Content-Location", HttpRequestHeader.ContentLocation);
            BlockedRequestHeaders.Add("Content-MD5", HttpRequestHeader.ContentMd5);
            BlockedRequestHeaders.Add("Content-Range", HttpRequestHeader.ContentRange);
            BlockedRequestHeaders.Add("Content-Type", HttpRequestHeader.ContentType);
            BlockedRequestHeaders.Add("Connection", HttpRequestHeader.Connection);
            BlockedRequestHeaders.Add("Date", HttpRequestHeader.Date);
            BlockedRequestHeaders.Add("Keep-Alive", HttpRequestHeader.KeepAlive);
            BlockedRequestHeaders.Add("Proxy-Connection", HttpRequestHeader.KeepAlive);
            BlockedRequestHeaders.Add("Trailer", HttpRequestHeader.Trailer);
            BlockedRequestHeaders.Add("Transfer-Encoding", HttpRequestHeader.TransferEncoding);
            BlockedRequestHeaders.Add("Translate", HttpRequestHeader.Translate);
            BlockedRequestHeaders.Add("Upgrade", HttpRequestHeader.Upgrade);
            BlockedRequestHeaders.Add("WLC-OriginRequestId", HttpRequestHeader.Referer);
            BlockedRequestHeaders.Add("WLC-ParentRequestId", HttpRequestHeader.Referer);
            BlockedRequestHeaders.Add("WLC-RequestId", HttpRequestHeader.Referer);

            // Initialize special response headers dictionary.
            SpecialResponseHeaders = new Dictionary<string, HttpResponseHeader>(StringComparer.InvariantCultureIgnoreCase);
            SpecialResponseHeaders.Add("Content-Length", HttpResponseHeader.ContentLength);
            SpecialResponseHeaders.Add("Keep-Alive", HttpResponseHeader.KeepAlive);
            SpecialResponseHeaders.Add("Transfer-Encoding", HttpResponseHeader.TransferEncoding);
            SpecialResponseHeaders.Add("WWW-Authenticate", HttpResponseHeader.WwwAuthenticate);

            // Initialize blocked response headers dictionary. Some of these blocked headers are also special headers.
            BlockedResponseHeaders = new Dictionary<string, HttpResponseHeader>(StringComparer.InvariantCultureIgnoreCase);
            BlockedResponseHeaders.Add("Location", HttpResponseHeader.Location);
            BlockedResponseHeaders.Add("Proxy-Authenticate", HttpResponseHeader.ProxyAuthenticate);
            BlockedResponseHeaders.Add("Server", HttpResponseHeader.Server);
            BlockedResponseHeaders.Add("Content-Encoding", HttpResponseHeader.ContentEncoding);
            BlockedResponseHeaders.Add("Content-Length", HttpResponseHeader.ContentLength);
            BlockedResponseHeaders.Add("Content-Location", HttpResponseHeader.ContentLocation);
            BlockedResponseHeaders.Add("Content-MD5", HttpResponseHeader.ContentMd5);
            BlockedResponseHeaders.Add("Content-Range", HttpResponseHeader.ContentRange);
            BlockedResponseHeaders.Add("Content-Type", HttpResponseHeader.ContentType);
            BlockedResponseHeaders.Add("Connection", HttpResponseHeader.Connection);
            BlockedResponseHeaders.Add("Date", HttpResponseHeader.Date);
            BlockedResponseHeaders.Add("Keep-Alive", HttpResponseHeader.KeepAlive);
            BlockedResponseHeaders.Add("Proxy-Connection", HttpResponseHeader.KeepAlive);
            BlockedResponseHeaders.Add("Trailer", HttpResponseHeader.Trailer);
            BlockedResponseHeaders.Add("Upgrade", HttpResponseHeader.Upgrade);
            BlockedResponseHeaders.Add("WLC-OriginRequestId", HttpResponseHeader.Via);
            BlockedResponseHeaders.Add("WLC-ParentRequestId", HttpResponseHeader.Via);
            BlockedResponseHeaders.Add("WLC-RequestId", HttpResponseHeader.Via);
            BlockedResponseHeaders.Add("Pragma", HttpResponseHeader.Pragma);
            BlockedResponseHeaders.Add("Cache-Control", HttpResponseHeader.CacheControl);
        }

        #region Constructors
        /// <summary>
        /// Rejects a null statement, a null address and relative URIs. A body, when present, must
        /// be one of the five listed types: a string body throws ArgumentException, while a null
        /// body is accepted for every operation type.
        /// </summary>
        internal WebOperation(WebOperationStatement requestingStatement, WebOperationType operationType, Uri uri, object requestBody)
        {
            if (requestingStatement == null)
            {
                throw new ArgumentNullException("requestingStatement");
            }

            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentException("Uri must be absolute.", "uri");
            }

            if (requestBody != null &&
                !(requestBody is SyndicationItem || requestBody is SyndicationFeed
                 || requestBody is Resource || requestBody is ResourceCollection
                 || requestBody is Uri))
            {
                throw new ArgumentException("Request body needs to be SyndicationItem, SyndicationFeed, Resource, ResourceCollection or Uri", "requestBody");
            }

            this.Url = uri;
            this.RequestBody = requestBody;
            this.Type = operationType;
            // Request settings are copied only here, so header changes the statement makes after
            // construction do not reach this operation.
            this.SetRequestProperties(requestingStatement);
        }

        /// <summary>
        /// Maps the operation type to an HTTP method; ServicePost, CreateMediaEntry and
        /// PostCollection all map to POST, and any type not listed yields an empty string.
        /// </summary>
        internal string Verb
        {
            get
            {
                string verb = string.Empty;
                if (this.Type == WebOperationType.ServicePost || this.Type == WebOperationType.CreateMediaEntry)
                {
                    verb = "POST";
                }
                else if (this.Type == WebOperationType.DeleteEntry)
                {
                    verb = "DELETE";
                }
                else if (this.Type == WebOperationType.UpdateEntry || this.Type == WebOperationType.UpdateMediaEntry)
                {
                    verb = "PUT";
                }
                else if (this.Type == WebOperationType.ReadHeaders)
                {
                    verb = "HEAD";
                }
                else if (this.Type == WebOperationType.ReadEntry || this.Type == WebOperationType.ReadCollection || this.Type == WebOperationType.ReadMediaEntry)
                {
                    verb = "GET";
                }
                else if (this.Type == WebOperationType.PostCollection)
                {
                    verb = "POST";
                }

                return verb;
            }
        }
        #endregion Constructors
        #region Properties

        internal WebOperationType Type { get; set; }

        internal Uri Url { get; private set; }

        internal object RequestBody { get; set; }

        internal object ResponseBody { get; set; }

        /// <summary>
        /// Created by SetRequestProperties when null, so it is always set once construction
        /// finishes unless it is replaced later.
        /// </summary>
        internal SyndicationOperationContext OperationContext { get; set; }
        #endregion Properties

        #region Implementation

        /// <summary>
        /// Does nothing when OperationContext is null; otherwise status, description and cookies
        /// are always copied, whether or not the request succeeded.
        /// </summary>
        internal void SetResponseProperties(WebOperationStatement webOperationStatement)
        {
            if (this.OperationContext != null)
            {
                webOperationStatement.ResponseCookies = this.OperationContext.ResponseCookies;
                webOperationStatement.StatusCode = this.OperationContext.StatusCode;
                webOperationStatement.StatusDescription = this.OperationContext.StatusDescription;
                if (!this.OperationContext.WasOperationSuccessful)
                {
                    string errorMessage = null;

                    // if we have a stream and it has something in it, try and extract error message from it.
                    if (this.OperationContext.ErrorResponseStream != null)
                    {
                        // The error body is read as an XML fragment and the text right after the
                        // first start element becomes the message, so <message>Not found</message>
                        // yields "Not found"; indentation is not text. Any parse failure is
                        // swallowed so the fallbacks below still apply.
                        try
                        {
                            XmlReaderSettings readerSettings = new XmlReaderSettings();
                            readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
                            readerSettings.IgnoreWhitespace = true;
                            using (XmlReader errorDataReader = XmlReader.Create(this.OperationContext.ErrorResponseStream, readerSettings))
                            {
                                errorDataReader.ReadStartElement();
                                errorMessage = errorDataReader.Value;
                            }
                        }
                        catch (Exception)
                        {
                            // ignore any exceptions
                        }
                    }

                    // Falls back first to the exception message and then to the status
                    // description; if all three are empty, the error resource carries that empty
                    // or null text.
                    if (string.IsNullOrEmpty(errorMessage) && this.OperationContext.Exception != null && !string.IsNullOrEmpty(this.OperationContext.Exception.Message))
                    {
                        errorMessage = this.OperationContext.Exception.Message;
                    }

                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = this.OperationContext.StatusDescription;
                    }

                    webOperationStatement.Error = new ErrorResource(ResourceScript.WebOperationExecutionFailedError, errorMessage);
                }

                // Copies into a fresh case-insensitive dictionary; ResponseHeaders is left
                // unchanged when nothing passes the filter, so this call never assigns an empty
                // dictionary.
                Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (string key in this.OperationContext.ResponseHeaders.AllKeys)
                {
                    if (!BlockedResponseHeaders.ContainsKey(key) && !SpecialResponseHeaders.ContainsKey(key))
                    {
                        responseHeaders[key] = this.OperationContext.ResponseHeaders[key];
                    }
                }

                if (responseHeaders.Count > 0)
                {
                    webOperationStatement.ResponseHeaders = responseHeaders;
                }
            }
        }

        /// <summary>
        /// Creates the context on first use and copies each statement header not in the blocked
        /// table. Example: headers Accept and X-Tag produce only X-Tag on the request.
        /// </summary>
        private void SetRequestProperties(WebOperationStatement webOperationStatement)
        {
            if (this.OperationContext == null)
            {
                this.OperationContext = new SyndicationOperationContext();
            }

            // Populate context's request headers.
            if (webOperationStatement.RequestHeaders != null)
            {
                foreach (string key in webOperationStatement.RequestHeaders.Keys)
                {
                    if (!BlockedRequestHeaders.ContainsKey(key))
                    {
                        this.OperationContext.RequestHeaders[key] = webOperationStatement.RequestHeaders[key];
                    }
                }
            }

            // Populate context's If-Match and If-None-Match headers.
            if (!string.IsNullOrEmpty(webOperationStatement.IfMatch))
            {
                // Each condition is sent as a single-entry list, and only when the statement
                // supplied a non-empty value.
                this.OperationContext.IfMatch = new List<string>(new[] { webOperationStatement.IfMatch });
            }

            if (!string.IsNullOrEmpty(webOperationStatement.IfNoneMatch))
            {
                this.OperationContext.IfNoneMatch = new List<string>(new[] { webOperationStatement.IfNoneMatch });
            }

            this.OperationContext.MethodOverride = webOperationStatement.MethodOverride;
            // Keep-alive is always requested, whatever the statement specifies.
            this.OperationContext.KeepAlive = true;
            this.OperationContext.ThrowOnError = webOperationStatement.ThrowOnError;
            this.OperationContext.IfModifiedSince = webOperationStatement.IfModifiedSince;
        }
        #endregion Implementation
    }
}
