/*
 * Wraps a root statement in a data-contract script that can be loaded from and saved to XML or
 * JSON with serializers from ResourceSerializerProvider, and then executed either in process or by
 * posting it to a remote script endpoint. A local run registers an auth provider and the web
 * operation service, fills the root's "$Resource" parameter, and hands the root statement to a
 * ScriptExecutor. The executor's completion callback moves the statement from Source to Result and
 * records any error. Services are looked up through OuterServiceProvider first and then in the
 * script's own dictionary. A server run posts the script as XML and copies back the Result of the
 * script parsed from the response, or turns the failed response into Error. A generic instance may
 * be run only once, by either route.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Threading;
    using System.Xml;

    using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;
    using Microsoft.Web.Clients;

    /// <summary>
    /// Represents a script resource.
    /// </summary>
    [DataContract(Name = "ResourceScript", Namespace = "http://user.windows.net")]
    public abstract class ResourceScript : IServiceProvider
    {
        /// <summary>
        /// Error code stored on ErrorResource when local execution reports an error, and used as a
        /// fallback when a server error body cannot be parsed but the response has a status
        /// description.
        /// </summary>
        internal const int ScriptExecutionFailedError = 600;
        internal const int WebOperationExecutionFailedError = 601;
        internal const int NestedResourceScriptTriggerError = 602;
        /// <summary>
        /// Shared serializer whose resolver only admits types that pass
        /// ResourceScriptExpressionTypeResolver's allow-list, so expressions read through it cannot
        /// name arbitrary types.
        /// </summary>
        internal static readonly ExpressionSerializer DefaultExpressionSerializer = new ExpressionSerializer(new ResourceScriptExpressionTypeResolver());
        /// <summary>
        /// Created on first use through the Services property. Holds only services added by
        /// AddService, keyed by the exact service type passed in.
        /// </summary>
        private Dictionary<Type, object> services;
        /// <summary>
        /// Replaced by a new executor on every Run. Terminate and the completion callback both
        /// reach the running script through it.
        /// </summary>
        private ScriptExecutor executor;

        /// <summary>
        /// Used by the derived class's parameterless constructor, so Source stays null until it is
        /// assigned.
        /// </summary>
        internal ResourceScript()
        {
        }

        /// <summary>
        /// A script built in code must have a root statement; the derived constructor relies on
        /// this check running first.
        /// </summary>
        internal ResourceScript(Statement source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            this.Source = source;
        }

        /// <summary>
        /// Gets source statement.
        /// </summary>
        [DataMember(Name = "Source", EmitDefaultValue = false, Order = 1)]
        public Statement Source { get; internal set; }

        /// <summary>
        /// Gets root statement whose execution has been completed.
        /// </summary>
        [DataMember(Name = "Result", EmitDefaultValue = false, Order = 2)]
        public Statement Result { get; internal set; }

        /// <summary>
        /// Gets exception thrown during processing of the ResourceScript.
        /// </summary>
        public Exception Error { get; internal set; }

        /// <summary>
        /// Set by a local run that ends with an error, using code 600 and the error's message.
        /// GetScriptExecutionError reads it back when given a script as its context.
        /// </summary>
        public ErrorResource ErrorResource { get; internal set; }

        /// <summary>
        /// Assigned by Run; carries the resource for "$Resource" and either the sync event or the
        /// async callback.
        /// </summary>
        internal ResourceScriptParameters ScriptParameters { get; private set; }

        /// <summary>
        /// Consulted before the local dictionary in GetService. AddService refuses any type that
        /// this provider already supplies.
        /// </summary>
        internal IServiceProvider OuterServiceProvider { get; set; }

        /// <summary>
        /// Gets a value indicating whether a this ResourceScript is currently executing.
        /// </summary>
        internal bool IsRunning { get; private set; }

        /// <summary>
        /// Lazily creates the dictionary so a script that never registers a service allocates
        /// nothing.
        /// </summary>
        private Dictionary<Type, object> Services
        {
            get
            {
                if (this.services == null)
                {
                    this.services = new Dictionary<Type, object>();
                }

                return this.services;
            }
        }

        /// <summary>
        /// A null callback makes the call synchronous: Run blocks on a ManualResetEvent until the
        /// executor reports completion, and then disposes it. With a callback, Run returns once the
        /// root is scheduled, and the callback fires when execution completes. Only one of
        /// SyncEvent and AsyncCallback is ever set on scriptParams.
        /// </summary>
        internal void Run(ResourceScriptParameters scriptParams, Action callback)
        {
            // Does the caller pass in a callback?
            bool async = callback != null;
            if (async)
            {
                scriptParams.AsyncCallback = callback;
            }
            else
            {
                scriptParams.SyncEvent = new ManualResetEvent(false);
            }

            this.IsRunning = true;

            // Runs before the executor exists, so a missing IWebOperationService throws before
            // anything is scheduled and before IsRunning could be cleared by completion.
            this.EnsureBasicServices();
            this.executor = new ScriptExecutor(this);
            this.ScriptParameters = scriptParams;
            var rootStatement = this.Source;
            // Only a parameter named exactly "$Resource" (ordinal, case-sensitive) receives the
            // resource. Its declared type must equal the resource's runtime type, so a subclass
            // instance is rejected with ArgumentException.
            foreach (var rootParam in ((ICompilableStatement)rootStatement).Parameters)
            {
                if (rootParam.Name.Equals("$Resource", StringComparison.InvariantCulture))
                {
                    if (rootParam.Type != this.ScriptParameters.Resource.GetType())
                    {
                        throw new ArgumentException("Resource parameter type does not match the actual type of the resource.");
                    }

                    rootParam.Value = this.ScriptParameters.Resource;
                }
            }

            // The lambda is the only place the run is finalised; it receives the execution error,
            // or null on success.
            this.executor.ScheduleRootStatement(
                rootStatement,
                error =>
                {
                    // Cleared first so that the script no longer reports itself as running by the
                    // time the sync event or the callback releases the caller.
                    this.IsRunning = false;

                    IScriptTracingService tracingService = this.executor.GetService(typeof(IScriptTracingService)) as IScriptTracingService;
                    if (tracingService != null)
                    {
                        tracingService.Trace(this.executor, string.Format("Script Execution Finished.  Root instance execution result is {0}.", rootStatement.ExecutionResult), false);
                    }

                    // The statement moves from Source to Result, which is why Terminate checks
                    // Source first and then Result.
                    this.Source = null;
                    this.Result = rootStatement;
                    // A successful run leaves Error and ErrorResource untouched, so they stay null
                    // on a new instance.
                    if (error != null)
                    {
                        this.Error = error;
                        this.ErrorResource = new ErrorResource(ResourceScript.ScriptExecutionFailedError, error.Message);
                    }

                    // SyncEvent is checked first; Run sets only one of the two, so exactly one
                    // caller path is released.
                    if (this.ScriptParameters.SyncEvent != null)
                    {
                        // Come to here when this script is being executed synchronously.
                        this.ScriptParameters.SyncEvent.Set();
                    }
                    else if (this.ScriptParameters.AsyncCallback != null)
                    {
                        // Come to here when this script is being executed asynchronously.
                        this.ScriptParameters.AsyncCallback();
                    }
                });

            // Synchronously execution
            if (async == false)
            {
                // Blocks the calling thread until the completion lambda sets the event; the event
                // is disposed only after it has been signalled.
                scriptParams.SyncEvent.WaitOne();
                ((IDisposable)scriptParams.SyncEvent).Dispose();
            }
        }

        /// <summary>
        /// Stops the executor and then disposes the root statement wherever it currently lives: in
        /// Source before completion, or in Result after completion moves it.
        /// </summary>
        internal void Terminate()
        {
            this.executor.Terminate();

            if (this.Source != null)
            {
                ((IDisposable)this.Source).Dispose();
            }
            else if (this.Result != null)
            {
                ((IDisposable)this.Result).Dispose();
            }
        }

        /// <summary>
        /// A thread service is supplied only when none is found through either lookup source.
        /// IWebOperationService has no default, so it must be registered beforehand; RunLocal in
        /// the generic class does that.
        /// </summary>
        private void EnsureBasicServices()
        {
            if (this.GetService(typeof(IThreadService)) == null)
            {
                this.AddService(typeof(IThreadService), new SynchronizationContextThreadService());
            }

            if (this.GetService(typeof(IWebOperationService)) == null)
            {
                throw new InvalidOperationException(string.Format("Service type '{0}' required to execute mesh script could not be found.", typeof(IWebOperationService).FullName));
            }
        }

        /// <summary>
        /// Any exception thrown while reading becomes the inner exception of an
        /// InvalidOperationException, and a null result throws as well, so callers never receive
        /// null.
        /// </summary>
        internal static ResourceScript InternalLoadFromPlainOldXml(XmlReader poxReader)
        {
            if (poxReader == null)
            {
                throw new ArgumentNullException("poxReader");
            }

            Exception ex = null;
            ResourceScript obj = null;
            try
            {
                DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(ResourceScript));
                obj = (ResourceScript)serializer.ReadObject(poxReader);
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (obj == null)
            {
                throw new InvalidOperationException("ResourceScript could not be loaded.", ex);
            }

            return obj;
        }

        /// <summary>
        /// Same contract as the XML loader: failures and null results both surface as
        /// InvalidOperationException with the original exception as the inner exception.
        /// </summary>
        internal static ResourceScript InternalLoadFromJSon(Stream jsonStream)
        {
            if (jsonStream == null)
            {
                throw new ArgumentNullException("jsonStream");
            }

            Exception ex = null;
            ResourceScript obj = null;
            try
            {
                DataContractJsonSerializer serializer = ResourceSerializerProvider.GetJsonSerializer(typeof(ResourceScript));
                obj = (ResourceScript)serializer.ReadObject(jsonStream);
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (obj == null)
            {
                throw new InvalidOperationException("ResourceScript could not be loaded.", ex);
            }

            return obj;
        }

        /// <summary>
        /// Writes through the serializer for the base ResourceScript type, so only the data members
        /// Source and Result are emitted. Error and ErrorResource are not emitted. The writer is
        /// left open for the caller to flush or dispose.
        /// </summary>
        internal void SaveAsPlainOldXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(ResourceScript));
            serializer.WriteObject(writer, this);
        }

        /// <summary>
        /// JSON counterpart of SaveAsPlainOldXml; the stream is left open for the caller.
        /// </summary>
        internal void SaveAsJSon(Stream outputStream)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            DataContractJsonSerializer serializer = ResourceSerializerProvider.GetJsonSerializer(typeof(ResourceScript));
            serializer.WriteObject(outputStream, this);
        }

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="type">Specifies the service type.</param>
        /// <returns>Service instance.</returns>
        public object GetService(Type type)
        {
            object service = null;
            // The outer provider wins. The local dictionary is checked only when the outer
            // provider returns null, and an unknown type yields null rather than an exception.
            if (this.OuterServiceProvider != null)
            {
                service = this.OuterServiceProvider.GetService(type);
            }

            if (service == null)
            {
                this.Services.TryGetValue(type, out service);
            }

            return service;
        }

        /// <summary>
        /// Gets the service object of type T.
        /// </summary>
        /// <typeparam name="T">Specifies the service type.</typeparam>
        /// <returns>Service instance.</returns>
        public T GetService<T>()
        {
            // When nothing is registered, a reference type T yields null, while unboxing that null
            // to a value type T throws.
            return (T)this.GetService(typeof(T));
        }

        /// <summary>
        /// Adds subservice provider.
        /// </summary>
        /// <param name="serviceType">Type of the service object to be added.</param>
        /// <param name="serviceInstance">Object providing the service.</param>
        internal void AddService(Type serviceType, object serviceInstance)
        {
            // A service can be registered only once per type: the instance must be non-null and
            // assignable to serviceType, and a duplicate throws ArgumentException instead of
            // replacing the existing entry.
            if (serviceInstance == null)
            {
                throw new ArgumentNullException("serviceInstance");
            }

            // For example, WebOperationService.Default registered under IWebOperationService
            // passes only if its runtime type implements that interface.
            if (!serviceType.IsAssignableFrom(serviceInstance.GetType()))
            {
                throw new ArgumentException(string.Format("serviceInstance is not of type '{0}'.", serviceType.FullName));
            }

            // Because GetService asks the outer provider first, a local entry for a type it
            // already supplies would never be returned, so that case is rejected.
            if (this.OuterServiceProvider != null && this.OuterServiceProvider.GetService(serviceType) != null)
            {
                throw new ArgumentException(string.Format("Service of type {0} already exists.", serviceType.FullName));
            }

            if (!this.Services.ContainsKey(serviceType))
            {
                this.Services.Add(serviceType, serviceInstance);
            }
            else
            {
                throw new ArgumentException(string.Format("Service of type {0} already exists.", serviceType.FullName));
            }
        }
    }

    /// <summary>
    /// Represents a script resource whose root statement is of a specified type.
    /// </summary>
    /// <typeparam name="TStatement">Specifies the type of the root statement.</typeparam>
    [DataContract(Name = "ResourceScriptOf{0}", Namespace = "http://user.windows.net")]
    public sealed class ResourceScript<TStatement> : ResourceScript where TStatement : Statement
    {
        /// <summary>
        /// Set by both RunLocal and RunAtServer before any work starts, so a second run of either
        /// kind throws even when the first one failed. It is not a data member, so a freshly loaded
        /// instance starts at false.
        /// </summary>
        private bool executionTriggered;

        internal ResourceScript()
        {
        }

        /// <summary>
        /// The base constructor rejects null first; this one additionally requires the root to
        /// implement ICompilableStatement&lt;TStatement&gt;.
        /// </summary>
        internal ResourceScript(TStatement source)
            : base(source)
        {
            if (!(source is ICompilableStatement<TStatement>))
            {
                throw new ArgumentException("ResourceScript can only execute compilable statements.", "source");
            }
        }

        /// <summary>
        /// Gets source statement.
        /// </summary>
        public new TStatement Source
        {
            // Becomes null once a local run completes, because completion moves the statement into
            // Result.
            get { return (TStatement)base.Source; }
        }

        /// <summary>
        /// Gets root statement whose execution has been completed.
        /// </summary>
        public new TStatement Result
        {
            get { return (TStatement)base.Result; }
        }

        /// <summary>
        /// Serializes to an in-memory XML document for the request body. The XmlWriter is disposed
        /// before the rewind so its buffered output reaches the stream. The stream itself stays
        /// open and belongs to the caller.
        /// </summary>
        internal Stream SerializeToStream()
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                this.SaveAsPlainOldXml(writer);
            }

            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Converts the credential into a user token and runs locally and synchronously.
        /// </summary>
        public void Run(NetworkCredential credential)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            this.Run(credential.GetWindowsLiveAuthenticationToken(), AuthenticationTokenType.UserToken);
        }

        /// <summary>
        /// An empty token is rejected with ArgumentNullException. The call blocks until execution
        /// completes.
        /// </summary>
        public void Run(string authToken, AuthenticationTokenType tokenType)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new ArgumentNullException("authToken");
            }

            this.RunLocal(authToken, tokenType, null, null);
        }

        /// <summary>
        /// Runs synchronously using cookie authentication and no token.
        /// </summary>
        public void Run(CookieContainer cookies)
        {
            if (cookies == null)
            {
                throw new ArgumentNullException("cookies");
            }

            this.RunLocal(null, AuthenticationTokenType.UserToken, cookies, null);
        }

        /// <summary>
        /// Returns once the script is scheduled; callback is required and runs when execution
        /// completes.
        /// </summary>
        public void RunAsync(NetworkCredential credential, Action callback)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            this.RunAsync(credential.GetWindowsLiveAuthenticationToken(), AuthenticationTokenType.UserToken, callback);
        }

        public void RunAsync(string authToken, AuthenticationTokenType tokenType, Action callback)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new ArgumentNullException("authToken");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            this.RunLocal(authToken, tokenType, null, callback);
        }

        public void RunAsync(CookieContainer cookies, Action callback)
        {
            if (cookies == null)
            {
                throw new ArgumentNullException("cookies");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            this.RunLocal(null, AuthenticationTokenType.UserToken, cookies, callback);
        }

        /// <summary>
        /// A non-empty token takes precedence; otherwise the provider is built from the cookies.
        /// The public overloads guarantee that one of the two is supplied.
        /// </summary>
        private void RunLocal(string authToken, AuthenticationTokenType tokenType, CookieContainer cookies, Action callback)
        {
            ResourceScriptAuthProvider authProvider;

            if (!string.IsNullOrEmpty(authToken))
            {
                authProvider = new ResourceScriptAuthProvider(authToken, tokenType);
            }
            else
            {
                authProvider = new ResourceScriptAuthProvider(cookies);
            }

            this.RunLocal(authProvider, callback);
        }

        /// <summary>
        /// Asks ResourceModelUtilities for the endpoint under the key "ScriptUrl", passing a
        /// fallback address. A null answer is reported as an invalid credential.
        /// </summary>
        public void RunAtServer(NetworkCredential credential)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            Uri scriptUrl = ResourceModelUtilities.GetDefaultEndpointUrl(credential, "ScriptUrl", "https://user-ctp.windows.net/V0.1/Script/");
            if (scriptUrl == null)
            {
                throw new ArgumentException("Domain property needs to be point to valid service Url.", "credential");
            }

            this.RunAtServer(credential.GetWindowsLiveAuthenticationToken(), AuthenticationTokenType.UserToken, scriptUrl);
        }

        /// <summary>
        /// The endpoint must be absolute because the script is posted to it directly.
        /// </summary>
        public void RunAtServer(string authToken, AuthenticationTokenType tokenType, Uri scriptUrl)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new ArgumentNullException("authToken");
            }

            if (scriptUrl == null)
            {
                throw new ArgumentNullException("scriptUrl");
            }

            if (!scriptUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("ScriptUrl needs to be absolute", "scriptUrl");
            }

            this.RunAtServer(authToken, tokenType, null, scriptUrl, null);
        }

        public void RunAtServer(CookieContainer cookies, Uri scriptUrl)
        {
            if (cookies == null)
            {
                throw new ArgumentNullException("cookies");
            }

            if (scriptUrl == null)
            {
                throw new ArgumentNullException("scriptUrl");
            }

            if (!scriptUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("ScriptUrl needs to be absolute", "scriptUrl");
            }

            this.RunAtServer(null, AuthenticationTokenType.UserToken, cookies, scriptUrl, null);
        }

        /// <summary>
        /// Same URL resolution as RunAtServer(NetworkCredential), but the post runs asynchronously
        /// and callback fires after the response is handled.
        /// </summary>
        public void RunAtServerAsync(NetworkCredential credential, Action callback)
        {
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }

            Uri scriptUrl = ResourceModelUtilities.GetDefaultEndpointUrl(credential, "ScriptUrl", "https://user-ctp.windows.net/V0.1/Script/");
            if (scriptUrl == null)
            {
                throw new ArgumentException("Domain property needs to be point to valid service Url.", "credential");
            }

            this.RunAtServerAsync(credential.GetWindowsLiveAuthenticationToken(), AuthenticationTokenType.UserToken, scriptUrl, callback);
        }

        public void RunAtServerAsync(string authToken, AuthenticationTokenType tokenType, Uri scriptUrl, Action callback)
        {
            if (string.IsNullOrEmpty(authToken))
            {
                throw new ArgumentNullException("authToken");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (scriptUrl == null)
            {
                throw new ArgumentNullException("scriptUrl");
            }

            if (!scriptUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("ScriptUrl needs to be absolute", "scriptUrl");
            }

            this.RunAtServer(authToken, tokenType, null, scriptUrl, callback);
        }

        public void RunAtServerAsync(CookieContainer cookies, Uri scriptUrl, Action callback)
        {
            if (cookies == null)
            {
                throw new ArgumentNullException("cookies");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            if (scriptUrl == null)
            {
                throw new ArgumentNullException("scriptUrl");
            }

            if (!scriptUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("ScriptUrl needs to be absolute", "scriptUrl");
            }

            this.RunAtServer(null, AuthenticationTokenType.UserToken, cookies, scriptUrl, callback);
        }

        /// <summary>
        /// The once-only flag is set before services are registered, so even a registration failure
        /// blocks reuse. AddService throws if OuterServiceProvider already supplies the auth
        /// provider type or IWebOperationService.
        /// </summary>
        private void RunLocal(ResourceScriptAuthProvider authProvider, Action callback)
        {
            if (this.executionTriggered)
            {
                throw new InvalidOperationException("Same instance of ResourceScript can not be executed more than once.");
            }

            this.executionTriggered = true;

            ResourceScriptParameters scriptParams = new ResourceScriptParameters();
            if (authProvider != null)
            {
                this.AddService(typeof(ResourceScriptAuthProvider), authProvider);
            }

            // Must be registered before base.Run, whose EnsureBasicServices throws without it.
            this.AddService(typeof(IWebOperationService), WebOperationService.Default);

            base.Run(scriptParams, callback);
        }

        /// <summary>
        /// Each run goes through a fresh SyndicationOperationContext. A UserToken goes into
        /// Authorization, any other token type goes into an "AppDelegationToken" header, and
        /// cookies are attached only when no token is given.
        /// </summary>
        private void RunAtServer(string authToken, AuthenticationTokenType tokenType, object cookies, Uri scriptUrl, Action callback)
        {
            if (this.executionTriggered)
            {
                throw new InvalidOperationException("Same instance of ResourceScript can not be executed more than once.");
            }

            this.executionTriggered = true;

            SyndicationOperationContext ctx = new SyndicationOperationContext();
            if (!string.IsNullOrEmpty(authToken))
            {
                if (tokenType == AuthenticationTokenType.UserToken)
                {
                    ctx.Authorization = authToken;
                }
                else
                {
#pragma warning disable 612, 618
                    ctx.RequestHeaders["AppDelegationToken"] = authToken;
#pragma warning restore 612, 618
                }
            }
            else if (cookies is CookieContainer)
            {
                ctx.RequestCookies = (CookieContainer)cookies;
            }

            // The request body and the expected response both use the resourceScript+xml media
            // type.
            ctx.AcceptHeaderTypes.Add("application/resourceScript+xml");
            ctx.RequestContentType = "application/resourceScript+xml";
            // Failures are reported through WasOperationSuccessful and the error fields instead of
            // being thrown, and GetScriptExecutionError turns them into Error.
            ctx.ThrowOnError = false;

            // A null callback selects the blocking Post; otherwise PostAsync is used and the
            // callback runs from its completion handler.
            if (callback == null)
            {
#pragma warning disable 612
                var response = HttpClient.Post(
                    scriptUrl,
                    new HttpClientRequestStreamWriter(
                        (requestStream) =>
                        {
                            // The request body is this script serialized as XML and copied into
                            // the request stream.
                            using (Stream stream = this.SerializeToStream())
                            {
                                HttpClient.CopyStream(stream, requestStream);
                            }
                        }),
                    ctx);
#pragma warning restore 612
                // Only the Result of the returned script is copied; this instance's Source is
                // kept. An unreadable response body throws InvalidOperationException to the
                // caller.
                if (ctx.WasOperationSuccessful && response != null)
                {
                    using (XmlReader xr = XmlReader.Create(response))
                    {
                        ResourceScript script = ResourceScript.InternalLoadFromPlainOldXml(xr);
                        if (script != null)
                        {
                            base.Result = script.Result;
                        }
                    }
                }
                else
                {
                    // Set server side error
                    this.Error = this.GetScriptExecutionError(ctx);
                    // A synchronous server failure does not throw: the caller must inspect Error
                    // after the call returns.
                    return;
                }
            }
            else
            {
                // The request body is written with CopyStreamAsync, which receives the writer's
                // completion callback so the post can continue once copying finishes.
                HttpClient.PostAsync(
                    scriptUrl,
                    new HttpClientRequestStreamAsyncWriter(
                        (requestStream, streamWriteCompletionCallback) =>
                        {
                            using (Stream stream = this.SerializeToStream())
                            {
                                HttpClient.CopyStreamAsync(stream, requestStream, streamWriteCompletionCallback);
                            }
                        }),
                    ctx,
                    new HttpClientCallback(
                        (responseStream, httpctx) =>
                        {
                            // Handles a response the same way as the synchronous path: parse and
                            // copy Result on success, otherwise set Error.
                            if (httpctx.WasOperationSuccessful && responseStream != null)
                            {
                                try
                                {
                                    using (XmlReader xr = XmlReader.Create(responseStream))
                                    {
                                        ResourceScript script = ResourceScript.InternalLoadFromPlainOldXml(xr);
                                        if (script != null)
                                        {
                                            base.Result = script.Result;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    this.Error = e;
                                }
                            }
                            else
                            {
                                // Set server side error
                                this.Error = this.GetScriptExecutionError(ctx);
                            }

                            // Runs only after Result or Error has been set, so the callback can
                            // read either one.
                            callback();
                        }));
            }
        }

        /// <summary>
        /// Loads ResourceScript from POX.
        /// </summary>
        /// <param name="poxReader">XML reader.</param>
        /// <returns>New ResourceScript.</returns>
        public static ResourceScript<TStatement> LoadFromPlainOldXml(XmlReader poxReader)
        {
            // Deserializes as the closed generic type, with the same wrapping of failures as the
            // base loaders. The caller receives what Compile returns for the loaded Source, not
            // the deserialized object.
            Exception ex = null;
            ResourceScript<TStatement> obj = null;
            try
            {
                DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(typeof(ResourceScript<TStatement>));
                obj = (ResourceScript<TStatement>)serializer.ReadObject(poxReader);
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (obj == null)
            {
                throw new InvalidOperationException("ResourceScript could not be loaded.", ex);
            }

            ICompilableStatement<TStatement> cs = (ICompilableStatement<TStatement>)obj.Source;
            if (cs == null)
            {
                throw new InvalidOperationException("ResourceScript can only execute compilable statements.");
            }

            return cs.Compile();
        }

        /// <summary>
        /// Loads ResourceScript from POX of a file.
        /// </summary>
        /// <param name="filePath">File path of the resource in POX.</param>
        /// <returns>New ResourceScript.</returns>
        public static ResourceScript<TStatement> LoadFromPlainOldXml(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Open makes a missing file throw; the file is closed once loading returns.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return ResourceScript<TStatement>.LoadFromPlainOldXml(fs);
            }
        }

        /// <summary>
        /// Loads ResourceScript from POX.
        /// </summary>
        /// <param name="stream">Stream to read.</param>
        /// <returns>New ResourceScript.</returns>
        public static ResourceScript<TStatement> LoadFromPlainOldXml(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Disposing the reader leaves the caller's stream open, because XmlReader.Create does
            // not close its input by default.
            using (XmlReader poxReader = XmlReader.Create(stream))
            {
                return ResourceScript<TStatement>.LoadFromPlainOldXml(poxReader);
            }
        }

        /// <summary>
        /// Loads ResourceScript from JSON of a file.
        /// </summary>
        /// <param name="filePath">File path of the resource in JSON.</param>
        /// <returns>New ResourceScript.</returns>
        public static ResourceScript<TStatement> LoadFromJSon(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // Opens the file read-only and delegates to the stream overload; the file is closed
            // afterwards.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return ResourceScript<TStatement>.LoadFromJSon(fs);
            }
        }

        /// <summary>
        /// Loads ResourceScript from JSON.
        /// </summary>
        /// <param name="jsonStream">Stream to read.</param>
        /// <returns>New ResourceScript.</returns>
        public static ResourceScript<TStatement> LoadFromJSon(Stream jsonStream)
        {
            // JSON counterpart of the XmlReader loader: read, wrap failures, then return the
            // compiled script.
            if (jsonStream == null)
            {
                throw new ArgumentNullException("jsonStream");
            }

            Exception ex = null;
            ResourceScript<TStatement> obj = null;
            try
            {
                DataContractJsonSerializer serializer = ResourceSerializerProvider.GetJsonSerializer(typeof(ResourceScript<TStatement>));
                obj = (ResourceScript<TStatement>)serializer.ReadObject(jsonStream);
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (obj == null)
            {
                throw new InvalidOperationException("ResourceScript could not be loaded.", ex);
            }

            ICompilableStatement<TStatement> cs = (ICompilableStatement<TStatement>)obj.Source;
            if (cs == null)
            {
                throw new InvalidOperationException("ResourceScript can only execute compilable statements.");
            }

            return cs.Compile();
        }

        /// <summary>
        /// Saves the ResourceScript in POX representation.
        /// </summary>
        /// <param name="filePath">POX file path where the resource needs to be serialized.</param>
        public void SaveAsPlainOldXml(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Create overwrites any existing file at this path.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsPlainOldXml(stream);
            }
        }

        /// <summary>
        /// Saves the ResourceScript in POX representation.
        /// </summary>
        /// <param name="stream">Stream to read.</param>
        public void SaveAsPlainOldXml(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Disposing the XmlWriter flushes the document into the stream without closing the
            // stream.
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                this.SaveAsPlainOldXml(writer);
            }
        }

        /// <summary>
        /// Saves the ResourceScript in POX representation.
        /// </summary>
        /// <param name="writer">Xml writer to write the serialized ResourceScript into</param>
        public new void SaveAsPlainOldXml(XmlWriter writer)
        {
            // Publishes the base class's internal writer under the same name.
            base.SaveAsPlainOldXml(writer);
        }

        /// <summary>
        /// Saves the ResourceScript in JSON representation.
        /// </summary>
        /// <param name="filePath">JSON file path where the resource needs to be serialized.</param>
        public void SaveAsJSon(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Create overwrites any existing file, and the file is closed after writing.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsJSon(stream);
            }
        }

        /// <summary>
        /// Saves the ResourceScript in JSON representation.
        /// </summary>
        /// <param name="outputStream">Stream to write into.</param>
        public new void SaveAsJSon(Stream outputStream)
        {
            // Publishes the base class's internal JSON writer.
            base.SaveAsJSon(outputStream);
        }

        /// <summary>
        /// Builds the Exception stored in Error. For an HTTP context, the first choice is an Atom
        /// 1.0 error body. If parsing fails, it falls back to code 600 with the status description;
        /// if there is still nothing and the context holds an exception, the numeric status code
        /// and that exception's message are used. For example, an unreadable body with status
        /// description "Bad Request" yields "Error Code: 600" and "Error Message: Bad Request".
        /// </summary>
        private Exception GetScriptExecutionError(object errorContext)
        {
            Exception err = null;
            ErrorResource eo = null;
            if (errorContext is SyndicationOperationContext)
            {
                SyndicationOperationContext ctx = (SyndicationOperationContext)errorContext;
                err = ctx.Exception;
                if (!ctx.WasOperationSuccessful && ctx.ErrorResponseStream != null)
                {
                    try
                    {
                        using (XmlReader xr = XmlReader.Create(ctx.ErrorResponseStream))
                        {
                            ErrorResource loaded = new ErrorResource();
                            loaded.LoadFromAtom10(xr);
                            eo = loaded;
                        }
                    }
                    catch
                    {
                        if (!string.IsNullOrEmpty(ctx.StatusDescription))
                        {
                            eo = new ErrorResource(ScriptExecutionFailedError, ctx.StatusDescription);
                        }
                    }
                }

                if (eo == null && err != null)
                {
                    // The status enum is cast to its number, so a server error status appears as
                    // 500.
                    eo = new ErrorResource((int)ctx.StatusCode, err.Message);
                }
            }
            else if (errorContext is ResourceScript)
            {
                // For a script, the error resource it recorded during a local run is reused.
                eo = ((ResourceScript)errorContext).ErrorResource;
            }

            string message = null;
            if (eo != null && !string.IsNullOrEmpty(eo.Message))
            {
                message = string.Format("ResourceScript failed to execute.\r\nError Code: {0}\r\nError Message: {1}", eo.Code, eo.Message);
            }
            else
            {
                message = "ResourceScript failed to execute as server returned failure.";
            }

            // The transport exception, when present, becomes the inner exception; it is null when
            // there was none.
            return new Exception(message, err);
        }
    }
}
