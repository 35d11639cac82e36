/*
 * Holds the one background operation an object may have running. PrepareAsync records the sender,
 * the completion handler and the user's state, and captures the caller's synchronization context;
 * Complete frees the slot and posts the handler with the given arguments to that context. A
 * second PrepareAsync before Complete is refused.
 */
namespace Microsoft.LiveFX.Client {
using System;
using System.ComponentModel;

internal sealed class LiveAsyncOperationManager {
    private AsyncOperation operation;
    private object sender;
    private Delegate handler;

    /// <summary>
    /// The state given to PrepareAsync for the running operation.
    /// </summary>
    internal object UserSuppliedState {
        get { return this.operation == null ? null : this.operation.UserSuppliedState; }
    }

    internal void PrepareAsync<TEventArgs>(object sender, EventHandler<TEventArgs> handler, object userState) where TEventArgs : EventArgs {
        lock (this) {
            if (this.operation != null) {
                throw new InvalidOperationException(StringMessages.OutstandingAsyncOperationInProgress);
            }

            this.operation = AsyncOperationManager.CreateOperation(userState);
            this.sender = sender;
            this.handler = handler;
        }
    }

    internal void Complete<TEventArgs>(TEventArgs e) where TEventArgs : EventArgs {
        AsyncOperation completed;
        object source;
        EventHandler<TEventArgs> completion;
        lock (this) {
            completed = this.operation;
            source = this.sender;
            completion = (EventHandler<TEventArgs>)this.handler;
            this.operation = null;
        }

        completed.PostOperationCompleted(delegate { completion(source, e); }, null);
    }
}
}
