/*
 * Event arguments and small types of the client's collections: the results of background adds,
 * queries and media reads (each carrying the error and the caller's state), the change raised on
 * a collection with its kind, how a query loads, and the callback handed each item built on load.
 */
namespace Microsoft.LiveFX.Client {
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.Web.Clients;

/// <summary>
/// Result of a background add: the item the service returned.
/// </summary>
public sealed class LiveItemEventArgs<TLiveItem> : AsyncCompletedEventArgs {
    public LiveItemEventArgs(TLiveItem item, Exception error, object userState)
        : base(error, false, userState) {
        this.Item = item;
    }

    public TLiveItem Item { get; private set; }
}

/// <summary>
/// Result of a background query: its entries.
/// </summary>
public sealed class LiveQueryEventArgs<TLiveItem> : AsyncCompletedEventArgs {
    public LiveQueryEventArgs(IEnumerable<TLiveItem> result, Exception error, object userState)
        : base(error, false, userState) {
        this.Result = result;
    }

    public IEnumerable<TLiveItem> Result { get; private set; }
}

/// <summary>
/// Result of a background media read: the stream, which the handler must close.
/// </summary>
public sealed class MediaResourceAsyncEventArgs : AsyncCompletedEventArgs {
    public MediaResourceAsyncEventArgs(Stream mediaResource, Exception error, object userState)
        : base(error, false, userState) {
        this.MediaResource = mediaResource;
    }

    public Stream MediaResource { get; private set; }
}

/// <summary>
/// A change of a collection, with the context of the operation that made it.
/// </summary>
public sealed class LiveItemCollectionChangedEventArgs<TMeshItem, TResource> : EventArgs
    where TMeshItem : LiveItem<TResource>, new()
    where TResource : Resource, new() {
    public LiveItemCollectionChangedEventArgs(LiveItemCollection<TMeshItem, TResource> collection, SyndicationOperationContext context, LiveItemCollectionChangeType changeType) {
        this.Collection = collection;
        this.Context = context;
        this.ChangeType = changeType;
    }

    public LiveItemCollection<TMeshItem, TResource> Collection { get; private set; }

    public SyndicationOperationContext Context { get; private set; }

    public LiveItemCollectionChangeType ChangeType { get; private set; }
}

public enum LiveItemCollectionChangeType {
    /// <summary>The collection was loaded.</summary>
    Retrieved,
    /// <summary>The collection was synchronized with the service.</summary>
    Synchronized
}

public enum LiveItemCollectionLoadOptions {
    /// <summary>Every entry.</summary>
    Full,
    /// <summary>Only the changes since the last load.</summary>
    Deltas
}

/// <summary>
/// Called with each item built when a collection loads.
/// </summary>
public delegate void MeshItemLoadCallback<TMeshItem>(TMeshItem item);
}
