/*
 * Represents one queued step for the script executor and runs it. Each constructor fixes the kind
 * of work and the statement it belongs to: run a statement, abort it with an exception, pass a
 * finished child to its parent's completion callback, or run a web operation's completion
 * callback. Execute dispatches on that kind and returns the statement's status. It turns any
 * non-fatal exception into a Faulting status and keeps an exception on the item.
 */
using System;
using System.Linq;

namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime {
    /// <summary>
    /// Unit of scheduled work in <see cref="ScriptExecutor"/>.
    /// </summary>
    internal sealed class WorkItem {

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItem"/> class to request that this statement be executed.
        /// </summary>
        /// <param name="statement">The statement to execute.</param>
        public WorkItem(Statement statement) {
            this.OwningStatement = statement;
            this.Type = WorkItemType.Execute;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItem"/> class to request that this statement abort.
        /// </summary>
        /// <param name="statement">The statement to abort.</param>
        public WorkItem(Statement statement, Exception reasonToAbort, Statement exceptionSource) {
            // An Abort item carries both the exception and the statement that raised it, because
            // AbortStatement receives the two together.
            this.OwningStatement = statement;
            this.Type = WorkItemType.Abort;
            this.Exception = reasonToAbort;
            this.OriginalExceptionSource = exceptionSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItem"/> class, to signal this statement that Parent no longer has work.
        /// </summary>
        /// <param name="callback">Callback we are processing. This is of an abstract type, but the concrete implementation is 
        /// the Statement instance to invoke CompleteStatement with.</param>
        /// <param name="completedStatement">The statement that has completed executing.</param>
        public WorkItem(CompletionCallback callback, Statement completedStatement) {
            // The owning statement is taken from the callback's target rather than passed in, and
            // it must be exactly the parent of the completed statement. A static method, or a
            // delegate bound to any other object, throws.
            Statement target = callback.Target as Statement;
            if ((target == null) || (target != completedStatement.Parent)) {
                throw new ArgumentException("The target of the CompletionCallback must be the parent statement of completedStatement.");
            }

            this.OwningStatement = target;
            this.Type = WorkItemType.Complete;
            this.CompletionCallback = callback;
            this.CompletedStatement = completedStatement;
        }

        /// <summary>
        /// Creates a WorkItem for processing and invoking the web operation request complete callback.
        /// </summary>
        /// <param name="callback">The callback which has to be invoked; its target becomes the
        /// WorkItem.OwningStatement property.</param>
        public WorkItem(AsyncWebOperationCallback callback) {
            // Only a delegate bound to a Statement instance is accepted, and that statement
            // becomes the owner. A static method, or a delegate bound to any other object, throws.
            Statement target = callback.Target as Statement;
            if (target == null) {
                throw new ArgumentException("The target of the AsyncWebOperationCallback must be the Statement.");
            }

            this.OwningStatement = target;
            this.Type = WorkItemType.WebOperation;
            this.WebOperationCallback = callback;
        }

        #region Properties

        /// <summary>
        /// Gets the statement that we're going to do work for.
        /// </summary>
        public Statement OwningStatement {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of the workitem.
        /// </summary>
        public WorkItemType Type {
            get;
            private set;
        }

        /// <summary>
        /// Gets the completion callback.
        /// </summary>
        public CompletionCallback CompletionCallback {
            get;
            private set;
        }

        /// <summary>
        /// Gets the statement that has completed its execution.
        /// </summary>
        public Statement CompletedStatement {
            get;
            private set;
        }

        /// <summary>
        /// Gets the web operation request that has completed.
        /// </summary>
        public AsyncWebOperationCallback WebOperationCallback {
            get;
            private set;
        }

        /// <summary>
        /// Gets the exception that is associated with this work item and the reason behind 
        /// move into a faulting state.
        /// </summary>
        public Exception Exception {
            get;
            private set;
        }

        /// <summary>
        /// Gets the statement that issued this work item.
        /// In case there was an exception thrown due to a script statement then the 
        /// statement that is present in the script is the one that will be set to OriginalExceptionSource.
        /// But if the exception came from a runtime statement then it will be set as OriginalExceptionSource.
        /// </summary>
        public Statement OriginalExceptionSource {
            // Unlike the other properties, this one has a public setter, so it can be changed
            // after construction.
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Executes the current workitem.
        /// </summary>
        /// <returns>The result of the execution.</returns>
        public StatementExecutionStatus Execute() {
            // Each kind uses only the properties its constructor filled. For example, an Execute
            // item has no CompletionCallback or WebOperationCallback set.
            try {
                switch (this.Type) {
                    case WorkItemType.Execute:
                        return this.OwningStatement.ExecuteStatement();
                    case WorkItemType.Abort:
                        return this.OwningStatement.AbortStatement(this.Exception, this.OriginalExceptionSource);
                    case WorkItemType.Complete:
                        return this.CompletionCallback(this.CompletedStatement);
                    case WorkItemType.WebOperation:
                        return this.WebOperationCallback();
                    default:
                        throw new InvalidOperationException("Invalid WorkItemType.");
                }
            } catch (Exception fromStatement) {
                // Exceptions that ScriptExecutor.IsFatalException treats as fatal are rethrown
                // unchanged. Everything else, including the invalid type error above, becomes a
                // Faulting status.
                if (ScriptExecutor.IsFatalException(fromStatement)) {
                    throw;
                }
                // The first recorded exception is kept. For an Abort item holding exception A
                // whose AbortStatement throws B, Exception stays A and Faulting is returned. For
                // an Execute item that throws B, Exception becomes B.
                if (this.Exception == null) {
                    this.Exception = fromStatement;
                }
                return StatementExecutionStatus.Faulting;
            }
        }
    }
}
