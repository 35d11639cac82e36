/*
 * Wraps one data store entry and adds media reading, media upload, sync conflict resolution and
 * pre-authenticated link lookup on top of the base item's load and update logic. Every public
 * operation has a blocking form and a background form. Background forms first call a Prepare
 * method to register a completion handler and user state, then finish exactly once through a
 * Complete method, which raises the matching event. For entries in the sync entries collection,
 * Update and its background form only mark the entry as changed locally rather than sending it.
 * Reload clears that mark and records the sync update count, so the two fields always reflect the
 * last load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel.Syndication;
using System.Text;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.Web.Clients;
using Microsoft.Web.FeedSync;
using System.Security.Authentication;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// Gets and sets data entry resources.
    /// </summary>
    public sealed class DataEntry : LiveItem<DataEntryResource>
    {
        /// <summary>
        /// Default mime type value.
        /// </summary>
        private const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// Determines if this is updated locally.
        /// </summary>
        private bool isUpdatedLocally;

        /// <summary>
        /// Gets the media staging area Url.
        /// </summary>
        private Uri mediaStagingAreaUrl;

        /// <summary>
        /// Gets the initial update count.
        /// </summary>
        private uint initialUpdateCount;

        /// <summary>
        /// PreAuth Url if it exists, else NULL
        /// </summary>
        private Uri preAuthUrl;

        /// <summary>
        /// The handler for this object when reading the media resource has completed
        /// </summary>
        private static EventHandler<MediaResourceAsyncEventArgs> handleReadMediaResourceComplete;

        /// <summary>
        /// The handler for this object when getting the PreAuth URL has completed
        /// </summary>
        private static EventHandler<PreAuthUrlEventArgs> handleGetPreAuthUrlComplete;

        /// <summary>
        /// Initializes a new data entry.
        /// </summary>
        public DataEntry()
        {
        }

        /// <summary>
        /// Initializes a new data entry from its resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        public DataEntry(DataEntryResource resource)
            : base(resource)
        {
        }

        /// <summary>
        /// Initializes a new data entry from its title.
        /// </summary>
        /// <param name="title">The title.</param>
        public DataEntry(string title)
            : this(new DataEntryResource(title))
        {
        }

        /// <summary>
        /// Gets the media resource.
        /// </summary>
        /// <returns>The media resource.</returns>
        public Stream ReadMediaResource()
        {
            // Reading needs both an existing media resource and its edit-media link; an entry with
            // no uploaded media fails here before any request is made.
            if (this.Resource.MediaResource == null || this.Resource.EditMediaLink == null)
            {
                throw new InvalidOperationException("please upload a new mediaresource by calling DataFeed.Add(mediaResource)");
            }

            // The edit-media link is both the target of the request and the URL used to build its
            // context; slug and media type are null, so the context's content type falls back to
            // the default octet-stream value.
            Uri editMediaLink = this.Resource.EditMediaLink;
            SyndicationOperationContext context = GetMediaResourceOperationContext(
                editMediaLink, null, null, this.LiveOperatingEnvironment);
            // The request outcome is reported through the context rather than by an exception, so
            // success must be checked before the stream is handed back.
            Stream stream = AtomPubClient.ReadMediaResource(editMediaLink, context);
            // On failure the context is turned into an exception and the stream obtained above is
            // not returned; on success the caller owns the returned stream and must close it.
            if (!context.WasOperationSuccessful)
            {
                throw ExceptionUtility.FormatException(context);
            }

            return stream;
        }

        /// <summary>
        /// Gets the media resource.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public void ReadMediaResource(Stream destination)
        {
            // Checked before any network call so a missing destination costs no request.
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            // The response stream is disposed once copied; the destination stays open and is left
            // positioned after the copied bytes.
            using (Stream readStream = this.ReadMediaResource())
            {
                HttpHelpers.CopyStream(readStream, destination);
            }
        }

        /// <summary>
        /// Background ReadMediaResource, with the entity body as a stream objectl. 
        /// When complete, the ReadMediaResourceCompleted event is raised.
        /// </summary>
        /// <param name="state">An object containing application-specific information, 
        /// such as a token or other state object, that is contained in the resulting
        /// ReadMediaResourceCompletedEventArgs UserState property.</param>
        public void ReadMediaResourceAsync(object state)
        {
            // Same precondition as the blocking read; it throws directly to the caller, before any
            // background state is registered.
            if (this.Resource.MediaResource == null || this.Resource.EditMediaLink == null)
            {
                throw new InvalidOperationException("please upload a new mediaresource by calling DataFeed.Add(mediaResource)");
            }

            // Registers the completion handler and user state first, so every later path,
            // including the catch below, can complete through CompleteAsyncReadMediaResource.
            this.PrepareAsyncReadMediaResource(state);
            try
            {
                Uri editMediaLink = this.Resource.EditMediaLink;
                SyndicationOperationContext context = GetMediaResourceOperationContext(
                    editMediaLink, null, null, this.LiveOperatingEnvironment);
                // The callback runs when the response arrives; the stream it receives is passed
                // straight into the completion event, so the event handler owns it and must close
                // it.
                AtomPubClient.ReadMediaResourceAsync(
                    editMediaLink,
                    context,
                    delegate(Stream responseBody, SyndicationOperationContext c)
                    {
                        // Success is read from the context built above, which is the one the
                        // request used; on failure the event carries the formatted exception
                        // alongside whatever stream was returned.
                        this.CompleteAsyncReadMediaResource(responseBody, context.WasOperationSuccessful ? null : ExceptionUtility.FormatException(context));
                    });
            }
            catch (Exception ex)
            {
                // A failure while starting the request is reported through the completion event
                // instead of being thrown, with a null stream.
                this.CompleteAsyncReadMediaResource(null, ex);
            }
        }

        /// <summary>
        /// Background ReadMediaResource, copying the result to the destination.
        /// When complete, the ReadMediaResourceCompleted event is raised.
        /// </summary>
        /// <param name="destination">Data copied from the  resource is written to this Stream.</param>
        /// <param name="userState">An object containing application-specific information, 
        /// such as a token or other state object, that is contained in the resulting
        /// ReadMediaResourceCompletedEventArgs UserState property.</param>
        public void ReadMediaResourceAsync(Stream destination, object userState)
        {
            // Argument and media checks throw synchronously, before PrepareAsyncReadMediaResource,
            // so no completion event is raised for these errors.
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (this.Resource.MediaResource == null || this.Resource.EditMediaLink == null)
            {
                throw new InvalidOperationException("please upload a new mediaresource by calling DataFeed.Add(mediaResource)");
            }

            // Must precede the request so the completion calls in the callback and in the catch
            // find the registered handler and user state.
            this.PrepareAsyncReadMediaResource(userState);
            try
            {
                Uri editMediaLink = this.Resource.EditMediaLink;
                SyndicationOperationContext context = GetMediaResourceOperationContext(
                    editMediaLink, null, null, this.LiveOperatingEnvironment);
                // Unlike the stream-returning overload, this callback copies the body into the
                // destination itself and then reports the destination stream in the event.
                AtomPubClient.ReadMediaResourceAsync(
                    editMediaLink,
                    context,                    
                    delegate(Stream responseBody, SyndicationOperationContext c)
                    {
                        Exception ex = null;
                        try
                        {
                            // The body is copied only when the request succeeded; otherwise the
                            // context's error becomes the exception passed to the event.
                            if (context.WasOperationSuccessful)
                            {
                                using (responseBody)
                                {
                                    HttpHelpers.CopyStream(responseBody, destination);
                                }
                            }
                            else
                            {
                                ex = ExceptionUtility.FormatException(context);
                            }
                        }
                        catch (Exception operationException)
                        {
                            ex = operationException;
                        }
                        finally
                        {
                            // Runs on every path, including failures during the copy, so the
                            // response body is always closed here and never reaches the event
                            // handler.
                            if (responseBody != null)
                            {
                                responseBody.Close();
                            }

                            // Completion sits in finally so the event is raised exactly once,
                            // whether the copy succeeded, the request failed or the copy threw.
                            this.CompleteAsyncReadMediaResource(destination, ex);
                        }
                    });
            }
            catch (Exception ex)
            {
                // Covers failures while starting the request; the event then carries a null stream
                // rather than the destination.
                this.CompleteAsyncReadMediaResource(null, ex);
            }
        }

        /// <summary>
        /// Resolves all the conflicts on the sync entries collection
        /// </summary>
        public void ResolveAllConflicts()
        {
            // Conflicts are folded into the resource locally first; Update then applies the
            // change, which for sync entries only marks the entry as changed locally.
            this.ResolveAllConflictsInternal();
            this.Update();
        }

        /// <summary>
        /// Resolves all the conflicts on the sync entries collection
        /// </summary>
        /// <param name="userState">An object containing application-specific information,
        /// such as a token or other state object, that is contained in the resulting
        /// AllConflictsResolvedEventArgs UserState property</param>
        public void ResolveAllConflictsAsync(object userState)
        {
            // Do local data conflict resolution
            this.ResolveAllConflictsInternal();
            // The conflicts are already cleared synchronously, so UpdateAsync only carries the
            // result and user state to the update completion event.
            this.UpdateAsync(userState);
        }

        /// <summary>
        /// Resolves all the conflicts on the sync entries collection. This does not involve communication with the server
        /// </summary>
        private void ResolveAllConflictsInternal()
        {
            // Conflict data exists only on sync entries, so every conflict operation rejects other
            // entries before touching Sync.
            if (!this.Resource.IsSyncEntry)
            {
                throw new InvalidOperationException("This operation is valid only for entries in the sync entries collection");
            }

            // Each conflict is recorded into the entry's histories before the list is emptied, so
            // no conflict's history is lost when it is cleared.
            IList<IFeedSyncItem> conflictItems = this.Resource.Sync.Conflicts;
            foreach (IFeedSyncItem item in conflictItems)
            {
                // Clearing happens after the loop rather than inside it, since removing items from
                // a list while enumerating it with foreach throws.
                SyncEntryCollection.AddConflictHistories(this.Resource, item);
            }

            // Clear out all the conflicts.
            conflictItems.Clear();
        }

        /// <summary>
        /// Resolves a conflict by merging the conflict item in the Sync.Conflicts collection into the current DataEntry and removing the conflict item from the Sync.Conflicts collection.
        /// </summary>
        /// <param name="conflictItem">The Item from the Sync.Conflicts list to resolve.</param>
        public void ResolveConflict(IFeedSyncItem conflictItem)
        {
            this.ResolveConflictInternal(conflictItem);
            this.Update();
        }

        /// <summary>
        /// Resolves a conflict by merging the conflict item in the Sync.Conflicts collection into the current DataEntry and removing the conflict item from the Sync.Conflicts collection.
        /// </summary>
        /// <param name="conflictItem">The Item from the Sync.Conflicts list to resolve.</param>
        /// <param name="userState">An object containing application-specific information, 
        /// such as a token or other state object, that is contained in the resulting
        /// ConflictResolvedEventArgs UserState property.</param>
        public void ResolveConflictAsync(IFeedSyncItem conflictItem, object userState)
        {
            this.ResolveConflictInternal(conflictItem);
            this.UpdateAsync(userState);
        }

        /// <summary>
        /// Resolves a conflict by merging the conflict item in the Sync.Conflicts collection into the current DataEntry and removing the conflict item from the Sync.Conflicts collection.
        /// </summary>
        /// <param name="conflictItem">The Item from the Sync.Conflicts list to resolve.</param>
        private void ResolveConflictInternal(IFeedSyncItem conflictItem)
        {
            if (!this.Resource.IsSyncEntry)
            {
                throw new InvalidOperationException("This operation is valid only for entries in the sync entries collection");
            }

            // Merging the chosen conflict into the resource and removing it from the list is left
            // to SyncEntryCollection; other conflicts stay pending.
            SyncEntryCollection.ResolveConflict(this.Resource, conflictItem);
        }

        /// <summary>
        /// Sets a conflict as the winner of the conflict resolution process. This resolves all the conflicts in the Sync.Conflicts collection with the current DataEntry being the loser.
        /// The conflict item in the Sync.Conflicts collection is now set to be the current item and its Sync.Conflicts exists collection is empty. 
        /// NOTE: All fields from the conflict item are moved to current item. It means that the id of the current item is set to the conflict item.
        /// </summary>
        /// <param name="winningConflict">The winning conflict. The item in the Sync.Conflicts list that should win the resolution</param>
        public void SetConflictingItemAsWinner(IFeedSyncItem winningConflict)
        {
            // The winner is swapped in first, leaving the old resource as its only conflict;
            // ResolveAllConflicts then records that loser into the histories and empties the list.
            this.SetConflictingItemAsWinnerInternal(winningConflict);
            this.ResolveAllConflicts();
        }

        /// <summary>
        /// Sets a conflict as the winner of the conflict resolution process.
        /// This resolves all the conflicts in the Sync.Conflicts collection.
        /// The current DataEntry becomes the loser.
        /// The winning conflict item in the Sync.Conflicts collection fields are moved to the current item.
        /// It means that the current item is then updated it its resource model via a PUT.
        /// </summary>
        /// <param name="winningConflict">The winning conflict. The item in the Sync.Conflicts list that should win the resolution.</param>
        /// <param name="userState">An object containing application-specific information,
        /// such as a token or other state object, that is contained in the resulting
        /// ConflictResolvedEventArgs UserState property.</param>
        public void SetConflictingItemAsWinnerAsync(IFeedSyncItem winningConflict, object userState)
        {
            this.SetConflictingItemAsWinnerInternal(winningConflict);
            // Same sequence as the blocking form: swap the winner in synchronously, then resolve
            // all conflicts and report through the update completion event.
            this.ResolveAllConflictsAsync(userState);
        }

        /// <summary>
        /// Sets a conflict as the winner of the conflict resolution process. This resolves all the conflicts in the Sync.Conflicts collection with the current DataEntry being the loser.
        /// The conflict item in the Sync.Conflicts collection is now set to be the current item and its Sync.Conflicts exists collection is empty. 
        /// NOTE: All fields from the conflict item are moved to current item. It means that the id of the current item is set to the conflict item.
        /// </summary>
        /// <param name="winningConflict">The winning conflict. The item in the Sync.Conflicts list that should win the resolution</param>
        private void SetConflictingItemAsWinnerInternal(IFeedSyncItem winningConflict)
        {
            if (!this.Resource.IsSyncEntry)
            {
                throw new InvalidOperationException("This operation is valid only for entries in the sync entries collection");
            }

            // The current resource cannot be its own winner, since the swap below would then make
            // it a conflict of itself.
            if (object.ReferenceEquals(winningConflict, this.Resource))
            {
                throw new ArgumentException("The winning conflict cannot be this entry. Use the ResolveAllConflicts method to resolve all conflicts");
            }

            // Only items already in this entry's conflict list can win; an unrelated item fails
            // here before the resource is replaced.
            if (!this.Resource.Sync.Conflicts.Contains(winningConflict))
            {
                throw new ArgumentException("The winning conflict must be one of the conflict items in this entry's Sync.Conflicts list");
            }

            // The winner must be a sync entry resource, since it becomes this entry's resource and
            // its Sync data is used right below.
            DataEntryResource winningEntry = winningConflict as DataEntryResource;
            if (winningEntry == null || !winningEntry.IsSyncEntry)
            {
                throw new ArgumentException("The winning conflict is not a valid sync entry");
            }

            // The current resource is kept so it can be added to the winner's conflict list once
            // the swap is done.
            DataEntryResource entryResource = this.Resource;
            // From here on, this entry presents the winner's fields, including its id, in place of
            // its own.
            this.Resource = winningEntry;
            // The winner's own conflict list is replaced with just the old resource, so a later
            // ResolveAllConflicts turns that single loser into history.
            winningEntry.Sync.Conflicts.Clear();
            winningEntry.Sync.Conflicts.Add(entryResource);
        }

        #region UpdateMediaResource
        /// <summary>
        /// Updates the media resource.
        /// </summary>
        /// <param name="externalmediaUrl">The media resource URL.</param>
        public void UpdateMediaResource(Uri externalmediaUrl, string mimeType)
        {
            // An empty media type falls back to the current media's type; if that is also null,
            // the upload context derives the type from the title's file extension.
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = this.MimeType;
            }

            // The downloaded stream is disposed once the upload and update finish or throw;
            // GetExternalMedia rejects null, relative and non-HTTP(S) addresses first.
            using (Stream mediaResource = GetExternalMedia(externalmediaUrl))
            {
                this.UpdateMediaResource(mediaResource, mimeType);
            }
        }

        /// <summary>
        /// Updates the media resource.
        /// </summary>
        /// <param name="mediaResource">The media resource.</param>
        public void UpdateMediaResource(Stream mediaResource, string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = this.MimeType;
            }

            // The entry's title is sent as the slug, so a title like "report.pdf" with no media
            // type uses the content type mapped from ".pdf", or octet-stream if none is mapped.
            SyndicationLink mediaSyndicationLink = UploadMediaResourceToStagingArea(
                this.mediaStagingAreaUrl, this.Resource.Title, this.LiveOperatingEnvironment, mediaResource, mimeType);
            if (mediaSyndicationLink != null)
            {
                // The staging area's returned link is attached to the entry and the old media is
                // cleared, so the following Update points the entry at the new upload.
                this.Resource.Links.Add(mediaSyndicationLink);
                this.Resource.ClearMedia();
                // For sync entries this only marks the entry as changed locally; other entries are
                // sent to the server by the base Update.
                this.Update();
            }
            else
            {
                // A null link means the staging area returned nothing usable, and the entry is
                // left unchanged.
                throw new InvalidOperationException("Could not update media resource as StagingAreaLink is incorrect.");
            }
        }

        /// <summary>
        /// Updates the media resource asynchronously.
        /// </summary>
        /// <param name="externalmediaUrl">The media resource url.</param>
        /// <param name="state">An object containing application-specific information,
        /// such as a token or other state object, that is contained in the resulting
        /// UpdateCompletedEventArgs UserState property.</param>
        public void UpdateMediaResourceAsync(Uri externalmediaUrl, string mimeType, object state)
        {
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = this.MimeType;
            }

            // Registers the update completion handler before the download starts, so both success
            // and failure paths below can complete it.
            this.PrepareAsyncUpdate(state);            
            // The media is fetched in the background; on success OnUpdateMediaResourceAsync takes
            // over the upload and is responsible for completing the update.
            GetExternalMediaAsync(
                externalmediaUrl,
                delegate(Stream mediaResource, Exception e)
                {
                    if (e == null)
                    {
                        try
                        {
                            this.OnUpdateMediaResourceAsync(mediaResource, mimeType, true);
                        }
                        catch (Exception operationException)
                        {
                            e = operationException;
                        }
                    }

                    // Only error paths complete here, covering both a failed download and a
                    // failure while starting the upload, so the event is never raised twice.
                    if (e != null)
                    {
                        // On error the fetched stream, if any, is closed here because no upload
                        // will consume it.
                        if (mediaResource != null)
                        {
                            mediaResource.Close();
                        }

                        // Raises the update completion event with the error and the user state
                        // stored by PrepareAsyncUpdate.
                        this.CompleteAsyncUpdate(e);
                    }
                });
        }

        /// <summary>
        /// Updates the media resource asynchronously.
        /// </summary>
        /// <param name="mediaResource">The media resource.</param>
        /// <param name="userState">An object containing application-specific information, 
        /// such as a token or other state object, that is contained in the resulting
        /// UpdateCompletedEventArgs UserState property.</param>
        public void UpdateMediaResourceAsync(Stream mediaResource, string mimeType, object userState)
        {
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = this.MimeType;
            }

            // PrepareAsyncUpdate is inside the try, so even a failure while registering, or while
            // starting the upload, is delivered through the completion event instead of being
            // thrown.
            try
            {
                this.PrepareAsyncUpdate(userState);
                this.OnUpdateMediaResourceAsync(mediaResource, mimeType, false);
            }
            catch (Exception ex)
            {
                this.CompleteAsyncUpdate(ex);
            }
        }

        /// <summary>
        /// Updates the media resource during an asynchronous operation, closing the media stream
        /// once the upload has finished when closeMediaResource is set.
        /// </summary>
        /// <param name="mediaResource">The media resource.</param>
        private void OnUpdateMediaResourceAsync(Stream mediaResource, string mimeType, bool closeMediaResource)
        {
            // Uploads to the staging area in the background; only once the link comes back is the
            // entry changed and the update continued.
            UploadMediaResourceToStagingAreaAsync(
                this.mediaStagingAreaUrl,
                this.Resource.Title,
                this.LiveOperatingEnvironment,
                mediaResource,
                mimeType,
                delegate(SyndicationLink link, Exception ex)
                {
                    if (closeMediaResource && mediaResource != null)
                    {
                        mediaResource.Close();
                    }

                    if (ex == null)
                    {
                        try
                        {
                            // Same rule as the blocking upload: attach the new link, drop the old
                            // media and continue the update; a null link becomes an error.
                            if (link != null)
                            {
                                this.Resource.Links.Add(link);
                                this.Resource.ClearMedia();
                                // OnUpdateAsync completes the update itself, immediately for sync
                                // entries or through the base class otherwise, so no completion
                                // call is made here on success.
                                this.OnUpdateAsync();
                            }
                            else
                            {
                                throw new InvalidOperationException("Could not update media resource as StagingAreaLink is incorrect.");
                            }
                        }
                        catch (Exception operationException)
                        {
                            ex = operationException;
                        }
                    }

                    // Only failed uploads, or failures while applying the link, complete here, so
                    // each path raises the completion event exactly once.
                    if (ex != null)
                    {
                        this.CompleteAsyncUpdate(ex);
                    }
                });
        }
        #endregion

        /// <summary>
        /// Updates the resource.
        /// </summary>
        public override void Update()
        {
            // Sync entries are not sent individually; they are only flagged as changed locally,
            // and all other entries, or an entry with no resource, go through the base update.
            if (this.IsResourceNull == false && this.Resource.IsSyncEntry)
            {
                this.IsUpdatedLocally = true;
            }
            else
            {
                // Non-sync entries, or entries without a resource, are sent through the base class
                // update.
                base.Update();
            }
        }
        
        /// <summary>
        /// Updates the resource asynchronously.
        /// </summary>
        protected override void OnUpdateAsync()
        {
            // For sync entries the background update does no network work and completes
            // immediately with no error after setting the local change flag.
            if (this.IsResourceNull == false && this.Resource.IsSyncEntry)
            {
                //If the Resource is not null we know this is just local updates happening to Sync Entries.
                this.IsUpdatedLocally = true;
                //Complete our async the same way we would for Async call on the LiveItem<TResource>

                this.CompleteAsyncUpdate(null);
            }
            else
            {
                // All other entries use the base class's background update, which raises the same
                // completion event when done.
                base.OnUpdateAsync();
            }
        }

        /// <summary>
        /// Reloads from the specified data feed.
        /// </summary>
        /// <param name="result">The data load result retrieved from the server.</param>
        internal override void Reload(LoadResult result)
        {
            // First call the underlying reload.
            base.Reload(result);

            // Reset the intial update count only if this item is a Sync item.
            if (this.Resource.Sync != null)
            {
                // The sync update count at load time is kept so later changes can be measured
                // against it.
                this.initialUpdateCount = this.Resource.Sync.Updates;
            }
            else
            {
                // Entries without sync data start from zero.
                this.initialUpdateCount = 0;
            }

            // Reload complete implies we are up to date on changes.
            this.isUpdatedLocally = false;
        }

        #region MediaResource Methods
        /// <summary>
        /// Uploads the media resource to staging area.
        /// </summary>
        /// <param name="mediaStagingAreaUrl">The media staging area URL.</param>
        /// <param name="slug">The product URL.</param>
        /// <param name="service">The service.</param>
        /// <param name="mediaResource">The media resource.</param>
        /// <returns>The Syndication Link for the uploaded media resource</returns>
        internal static SyndicationLink UploadMediaResourceToStagingArea(
            Uri mediaStagingAreaUrl,
            string slug,
            LiveOperatingEnvironment service,
            Stream mediaResource,
            string mediaType)
        {
            // Builds a context carrying the slug and content type for the staging area, then
            // uploads the stream and returns the link the server reports.
            SyndicationOperationContext context = GetMediaResourceOperationContext(mediaStagingAreaUrl, mediaType, slug, service);
            // Like the asynchronous variant, a failed operation is turned into an exception; the
            // caller treats a null link as a failure.
            SyndicationLink link = FeedSyncClient.UploadMediaResource(mediaStagingAreaUrl, mediaResource, context);
            if (!context.WasOperationSuccessful)
            {
                throw ExceptionUtility.FormatException(context);
            }

            return link;
        }

        /// <summary>
        /// Uploads the media resource to staging area async.
        /// </summary>
        /// <param name="mediaStagingAreaUrl">The media staging area URL.</param>
        /// <param name="slug">The product URL.</param>
        /// <param name="service">The service.</param>
        /// <param name="mediaResource">The media resource.</param>
        /// <param name="callback">The callback.</param>
        internal static void UploadMediaResourceToStagingAreaAsync(
            Uri mediaStagingAreaUrl,
            string slug,
            LiveOperatingEnvironment service,
            Stream mediaResource,
            string mediaType,
            Action<SyndicationLink, Exception> callback)
        {
            // Same context as the blocking upload; the callback receives either a link with no
            // error or no link with a formatted error, never both.
            SyndicationOperationContext context = GetMediaResourceOperationContext(mediaStagingAreaUrl, mediaType, slug, service);
            FeedSyncClient.UploadMediaResourceAsync(
                mediaStagingAreaUrl,
                mediaResource,
                context, 
                delegate(SyndicationLink link, SyndicationOperationContext c)
                {
                    // The operation's own context is checked, and a failure is turned into an
                    // exception instead of passing a possibly null link.
                    if (c.WasOperationSuccessful)
                    {
                        callback(link, null);
                    }
                    else
                    {
                        callback(null, ExceptionUtility.FormatException(c));
                    }
                });
        }

        /// <summary>
        /// Gets the external media as stream.
        /// </summary>
        /// <param name="externalmediaUrl">The media url.</param>
        /// <returns>The media as stream</returns>
        internal static Stream GetExternalMedia(Uri externalmediaUrl)
        {
            if (externalmediaUrl == null)
            {
                throw new ArgumentNullException("externalmediaUrl");
            }
            if (!externalmediaUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("externalmediaUrl must be absolute");
            }
            if (String.Compare(externalmediaUrl.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) != 0 &&
                String.Compare(externalmediaUrl.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new ArgumentNullException("externalmediaUrl must be an HTTP url");
            }

            // The caller owns the returned stream and must dispose it.
            return HttpHelpers.GetMedia(externalmediaUrl);
        }

        /// <summary>
        /// Gets the external media as stream asynchronously
        /// </summary>
        /// <param name="externalmediaUrl">The media url</param>
        /// <param name="callback">The callback.</param>
        internal static void GetExternalMediaAsync(Uri externalmediaUrl, Action<Stream, Exception> callback)
        {
            // Null, relative and non-HTTP(S) addresses throw synchronously, before any background
            // work starts.
            if (externalmediaUrl == null)
            {
                throw new ArgumentNullException("externalmediaUrl");
            }

            if (!externalmediaUrl.IsAbsoluteUri)
            {
                throw new ArgumentException("externalmediaUrl must be absolute");
            }

            if (String.Compare(externalmediaUrl.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) != 0 &&
                String.Compare(externalmediaUrl.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new ArgumentException("externalmediaUrl must be an HTTP url");
            }

            // The callback receives either the downloaded stream or the exception from the fetch.
            HttpHelpers.GetMediaAsync(externalmediaUrl, callback);
        }

        /// <summary>
        /// Creates the http options.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="mediaType">The media type.</param>
        /// <param name="slug">The slug.</param>
        /// <param name="service">The service.</param>
        /// <returns>The http options object.</returns>
        internal static SyndicationOperationContext GetMediaResourceOperationContext(Uri url, string mediaType, string slug, LiveOperatingEnvironment service)
        {
            // One context holds every header and transfer setting for media requests, both for
            // reads and for staging area uploads.
            SyndicationOperationContext context = service.CreateSyndicationOperationContext(false);
            // Automatic redirects are turned off for all media operations built from this context.
            context.AllowAutoRedirect = false;
            // The slug is sent as a MIME encoded word holding base64 UTF-8 bytes, so non-ASCII
            // titles fit in a header; for example "a.txt" becomes "=?utf-8?B?YS50eHQ=?=".
            if (!string.IsNullOrEmpty(slug))
            {
                context.Slug = string.Format(
                  "=?{0}?B?{1}?=",
                  Encoding.UTF8.BodyName,
                  Convert.ToBase64String(Encoding.UTF8.GetBytes(slug)));
            }
            // For any host other than loopback, the body is sent in chunks without buffering the
            // whole stream in memory; loopback requests keep the default buffered send.
            if (!url.IsLoopback)
            {
                context.SendChunked = true;
                context.AllowWriteStreamBuffering = false;
            }

            // This header is added to every media request built from this context.
            context.RequestHeaders["LiveFX-Safe-Agent"] = bool.TrueString;

            // An explicit media type wins; otherwise the type is derived from the slug's
            // extension, and with no slug it is the octet-stream default.
            if (string.IsNullOrEmpty(mediaType))
            {
                context.RequestContentType = GetContentTypeFromFileName(slug);
            }
            else
            {
                context.RequestContentType = mediaType;
            }

            return context;
        }

        /// <summary>
        /// The mapping from extension to content type to come up with the correct Content-Type header
        /// </summary>
        /// <param name="fileName">The filename ( it uses the extension to look up the content type.</param>
        /// <returns>The content type</returns>
        internal static string GetContentTypeFromFileName(string fileName)
        {
            // Every path that finds no usable extension or mapping returns the octet-stream
            // default.
            string contentType = DefaultMimeType;
            if (string.IsNullOrEmpty(fileName) == false)
            {
                contentType = DefaultMimeType;
                // A name with any invalid file name character, such as "docs/a.txt", is not
                // examined further and gets the default type.
                if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                {
                    // Only the extension drives the lookup: "photo.jpg" yields ".jpg", while
                    // "README" yields an empty extension and the default type.
                    string extension = Path.GetExtension(fileName);
                    if (string.IsNullOrEmpty(extension) == false)
                    {
                        // An extension with no mapping gives an empty result and keeps the
                        // default.
                        string mimeType = MeshContentType.GetContentType(extension);
                        if (string.IsNullOrEmpty(mimeType) == false)
                        {
                            contentType = mimeType;
                        }
                    }
                }
            }

            return contentType;
        }
        #endregion

        /// <summary>
        /// Gets the preauthenticated url for the media resource.
        /// </summary>
        /// <returns>The preauthenticated url for the media resource</returns>
        public Uri GetPreAuthMediaUrl()
        {
            // The link is fetched at most once per entry: once found it is cached, and a HEAD
            // request is made only when there is media to ask about.
            if (preAuthUrl == null && Resource != null && Resource.EditMediaLink != null)
            {
                try
                {
                    // A HEAD request to the edit-media link carrying the entry's authorization;
                    // the pre-authenticated address is taken from the response's Location header.
                    WebRequest headRequest = this.CreateMediaHeadRequest();
                    using (HttpWebResponse response = (HttpWebResponse)headRequest.GetResponse())
                    {
                        // If the response has no Location header, nothing is cached and null is
                        // returned, so the next call sends another request.
                        String locationHeader = response.Headers["Location"];

                        if (string.IsNullOrEmpty(locationHeader) == false)
                        {
                            // The header must hold an absolute address; a relative one makes the
                            // Uri constructor throw, and that exception is not translated.
                            preAuthUrl = new Uri(locationHeader, UriKind.Absolute);
                        }
                    }
                }
                catch (WebException exception)
                {
                    // Only web errors are translated into the library's exception form; any other
                    // error propagates unchanged.
                    throw ExceptionUtility.FormatException(exception);
                }
            }

            // Null when the entry has no media link or the server gave no Location header.
            return preAuthUrl;
        }

        /// <summary>
        /// Gets the preauth url the media resource asynchronously
        /// </summary>
        /// <param name="userState">An object containing application-specific information, 
        /// such as a token or other state object, that is contained in the resulting
        /// PreAuthUrlEventArgs UserState property.</param>
        public void GetPreAuthMediaUrlAsync(object userState)
        {
            this.PrepareAsyncGetPreAuthUrl(userState);
            // With a cached link or no media link there is nothing to request, so the operation
            // completes at once and the event carries the cached link or null.
            if (preAuthUrl != null || Resource == null || Resource.EditMediaLink == null)
            {
                // The event still goes through the registered handler, so callers always get
                // GetPreAuthUrlCompleted, even without a network call.
                this.CompleteAsyncGetPreAuthUrl(null);
            }
            else
            {
                try
                {
                    // Built the same way as in the blocking form: a HEAD request with the entry's
                    // authorization and request headers.
                    WebRequest headRequest = this.CreateMediaHeadRequest();

                    // The response is handled on the callback; the cached link is set there before
                    // completion so the event reads the new value.
                    headRequest.BeginGetResponse(delegate(IAsyncResult asyncResult)
                    {
                        try
                        {
                            using (WebResponse response = headRequest.EndGetResponse(asyncResult))
                            {
                                // A missing header leaves the cached link as it was, so the event
                                // reports null and a later call retries.
                                String locationHeader = ((HttpWebResponse)response).Headers["Location"];
                                if (string.IsNullOrEmpty(locationHeader) == false)
                                {
                                    preAuthUrl = new Uri(locationHeader, UriKind.Absolute);
                                }
                                // Completion happens inside the using block, before the response
                                // is disposed, so the event is raised while the response is still
                                // open.
                                this.CompleteAsyncGetPreAuthUrl(null);
                            }
                        }
                        catch (WebException webException)
                        {
                            // Web errors are translated the same way as in the blocking form; any
                            // other error is passed through unchanged.
                            this.CompleteAsyncGetPreAuthUrl(ExceptionUtility.FormatException(webException));
                        }
                        catch (Exception ex)
                        {
                            this.CompleteAsyncGetPreAuthUrl(ex);
                        }
                    }, null);
                }
                catch (WebException webException)
                {
                    // Failures while starting the request are reported through the event instead
                    // of being thrown to the caller.
                    this.CompleteAsyncGetPreAuthUrl(ExceptionUtility.FormatException(webException));
                }
                catch (Exception ex)
                {
                    this.CompleteAsyncGetPreAuthUrl(ex);
                }
            }
        }

        /// <summary>
        /// Builds the HEAD request used by both pre-authenticated link lookups; Resource and its
        /// edit-media link must be non-null, which both callers check first.
        /// </summary>
        private WebRequest CreateMediaHeadRequest()
        {
            // The context is used only as a source of credentials and headers; its settings such
            // as chunking and redirects do not apply to this plain web request.
            SyndicationOperationContext context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext(true);

            WebRequest headRequest = WebRequest.Create(Resource.EditMediaLink);
            headRequest.Method = "HEAD";
            HttpWebRequest httpHeadRequest = headRequest as HttpWebRequest;
            if (httpHeadRequest != null)
            {
                httpHeadRequest.AllowAutoRedirect = false;
            }

            // Authorization is copied only when the context has one, so anonymous contexts send
            // the request without it.
            if (context.Authorization != null)
            {
                headRequest.Headers.Add("Authorization", context.Authorization);
            }

            // Every header from the context is added on top of Authorization.
            headRequest.Headers.Add(context.RequestHeaders);

            return headRequest;
        }

        /// <summary>
        /// Gets or sets the media staging area Url.
        /// </summary>
        internal Uri MediaStagingAreaUrl
        {
            // Upload methods read this value when they run, so it must be assigned before
            // UpdateMediaResource or UpdateMediaResourceAsync is called.
            get
            {
                return this.mediaStagingAreaUrl;
            }

            set
            {
                this.mediaStagingAreaUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the data entry is updated locally.
        /// </summary>
        internal bool IsUpdatedLocally
        {
            // Set by Update and OnUpdateAsync for sync entries and cleared by Reload, so it is
            // true only while local changes are unsent since the last load.
            get
            {
                return this.isUpdatedLocally;
            }

            set
            {
                this.isUpdatedLocally = value;
            }
        }

        /// <summary>
        /// Gets the initial update count.
        /// </summary>
        internal uint InitialUpdateCount
        {
            // Read-only; it changes only on Reload, where it takes the sync update count, or zero
            // for non-sync entries.
            get { return this.initialUpdateCount; }
        }

        /// <summary>
        /// Gets the MIME type.
        /// </summary>
        private string MimeType
        {
            // Used as the fallback type when a caller passes an empty media type to an update
            // method.
            get
            {
                // Null when the entry has no resource or no media yet, which leaves the upload
                // context to derive the type from the title.
                if (IsResourceNull == false && this.Resource.MediaResource != null)
                {
                    return this.Resource.MediaResource.MediaType;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A method that clients can set to when the async read media resource has completed.
        /// </summary>
        public event EventHandler<MediaResourceAsyncEventArgs> ReadMediaResourceCompleted;

        /// <summary>
        /// A method that clients can set to when the async pre auth URL has completed.
        /// </summary>
        public event EventHandler<PreAuthUrlEventArgs> GetPreAuthUrlCompleted;

        /// <summary>
        /// Raises the read media resource completed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The argument</param>
        private static void HandleReadMediaResourceComplete(
            object sender,
            MediaResourceAsyncEventArgs e)
        {
            // Static so one cached delegate serves every entry; it depends on the sender being the
            // DataEntry that started the read, and casts it to reach that entry's event.
            DataEntry dataEntry = (DataEntry)sender;
            if (dataEntry.ReadMediaResourceCompleted != null)
            {
                dataEntry.ReadMediaResourceCompleted(dataEntry, e);
            }
        }

        /// <summary>
        /// Raises the get PreAuth URL completed event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The argument</param>
        private static void HandleGetPreAuthUrlComplete(
            object sender,
            PreAuthUrlEventArgs e)
        {
            // Same pattern as the read handler: the shared static delegate casts the sender back
            // to the entry and raises that entry's event if anyone subscribed.
            DataEntry dataEntry = (DataEntry)sender;
            if (dataEntry.GetPreAuthUrlCompleted != null)
            {
                dataEntry.GetPreAuthUrlCompleted(dataEntry, e);
            }
        }

        // Prepare the Async by setting up the HandleGetPreAuthUrlComplete
        private void PrepareAsyncGetPreAuthUrl(object userState)
        {
            // The delegate is created once and reused for all entries instead of being allocated
            // on each call.
            if (handleGetPreAuthUrlComplete == null)
            {
                handleGetPreAuthUrlComplete = HandleGetPreAuthUrlComplete;
            }
            // Stores this entry, the handler and the user state, which CompleteAsyncGetPreAuthUrl
            // later reads back through AsyncManager.
            AsyncManager.PrepareAsync(this, handleGetPreAuthUrlComplete, userState);
        }

        // Complete the Async by passing the results
        private void CompleteAsyncGetPreAuthUrl(Exception e)
        {
            // The event always carries the current cached link, which may be null, together with
            // any error and the user state supplied when the operation started.
            AsyncManager.Complete(new PreAuthUrlEventArgs(this.preAuthUrl, e, AsyncManager.UserSuppliedState));
        }

        // Prepare the Async by setting up the HandleReadMediaResourceComplete
        private void PrepareAsyncReadMediaResource(object userState)
        {
            // Cached once and reused in the same way as the pre-authenticated link handler.
            if (handleReadMediaResourceComplete == null)
            {
                handleReadMediaResourceComplete = HandleReadMediaResourceComplete;
            }
            AsyncManager.PrepareAsync(this, handleReadMediaResourceComplete, userState);
        }

        // Complete the Ansync by passing the results
        private void CompleteAsyncReadMediaResource(Stream stream, Exception e)
        {
            // The stream passed here is either the response body, the caller's destination or null
            // on an early failure; the user state comes from the matching Prepare call.
            AsyncManager.Complete(new MediaResourceAsyncEventArgs(stream, e, AsyncManager.UserSuppliedState));
        }
    }
}
