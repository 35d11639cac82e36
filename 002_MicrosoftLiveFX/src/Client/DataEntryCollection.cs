/*
 * Specialises the collection for data entries whose content is a binary media resource. Each
 * upload posts a stream to MediaResourcesUrl with slug, content type, parent id and category
 * headers. The returned entry then becomes a DataEntry through the base Add, which updates the
 * page and count. Uri overloads first download the media and take the slug from the URL's last
 * path segment. Async overloads report through AddCompleted and close only the streams they opened
 * themselves.
 */
namespace Microsoft.LiveFX.Client {
using System;
using System.IO;
using Microsoft.Web.Clients;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel;

/// <summary>
/// Represents a Data Entry feed.
/// </summary>
public sealed class DataEntryCollection : LiveItemCollection<DataEntry, DataEntryResource> {
    /// <summary>
    /// Parent id used by the overloads that take none; those overloads also pass the "File"
    /// category.
    /// </summary>
    private static readonly String RootFolderId = "urn:uuid:" + Guid.Empty.ToString();
    /// <summary>
    /// Null until set through the internal MediaResourcesUrl setter; every upload checks it first.
    /// </summary>
    private Uri mediaResourcesUrl;

    internal DataEntryCollection(Uri feedUrl, LiveOperatingEnvironment mesh)
        : base(feedUrl, mesh) {
    }

    internal DataEntryCollection(Uri feedUrl, LiveOperatingEnvironment mesh, MeshItemLoadCallback<DataEntry> meshItemLoadCallback)
        : base(feedUrl, mesh, meshItemLoadCallback) {
    }

    internal DataEntryCollection(LiveItemCollection<DataEntry, DataEntryResource> source) : base(source) {
    }

    #region public
    /// <summary>
    /// Number of entries in the collection
    /// </summary>
    public int Count {
        get {
            // An unknown count forces a full synchronous Load, with the stored tag cleared first.
            if (this.TotalItemCount < 0) {
                this.ETag = null;
                this.Load();
            }

            // Still negative after loading means the load gave no total.
            if (this.TotalItemCount < 0) {
                throw new System.InvalidOperationException("Unable to retrieve count of entries in this collection");
            }

            return this.TotalItemCount;
        }
    }

    /// <summary>
    /// Adds a data entry to the root folder
    /// </summary>
    public DataEntry Add(Stream mediaResource, String slug, String mimeType) {
        return Add(mediaResource, slug, mimeType, DataEntryCollection.RootFolderId, "File");
    }

    /// <summary>
    /// Adds a data entry from external media Url to the root folder.
    /// </summary>
    public DataEntry Add(Uri externalmediaUrl, String mimeType) {
        // The using block closes the downloaded stream once the upload returns or throws.
        using (Stream mediaResource = DataEntry.GetExternalMedia(externalmediaUrl)) {
            return this.Add(mediaResource, GetSlugHeaderFromUrl(externalmediaUrl, mimeType), mimeType);
        }
    }

    /// <summary>
    /// Posts a new data entry resource
    /// 1) calls create atom entry resource which creates new entry and gets the selflink for media backchannel
    /// 2) send put request to selflink with binary media content
    /// </summary>
    public DataEntry Add(Stream mediaResource, String slug, String mimeType, String parentId, String entryType) {
        if (mediaResource == null) {
            throw new ArgumentNullException("mediaResource");
        }

        // Read once into a local, so the null check and the post use the same value.
        Uri mediaResourcesUrl = this.MediaResourcesUrl;

        if (mediaResourcesUrl == null) {
            throw new InvalidOperationException("mediaresourceslink is not set by the server or you forgot to call Load()");
        }

        // add incoming content type
        SyndicationOperationContext context = DataEntry.GetMediaResourceOperationContext(
            mediaResourcesUrl,
            mimeType,
            slug,
            this.LiveOperatingEnvironment);

        // Asks for an Atom entry back, so the response can become a DataEntry.
        context.AcceptHeaderTypes.Add("application/atom+xml;type=entry");
        // The parent id and the category travel as custom request headers.
        context.RequestHeaders["LiveFX-Parent-Id"] = parentId;
        context.RequestHeaders["LiveFX-Default-Category"] = entryType;

        // Posts the raw stream, not an Atom entry.
        SyndicationItem responseItem = AtomPubClient.CreateEntryResource(mediaResourcesUrl, mediaResource, context);
        if (context.WasOperationSuccessful) {
            // returned media resource from the server
            return this.AddResponseEntry(responseItem, context);
        }

        // On failure nothing is added, and the page and count are untouched.
        throw ExceptionUtility.FormatException(context);
    }

    /// <summary>
    /// Adds a data entry from external Url for a media resource in a background thread.
    /// </summary>
    public void AddAsync(Uri externalmediaUrl, String mimeType, object state) {
        this.PrepareAsyncAdd(state);

        try {
            // Synchronous throws go to AddCompleted with a null entry.
            this.OnAddAsync(externalmediaUrl, mimeType);
        }
        catch (Exception e) {
            this.CompleteAsyncAdd(null, e);
        }
    }

    /// <summary>
    /// Posts a new data entry resource in a background thread
    /// </summary>
    public void AddAsync(Stream mediaResource, String slug, String mimeType, object state) {
        this.PrepareAsyncAdd(state);

        try {
            // The caller owns this stream, so closeStream is false and the stream is left open.
            this.OnAddAsync(mediaResource, slug, mimeType, DataEntryCollection.RootFolderId, "File", false);
        }
        catch (Exception e) {
            this.CompleteAsyncAdd(null, e);
        }
    }

    /// <summary>
    /// Posts a new data entry resource in a background thread
    /// </summary>
    public void AddAsync(Stream mediaResource, String slug, String mimeType, String parentId, String entryType, object state) {
        this.PrepareAsyncAdd(state);

        try {
            this.OnAddAsync(mediaResource, slug, mimeType, parentId, entryType, false);
        }
        catch (Exception e) {
            this.CompleteAsyncAdd(null, e);
        }
    }

    private void OnAddAsync(Uri externalmediaUrl, String mimeType) {
        // The download runs asynchronously. On success the upload takes over the stream and closes
        // it, because closeStream is true.
        DataEntry.GetExternalMediaAsync(
            externalmediaUrl,
            delegate(Stream mediaResource, Exception e) {
                if (e == null) {
                    try {
                        this.OnAddAsync(mediaResource, GetSlugHeaderFromUrl(externalmediaUrl, mimeType), mimeType, DataEntryCollection.RootFolderId, "File", true);
                    }
                    catch (Exception e1) {
                        e = e1;
                    }
                }

                // Reached when the download failed or the upload threw before starting. After a
                // successful start, completion comes from the upload callback instead.
                if (e != null) {
                    // when an exception is thrown on entry from deveice link, then cleanup the stream here.
                    if (mediaResource != null) {
                        // The stream can be null when the download itself failed.
                        mediaResource.Close();
                    }

                    this.CompleteAsyncAdd(null, e);
                }
            }
        );
    }

    #endregion public
    #region internal routines
    /// <summary>
    /// closeStream is true only for streams this class downloaded itself.
    /// </summary>
    private void OnAddAsync(Stream mediaResource, String slug, String mimeType, String parentId, String entryType, Boolean closeStream) {
        if (mediaResource == null) {
            throw new ArgumentNullException("mediaResource");
        }

        Uri mediaResourcesUrl = this.MediaResourcesUrl;

        if (mediaResourcesUrl == null) {
            throw new InvalidOperationException("mediaresourceslink is not set by the server or you forgot to call Load()");
        }

        // add incoming content type
        SyndicationOperationContext context = DataEntry.GetMediaResourceOperationContext(
            mediaResourcesUrl,
            mimeType,
            slug,
            this.LiveOperatingEnvironment);

        context.AcceptHeaderTypes.Add("application/atom+xml;type=entry");
        context.RequestHeaders["LiveFX-Parent-Id"] = parentId;
        context.RequestHeaders["LiveFX-Default-Category"] = entryType;

        AtomPubClient.CreateEntryResourceAsync(
            mediaResourcesUrl,
            mediaResource,
            context,
            delegate (SyndicationItem responseItem, SyndicationOperationContext c) {
                DataEntry entry = null;
                Exception error = null;
                try {
                    if (c.WasOperationSuccessful) {
                        // A null response item makes the base Add throw, and the catch turns that
                        // into the completion error.
                        entry = this.AddResponseEntry(responseItem, context);
                    }
                    else {
                        error = ExceptionUtility.FormatException(c);
                    }
                }
                catch (Exception e) {
                    error = e;
                }
                finally {
                    // The stream is closed before CompleteAsyncAdd, whether the upload succeeded
                    // or failed.
                    if (closeStream) {
                        mediaResource.Close();
                    }

                    this.CompleteAsyncAdd(entry, error);
                }
            }
        );
    }

    /// <summary>
    /// External mediaeresource-created/media-edit
    /// </summary>
    internal Uri MediaResourcesUrl {
        get {
            return this.mediaResourcesUrl;
        }

        set {
            this.mediaResourcesUrl = value;
        }
    }

    #endregion internal routines
    #region helper routines
    private DataEntry AddResponseEntry(SyndicationItem responseItem, SyndicationOperationContext context) {
        // Delegates to the base Add(SyndicationItem, context), which throws on a null response
        // item.
        return base.Add(responseItem, context);
    }

    private static String GetSlugHeaderFromUrl(Uri uri, String mimeType) {
        String slug = String.Empty;
        // Uses the escaped form, so encoded characters stay encoded in the slug.
        String uriStr = uri.GetComponents(UriComponents.Path, UriFormat.UriEscaped);

        if (!String.IsNullOrEmpty(uriStr)) {
            // RemoveEmptyEntries drops blank segments, so a trailing slash still yields the last
            // real segment: "/docs/" gives "docs".
            String[] tokens = uriStr.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens != null && tokens.Length > 0) {
                slug = tokens[tokens.Length - 1];
            }
        }

        if (!String.IsNullOrEmpty(slug)) {
            String fileType = MeshContentType.GetFileType(mimeType);

            if (!String.IsNullOrEmpty(fileType) && !slug.EndsWith(fileType, StringComparison.OrdinalIgnoreCase)) {
                slug += fileType;
            }
        }

        return slug;
    }
    #endregion
}
}
