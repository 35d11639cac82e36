/*
 * Wraps one absolute feed URL as a lazily loaded collection of typed items. Atom properties and
 * Entries call LoadIfRequired, which either runs the synchronous Load or throws when auto loading
 * is off. Load and LoadAsync run a LiveQuery, and LoadFromQuery copies its results into the shared
 * count, eTag, resourceCollection and resourcePage. Add and Remove then keep that state in step
 * after each server call. Async variants register a static completion handler with AsyncManager
 * and finish through CompleteAsyncAdd or CompleteAsyncOperation, which raise AddCompleted,
 * RemoveCompleted or LoadCompleted. Adding a ChangeNotificationReceived handler starts a feed
 * subscription, and server notifications for this URL then raise that event.
 */
namespace Microsoft.LiveFX.Client {
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.Web.Clients;

/// <content>
/// Define routines useful only for working with an entry on Live Mesh
/// </content>
public class LiveItemCollection<TMeshItem, TResource>
    where TMeshItem : LiveItem<TResource>, new()
    where TResource : Microsoft.LiveFX.ResourceModel.Resource, new() {
    /// <summary>
    /// Every query, post, subscription and notification match uses this address unchanged.
    /// </summary>
    private readonly Uri feedUrl;
    private readonly LiveOperatingEnvironment liveOperatingEnvironment;
    /// <summary>
    /// Optional callback handed to each MeshItemPage built on load; it is null when the
    /// two-argument constructor is used.
    /// Each item an add builds is handed to it as well.
    /// </summary>
    private readonly MeshItemLoadCallback<TMeshItem> meshItemLoadCallback;

    // for lazy loading
    private int count = -1;
    /// <summary>
    /// Entity tag of the last load. Remove falls back to it for If-Match when the entry carries
    /// none, and every Reload or load replaces it.
    /// </summary>
    private string eTag;
    /// <summary>
    /// Loaded feed. Null means not loaded, which is exactly what IsLoaded tests.
    /// </summary>
    private Microsoft.LiveFX.ResourceModel.ResourceCollection<TResource> resourceCollection;
    /// <summary>
    /// Page of typed items built from resourceCollection. Add and Remove touch it only when it is
    /// not null, so an unloaded collection gets its page built fresh on the next load.
    /// </summary>
    private MeshItemPage<TMeshItem> resourcePage;
    /// <summary>
    /// Becomes true once a subscription is made or, in async mode, once one is requested. It is
    /// read under changeNotificationReceivedEventLock and written under creatSubscriptionLock.
    /// </summary>
    private bool subscribed;

    /// <summary>
    /// Created on first use by the AsyncManager property. It holds the user state between the
    /// Prepare and Complete calls.
    /// </summary>
    private LiveAsyncOperationManager asyncManager;
    /// <summary>
    /// These delegates are static, so one delegate per closed generic type is shared by all
    /// instances. Each handler casts sender back to the collection to reach that instance's events.
    /// </summary>
    private static EventHandler<LiveItemEventArgs<TMeshItem>> handleAddComplete;
    private static EventHandler<AsyncCompletedEventArgs> handleRemoveComplete;
    private static EventHandler<AsyncCompletedEventArgs> handleLoadComplete;
    /// <summary>
    /// Serialises handler add and remove with the start of the subscription.
    /// </summary>
    private object changeNotificationReceivedEventLock = new object();
    /// <summary>
    /// Keeps the sync and async subscribe paths from creating two subscriptions at once.
    /// </summary>
    private object creatSubscriptionLock = new object();

    /// <summary>
    /// Builds a collection without a load callback.
    /// </summary>
    internal LiveItemCollection(Uri feedUrl, LiveOperatingEnvironment mesh)
        : this(feedUrl, mesh, null) {
    }

    /// <summary>
    /// Stores settings only; nothing is fetched until a load or a property read.
    /// </summary>
    internal LiveItemCollection(Uri feedUrl, LiveOperatingEnvironment liveOperatingEnvironment, MeshItemLoadCallback<TMeshItem> meshItemLoadCallback) {
        // A null feedUrl throws InvalidOperationException, not ArgumentNullException.
        if (feedUrl == null) {
            throw new InvalidOperationException("feedUrl must not be null");
        }

        if (!feedUrl.IsAbsoluteUri) {
            throw new InvalidOperationException("feedUrl must be absolute");
        }

        this.feedUrl = feedUrl;
        this.liveOperatingEnvironment = liveOperatingEnvironment;
        this.meshItemLoadCallback = meshItemLoadCallback;
    }

    /// <summary>
    /// Shares the source's loaded feed, page, count and tag by reference, so both collections see
    /// the same page. The copy starts unsubscribed, with no event handlers and no async manager
    /// until one is needed.
    /// </summary>
    internal LiveItemCollection(LiveItemCollection<TMeshItem, TResource> source) {
        this.feedUrl = source.feedUrl;
        this.liveOperatingEnvironment = source.LiveOperatingEnvironment;
        this.meshItemLoadCallback = source.meshItemLoadCallback;
        this.count = source.count;
        this.eTag = source.eTag;
        this.resourceCollection = source.resourceCollection;
        this.resourcePage = source.resourcePage;
    }

    #region public interfaces
    /// <summary>
    /// Raised when a change notification for this collection is received.
    /// </summary>
    public event EventHandler ChangeNotificationReceived {
        add {
            // Holding the lock across the subscription start and the handler add makes a
            // concurrent first subscriber wait until the subscription has begun.
            lock (this.changeNotificationReceivedEventLock) {
                // This is only a fast check; both subscribe methods re-check the flag under
                // creatSubscriptionLock.
                if (!subscribed) {
                    // Start subscription as early as possible to avoid missing notifications after the notified changes.
                    // But avoid syncronous subscription if AutoLoadRelationship is false by users.
                    if (this.liveOperatingEnvironment.Mesh.LiveItemAccessOptions.AutoLoadRelationships) {
                        // The add blocks until the server answers the subscription request.
                        this.SubscribeToFeedChange();
                    }
                    else {
                        // Returns at once. OnNotificationAvailable is attached only after the
                        // request succeeds, so notifications arriving before then raise nothing.
                        this.SubscribeToFeedChangeAsync();
                    }
                }

                // The handler is added after subscribing, under the same lock that remove uses.
                this.changeNotificationReceivedEvent += value;
            }
        }

        remove {
            lock (this.changeNotificationReceivedEventLock) {
                this.changeNotificationReceivedEvent -= value;
            }
        }
    }
    #pragma warning restore 1710, 1711

    /// <summary>
    /// Determines whether the collection has already been loaded.
    /// </summary>
    public bool IsLoaded {
        get {
            // True once LoadFromQuery or a Reload has stored a feed, even if that feed has no
            // entries.
            return this.resourceCollection != null;
        }
    }

    /// <summary>
    /// Gets the operating environment in which the items in this collection reside.
    /// </summary>
    public LiveOperatingEnvironment LiveOperatingEnvironment {
        get {
            return this.liveOperatingEnvironment;
        }
    }

    /// <summary>
    /// Gets all of the items in the collection
    /// </summary>
    public IEnumerable<TMeshItem> Entries {
        get {
            // May run a blocking Load, or throw when auto loading is off.
            this.LoadIfRequired();
            // A new enumerator is created on each read, over the current page.
            return new MeshItemEnumerator<TMeshItem, TResource>(this.LiveOperatingEnvironment, this.resourcePage);
        }
    }

    #region Atom support

    /// <summary>
    /// Gets the unique identifier of the collection
    /// E.g. urn:uuid:f4489d92-2f7c-41f6-8580-cc0430dcdedf
    /// </summary>
    public String Id {
        get {
            // Each Atom getter below loads first through LoadIfRequired, so any of them can block
            // on the network or throw InvalidOperationException.
            this.LoadIfRequired();
            return this.resourceCollection.Id;
        }
    }

    /// <summary>
    /// Gets the title of the entry
    /// </summary>
    public String Title {
        get {
            this.LoadIfRequired();
            return this.resourceCollection.Title;
        }
    }

    /// <summary>
    /// Gets the description of the entry
    /// </summary>
    public String Description {
        get {
            this.LoadIfRequired();
            return this.resourceCollection.Description;
        }
    }

    /// <summary>
    /// Gets the time the collection was last updated
    /// </summary>
    public DateTimeOffset LastUpdatedTime {
        get {
            this.LoadIfRequired();
            return this.resourceCollection.LastUpdatedTime;
        }
    }

    /// <summary>
    /// Gets the base uri of this collection
    /// E.g. http://example.com/ExampleFeed.xml
    /// </summary>
    public Uri BaseUri {
        get {
            this.LoadIfRequired();
            return this.resourceCollection.BaseUri;
        }
    }

    /// <summary>
    /// Gets the link to the collection
    /// E.g. http://example.com/ExampleFeed.xml
    /// </summary>
    public Uri SelfLink {
        get {
            this.LoadIfRequired();
            return this.resourceCollection.SelfLink;
        }
    }

    /// <summary>
    /// Gets the subscription link of the collection
    /// </summary>
    public Uri SubscriptionLink {
        get {
            this.LoadIfRequired();
            return this.resourceCollection.SubscriptionLink;
        }
    }
    /// <summary>
    /// Gets the syndication links inside the collection
    /// </summary>
    public ReadOnlyCollection<SyndicationLink> Links {
        get {
            this.LoadIfRequired();
            return this.resourceCollection.Links;
        }
    }
    #endregion

    #region async manager
    internal LiveAsyncOperationManager AsyncManager {
        get {
            // Created on first use and kept for the life of the collection.
            if (this.asyncManager == null) {
                this.asyncManager = new LiveAsyncOperationManager();
            }

            return this.asyncManager;
        }
    }

    internal int TotalItemCount {
        get {
            // -1 means unknown. Add and Remove adjust it only when it is 0 or more: 3 becomes 4
            // after an Add, while -1 stays -1.
            return this.count;
        }
    }

    /// <summary>
    /// DataEntryCollection.Count sets this to null before forcing a reload.
    /// </summary>
    internal String ETag {
        get {
            return this.eTag;
        }

        set {
            this.eTag = value;
        }
    }

    #endregion async manager
    #endregion public interfaces

    #region internal interfaces

    /// <summary>
    /// Loads a collection
    /// </summary>
    public virtual void Load() {
        // Create operation context
        this.LiveOperatingEnvironment.CreateSyndicationOperationContext(typeof(SyndicationFeed), "application/atom+xml;type=feed", false);
        // The query targets the stored feed URL with the environment's settings.
        LiveQuery<TMeshItem, TResource> query = new LiveQuery<TMeshItem, TResource>(this.feedUrl, this.LiveOperatingEnvironment);
        IEnumerable<TMeshItem> items = query.Execute();
        // When Execute returns null, the existing state is kept and no Retrieved event fires.
        if (items != null) {
            // Copies count, tag, feed and page from the finished query.
            this.LoadFromQuery(query);

            // Create dummy context with syndication feed content type.
            SyndicationOperationContext context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext(typeof(SyndicationFeed), "application/atom+xml;type=feed", false);
            // Raises LiveItemCollectionChanged with Retrieved after the state is updated, so
            // handlers see the new entries.
            this.OnMeshItemCollectionChanged(this, context, LiveItemCollectionChangeType.Retrieved);
        }
    }

    /// <summary>
    /// Tells the collection to reload in a background thread
    /// </summary>
    public void LoadAsync(object state) {
        // Prepare this asnyc operation
        this.PrepareAsyncLoad(state);

        // PrepareAsyncLoad must run first because completion reads the user state from
        // AsyncManager. Synchronous failures are reported through LoadCompleted as the error
        // rather than thrown to the caller.
        try {
            this.OnLoadAsync();
        }
        catch (Exception e) {
            this.CompleteAsyncOperation(e);
        }
    }

    #region Add API
    /// <summary>
    /// Adds an entry to a collection
    /// </summary>
    public virtual void Add(ref TMeshItem entry) {
        if (entry == null) {
            throw new ArgumentNullException("entry");
        }

        // Since this creates strongly typed item, we only know the content type for resource collection
        SyndicationOperationContext context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext("application/atom+xml;type=entry", typeof(SyndicationItem), "application/atom+xml;type=entry", false);

        // Posts the entry's syndication form. The server's response item, not the caller's object,
        // becomes the stored item.
        SyndicationItem responseItem = AtomPubClient.CreateEntryResource(this.feedUrl, entry.Resource.ToSyndicationItem(), context);
        // On failure nothing local changes: the page and count are untouched.
        if (!context.WasOperationSuccessful) {
            throw ExceptionUtility.FormatException(context);
        }

        TMeshItem item = new TMeshItem();
        // Builds the item with the response ETag, so a later Remove can send that tag as If-Match.
        item.Reload(new LiveItem<TResource>.LoadResult(responseItem, this.LiveOperatingEnvironment, context.ETag));
        if (this.meshItemLoadCallback != null) {
            this.meshItemLoadCallback(item);
        }

        // Only add if loaded
        if (this.resourcePage != null) {
            // An unloaded collection skips the page, which is built from the server on the next
            // load.
            this.resourcePage.Add(item);
        }

        // Update if count available
        if (this.count >= 0) {
            this.count++;
        }

        // Replaces the caller's reference through ref with the server-built item, so the caller
        // sees fields the server assigned, such as the tag.
        entry = item;
    }

    /// <summary>
    /// Adds an entry to a collection
    /// </summary>
    public void AddAsync(TMeshItem entry, object state) {
        // Prepare this asnyc operation
        this.PrepareAsyncAdd(state);

        // A null entry or any other synchronous throw goes to AddCompleted with a default item
        // instead of propagating.
        try {
            this.OnAddAsync(entry);
        }
        catch (Exception e) {
            this.CompleteAsyncAdd(default(TMeshItem), e);
        }
    }

    #endregion Add API

    #region Remove API
    /// <summary>
    /// Removes an entry from a collection
    /// </summary>
    public virtual void Remove(TMeshItem entry) {
        if (entry == null) {
            throw new ArgumentNullException("entry");
        }

        if (entry.SelfLink == null) {
            throw new ArgumentNullException("entry must have a valid self link");
        }

        // Since this removes strongly typed item, we use the syndication item type as content type
        SyndicationOperationContext context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext(typeof(SyndicationItem), false);

        // Set the entity tag
        if (!String.IsNullOrEmpty(entry.ETag)) {
            // The entry's own tag wins and the collection tag is the fallback. With neither, no
            // If-Match is added.
            context.IfMatch.Add(entry.ETag);
        }
        else if (!String.IsNullOrEmpty(this.eTag)) {
            context.IfMatch.Add(this.eTag);
        }

        // Success is read from the context right after the call.
        AtomPubClient.DeleteEntryResource(entry.Resource.ToSyndicationItem(), context);
        if (!context.WasOperationSuccessful) {
            throw ExceptionUtility.FormatException(context);
        }

        // Only remove if page, otherwise, we will lazy load the list of collections
        if (this.resourcePage != null) {
            this.resourcePage.Remove(entry);
        }

        // Update if count available
        if (this.count >= 0) {
            // Mirrors Add: 5 becomes 4, while -1 stays -1.
            this.count--;
        }
    }

    /// <summary>
    /// Removes an entry from a collection
    /// </summary>
    public void RemoveAsync(TMeshItem entry, object state) {
        // Prepare this asnyc operation
        this.PrepareAsyncRemove(state);

        // Synchronous throws, such as a null entry, go to RemoveCompleted instead of propagating.
        try {
            this.OnRemoveAsync(entry);
        }
        catch (Exception e) {
            this.CompleteAsyncOperation(e);
        }
    }
    #endregion
    #endregion internal interfaces
    #region events
    /// <summary>
    /// Raised when an entry is finished being added.
    /// </summary>
    public event EventHandler<LiveItemEventArgs<TMeshItem>> AddCompleted;

    /// <summary>
    /// Raised when an entry is finished being removed.
    /// </summary>
    public event EventHandler<AsyncCompletedEventArgs> RemoveCompleted;

    /// <summary>
    /// Raised when the collection is finished being loaded.
    /// </summary>
    public event EventHandler<AsyncCompletedEventArgs> LoadCompleted;

    /// <summary>
    /// Raised when there is a change to the collection e.g. feed was loaded, an entry was added, deleted or another device changed the feed.
    /// You can check the ChangeType to find out what exactly has changed, and how it may affect the entries you saw earlier.
    /// </summary>
    public event EventHandler<LiveItemCollectionChangedEventArgs<TMeshItem, TResource>> LiveItemCollectionChanged;

    /// <summary>
    /// Backing delegate for ChangeNotificationReceived; OnNotificationAvailable invokes it
    /// directly.
    /// </summary>
    private event EventHandler changeNotificationReceivedEvent;
    #endregion events

    /// <summary>
    /// Calls the events
    /// </summary>
    protected virtual void OnAddAsync(TMeshItem entry) {
        if (entry == null) {
            throw new ArgumentNullException("entry");
        }

        // Since this creates strongly typed item, we only know the content type for resource collection
        SyndicationOperationContext context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext("application/atom+xml;type=entry", typeof(SyndicationItem), "application/atom+xml;type=entry", false);

        // The callback runs when the post completes. Every path ends in its finally, so
        // CompleteAsyncAdd is called exactly once per request.
        AtomPubClient.CreateEntryResourceAsync(
            this.feedUrl,
            entry.Resource.ToSyndicationItem(),
            context,
            delegate (SyndicationItem responseItem, SyndicationOperationContext c) {
                TMeshItem item = null;
                Exception e = null;
                try {
                    // Success needs both a successful context and a response item. Otherwise the
                    // error is formatted from the context.
                    if (c.WasOperationSuccessful && responseItem != null) {
                        item = new TMeshItem();
                        item.Reload(new LiveItem<TResource>.LoadResult(responseItem, this.LiveOperatingEnvironment, context.ETag));
                        if (this.meshItemLoadCallback != null) {
                            this.meshItemLoadCallback(item);
                        }

                        // Only add if loaded
                        if (this.resourcePage != null) {
                            this.resourcePage.Add(item);
                        }

                        // Update if count available
                        if (this.count >= 0) {
                            this.count++;
                        }
                    }
                    else {
                        e = ExceptionUtility.FormatException(c);
                    }
                }
                catch (Exception ex) {
                    e = ex;
                }
                finally {
                    // item stays null whenever e is set.
                    this.CompleteAsyncAdd(item, e);
                }
            }
        );
    }

    /// <summary>
    /// OnLoadAsync
    /// </summary>
    protected virtual void OnLoadAsync() {
        // Create operation context
        this.LiveOperatingEnvironment.CreateSyndicationOperationContext(typeof(SyndicationFeed), "application/atom+xml;type=feed", false);
        LiveQuery<TMeshItem, TResource> query = new LiveQuery<TMeshItem, TResource>(this.feedUrl, this.LiveOperatingEnvironment);
        // The handler receives itself as user state, which lets it detach from ExecuteCompleted
        // after one run.
        EventHandler<LiveQueryEventArgs<TMeshItem>> handler = (sender, e) => {
            SyndicationOperationContext context;
            // e.UserState is the handler that is passed to ExecuteAsync below.
            EventHandler<LiveQueryEventArgs<TMeshItem>> handle = (EventHandler<LiveQueryEventArgs<TMeshItem>>)e.UserState;

            try {
                // An error or a null result leaves the state untouched and raises no Retrieved
                // event.
                if (e.Error == null && e.Result != null) {
                    this.LoadFromQuery(query);

                    // Create dummy context with syndication feed content type.
                    context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext(typeof(SyndicationFeed), "application/atom+xml;type=feed", false);
                    this.OnMeshItemCollectionChanged(this, context, LiveItemCollectionChangeType.Retrieved);
                }
            }
            finally {
                // Detaching here stops a later ExecuteCompleted on this query from running the
                // load again.
                query.ExecuteCompleted -= handle;
                // Runs on every path. A null result with no error still completes, with a null
                // error.
                this.CompleteAsyncOperation(e.Error);
            }
        };

        // Attached before the query starts, so an early completion is not missed.
        query.ExecuteCompleted += handler;
        query.ExecuteAsync(handler);
    }

    /// <summary>
    /// Calls the events
    /// </summary>
    protected virtual void OnRemoveAsync(TMeshItem entry) {
        if (entry == null) {
            throw new ArgumentNullException("entry");
        }

        if (entry.SelfLink == null) {
            throw new ArgumentNullException("entry must have a valid edit link");
        }

        // Since this removes strongly typed item, we use current object type as content type
        SyndicationOperationContext context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext(this.GetType(), false);

        // Set the entity tag
        if (!String.IsNullOrEmpty(entry.ETag)) {
            context.IfMatch.Add(entry.ETag);
        }
        else if (!String.IsNullOrEmpty(this.eTag)) {
            context.IfMatch.Add(this.eTag);
        }

        // The callback's finally calls CompleteAsyncOperation once, with the error or null.
        AtomPubClient.DeleteEntryResourceAsync(
            entry.Resource.ToSyndicationItem(),
            context,
            delegate (SyndicationOperationContext c) {
                Exception error = null;
                try {
                    if (c.WasOperationSuccessful) {
                        // Only remove if page, otherwise, we will lazy load the list of collections
                        if (this.resourcePage != null) {
                            this.resourcePage.Remove(entry);
                        }

                        // Update if count available
                        if (this.count >= 0) {
                            // Like the synchronous Remove, the page and count change only after
                            // the server confirms.
                            this.count--;
                        }
                    }
                    else {
                        error = ExceptionUtility.FormatException(c);
                    }
                }
                catch (Exception e) {
                    error = e;
                }
                finally {
                    this.CompleteAsyncOperation(error);
                }
            }
        );
    }

    #region private routines
    /// <summary>
    /// Adds a syndication item returned by the service to the collection.
    /// </summary>
    protected virtual TMeshItem Add(SyndicationItem responseItem, SyndicationOperationContext context) {
        // A missing response item is treated as a failed post.
        if (responseItem == null) {
            throw new InvalidOperationException("failed to Post the entry");
        }

        // DataEntryCollection uploads use this method and get the same page and count bookkeeping
        // as the public Add.
        TMeshItem item = new TMeshItem();
        item.Reload(new LiveItem<TResource>.LoadResult(responseItem, this.LiveOperatingEnvironment, context.ETag));
        if (this.meshItemLoadCallback != null) {
            this.meshItemLoadCallback(item);
        }

        // Only add if loaded
        if (this.resourcePage != null) {
            this.resourcePage.Add(item);
        }

        // Update if count available
        if (this.count >= 0) {
            this.count++;
        }

        return item;
    }

    /// <summary>
    /// Gets the collection as a syndication feed.
    /// </summary>
    protected virtual SyndicationFeed ToSyndicationFeed() {
        // Loads first, so it can block or throw like the Atom getters.
        this.LoadIfRequired();
        return this.resourceCollection.ToSyndicationFeed();
    }

    #endregion private routines
    /// <summary>
    /// Replaces all loaded state and rebuilds the page. Count takes whatever is passed, including
    /// -1 for unknown.
    /// </summary>
    internal virtual void Reload(Microsoft.LiveFX.ResourceModel.ResourceCollection<TResource> resourceCollection, String eTag, Int32 count) {
        this.count = count;
        this.eTag = eTag;
        this.resourceCollection = resourceCollection;
        this.resourcePage = MeshItemPage<TMeshItem>.Create<TResource>(resourceCollection, this.LiveOperatingEnvironment, eTag, this.meshItemLoadCallback);
    }

    internal void Reload(Microsoft.LiveFX.ResourceModel.ResourceCollection<TResource> feed, String eTag) {
        // Passes -1, so the total is unknown after this reload.
        this.Reload(feed, eTag, -1);
    }

    internal void Reload(SyndicationFeed feed, SyndicationOperationContext context) {
        Int32 rawTotalItemCount;
        // The total comes from the response header. "42" gives 42, while a missing or non-numeric
        // header gives -1.
        if (!Int32.TryParse(context.ResponseHeaders["LiveFX-Total-Item-Count"], out rawTotalItemCount)) {
            rawTotalItemCount = -1;
        }

        this.Reload(new Microsoft.LiveFX.ResourceModel.ResourceCollection<TResource>(feed), context.ETag, rawTotalItemCount);
    }

    internal void LoadIfRequired() {
        if (!this.IsLoaded) {
            // When auto loading is off, the caller must call Load or LoadAsync first.
            if (!this.liveOperatingEnvironment.LiveItemAccessOptions.AutoLoadRelationships) {
                throw new InvalidOperationException("Load the mesh item collection by calling Load or LoadAsync before trying to access this property or method.");
            }

            // Runs a synchronous network load on the calling thread.
            this.Load();
        }
    }

    /// <summary>
    /// Reads the query's results, so it must run only after the query has completed.
    /// </summary>
    private void LoadFromQuery(LiveQuery<TMeshItem, TResource> query) {
        // Initialize resources
        this.count = query.Count;
        this.eTag = query.EntityTag;
        this.resourceCollection = query.ResourceCollection;
        // The page is built with the newly stored tag and the load callback.
        this.resourcePage = MeshItemPage<TMeshItem>.Create<TResource>(this.resourceCollection, this.liveOperatingEnvironment, this.eTag, this.meshItemLoadCallback);
    }


    #region subscription feed change
    internal void SubscribeToFeedChange() {
        // subscribed is set only when CreateSubscription returns a resource. A failed attempt
        // leaves the next call free to retry, and the handler is attached at most once.
        lock (this.creatSubscriptionLock) {
            if (!this.subscribed) {
                SubscriptionResource subscriptionResource = this.liveOperatingEnvironment.NotificationManager.CreateSubscription(this.feedUrl, new SubscriptionResource());
                if (subscriptionResource != null) {
                    this.subscribed = true;
                    this.liveOperatingEnvironment.NotificationManager.NotificationDownloaded += this.OnNotificationAvailable;
                }
                // ensure OnNotificationAvailable is registered only once for each collection.
                // if it subscribe succeed, then register it 
            }
        }
    }

    internal void SubscribeToFeedChangeAsync() {
        lock (this.creatSubscriptionLock) {
            // In async mode, as first step we synchornously check if CreateSubscriptionAsync has been called to make sure we don't call it
            // more than once.
            if (this.subscribed) {
                return;
            }
            // Set before the request completes, so a second call returns at once even while the
            // first is still pending.
            this.subscribed = true;
        }
        // The request is issued outside the lock.
        this.liveOperatingEnvironment.NotificationManager.CreateSubscriptionAsync(
            this.feedUrl,
            new SubscriptionResource(),
            (SubscriptionResource subscription, SyndicationOperationContext context) => {
                if (context.WasOperationSuccessful && subscription != null) {
                    // The handler is attached only when the subscription succeeds.
                    this.liveOperatingEnvironment.NotificationManager.NotificationDownloaded += this.OnNotificationAvailable;
                }
                else {
                    lock (this.creatSubscriptionLock) {
                        this.subscribed = false;
                    }
                }
            });
    }

    /// <summary>
    /// Raises the event at most once per batch, on the first notification whose link equals feedUrl
    /// by Uri equality.
    /// </summary>
    private void OnNotificationAvailable(IEnumerable<NotificationResource> notifications) {
        foreach (NotificationResource notification in notifications) {
            if (notification.ResourceLink == this.feedUrl) {
                // With no handlers, the loop stops without raising anything.
                EventHandler handler = this.changeNotificationReceivedEvent;
                if (null == handler) {
                    break;
                }
                // The sender is the collection and the event args are null.
                handler(this, null);
                break;
            }
        }
    }

    /// <summary>
    /// OnMeshItemCollectionChanged
    /// </summary>
    protected internal virtual void OnMeshItemCollectionChanged(LiveItemCollection<TMeshItem, TResource> meshItemCollection, SyndicationOperationContext context, LiveItemCollectionChangeType changeType) {
        // notify anyone that cares about feed changes
        EventHandler<LiveItemCollectionChangedEventArgs<TMeshItem, TResource>> eventHandler = this.LiveItemCollectionChanged;
        // The delegate is copied to a local before the null check, so an unsubscribe between the
        // check and the call cannot leave a null delegate.
        if (eventHandler != null) {
            var eventArgs = new LiveItemCollectionChangedEventArgs<TMeshItem, TResource>(meshItemCollection, context, changeType);
            eventHandler(this, eventArgs);
        }
    }
    #endregion subscription feed change
    #region async routines
    /// <summary>
    /// Sets up the ETW and throw instrumentation as well as managing the async state
    /// </summary>
    /// <param name="state">User supplied state to pass into completed event</param>
    protected void PrepareAsyncAdd(object state) {
        // Created once per closed generic type and reused by every instance after that.
        if (handleAddComplete == null) {
            handleAddComplete = new EventHandler<LiveItemEventArgs<TMeshItem>>(HandleAddComplete);
        }

        // Must precede CompleteAsyncAdd, which reads the user state back from the manager.
        this.AsyncManager.PrepareAsync(this, handleAddComplete, state);
    }

    /// <summary>
    /// Sets up the ETW and throw instrumentation as well as managing the async state
    /// </summary>
    /// <param name="state">User supplied state to pass into completed event</param>
    protected void PrepareAsyncRemove(object state) {
        if (handleRemoveComplete == null) {
            handleRemoveComplete = new EventHandler<AsyncCompletedEventArgs>(HandleRemoveComplete);
        }

        this.AsyncManager.PrepareAsync(this, handleRemoveComplete, state);
    }

    /// <summary>
    /// Sets up the ETW and throw instrumentation as well as managing the async state
    /// </summary>
    /// <param name="userState">User supplied state to pass into completed event</param>
    protected void PrepareAsyncLoad(object userState) {
        if (handleLoadComplete == null) {
            handleLoadComplete = new EventHandler<AsyncCompletedEventArgs>(HandleLoadComplete);
        }

        this.AsyncManager.PrepareAsync(this, handleLoadComplete, userState);
    }

    /// <summary>
    /// Raises the AddCompeleted event using the user supplied state in the async manager.
    /// </summary>
    protected void CompleteAsyncAdd(TMeshItem response, Exception e) {
        // The user state is whatever PrepareAsync stored for this operation.
        this.AsyncManager.Complete(new LiveItemEventArgs<TMeshItem>(response, e, this.AsyncManager.UserSuppliedState));
    }

    /// <summary>
    /// Raises the Load or Remove completed event using the user supplied state in the async manager.
    /// </summary>
    protected void CompleteAsyncOperation(Exception e) {
        // The cancelled flag is always false.
        this.AsyncManager.Complete(new AsyncCompletedEventArgs(e, false, this.AsyncManager.UserSuppliedState));
    }

    private static void HandleAddComplete(object sender, LiveItemEventArgs<TMeshItem> e) {
        // sender is the collection passed to PrepareAsync. The event is raised only when a handler
        // exists.
        var collection = (LiveItemCollection<TMeshItem, TResource>)sender;
        if (collection.AddCompleted != null) {
            collection.AddCompleted(sender, e);
        }
    }

    private static void HandleRemoveComplete(object sender, AsyncCompletedEventArgs e) {
        var collection = (LiveItemCollection<TMeshItem, TResource>)sender;
        if (collection.RemoveCompleted != null) {
            collection.RemoveCompleted(sender, e);
        }
    }

    private static void HandleLoadComplete(object sender, AsyncCompletedEventArgs e) {
        var collection = (LiveItemCollection<TMeshItem, TResource>)sender;
        if (collection.LoadCompleted != null) {
            collection.LoadCompleted(sender, e);
        }
    }
    #endregion async routines
}
}
