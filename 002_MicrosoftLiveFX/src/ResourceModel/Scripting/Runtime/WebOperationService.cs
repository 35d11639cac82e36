/*
 * Turns a script's web operation into an asynchronous request against the resource service and
 * hands the result back to the script executor. ProcessRequest checks its arguments, adds the
 * caller's credentials from the executor's auth provider to the operation's context, and then
 * picks one client call by operation type. Every completion delegate writes the response body,
 * where there is one, and the returned context onto the same WebOperation object. Only after that
 * does it schedule the callback on the executor, so the callback always sees the finished
 * response. An unrecognized type, or a media operation whose body is not a Uri, throws before any
 * request starts.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime {
    using System;
    using System.IO;
    using System.Security;
    using System.Security.Principal;
    using System.ServiceModel.Syndication;
    using Microsoft.Web.Clients;
    using Microsoft.LiveFX.ResourceModel.Scripting;

    /// <summary>
    /// Default implementation of <see cref="IWebOperationService"/> which handles the building and invocation of web requests.
    /// </summary>
    internal sealed class WebOperationService : IWebOperationService {

        /// <summary>
        /// Shared instance, created the first time Default is read and returned on every later
        /// read.
        /// </summary>
        private static IWebOperationService defaultWebOperationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebOperationService"/> class.
        /// </summary>
        public WebOperationService() {
        }

        public static IWebOperationService Default {
            get {
                if (WebOperationService.defaultWebOperationService == null) {
                    WebOperationService.defaultWebOperationService = new WebOperationService();
                }
                return WebOperationService.defaultWebOperationService;
            }
        }

        /// <summary>
        /// Starts a web request described by <paramref name="webOperation"/>, raising <paramref name="callback"/> upon completion.
        /// </summary>
        /// <param name="executor">The <see cref="ScriptExecutor"/> instance this web request is being processed from.</param>
        /// <param name="webOperation">The web operation which describes the request and receives the response.</param>
        /// <param name="callback">
        /// The <see cref="AsyncWebOperationCallback"/> which is scheduled on the executor upon web request completion.
        /// </param>
        /// <returns>
        /// Designates that the IWebOperationService has taken care of the web request and that the <see cref="Statement"/>
        /// can continue execution.
        /// </returns>
        public bool ProcessRequest(ScriptExecutor executor, WebOperation webOperation, AsyncWebOperationCallback callback) {

            // Check all arguments to make sure that none are null.
            if (executor == null) {
                throw new ArgumentNullException("executor");
            }
            if (webOperation == null) {
                throw new ArgumentNullException("webOperation");
            }
            if (callback == null) {
                throw new ArgumentNullException("callback");
            }
            // A request is refused outright when the running script has no parameters. This
            // happens before any credentials or context settings are applied.
            if (executor.Script.ScriptParameters == null) {
                throw new InvalidOperationException("ResourceScriptParameters must be provided.");
            }

            // Credentials are optional: when no auth provider is registered on the executor, no
            // authorization value, header or cookies are added here.
            ResourceScriptAuthProvider provider = executor.GetService(typeof(ResourceScriptAuthProvider)) as ResourceScriptAuthProvider;
            if (provider != null) {
                // A non-empty token takes precedence, and cookies are copied only when the token
                // is null or empty. A UserToken goes into the Authorization value; any other
                // token type goes into the AppDelegationToken request header.
                if (!string.IsNullOrEmpty(provider.AuthToken)) {
                    if (provider.TokenType == AuthenticationTokenType.UserToken) {
                        webOperation.OperationContext.Authorization = provider.AuthToken;
                    } else {
                        webOperation.OperationContext.RequestHeaders["AppDelegationToken"] = provider.AuthToken;
                    }
                } else {
                    webOperation.OperationContext.RequestCookies = provider.Cookies;
                }
            }

            // Applies the connection limit of 10 to this operation's context before any request
            // type is chosen, so every branch below uses it.
            webOperation.OperationContext.ConnectionLimit = 10;

            if (webOperation.Type == WebOperationType.CreateEntry) {
                // The request body must be a Resource here, because a different object fails the
                // cast and throws before the request starts. The completion delegate stores the
                // returned item and context, then schedules the callback.
                AtomPubClient.CreateEntryResourceAsync(webOperation.Url, ((Resource)webOperation.RequestBody).ToSyndicationItem(), webOperation.OperationContext, delegate(SyndicationItem responseItem, SyndicationOperationContext context) {
                    webOperation.ResponseBody = responseItem;
                    webOperation.OperationContext = context;
                    executor.ScheduleWebOperation(callback);
                }
                );
            } else if ((webOperation.Type == WebOperationType.DeleteEntry) || (webOperation.Type == WebOperationType.DeleteMediaEntry)) {
                // Both delete kinds share one HTTP DELETE. No response body is kept, and the using
                // block disposes the response stream after the context is stored.
                HttpClient.DeleteAsync(webOperation.Url, webOperation.OperationContext, delegate(Stream responseBody, SyndicationOperationContext context) {
                    using (responseBody) {
                        webOperation.OperationContext = context;
                        executor.ScheduleWebOperation(callback);
                    }
                }
                );

            } else if (webOperation.Type == WebOperationType.UpdateEntry) {
                // Unlike the other calls, this one receives no Url, only the item built from the
                // Resource body and the context.
                AtomPubClient.UpdateEntryResourceAsync(((Resource)webOperation.RequestBody).ToSyndicationItem(), webOperation.OperationContext, delegate(SyndicationItem responseItem, SyndicationOperationContext context) {
                    webOperation.ResponseBody = responseItem;
                    webOperation.OperationContext = context;
                    executor.ScheduleWebOperation(callback);
                }
                );

            } else if (webOperation.Type == WebOperationType.ReadHeaders) {
                // A HEAD request: only the returned context is kept, and the response stream is
                // disposed.
                HttpClient.HeadAsync(webOperation.Url, webOperation.OperationContext, delegate(Stream responseBody, SyndicationOperationContext context) {
                    using (responseBody) {
                        webOperation.OperationContext = context;
                        executor.ScheduleWebOperation(callback);
                    }
                }
                );

            } else if (webOperation.Type == WebOperationType.ReadEntry) {
                AtomPubClient.ReadEntryResourceAsync(
                        webOperation.Url,
                        webOperation.OperationContext,
                        delegate(SyndicationItem responseItem, SyndicationOperationContext context) {
                            webOperation.ResponseBody = responseItem;
                            webOperation.OperationContext = context;
                            executor.ScheduleWebOperation(callback);
                        }
                    );

            } else if (webOperation.Type == WebOperationType.ReadCollection) {
                // The returned feed, not an item, becomes the response body.
                AtomPubClient.ReadCollectionResourceAsync(webOperation.Url, webOperation.OperationContext, delegate(SyndicationFeed responseFeed, SyndicationOperationContext context) {
                    webOperation.ResponseBody = responseFeed;
                    webOperation.OperationContext = context;
                    executor.ScheduleWebOperation(callback);
                }
                );

            } else if (webOperation.Type == WebOperationType.PostCollection) {
                // Posting a collection goes through feed synchronization. The ResourceCollection
                // body is converted to a feed, and the feed the service returns becomes the
                // response body.
                FeedSyncClient.SynchronizeFeedAsync(webOperation.Url, ((ResourceCollection)webOperation.RequestBody).ToSyndicationFeed(),
                                    webOperation.OperationContext, delegate(SyndicationFeed responseFeed, SyndicationOperationContext context) {
                                        webOperation.ResponseBody = responseFeed;
                                        webOperation.OperationContext = context;
                                        executor.ScheduleWebOperation(callback);
                                    }
                    );

            } else if (webOperation.Type == WebOperationType.ReadMediaEntry) {
                // Media is read fully into memory. The stream is copied into a MemoryStream, the
                // bytes written become the response body as a byte array, and then the response
                // stream is disposed. A failed read has no stream and leaves the body empty.
                AtomPubClient.ReadMediaResourceAsync(webOperation.Url, webOperation.OperationContext, delegate(Stream responseStm, SyndicationOperationContext responseContext) {
                    if (responseStm != null) using (MemoryStream ms = new MemoryStream()) {
                        WebOperationStatement.CopyStream(responseStm, ms);
                        webOperation.ResponseBody = ms.ToArray();
                        responseStm.Dispose();

                    }
                    webOperation.OperationContext = responseContext;
                    executor.ScheduleWebOperation(callback);
                }
                );

            } else if (webOperation.Type == WebOperationType.CreateMediaEntry) {
                // A media entry is created from a link to external media, not from uploaded bytes.
                // A body that is not a Uri throws at once instead of starting a request.
                if (webOperation.RequestBody is Uri) {
                    AtomPubClient.CreateEntryResourceAsync(webOperation.Url, (Uri)webOperation.RequestBody, webOperation.OperationContext, delegate(SyndicationItem responseItem, SyndicationOperationContext responseContext) {
                        webOperation.ResponseBody = responseItem;
                        webOperation.OperationContext = responseContext;
                        executor.ScheduleWebOperation(callback);
                    }
                    );
                } else {
                    throw new InvalidOperationException("Request body must only contain the link to the external media resource.");
                }

            } else if (webOperation.Type == WebOperationType.UpdateMediaEntry) {

                if (webOperation.RequestBody is Uri) {
                    // Updating media takes two chained requests. First the media is fetched from
                    // the Uri in the request body, using a new context that gets none of the
                    // credentials set above. Then the fetched stream is uploaded to the
                    // operation's Url with the operation's own context.
                    HttpClient.GetAsync(
                        (Uri)webOperation.RequestBody,
                        new SyndicationOperationContext(),
                        delegate(Stream responseBody, SyndicationOperationContext mediaResponseContext) {
                            if ((mediaResponseContext != null) && mediaResponseContext.WasOperationSuccessful && responseBody != null) {
                                // Set on the upload context just before the fetched stream is
                                // passed as the upload body; this code never reads that stream's
                                // length.
                                webOperation.OperationContext.RequestContentLength = -1;
                                AtomPubClient.UpdateMediaResourceAsync(
                                    webOperation.Url,
                                    responseBody,
                                    webOperation.OperationContext,
                                    delegate(SyndicationOperationContext responseContext) {
                                        // The fetched stream stays open for the whole upload and
                                        // is disposed only here, once the upload has completed.
                                        responseBody.Dispose();
                                        webOperation.OperationContext = responseContext;
                                        executor.ScheduleWebOperation(callback);
                                    }
                                );
                            } else {
                                // When the fetch fails, returns no context or returns no stream,
                                // no upload is made. The fetch context, which may be null,
                                // replaces the operation's context, so the callback sees the fetch
                                // outcome.
                                if (responseBody != null) {
                                    responseBody.Dispose();
                                }
                                webOperation.OperationContext = mediaResponseContext;
                                executor.ScheduleWebOperation(callback);
                            }
                        }
                    );


                } else {
                    throw new InvalidOperationException("Request body must only contain the link to the external media resource.");
                }
            } else {
                // Any type not matched above throws synchronously, so no callback is ever
                // scheduled for it.
                throw new InvalidOperationException("Could not complete the web request from statement. The request type could not be recognized.");
            }

            // Reaching this line means a request was started and the callback will be scheduled on
            // completion; every other path has already thrown.
            return true;
        }
    }
}
