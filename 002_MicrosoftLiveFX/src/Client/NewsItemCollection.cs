/*
 * Extends a news item collection with message posting and guarded removal. A collection built with
 * a parent resource can publish plain-text messages. CreateNewsItem builds a NewsItem whose
 * contexts name the parent as scope and hold the text as target, and the synchronous or
 * asynchronous add path then sends it. Both removal paths check the entry's self link first. The
 * asynchronous post reports a missing parent through the normal completion path instead of
 * throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.LiveFX.ResourceModel;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// A collection of news items
    /// </summary>
    public sealed class NewsItemCollection : LiveItemCollection<NewsItem, NewsItemResource>
    {
        /// <summary>
        /// The feed's parent resource, or null when the collection was built without one, in which
        /// case posting is refused. Its runtime type decides whether a post is a user message or an
        /// application message.
        /// </summary>
        private Resource containerResource;
        
        /// <summary>
        /// Construct a collection from another collection. This collection will contain
        /// the entries from the source collection.
        /// </summary>
        /// <param name="source">source collection</param>
        /// <param name="parent">Resource for parent for whom this news feed has been retrieved</param>
        internal NewsItemCollection(LiveItemCollection<NewsItem, NewsItemResource> source, Resource parent)
            : base(source)
        {
            containerResource = parent;
        }

        /// <summary>
        /// Delete a news entry synchronously.
        /// Normally news item does not support delete. 
        /// If news is delete from a Mesh or a MeshApplicationInstance feed, only then it is supported.
        /// Ideallly this should be an internal method, but marked as public at this time
        ///  because we don't have a way to mark entries that can be deleted vs ones that are not at the time
        /// that the query is returned; when this is possible to determine this can be internal.
        /// </summary>
        /// <param name="entry">News entry to delete</param>
        public override void Remove(NewsItem entry)
        {
            // The check runs before the base removal, so a rejected entry never reaches the
            // service.
            CheckForUnsupportedNewsItem(entry);
            base.Remove(entry);
        }

        /// <summary>
        /// Delete a news entry asynchronously
        /// Normally news item does not support delete. 
        /// If news is delete from a Mesh or a MeshApplicationInstance feed, only then it is supported.
        /// Ideallly this should be an internal method, but marked as public at this time
        ///  because we don't have a way to mark entries that can be deleted vs ones that are not at the time
        /// that the query is returned; when this is possible to determine this can be internal.
        /// </summary>
        /// <param name="entry">News entry to delete</param>
        protected override void OnRemoveAsync(NewsItem entry)
        {
            CheckForUnsupportedNewsItem(entry);
            // Same check as the synchronous path, applied before the base asynchronous removal
            // starts.
            base.OnRemoveAsync(entry);
        }

        /// <summary>
        /// If our base doesn't support operations on the type of messages, throw a not supported.
        /// </summary>
        /// <param name="entry">Messages to check for validity</param>
        private static void CheckForUnsupportedNewsItem(NewsItem entry)
        {
            // A case-insensitive substring test on the self link's path. Any path containing
            // mesh/news/ in any letter case matches and throws.
            if (entry.SelfLink.AbsolutePath.IndexOf("Mesh/News/", StringComparison.OrdinalIgnoreCase) != -1)
            {
                throw new NotSupportedException("Remove not supported on NewsItem");
            }
        }

        /// <summary>
        /// Adds the message synchronously to the channel, thereby publishing it
        /// Users can publish news message only on Mesh and MeshApplicationService NewsChannels.
        /// The LiveItem created here by the user, cannot be used to re-create another NewsItem.
        /// A NotSupportedException will be thrown in idempotency check.
        /// </summary>
        /// <param name="messageText">Text of the message</param>
        /// <returns>updated news item</returns>
        public NewsItem AddNewsMessage(string messageText)
        {
            // Without a parent resource the scope context cannot be built, so the call fails
            // before anything is created.
            if (containerResource == null)
            {
                throw new NotSupportedException("Function is supported only on MeshObject News feed");
            }

            NewsItem newsItem = this.CreateNewsItem(messageText);
            // Add takes the item by ref, so the reference returned is whatever Add leaves in
            // newsItem.
            this.Add(ref newsItem);

            return newsItem;
        }

        /// <summary>
        /// Adds the message asynchronously to the channel, thereby publishing it.  Users can publish news message only on Mesh and MeshApplicationService NewsChannels.
        /// The LiveItem created here by the user, cannot be used to re-create another NewsItem.
        /// A NotSupportedException will be thrown in idempotency check.
        /// </summary>
        /// <param name="messageText">text of the message news being posted</param>
        /// <param name="state">A user-supplied state token that will be passed to the ItemAdded event.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", 
            Justification = "Need to provide default parameter for state.")]
        public void AddNewsMessageAsync(string messageText, object state)
        {
            if (containerResource == null)
            {
                // PrepareAsyncAdd is still called so that CompleteAsyncAdd has a prepared
                // operation and user state to finish. The failure therefore reaches the caller as
                // a completed add with an error, not as a thrown exception.
                this.PrepareAsyncAdd(state);
                this.CompleteAsyncAdd(null, new NotSupportedException("Function is supported only on MeshObject and MeshApplicationService News feed"));
                return;
            }

            NewsItem newsItem = this.CreateNewsItem(messageText);
            // The user state passed here is handed on to the base add path.
            this.AddAsync(newsItem, state);
        }

        /// <summary>
        /// Create a Live Item for News.
        /// The LiveItem created here by the user cannot be used to create a new LiveItem.
        /// Any attempt to create a LiveItem using an existing will result in not supported execption.
        /// This is to ensure the idempotency check is valid - any LiveItem typed by user and posted to server shouldn't
        /// be used to create the LiveItem.
        /// </summary>
        /// <param name="messageText"> Text of the news item.</param>
        /// <returns>NewsItem object representing the given text.</returns>
        private NewsItem CreateNewsItem(string messageText)
        {
            string liveItemTitle = null;
            string containerType = null;
            string entityType = null;

            // An exact type comparison: only a MeshObjectResource container gives a user message
            // post. Every other container type, including any subclass, is treated as an
            // application instance.
            Type type = this.containerResource.GetType();

            if (type == typeof(MeshObjectResource))
            {
                liveItemTitle = "LiveMesh.UserMessagePost";
                containerType = "LiveFX/MeshObject";
                entityType = "LiveFX/MeshObject";
            }
            else
            {
                liveItemTitle = "LiveMesh.AppMessagePost";
                containerType = "LiveFX/ApplicationInstance";
                entityType = "LiveFX/ApplicationInstance";
            }

            NewsItem item = new NewsItem(liveItemTitle);
            string containerName = this.containerResource.Title;
            // The scope context holds the container's self link relative to its base URI. For
            // example, a base of root/ and a self link of root/objects/1 gives objects/1.
            Uri containerUri = this.containerResource.BaseUri.MakeRelativeUri(this.containerResource.SelfLink);
            NewsItemContext context = new NewsItemContext("Scope", containerType, containerName, containerUri, entityType);
            item.Resource.Contexts.Add(context);

            // The message text goes in a second context of kind Target, typed as plain text, with
            // no URI or entity type. The scope context is always added before it.
            NewsItemContext messageContext = new NewsItemContext("Target", "Text/Plain", messageText, null, null);
            item.Resource.Contexts.Add(messageContext);

            return item;
        }
    }
}
