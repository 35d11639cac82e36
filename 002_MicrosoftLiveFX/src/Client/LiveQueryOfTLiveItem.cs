/*
 * Base of LiveQuery<TLiveItem, TResource>: the IQueryable face over live items. It holds the
 * environment and the current expression, which LiveQueryProvider replaces as LINQ operators are
 * chained; enumerating the query runs Execute. ExecuteAsync reports through ExecuteCompleted,
 * raised by one handler per item type that finds its query through the sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// A query over live items of type TLiveItem.
    /// </summary>
    public abstract class LiveQuery<TLiveItem> : IOrderedQueryable<TLiveItem>
        where TLiveItem : LiveItem, new()
    {
        /// <summary>
        /// Completion handler shared by all queries of this item type.
        /// </summary>
        internal static EventHandler<LiveQueryEventArgs<TLiveItem>> handleExecuteComplete;

        internal readonly LiveOperatingEnvironment operatingEnvironment;

        internal Expression queryExpression;

        private LiveAsyncOperationManager asyncManager;

        internal LiveQuery(Uri url, LiveOperatingEnvironment operatingEnvironment)
        {
            this.operatingEnvironment = operatingEnvironment;
        }

        /// <summary>
        /// Raised when ExecuteAsync has finished.
        /// </summary>
        public event EventHandler<LiveQueryEventArgs<TLiveItem>> ExecuteCompleted;

        public abstract LiveItemCollectionLoadOptions LoadOptions { get; set; }

        public abstract bool HasExecuted { get; }

        public abstract bool RetryOnFailure { get; set; }

        public abstract DateTimeOffset LastUpdatedTime { get; }

        public abstract IEnumerable<TLiveItem> Entries { get; }

        internal abstract string EntityTag { get; set; }

        internal abstract int Count { get; }

        public Type ElementType
        {
            get { return typeof(TLiveItem); }
        }

        public Expression Expression
        {
            get { return this.queryExpression; }
        }

        public IQueryProvider Provider
        {
            get { return new LiveQueryProvider<TLiveItem>(this); }
        }

        internal LiveAsyncOperationManager AsyncManager
        {
            get { return this.asyncManager ?? (this.asyncManager = new LiveAsyncOperationManager()); }
        }

        public abstract IEnumerable<TLiveItem> Execute();

        public abstract void ExecuteAsync(object state);

        public abstract Uri ToUri();

        public IEnumerator<TLiveItem> GetEnumerator()
        {
            return this.Execute().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        internal void SetExpression(Expression expression)
        {
            this.queryExpression = expression;
        }

        internal static void ExecutionCompleteHandler(object sender, LiveQueryEventArgs<TLiveItem> e)
        {
            EventHandler<LiveQueryEventArgs<TLiveItem>> handler = ((LiveQuery<TLiveItem>)sender).ExecuteCompleted;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
