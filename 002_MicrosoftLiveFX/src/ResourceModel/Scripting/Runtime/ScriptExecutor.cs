/*
 * Runs a script's statements one work item at a time on a thread service taken from the script's
 * services. The root statement is scheduled once, along with a completion delegate. Child
 * statements, web-operation callbacks, aborts and completion callbacks are each wrapped as a work
 * item and handed to the nested scheduler. The scheduler keeps a current item plus a linked list:
 * pushed work runs next, while enqueued work waits at the tail. After each item runs,
 * OnExecuteWorkItem reads the returned status to abort or close the owning statement. Once the
 * scheduler drains with the root closed, the completion delegate receives any exception that
 * reached the root.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel.Syndication;
    using System.Threading;
    using Microsoft.Web.Clients;

    /// <summary>
    /// Acts as the service provider for scheduled statements; every lookup is forwarded to the
    /// script, so statements see exactly the services the script was given.
    /// </summary>
    internal sealed class ScriptExecutor : IServiceProvider
    {
        /// <summary>
        /// Created in the constructor; it needs an IThreadService from the script, so constructing
        /// an executor for a script lacking one throws InvalidOperationException.
        /// </summary>
        private readonly Scheduler scheduler;

        /// <summary>
        /// Set only by ScheduleRootStatement and invoked at most once per root closure from
        /// OnSchedulerIdle.
        /// </summary>
        private Action<Exception> onScriptCompleted;
        private Statement rootStatement;
        /// <summary>
        /// Holds the exception of an abort that reached a statement with no parent; it stays null
        /// when the script ends normally and is what the completion delegate receives.
        /// </summary>
        private Exception executionException;
        /// <summary>
        /// Set when the root closes; the completion delegate is deferred until the scheduler has no
        /// work left, so anything still queued runs before the script is reported complete.
        /// </summary>
        private bool completeRootStatement;

        public ScriptExecutor(ResourceScript script)
        {
            if (script == null)
            {
                throw new ArgumentNullException("script");
            }

            this.Script = script;
            // Must come after Script is assigned, because the scheduler resolves its thread
            // service through this executor's GetService, which reads Script.
            this.scheduler = new Scheduler(this);
        }

        public ResourceScript Script { get; private set; }

        /// <summary>
        /// A second call throws even if the first root has already finished, so one executor runs
        /// exactly one root statement.
        /// </summary>
        public void ScheduleRootStatement(Statement statement, Action<Exception> scriptCompleted)
        {
            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            if (scriptCompleted == null)
            {
                throw new ArgumentNullException("scriptCompleted");
            }

            if (this.rootStatement != null)
            {
                throw new InvalidOperationException("Cannot schedule root statement more than once.");
            }

            this.onScriptCompleted = scriptCompleted;
            this.rootStatement = statement;
            // Preparation happens before the work item is pushed, so the statement is ready by the
            // time the scheduler thread can pick it up.
            this.rootStatement.PrepareForExecution(this);
            this.scheduler.PushWork(new WorkItem(this.rootStatement));
        }

        public void ScheduleStatement(Statement statement)
        {
            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            this.ScheduleStatement(statement, null);
        }

        /// <summary>
        /// When the statement has a parent, a non-null callback's delegate target must be that
        /// parent, because completion is delivered back to it; a null callback means the parent is
        /// not notified. Parentless statements keep no callback at all.
        /// </summary>
        public void ScheduleStatement(Statement statement, CompletionCallback onCompleted)
        {
            if (statement.Parent != null)
            {
                if (onCompleted != null && statement.Parent != onCompleted.Target)
                {
                    throw new ArgumentException("Target of the CompletionCallback onCompleted must be the parent of the statement");
                }

                // Registering the child is what later blocks the parent from closing, since
                // CompleteStatement throws while a compound statement still has executing
                // children.
                statement.CompletionCallback = onCompleted;
                statement.Parent.AddExecutingChildStatement(statement);
            }

            statement.PrepareForExecution(this);
            // Pushed rather than enqueued, so a newly scheduled child runs before work that was
            // already waiting, giving depth-first execution.
            this.scheduler.PushWork(new WorkItem(statement));
        }

        /// <summary>
        /// The callback is wrapped first so its owning statement can be checked; a callback
        /// arriving after that statement stopped executing, for example after an abort, is dropped
        /// silently. Accepted callbacks go to the tail behind pending work.
        /// </summary>
        public void ScheduleWebOperation(AsyncWebOperationCallback callback)
        {
            var workItem = new WorkItem(callback);
            if (workItem.OwningStatement.ExecutionStatus != StatementExecutionStatus.Executing)
            {
                return;
            }

            this.scheduler.EnqueueWork(workItem);
        }

        /// <summary>
        /// Aborts are ignored for statements that are not executing, which keeps repeated aborts of
        /// an already closed or faulting statement from running twice.
        /// </summary>
        public void ScheduleAbortStatement(Statement statement, Exception exception, Statement exceptionSource)
        {
            if (statement.ExecutionStatus != StatementExecutionStatus.Executing)
            {
                return;
            }

            this.scheduler.EnqueueWork(new WorkItem(statement, exception, exceptionSource));
        }

        /// <summary>
        /// The scheduler stops accepting work and its loop returns at the next check without
        /// calling OnSchedulerIdle, so the completion delegate is not invoked after termination; an
        /// item already running still finishes.
        /// </summary>
        public void Terminate()
        {
            this.scheduler.Terminate();
        }

        public object GetService(Type serviceType)
        {
            return this.Script.GetService(serviceType);
        }

        public T GetService<T>()
        {
            return (T)this.GetService(typeof(T));
        }

        /// <summary>
        /// Runs on the scheduler's loop. NotStarted is rejected as invalid. Faulting with its own
        /// exception aborts the owning statement with it, and Faulting without one reuses the
        /// exception a child left on the owning compound statement. Closed completes the statement.
        /// Any other status leaves the statement open to wait for further work items.
        /// </summary>
        private void OnExecuteWorkItem(WorkItem workItem)
        {
            StatementExecutionStatus returnStatus = workItem.Execute();
            if (returnStatus == StatementExecutionStatus.NotStarted)
            {
                throw new InvalidOperationException("Return status from Execute() cannot be NotStarted.");
            }

            // Example: a child aborted with exception E stores E on its parent; when the parent's
            // next work item returns Faulting with no exception, the inner branch aborts the
            // parent with E, so the error climbs one level per work item until the root records
            // it.
            if (returnStatus == StatementExecutionStatus.Faulting)
            {
                if (workItem.Exception != null)
                {
                    this.AbortStatement(workItem.OwningStatement, workItem.Exception, workItem.OriginalExceptionSource);
                }
                else if (workItem.OwningStatement.ExecutionStatus == StatementExecutionStatus.Executing)
                {
                    if (!(workItem.OwningStatement is CompoundStatement))
                    {
                        throw new InvalidOperationException("The OwningStatement must be a CompoundStatement.");
                    }

                    this.AbortStatement(workItem.OwningStatement, (workItem.OwningStatement as CompoundStatement).PropagatedException, (workItem.OwningStatement as CompoundStatement).OriginalExceptionSource);
                }
            }
            else if (returnStatus == StatementExecutionStatus.Closed)
            {
                // A Closed result from an abort work item is completed as faulted even if the
                // statement's own status is not Faulting.
                this.CompleteStatement(workItem.OwningStatement, workItem.Type == WorkItemType.Abort);
            }
        }

        // Try and abort the statement, which in turn tries to abort all unclosed child statements.
        private void AbortStatement(Statement statement, Exception reason, Statement exceptionSource)
        {
            // Force closure of aborted statements since their children might take a while to return.
            if (statement.AbortStatement(reason, exceptionSource) == StatementExecutionStatus.Closed)
            {
                // If the statement closes at once, it is completed right away as faulted;
                // otherwise it stays open and is completed later when one of its work items
                // returns Closed.
                this.CompleteStatement(statement, true);
            }

            // Propagate exception to parent which in turn will abort all its
            // non-executing children.
            if (statement.Parent != null)
            {
                // The parent is not aborted here; it only records the exception and its source,
                // which OnExecuteWorkItem picks up when the parent's next work item returns
                // Faulting.
                statement.Parent.PropagatedException = reason;
                statement.Parent.OriginalExceptionSource = exceptionSource;
            }
            else
            {
                // Only the root has no parent, so this becomes the value handed to the completion
                // delegate.
                this.executionException = reason;
            }
        }

        /// <summary>
        /// Closes a statement after removing it from its parent's executing set; the result is
        /// Faulted when the status was Faulting or the caller reports an abort, otherwise
        /// Succeeded.
        /// </summary>
        private void CompleteStatement(Statement statement, bool aborted)
        {
            if (statement is CompoundStatement && (statement as CompoundStatement).HasExecutingChildStatements)
            {
                throw new InvalidOperationException("Cannot close statement when there are active children running.");
            }

            // Explicitly remove the statement from its parent's list.
            if (statement.Parent != null)
            {
                statement.Parent.RemoveExecutingChildStatement(statement);
            }

            if (statement.ExecutionStatus == StatementExecutionStatus.Faulting || aborted)
            {
                statement.ExecutionResult = StatementExecutionResult.Faulted;
            }
            else
            {
                statement.ExecutionResult = StatementExecutionResult.Succeeded;
            }

            statement.ExecutionStatus = StatementExecutionStatus.Closed;
            // Root closure only sets a flag, while any other statement gets its completion
            // callback pushed so that its parent reacts before work already queued.
            if (statement == this.rootStatement)
            {
                this.completeRootStatement = true;
            }
            else
            {
                this.ScheduleCompletionCallback(statement);
            }
        }

        /// <summary>
        /// Called by the scheduler after its queue runs dry; the flag is cleared before the
        /// delegate runs, so a later idle pass cannot report completion twice.
        /// </summary>
        internal void OnSchedulerIdle()
        {
            if (this.completeRootStatement && (this.onScriptCompleted != null))
            {
                this.completeRootStatement = false;
                this.onScriptCompleted(this.executionException);
            }
        }

        /// <summary>
        /// Returns true only for the four runtime exception types tested; every other exception
        /// counts as non-fatal.
        /// </summary>
        internal static bool IsFatalException(Exception e)
        {
            return e is OutOfMemoryException || e is ExecutionEngineException || e is StackOverflowException || e is ThreadAbortException;
        }

        /// <summary>
        /// Nothing is scheduled for a statement without a callback, which is always the case for
        /// parentless statements.
        /// </summary>
        private void ScheduleCompletionCallback(Statement completedStatement)
        {
            if (completedStatement.CompletionCallback != null)
            {
                this.scheduler.PushWork(new WorkItem(completedStatement.CompletionCallback, completedStatement));
            }
        }

        /// <summary>
        /// Work list with a single consumer. currentWorkItem is the next item to run and
        /// workItemQueue holds the rest in order. All access goes through schedulerLock, and
        /// isRunning ensures only one processing loop is posted to the thread service at a time.
        /// </summary>
        private class Scheduler
        {
            /// <summary>
            /// Static and created once, so every DoWork call reuses the same delegate and passes
            /// the scheduler as state.
            /// </summary>
            private static SendOrPostCallback onScheduledWorkCallback = new SendOrPostCallback(OnScheduledWork);

            private readonly IThreadService threadService;
            private readonly ScriptExecutor statementExecutor;
            private readonly object schedulerLock;

            private WorkItem currentWorkItem;
            private LinkedList<WorkItem> workItemQueue;
            private bool isRunning;
            private bool shouldTerminate;

            public Scheduler(ScriptExecutor statementExecutor)
            {
                this.statementExecutor = statementExecutor;
                this.threadService = this.statementExecutor.GetService(typeof(IThreadService)) as IThreadService;
                if (this.threadService == null)
                {
                    throw new InvalidOperationException(string.Format("Service type '{0}' required to execute mesh script could not be found.", typeof(IThreadService).FullName));
                }

                this.schedulerLock = new object();
            }

            /// <summary>
            /// Makes the new item the next to run by moving the current one back to the front of
            /// the list. Example: with current A and list [B], pushing C gives current C and list
            /// [A, B], so the order becomes C, A, B.
            /// </summary>
            public void PushWork(WorkItem workItem)
            {
                lock (this.schedulerLock)
                {
                    if (this.shouldTerminate)
                    {
                        return;
                    }

                    if (this.currentWorkItem == null)
                    {
                        this.currentWorkItem = workItem;
                    }
                    else
                    {
                        if (this.workItemQueue == null)
                        {
                            this.workItemQueue = new LinkedList<WorkItem>();
                        }

                        this.workItemQueue.AddFirst(this.currentWorkItem);
                        this.currentWorkItem = workItem;
                    }

                    // A loop is started only when none is running; a running loop picks up the new
                    // item on its next pass.
                    if (!this.isRunning && this.currentWorkItem != null)
                    {
                        this.isRunning = true;
                        this.threadService.DoWork(onScheduledWorkCallback, this);
                    }
                }
            }

            /// <summary>
            /// Appends without disturbing the next item. Example: with current A and list [B],
            /// enqueuing C gives list [B, C], so the order is A, B, C.
            /// </summary>
            public void EnqueueWork(WorkItem workItem)
            {
                lock (this.schedulerLock)
                {
                    if (this.shouldTerminate)
                    {
                        return;
                    }

                    if (this.currentWorkItem == null)
                    {
                        this.currentWorkItem = workItem;
                    }
                    else
                    {
                        if (this.workItemQueue == null)
                        {
                            this.workItemQueue = new LinkedList<WorkItem>();
                        }

                        this.workItemQueue.AddLast(workItem);
                    }

                    if (!this.isRunning && this.currentWorkItem != null)
                    {
                        this.isRunning = true;
                        this.threadService.DoWork(onScheduledWorkCallback, this);
                    }
                }
            }

            public void Terminate()
            {
                lock (this.schedulerLock)
                {
                    this.shouldTerminate = true;
                }
            }

            /// <summary>
            /// Each pass takes the current item and promotes the list head under the lock, then
            /// runs the item outside the lock so other threads can schedule work while it executes.
            /// </summary>
            private static void OnScheduledWork(object state)
            {
                Scheduler scheduler = (Scheduler)state;
                WorkItem item;

                while (true)
                {
                    item = null;

                    lock (scheduler.schedulerLock)
                    {
                        // Returns with isRunning still true, which together with shouldTerminate
                        // means no new loop is ever posted again.
                        if (scheduler.shouldTerminate)
                        {
                            return;
                        }

                        item = scheduler.currentWorkItem;
                        if (item == null)
                        {
                            break;
                        }

                        if (scheduler.workItemQueue != null && scheduler.workItemQueue.Count > 0)
                        {
                            scheduler.currentWorkItem = scheduler.workItemQueue.First.Value;
                            scheduler.workItemQueue.RemoveFirst();
                        }
                        else
                        {
                            scheduler.currentWorkItem = null;
                        }
                    }

                    // Work scheduled by this item lands in currentWorkItem or the list and is seen
                    // on the next pass.
                    scheduler.statementExecutor.OnExecuteWorkItem(item);
                }

                // isRunning is cleared before the idle notification, so work scheduled from the
                // completion delegate starts a fresh loop through the thread service.
                lock (scheduler.schedulerLock)
                {
                    scheduler.isRunning = false;
                    if (!scheduler.shouldTerminate && scheduler.currentWorkItem != null)
                    {
                        scheduler.isRunning = true;
                        scheduler.threadService.DoWork(onScheduledWorkCallback, scheduler);
                    }
                }

                scheduler.statementExecutor.OnSchedulerIdle();
            }
        }
    }
}
