/*
 * Holds the shared behaviour of statements that own child statements. Children live in a
 * serialized list that notifies its owner on every add and remove. The owner answers by setting or
 * clearing each child's Parent, so Parent points back to the holder, and after deserialization the
 * same links are rebuilt by hand. A second, unserialized list tracks which children are running so
 * that an abort can be passed on to them. Validation walks the children in order, registering
 * names in a shared table and gathering each child's own errors.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

#endregion

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    /// <summary>
    /// A statement which can host one ore more child statements to execute.
    /// </summary>
    [DataContract(Name = "CompoundStatement", Namespace = "http://user.windows.net")]
    public abstract class CompoundStatement : Statement, ICollectionChangeListener<Statement>
    {
        #region Protected members

        /// <summary>
        /// Created lazily, so it is null until a child is added, Statements is read, or
        /// deserialization supplies it; EmitDefaultValue leaves it out of the output while null.
        /// </summary>
        [DataMember(Name = "Children", EmitDefaultValue = false)]
        internal ScriptStatementCollection statements;
        /// <summary>
        /// Runtime-only list of running children; it is not a data member, so it starts null and is
        /// created on the first AddExecutingChildStatement.
        /// </summary>
        private List<Statement> executingChildStatements;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CompoundStatement()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the compound statement.</param>
        public CompoundStatement(string name) : base(name)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the compound statement.</param>
        /// <param name="statements">Child statements.</param>
        public CompoundStatement(string name, Statement[] statements) : base(name)
        {
            // A null array leaves the child list unset rather than empty; AddRange fires ItemAdded
            // for each element, which sets that element's Parent to this statement.
            if (statements != null)
            {
                this.statements = new ScriptStatementCollection(this);
                this.statements.AddRange(statements);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Collection of child statements for this statement.
        /// </summary>
        protected internal ReadOnlyCollection<Statement> Statements
        {
            get
            {
                if (this.statements == null)
                {
                    this.statements = new ScriptStatementCollection(this);
                }

                // Callers get a read-only wrapper, so changes must go through AddStatement or
                // AddStatements to keep the Parent links in step.
                return this.statements.AsReadOnly();
            }
        }

        internal bool HasExecutingChildStatements
        {
            get { return this.executingChildStatements != null && this.executingChildStatements.Count > 0; }
        }

        internal Exception PropagatedException { get; set; }

        internal Statement OriginalExceptionSource { get; set; }

        #endregion

        /// <summary>
        /// When children are running, each is scheduled for abort with the same error and source,
        /// and this statement reports Faulting so it stays open while they wind down; with none
        /// running, it closes at once.
        /// </summary>
        internal override StatementExecutionStatus Abort(Exception error, Statement exceptionSource)
        {
            if (this.HasExecutingChildStatements)
            {
                foreach (Statement statement in this.executingChildStatements)
                {
                    Executor.ScheduleAbortStatement(statement, error, exceptionSource);
                }

                return StatementExecutionStatus.Faulting;
            }
            return StatementExecutionStatus.Closed;
        }

        internal override void Dispose()
        {
            base.Dispose();

            if (this.statements != null)
            {
                foreach (Statement scriptStatement in this.statements)
                {
                    scriptStatement.Dispose();
                }
            }
        }

        internal void AddExecutingChildStatement(Statement item)
        {
            if (item.Parent != this)
            {
                throw new InvalidOperationException("Must be a child of this statement");
            }

            if (executingChildStatements == null)
            {
                executingChildStatements = new List<Statement>();
            }

            // Duplicates are not checked, so a child added twice is recorded twice, and one
            // RemoveExecutingChildStatement call removes only one entry.
            executingChildStatements.Add(item);
        }

        internal void RemoveExecutingChildStatement(Statement item)
        {
            if (executingChildStatements != null)
            {
                executingChildStatements.Remove(item);
            }
        }

        internal void AddStatement(Statement statement)
        {
            if (statement == null)
            {
                throw new System.ArgumentNullException("statement");
            }

            if (this.statements == null)
            {
                this.statements = new ScriptStatementCollection(this);
            }

            this.statements.Add(statement);
        }

        /// <summary>
        /// Replaces the children with the given sequence: the old list is emptied first, then each
        /// item goes through AddStatement, so a null element throws after the earlier items are
        /// already added.
        /// </summary>
        internal void AddStatements(IEnumerable<Statement> statements)
        {
            if (statements == null)
            {
                throw new System.ArgumentNullException("statements");
            }

            if (this.statements != null)
            {
                this.statements.Clear();
            }

            foreach (Statement statement in statements)
            {
                this.AddStatement(statement);
            }
        }

        /// <summary>
        /// Deserialization fills the list without the owner constructor, so the listener and each
        /// child's Parent must be restored here before the tree is used.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if (this.statements != null)
            {
                statements.Listener = this;
                foreach (Statement statement in this.statements)
                {
                    statement.Parent = this;
                }
            }
        }

        /// <summary>
        /// These list callbacks keep Parent equal to the holding statement while a child is in the
        /// list, and null after it leaves.
        /// </summary>
        void ICollectionChangeListener<Statement>.ItemAdded(Statement statement)
        {
            statement.Parent = this;
        }

        void ICollectionChangeListener<Statement>.ItemRemoved(Statement statement)
        {
            statement.Parent = null;
        }

        /// <summary>
        /// Concrete list type for child statements; the parameterless constructor serves
        /// deserialization, and OnDeserializedMethod sets the listener later.
        /// </summary>
        [CollectionDataContract(Name = "StatementCollection", Namespace = "http://user.windows.net")]
        internal sealed class ScriptStatementCollection : ObservableList<Statement>
        {
            internal ScriptStatementCollection()
            {
            }

            internal ScriptStatementCollection(CompoundStatement owner)
                : base(owner)
            {
            }
        }

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));
            if (this.statements != null)
            {
                foreach (Statement statement in this.statements)
                {
                    // Names are checked against one table shared by the whole validation pass, so
                    // a reused name is reported on the holder of its second occurrence. For
                    // children A, B, A, the second A adds an error and the first stays in the
                    // table. Empty names are never registered.
                    if (!string.IsNullOrEmpty(statement.Name))
                    {
                        if (context.StatementsNameTable.ContainsKey(statement.Name))
                        {
                            errors.Add(new ValidationError(this, string.Format("There already exists a statement with name '{0}'.  Each statement in the script must have a unique name.", statement.Name)));
                        }
                        else
                        {
                            context.StatementsNameTable.Add(statement.Name, statement);
                        }
                    }

                    // Each child is validated right after its own name is registered, so names in
                    // a child's subtree are recorded before those of its later siblings.
                    ReadOnlyCollection<ValidationError> childErrors = statement.Validate(context);
                    if (childErrors != null && childErrors.Count > 0)
                    {
                        errors.AddRange(childErrors);
                    }
                }
            }

            return errors.AsReadOnly();
        }
    }
}
