/*
 * Provides a List<T> that tells a listener about items entering and leaving it. Add, AddRange,
 * InsertRange, RemoveRange and the interface-level Insert, RemoveAt and Remove change the list
 * first and then report each affected item. The interface-level Clear reports each item before
 * emptying the list. The listener may be given in the constructor or assigned later; while it is
 * null, no notifications are sent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    /// <summary>
    /// We use this ObservableList since it provides the ItemAdded and ItemRemoved 
    /// notifications.  The above notifications provide an easy way to track the 
    /// container on each child and the resource that it belongs to.  Further presence
    /// of the owning resource, can be used to quickly add or remove attached references
    /// from the child.  The Added and Removed notifications being there added, we can avoid
    /// the additional call and logic when getting or setting the owner of our child resources. 
    /// We will just need to hookup the appropriate 'listener' in our owning resources' constructor.
    /// </summary>
    [CollectionDataContract]
    internal abstract class ObservableList<T> : List<T>, IList<T>, ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable
    {
        /// <summary>
        /// Null after the parameterless constructor used by deserialization; every notifying method
        /// checks it before calling.
        /// </summary>
        private ICollectionChangeListener<T> listener;

        internal ObservableList()
        {
        }

        /// <summary>
        /// Rejects a null listener, so a list built this way starts with a listener to notify.
        /// </summary>
        internal ObservableList(ICollectionChangeListener<T> listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            this.listener = listener;
        }

        internal ICollectionChangeListener<T> Listener
        {
            get
            {
                return this.listener;
            }
            set
            {
                this.listener = value;
            }
        }

        public void AddRange(IEnumerable<T> collection)
        {
            this.InsertRange(this.Count, collection);
        }

        /// <summary>
        /// The sequence is enumerated once into a copy, which is used by the base insert and to
        /// notify, and ItemAdded runs only after all items are in the list.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            List<T> items = new List<T>(collection);
            base.InsertRange(index, items);

            foreach (T item in items)
            {
                if (this.listener != null)
                {
                    this.listener.ItemAdded(item);
                }
            }
        }

        public void RemoveRange(int index, int count)
        {
            // Removed items are copied out first because their positions hold other items
            // afterward; for index 2 and count 3, the items at 2, 3 and 4 are saved, removed, then
            // reported in that order.
            T[] removedItems = new T[count];
            base.CopyTo(index, removedItems, 0, count);
            base.RemoveRange(index, count);

            foreach (T item in removedItems)
            {
                if (this.listener != null)
                {
                    this.listener.ItemRemoved(item);
                }
            }
        }

        #region IList<T> Members

        int IList<T>.IndexOf(T item)
        {
            return base.IndexOf(item);
        }

        void IList<T>.Insert(int index, T item)
        {
            base.Insert(index, item);
            if (this.listener != null)
            {
                this.listener.ItemAdded(item);
            }
        }

        void IList<T>.RemoveAt(int index)
        {
            // The item is read before removal so it can still be reported after its slot is gone.
            T removedItem = this[index];
            this.RemoveAt(index);
            if (this.listener != null)
            {
                this.listener.ItemRemoved(removedItem);
            }
        }

        T IList<T>.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                T oldItem = this[index];
                this[index] = value;
                if (this.listener != null)
                {
                    this.listener.ItemRemoved(oldItem);
                    this.listener.ItemAdded(value);
                }
            }
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Hides List&lt;T&gt;.Add, so notification happens when the call goes through this type or
        /// through ICollection&lt;T&gt;.
        /// </summary>
        public void Add(T item)
        {
            base.Add(item);
            if (this.listener != null)
            {
                this.listener.ItemAdded(item);
            }
        }

        void ICollection<T>.Clear()
        {
            if (this.listener != null)
            {
                // Each child is reported while it is still in the list, so the listener sees items
                // that are about to go.
                foreach (T childItem in this)
                {
                    this.listener.ItemRemoved(childItem);
                }
            }

            base.Clear();
        }

        bool ICollection<T>.Contains(T item)
        {
            return base.Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            base.CopyTo(array, arrayIndex);
        }

        int ICollection<T>.Count
        {
            get { return this.Count; }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<T>.Remove(T item)
        {
            // The listener hears only about items that were actually found and removed; a missing
            // item returns false with no callback.
            if (base.Remove(item))
            {
                if (this.listener != null)
                {
                    this.listener.ItemRemoved(item);
                }

                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // The cast boxes List<T>'s struct enumerator, which implements both enumerator
            // interfaces.
            return (IEnumerator<T>)this.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (System.Collections.IEnumerator)this.GetEnumerator();
        }

        #endregion
    }
}
