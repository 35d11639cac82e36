/*
 * Runs scheduler callbacks by posting them to the synchronization context that was current when
 * the service was created, falling back to a default context, which queues to the thread pool,
 * when there was none.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System.Threading;

    internal sealed class SynchronizationContextThreadService : IThreadService
    {
        private SynchronizationContext syncContext;

        public SynchronizationContextThreadService()
        {
            this.syncContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// OperationStarted is paired with OperationCompleted inside the posted delegate, so the
        /// context counts each post as outstanding until it begins running.
        /// </summary>
        public void DoWork(SendOrPostCallback callback, object state)
        {
            if (this.syncContext == null)
            {
                this.syncContext = new SynchronizationContext();
            }

            this.syncContext.OperationStarted();
            this.syncContext.Post(
                (callbackState) =>
                {
                    this.syncContext.OperationCompleted();
                    callback(callbackState);
                },
                state);
        }
    }
}
