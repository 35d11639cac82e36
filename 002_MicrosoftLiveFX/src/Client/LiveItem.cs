/*
 * Base of the typed client items. LiveItem is the untyped mark the query code tests for;
 * LiveItem<TResource> wraps one resource with the environment and entity tag it was loaded with,
 * all three taken from a LoadResult, which is built from a service answer or from an entry of a
 * loaded feed. An item is loaded once Reload has run. Update puts the resource to its edit link
 * with If-Match and reloads from the answer; UpdateAsync does the same in the background and
 * raises UpdateCompleted through the item's async manager.
 */
namespace Microsoft.LiveFX.Client {
using System;
using System.ComponentModel;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.Web.Clients;

/// <summary>
/// Any item of the environment.
/// </summary>
public abstract class LiveItem {
}

/// <summary>
/// An item holding a resource of type TResource.
/// </summary>
public abstract class LiveItem<TResource> : LiveItem
    where TResource : Resource, new() {
    private LiveAsyncOperationManager asyncManager;

    protected LiveItem() {
    }

    protected LiveItem(TResource resource) {
        this.Resource = resource;
    }

    public TResource Resource { get; protected set; }

    public LiveOperatingEnvironment LiveOperatingEnvironment { get; private set; }

    /// <summary>
    /// Entity tag of the last answer for this entry; null for entries read from a feed.
    /// </summary>
    public string ETag { get; private set; }

    public Uri SelfLink {
        get { return this.Resource.SelfLink; }
    }

    public bool IsLoaded {
        get { return this.LiveOperatingEnvironment != null; }
    }

    internal bool IsResourceNull {
        get { return this.Resource == null; }
    }

    internal LiveAsyncOperationManager AsyncManager {
        get { return this.asyncManager ?? (this.asyncManager = new LiveAsyncOperationManager()); }
    }

    /// <summary>
    /// Raised when UpdateAsync has finished.
    /// </summary>
    public event EventHandler<AsyncCompletedEventArgs> UpdateCompleted;

    public virtual void Update() {
        SyndicationOperationContext context = this.CreateUpdateContext();
        SyndicationItem item = AtomPubClient.UpdateEntryResource(this.Resource.ToSyndicationItem(), context);
        if (!context.WasOperationSuccessful) {
            throw ExceptionUtility.FormatException(context);
        }

        this.Reload(new LoadResult(item, this.LiveOperatingEnvironment, context.ETag));
    }

    public void UpdateAsync(object userState) {
        this.PrepareAsyncUpdate(userState);
        try {
            this.OnUpdateAsync();
        }
        catch (Exception e) {
            this.CompleteAsyncUpdate(e);
        }
    }

    protected virtual void OnUpdateAsync() {
        SyndicationOperationContext context = this.CreateUpdateContext();
        AtomPubClient.UpdateEntryResourceAsync(this.Resource.ToSyndicationItem(), context, delegate(SyndicationItem item, SyndicationOperationContext c) {
            Exception error = null;
            try {
                if (c.WasOperationSuccessful) {
                    this.Reload(new LoadResult(item, this.LiveOperatingEnvironment, c.ETag));
                }
                else {
                    error = ExceptionUtility.FormatException(c);
                }
            }
            catch (Exception e) {
                error = e;
            }

            this.CompleteAsyncUpdate(error);
        });
    }

    protected void PrepareAsyncUpdate(object userState) {
        this.AsyncManager.PrepareAsync<AsyncCompletedEventArgs>(this, (sender, e) => {
            EventHandler<AsyncCompletedEventArgs> handler = this.UpdateCompleted;
            if (handler != null) {
                handler(sender, e);
            }
        }, userState);
    }

    protected void CompleteAsyncUpdate(Exception e) {
        this.AsyncManager.Complete(new AsyncCompletedEventArgs(e, false, this.AsyncManager.UserSuppliedState));
    }

    internal virtual void Reload(LoadResult result) {
        this.Resource = result.Resource;
        this.LiveOperatingEnvironment = result.LiveOperatingEnvironment;
        this.ETag = result.ETag;
    }

    private SyndicationOperationContext CreateUpdateContext() {
        SyndicationOperationContext context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext("application/atom+xml;type=entry", typeof(SyndicationItem), "application/atom+xml;type=entry", false);
        if (!string.IsNullOrEmpty(this.ETag)) {
            context.IfMatch.Add(this.ETag);
        }

        return context;
    }

    /// <summary>
    /// What an item is loaded from: its resource, environment and entity tag.
    /// </summary>
    internal sealed class LoadResult {
        internal LoadResult(SyndicationItem item, LiveOperatingEnvironment liveOperatingEnvironment, string eTag)
            : this(new TResource(), liveOperatingEnvironment, eTag) {
            this.Resource.LoadFromSyndicationItem(item);
        }

        internal LoadResult(TResource resource, LiveOperatingEnvironment liveOperatingEnvironment, string eTag) {
            this.Resource = resource;
            this.LiveOperatingEnvironment = liveOperatingEnvironment;
            this.ETag = eTag;
        }

        internal TResource Resource { get; private set; }

        internal LiveOperatingEnvironment LiveOperatingEnvironment { get; private set; }

        internal string ETag { get; private set; }
    }
}

/// <summary>
/// A contact of the user.
/// </summary>
public sealed class Contact : LiveItem<ContactResource> {
    public Contact() {
    }

    public Contact(ContactResource resource)
        : base(resource) {
    }
}
}
