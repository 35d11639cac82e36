/*
 * Wraps a news item resource as a live item. It can be created from a title or from an existing
 * resource but never updated: the synchronous and asynchronous update paths both throw
 * NotSupportedException.
 */
using System;
using Microsoft.LiveFX.ResourceModel;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// LiveItem for News items
    /// </summary>
    public sealed class NewsItem : LiveItem<NewsItemResource>
    {
        /// <summary>
        /// Construct an empty LiveItem of type NewsItem
        /// </summary>
        public NewsItem()
        {
        }

        /// <summary>
        /// Construct an new NewsItem wrapping an existing News resource
        /// </summary>
        /// <param name="resource">Resource to wrap</param>
        public NewsItem(NewsItemResource resource)
            : base(resource)
        {
        }

        /// <summary>
        /// Construct an new NewsItem wrapping an existing News resource
        /// </summary>
        /// <param name="title">Title for news item</param>
        public NewsItem(string title)
            : this(new NewsItemResource(title))
        {
        }

        /// <summary>
        /// Update not supported on NewsItem
        /// </summary>
        public override void Update()
        {
            // Callers of Update get this exception at once, and no request is made.
            throw new NotSupportedException("Update not supported on NewsItem");
        }

        /// <summary>
        /// Update not supported on NewsItem
        /// </summary>
        protected override void OnUpdateAsync()
        {
            // The asynchronous path throws as well, so neither route sends changes.
            throw new NotSupportedException("Update not supported on NewsItem");
        }
    }
}
