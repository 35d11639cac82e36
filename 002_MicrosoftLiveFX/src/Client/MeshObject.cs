/*
 * The items of the mesh that own feeds. A mesh object gives its data feeds and its news, whose
 * parent is the mesh object's resource; a data feed gives its data entries, uploading media to the
 * feed's media resources address, and its sync entries, staging media at the feed's staging area.
 * Every entry either collection loads or adds gets that staging area for its media updates. Each
 * collection is made on first use from the resource's link.
 */
namespace Microsoft.LiveFX.Client {
using Microsoft.LiveFX.ResourceModel;

/// <summary>
/// A mesh object of the user's mesh.
/// </summary>
public sealed class MeshObject : LiveItem<MeshObjectResource> {
    private LiveItemCollection<DataFeed, DataFeedResource> dataFeeds;
    private NewsItemCollection news;

    public MeshObject() {
    }

    public MeshObject(MeshObjectResource resource)
        : base(resource) {
    }

    public LiveItemCollection<DataFeed, DataFeedResource> DataFeeds {
        get { return this.dataFeeds ?? (this.dataFeeds = new LiveItemCollection<DataFeed, DataFeedResource>(this.Resource.DataFeedsLink, this.LiveOperatingEnvironment)); }
    }

    public NewsItemCollection News {
        get { return this.news ?? (this.news = new NewsItemCollection(new LiveItemCollection<NewsItem, NewsItemResource>(this.Resource.NewsFeedLink, this.LiveOperatingEnvironment), this.Resource)); }
    }
}

/// <summary>
/// A data feed of a mesh object.
/// </summary>
public sealed class DataFeed : LiveItem<DataFeedResource> {
    private DataEntryCollection dataEntries;
    private SyncEntryCollection syncEntries;

    public DataFeed() {
    }

    public DataFeed(DataFeedResource resource)
        : base(resource) {
    }

    public DataEntryCollection DataEntries {
        get { return this.dataEntries ?? (this.dataEntries = new DataEntryCollection(this.Resource.DataEntriesLink, this.LiveOperatingEnvironment, this.SetMediaStagingArea) { MediaResourcesUrl = this.Resource.MediaResourcesLink }); }
    }

    public SyncEntryCollection SyncEntries {
        get { return this.syncEntries ?? (this.syncEntries = new SyncEntryCollection(new LiveItemCollection<DataEntry, DataEntryResource>(this.Resource.SyncEntriesLink, this.LiveOperatingEnvironment, this.SetMediaStagingArea)) { MediaStagingAreaUrl = this.Resource.MediaStagingAreaLink }); }
    }

    private void SetMediaStagingArea(DataEntry entry) {
        entry.MediaStagingAreaUrl = this.Resource.MediaStagingAreaLink;
    }
}
}
