/*
 * Execution states and results of a statement, the callback through which a finished child is
 * handed to its parent, the interfaces of compilable root statements and of list change listeners,
 * and the checks a binding's validation may ask for.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    using System;
    using System.Collections.ObjectModel;

    internal enum StatementExecutionStatus
    {
        NotStarted,
        Executing,
        Faulting,
        Closed
    }

    internal enum StatementExecutionResult
    {
        Succeeded,
        Faulted
    }

    /// <summary>
    /// Called on the parent, through the executor, once a child statement has closed.
    /// </summary>
    internal delegate StatementExecutionStatus CompletionCallback(Statement completedStatement);

    /// <summary>
    /// A root statement that declares the parameters a script run fills.
    /// </summary>
    internal interface ICompilableStatement
    {
        ReadOnlyCollection<StatementParameter> Parameters { get; }
    }

    /// <summary>
    /// A root statement that validates itself into a runnable script.
    /// </summary>
    internal interface ICompilableStatement<TStatement> : ICompilableStatement where TStatement : Statement
    {
        ResourceScript<TStatement> Compile();
    }

    internal interface ICollectionChangeListener<T>
    {
        void ItemAdded(T item);

        void ItemRemoved(T item);
    }

    [Flags]
    internal enum BindingValidationOptions
    {
        SourceStatement = 1,
        SourceProperty = 2,
        NestedSourceProperty = 4,
        TargetStatement = 8,
        TargetProperty = 16,
        NestedTargetProperty = 32
    }
}
