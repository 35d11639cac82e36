/*
 * Keeps a set of pending local entries, new or marked deleted, and merges it with loaded entries
 * that were edited in place; together they are sent to the feed store as one FeedSync feed, either
 * blocking or through the async manager. Before sending, each changed entry gets one new history
 * record under the collection's modifier name, and a successful response reloads the collection
 * and clears the pending set. Media adds first upload a stream to the staging area and then add an
 * entry that links to it. The static history helpers increment update counts, pick sequence
 * numbers and fold conflict histories into the local item.
 */
namespace Microsoft.LiveFX.Client
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.ServiceModel.Syndication;
    using System.Xml.Linq;
    using Microsoft.LiveFX.Client;
    using Microsoft.LiveFX.ResourceModel;
    using Microsoft.Web.Clients;
    using Microsoft.Web.FeedSync;

    public sealed class SyncEntryCollection : LiveItemCollection<DataEntry, DataEntryResource>
    {
        /// <summary>
        /// Used as a set of pending entries: the values are always null and only the keys matter.
        /// Dictionary.Add throws on a duplicate key, so adding or removing the same entry twice
        /// before a sync fails.
        /// </summary>
        private Dictionary<DataEntry, object> localEntries;
        /// <summary>
        /// Staging area that media uploads go to before their entry is added; it must be set before
        /// any media Add or AddAsync call.
        /// </summary>
        private Uri mediaStagingAreaUrl;

        /// <summary>
        /// Fallback modifier name, a GUID made on first use when By is unset, so unnamed edits from
        /// one collection instance share one history author.
        /// </summary>
        private string randomBy;
        private string by;

        private EventHandler<AsyncCompletedEventArgs> synchronizeCompleted;

        /// <summary>
        /// Static so one cached delegate serves every instance; HandleSynchronizeComplete finds the
        /// right collection through the sender.
        /// </summary>
        private static EventHandler<AsyncCompletedEventArgs> handleSynchronizeComplete;

        internal SyncEntryCollection(LiveItemCollection<DataEntry, DataEntryResource> source) : base(source)
        {
            this.localEntries = new Dictionary<DataEntry, object>();
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/By/*' />
        public string By
        {
            get { return this.by; }
            set { this.by = value; }
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/MediaStagingAreaUrl/*' />
        internal Uri MediaStagingAreaUrl
        {
            get
            {
                return this.mediaStagingAreaUrl;
            }

            set
            {
                this.mediaStagingAreaUrl = value;
            }
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/SynchronizeCompleted/*' />
        public event EventHandler<AsyncCompletedEventArgs> SynchronizeCompleted
        {
            // The synchronized attribute takes the instance lock, so concurrent subscribe and
            // unsubscribe calls on the private delegate field do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.synchronizeCompleted += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.synchronizeCompleted -= value;
            }
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/Synchronize/*' />
        public void Synchronize()
        {
            SyndicationOperationContext context;
            SyndicationFeed syncFeed;
            // PrepareForSync leaves both outputs null when nothing changed; in that case no
            // request is sent and no change notification is raised.
            this.PrepareForSync(out context, out syncFeed);
            if (syncFeed == null)
            {
                return;
            }

            SyndicationFeed responseFeed = FeedSyncClient.SynchronizeFeed(this.SelfLink, syncFeed, context);
            if (context.WasOperationSuccessful == false)
            {
                // A failed response throws before Reload, so the pending set and local histories
                // stay intact for a retry.
                throw ExceptionUtility.FormatException(context);
            }

            this.Reload(responseFeed, context);
            this.OnMeshItemCollectionChanged(this, context, LiveItemCollectionChangeType.Synchronized);
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/SynchronizeAsync/*' />
        public void SynchronizeAsync(object state)
        {
            // The async operation is registered before any work starts, so a synchronous failure
            // can still be reported through CompleteAsyncSynchronize rather than thrown to the
            // caller.
            this.PrepareAsyncSynchronize(state);
            try
            {
                this.OnSynchronizeAsync();
            }
            catch (Exception exception)
            {
                this.CompleteAsyncSynchronize(exception);
            }
        }

        private void OnSynchronizeAsync()
        {
            SyndicationOperationContext context;
            SyndicationFeed syncFeed;
            this.PrepareForSync(out context, out syncFeed);
            if (syncFeed == null)
            {
                // With nothing to send, the operation still completes, with no error, so
                // SynchronizeCompleted is raised in every case.
                this.CompleteAsyncSynchronize(null);
                return;
            }

            FeedSyncClient.SynchronizeFeedAsync(this.SelfLink, syncFeed, context, (response, responseContext) =>
            {
                Exception exception = null;
                try
                {
                    if (responseContext.WasOperationSuccessful)
                    {
                        this.Reload(response, context);
                        this.OnMeshItemCollectionChanged(this, context, LiveItemCollectionChangeType.Synchronized);
                    }
                    else
                    {
                        exception = ExceptionUtility.FormatException(responseContext);
                    }
                }
                catch (Exception caught)
                {
                    exception = caught;
                }
                finally
                {
                    // We complete all outstanding requests
                    this.CompleteAsyncSynchronize(exception);
                }
            });
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/Add/*' />
        public override void Add(ref DataEntry entry)
        {
            // Only new entries may be added; existing entries are changed in place and picked up
            // by PrepareForSync through IsUpdatedLocally.
            if (entry.IsLoaded == true)
            {
                throw new InvalidOperationException("This operation is not valid on an already existing entry");
            }

            if (entry.Resource.Sync == null)
            {
                // A fresh entry gets a GUID sync id with an update count of 1 and one history
                // record with sequence 1, authored by DefaultBy.
                entry.Resource.Sync = new Sync(Guid.NewGuid().ToString(), 1);
                entry.Resource.Sync.Histories.Insert(0, new History(1, DateTimeOffset.Now, this.DefaultBy));
            }
            else if (entry.Resource.Sync.Updates != 1)
            {
                // while we can internally set this value to whatever we want we don't let 
                // the user do it since all sync entries are assumed to have been marked as new in the ctor
                throw new InvalidOperationException("The number of updates for an entry being added must be 1");
            }

            // Nothing is sent here; the entry waits in the pending set until the next Synchronize.
            this.localEntries.Add(entry, null);
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/OnAddAsync/*' />
        protected override void OnAddAsync(DataEntry entry)
        {
            // Add finishes synchronously, so the async variant completes straight after it; an
            // exception from Add propagates to the caller of the base async method.
            this.Add(ref entry);
            this.CompleteAsyncAdd(entry, null);
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/Remove/*' />
        public override void Remove(DataEntry entry)
        {
            if (entry.IsLoaded == false)
            {
                throw new InvalidOperationException("This operation is valid only on an already existing sync entry");
            }

            Sync sync = entry.Resource.Sync;
            // The check is true while Updates has not passed the count it had when loaded. For
            // example, with InitialUpdateCount 3 and Updates 3, the entry gets one new history
            // record and Updates becomes 4. If it was already edited and bumped to 4, no second
            // record is added.
            if (entry.InitialUpdateCount + 1 > sync.Updates)
            {
                // we modified the entry locally so we need to update the local version since the 
                // user may decide not to sync after deleting this entry
                UpdateItem(entry.Resource, DateTimeOffset.Now, this.DefaultBy, true);
            }

            // The delete is only a flag on the sync metadata; the entry is sent with it set on the
            // next sync.
            sync.Deleted = true;
            this.localEntries.Add(entry, null);
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/OnRemoveAsync/*' />
        protected override void OnRemoveAsync(DataEntry entry)
        {
            this.Remove(entry);
            this.CompleteAsyncOperation(null);
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/ExcludeFromSync/*' />
        public void ExcludeFromSync(DataEntry entry)
        {
            // Clearing the flag and dropping the entry from the pending set keeps PrepareForSync
            // from sending it, whether it was added, removed or edited.
            entry.IsUpdatedLocally = false;
            this.localEntries.Remove(entry);
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/AddMediaResource/*' />
        public DataEntry Add(Uri externalmediaUrl, string mimeType)
        {
            // The downloaded stream is disposed once the synchronous upload inside the other
            // overload returns.
            using (Stream mediaResource = DataEntry.GetExternalMedia(externalmediaUrl))
            {
                return this.Add(mediaResource, externalmediaUrl.ToString(), mimeType);
            }
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/AddMediaResource1/*' />
        public DataEntry Add(Stream mediaResource, string slug, string mimeType)
        {
            // The upload returns a link to the staged media; the new entry gets only that link
            // plus the slug, and Add then gives it fresh sync metadata.
            SyndicationLink mediaUri = DataEntry.UploadMediaResourceToStagingArea(this.mediaStagingAreaUrl, slug, this.LiveOperatingEnvironment, mediaResource, mimeType);
            DataEntry entry = new DataEntry(slug);
            entry.Resource.Links.Add(mediaUri);
            this.Add(ref entry);
            return entry;
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/AddAsyncMediaResource/*' />
        public void AddAsync(Uri externalmediaUrl, string mimeType, object state)
        {
            this.PrepareAsyncAdd(state);
            try
            {
                // On success the stream passes to the upload with closeStream true, so the upload
                // callback closes it. On a download error, or if starting the upload throws, the
                // stream is closed and the add completes with that error.
                DataEntry.GetExternalMediaAsync(externalmediaUrl, (mediaResource, exception) =>
                {
                    if (exception == null)
                    {
                        try
                        {
                            this.OnAddAsync(mediaResource, externalmediaUrl.ToString(), mimeType, true);
                        }
                        catch (Exception caught)
                        {
                            exception = caught;
                        }
                    }

                    if (exception != null)
                    {
                        if (mediaResource != null)
                        {
                            mediaResource.Close();
                        }

                        this.CompleteAsyncAdd(null, exception);
                    }
                });
            }
            catch (Exception exception)
            {
                this.CompleteAsyncAdd(null, exception);
            }
        }

        /// <include file='../Microsoft.LiveFX.Client.Docs/SyncEntryCollection.xml' path='docs/members[@name="SyncEntryCollection"]/AddAsyncMediaResource1/*' />
        public void AddAsync(Stream mediaResource, string slug, string mimeType, object state)
        {
            this.PrepareAsyncAdd(state);

            try
            {
                this.OnAddAsync(mediaResource, slug, mimeType);
            }
            catch (Exception exception)
            {
                this.CompleteAsyncAdd(null, exception);
            }
        }

        private void OnAddAsync(Stream mediaResource, string slug, string mimeType)
        {
            // The caller owns this stream, so it is left open after the upload.
            this.OnAddAsync(mediaResource, slug, mimeType, false);
        }

        private void OnAddAsync(Stream mediaResource, string slug, string mimeType, bool closeStream)
        {
            DataEntry.UploadMediaResourceToStagingAreaAsync(this.mediaStagingAreaUrl, slug, this.LiveOperatingEnvironment, mediaResource, mimeType, (link, exception) =>
            {
                DataEntry entry = null;
                try
                {
                    // A failed upload completes with a null entry and the upload's error; no entry
                    // is added locally.
                    if (exception == null)
                    {
                        entry = new DataEntry(slug);
                        entry.Resource.Links.Add(link);
                        this.Add(ref entry);
                    }
                }
                catch (Exception caught)
                {
                    exception = caught;
                }
                finally
                {
                    if (closeStream)
                    {
                        if (mediaResource != null)
                        {
                            mediaResource.Close();
                        }
                    }

                    // Runs after every upload callback, so each AddAsync reports completion
                    // exactly once.
                    this.CompleteAsyncAdd(entry, exception);
                }
            });
        }

        internal override void Reload(ResourceCollection<DataEntryResource> resourceCollection, string eTag, int count)
        {
            base.Reload(resourceCollection, eTag, count);
            // After the server state is reloaded the pending adds and deletes no longer apply, so
            // they are dropped.
            this.localEntries.Clear();
        }

        private string DefaultBy
        {
            get
            {
                // An explicit By always wins; randomBy is only made and used while By is null.
                if (this.by == null)
                {
                    if (this.randomBy == null)
                    {
                        this.randomBy = Guid.NewGuid().ToString();
                    }

                    return this.randomBy;
                }

                return this.by;
            }
        }

        private void PrepareForSync(out SyndicationOperationContext context, out SyndicationFeed syncFeed)
        {
            List<SyndicationItem> itemsToSend = new List<SyndicationItem>();
            // Pending adds and deletes go first and as they are; their history was already set by
            // Add or Remove.
            foreach (DataEntry entry in this.localEntries.Keys)
            {
                itemsToSend.Add(entry.Resource.ToSyndicationItem());
            }

            foreach (DataEntry entry in this.Entries)
            {
                object dummy;
                // Entries already in the pending set were queued above, and skipping them here
                // keeps any entry from being sent twice.
                if (this.localEntries.TryGetValue(entry, out dummy) == false)
                {
                    Sync sync = entry.Resource.Sync;
                    if (entry.IsUpdatedLocally)
                    {
                        // Adds at most one history record per load cycle, as in Remove, so calling
                        // Synchronize again after a failed attempt does not stack extra updates.
                        if (entry.InitialUpdateCount + 1 > sync.Updates)
                        {
                            UpdateItem(entry.Resource, DateTimeOffset.Now, this.DefaultBy, true);

                            // if the serevr merges the item when we are updating it it sends us sync metadata 
                            // that has the delete flag set to true and we must reset that
                            sync.Deleted = false;
                        }

                        itemsToSend.Add(entry.Resource.ToSyndicationItem());
                    }
                }
            }

            // An empty change set is signalled to callers by null outputs rather than an empty
            // feed.
            if (itemsToSend.Count <= 0)
            {
                syncFeed = null;
                context = null;
                return;
            }

            syncFeed = new SyndicationFeed(itemsToSend);
            context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext("application/atom+xml;type=feed",
                typeof(SyndicationFeed),
                "application/atom+xml;type=feed",
                false);
            // For a non-loopback self link the request body is streamed in chunks instead of being
            // buffered whole in memory; loopback requests keep the default settings.
            if (this.SelfLink.IsLoopback == false)
            {
#pragma warning disable 612
                context.SendChunked = true;
#pragma warning restore 612
                context.AllowWriteStreamBuffering = false;
            }
        }

        /// <summary>
        /// Resolves a conflicting item by removing the specified conflict item from the conflicts collection and
        /// merging the history of the conflict item into the history of the local item.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown if conflict item is not present in local item's conflict list.</exception>
        internal static void ResolveConflict(IFeedSyncItem localItem, IFeedSyncItem conflictItem)
        {
            // Remove returns false when the item is absent, and that becomes the
            // ArgumentException; nothing else has changed at that point.
            if (!localItem.Sync.Conflicts.Remove(conflictItem))
            {
                throw new ArgumentException("The specified conflict item must be in the resolved item's conflicts list");
            }

            AddConflictHistories(localItem, conflictItem);
        }

        /// <summary>Merges the history of a conflict item into the history of a local item if not already subsumed.</summary>
        internal static void AddConflictHistories(IFeedSyncItem localItem, IFeedSyncItem conflictItem)
        {
            // Add any conflicted histories that the item doesn't already contain
            foreach (History conflictHistory in conflictItem.Sync.Histories)
            {
                bool isSubsumed = false;

                // A conflict history is skipped if any local history subsumes it, so only
                // histories the local item lacks are merged.
                foreach (History history in localItem.Sync.Histories)
                {
                    if (conflictHistory.IsSubsumedBy(history))
                    {
                        isSubsumed = true;
                        break;
                    }
                }

                if (!isSubsumed)
                {
                    // Index 0 holds the local item's newest history, so inserting at 1 keeps that
                    // record on top. With a single local history the item is appended, which puts
                    // it in the same place.
                    if (localItem.Sync.Histories.Count > 1)
                    {
                        // Insert conflict history between first and second entries
                        localItem.Sync.Histories.Insert(1, conflictHistory);
                    }
                    else
                    {
                        // Insert conflict history at the end on the collection
                        localItem.Sync.Histories.Add(conflictHistory);
                    }
                }
            }
        }

        // PRIVATE HISTORY UPDATE METHODS

        private static void UpdateItem(IFeedSyncItem item, DateTimeOffset? when, string by, bool sparsePurge)
        {
            // A history record needs either a time or an author; both missing is rejected before
            // anything changes.
            if (when == null && String.IsNullOrEmpty(by))
            {
                throw new ArgumentException("A non-empty 'by' must be specified if 'when' is null");
            }

            // Remove histories of the specified modifier
            if (sparsePurge && !String.IsNullOrEmpty(by))
            {
                int index;

                // Stepping the index back after RemoveAt rechecks the element that moved into the
                // freed slot. For example, histories [A, A, B] purged for A become [B].
                for (index = 0; index < item.Sync.Histories.Count; index++)
                {
                    if (item.Sync.Histories[index].By == by)
                    {
                        item.Sync.Histories.RemoveAt(index);
                        index--;
                    }
                }
            }

            // Update the update count (and implicitly in the history; new value is last update + 1)
            item.Sync.Updates++;
            // The starting sequence is the new update count. For example, with Updates 3 going to
            // 4 and a remaining history by the same author with sequence 5, the loop raises the
            // sequence to 6. After a sparse purge no such history is left, so the sequence stays
            // 4.
            uint sequence = item.Sync.Updates;

            // If "by" specified, use next available sequence of that "by" (OPTIONAL)
            if (!String.IsNullOrEmpty(by))
            {
                // Find next available sequence number for the specified "by" in history, and potentially update with new sequence
                foreach (History history in item.Sync.Histories)
                {
                    if (history.By == by && history.Sequence >= sequence)
                    {
                        sequence = history.Sequence + 1;
                    }
                }

                // Remove all conflicts made by the same "by"
                for (int index = item.Sync.Conflicts.Count - 1; index >= 0; index--)
                {
                    if (item.Sync.Conflicts[index].Sync.TopMostHistory.By == by)
                    {
                        item.Sync.Conflicts.RemoveAt(index);
                    }
                }
            }

            // Insert new history
            item.Sync.Histories.Insert(0, new History(sequence, when, by));
        }

        private void PrepareAsyncSynchronize(object state)
        {
            // The delegate is built once and cached in the static field, then reused for every
            // instance and call.
            if (handleSynchronizeComplete == null)
            {
                handleSynchronizeComplete = new EventHandler<AsyncCompletedEventArgs>(HandleSynchronizeComplete);
            }

            AsyncManager.PrepareAsync(this, handleSynchronizeComplete, state);
        }

        private void CompleteAsyncSynchronize(Exception e)
        {
            // The cancelled flag is always false; the state passed to PrepareAsyncSynchronize is
            // handed back in the event args.
            AsyncManager.Complete(new AsyncCompletedEventArgs(e, false, AsyncManager.UserSuppliedState));
        }

        private static void HandleSynchronizeComplete(object sender, AsyncCompletedEventArgs e)
        {
            // The sender is the collection that was given to PrepareAsync, so the cast recovers
            // the instance whose subscribers should be notified.
            SyncEntryCollection collection = (SyncEntryCollection) sender;
            if (collection.synchronizeCompleted != null)
            {
                collection.synchronizeCompleted(sender, e);
            }
        }
    }
}
