/*
 * Walks objects breadth-first from one root. Each dequeued object raises FoundObject, and the
 * handler can set Abort to end the walk or Skip to leave that object's children unqueued. The
 * children delegate, kept on the instance, supplies the next objects. No visited set is kept, so
 * an object reachable by several paths is reported once per path, and a cycle keeps the walk going
 * until a handler sets Abort.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.LiveFX
{
    /// <summary>
    /// Action keeps its default value until a handler sets it; only Abort and Skip change what Walk
    /// does.
    /// </summary>
    internal sealed class WalkerEventArgs<T> : EventArgs
    {
        private WalkerAction action;

        private T currentObject;

        internal WalkerEventArgs(T currentObject)
        {
            this.currentObject = currentObject;
        }

        public WalkerAction Action
        {
            get { return action; }
            set { action = value; }
        }

        public T CurrentObject
        {
            get { return currentObject; }
        }
    }

    internal sealed class Walker<T>
    {
        private WalkerEventDelegate<T> foundObject;
        private EnumerateChildrenDelegate<T> enumChildren;

        /// <summary>
        /// Synchronized accessors lock the Walker instance while the handler list changes.
        /// </summary>
        internal event WalkerEventDelegate<T> FoundObject
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { foundObject += value; } 
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { foundObject -= value;}
        }

        public Walker() { }

        /// <summary>
        /// Stores the delegate on the instance before walking, so later one-argument Walk calls
        /// reuse it.
        /// </summary>
        public void Walk(T rootObject, EnumerateChildrenDelegate<T> enumChildrenDelegate)
        {
            this.enumChildren = enumChildrenDelegate;
            Walk(rootObject);
        }

        public void Walk(T rootObject)
        {
            Queue<T> objectsToProcess = new Queue<T>();
            objectsToProcess.Enqueue(rootObject);

            while (objectsToProcess.Count > 0)
            {
                T objectToProcess = objectsToProcess.Dequeue();

                // Raise an event indicating this object needs to processed.
                WalkerEventDelegate<T> handler = foundObject;
                if (handler != null)
                {
                    WalkerEventArgs<T> args = new WalkerEventArgs<T>(objectToProcess);
                    // All handlers share one args object, so whichever handler sets Action last
                    // decides.
                    handler.Invoke(this, args);
                    
                    // Abort returns at once and drops everything still queued. Skip only moves on
                    // to the next queued object.
                    if (args.Action == WalkerAction.Abort)
                    {
                        return;
                    }

                    if (args.Action == WalkerAction.Skip)
                    {
                        continue;
                    }
                }

                // With no children delegate, only the root is reported. The delegate must return
                // an array, because foreach throws on null.
                if (enumChildren != null)
                {
                    T[] children = enumChildren.Invoke(objectToProcess);

                    foreach (T obj in children)
                    {
                        objectsToProcess.Enqueue(obj);
                    }
                }
            }
        }
    }
}
