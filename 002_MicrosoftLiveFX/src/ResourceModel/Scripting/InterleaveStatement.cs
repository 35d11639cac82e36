/*
 * Runs all of its child branches at once. Execute checks bindings, shuffles a copy of the branch
 * list, and schedules every branch with the executor using one shared completion callback.
 * OnChildComplete then sets the statement's status after each branch finishes: Faulting on the
 * first failed branch, and Closed once no branch is still executing. Compile validates the
 * statement and wraps it in a script, marking it compiled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    [DataContract(Name = "Interleave", Namespace = "http://user.windows.net")]
    public sealed class InterleaveStatement : CompoundStatement, ICompilableStatement<InterleaveStatement>
    {
        #region Internal fields

        /// <summary>
        /// Serialized only when non-null; Parameters returns an empty read-only list while it is
        /// null.
        /// </summary>
        [DataMember(Name = "Parameters", EmitDefaultValue=false)]
        internal List<StatementParameter> parameters;

        #endregion

        #region Private fields

        /// <summary>
        /// Not serialized, so a deserialized instance reports IsCompiled as false until Compile
        /// succeeds again.
        /// </summary>
        private bool isCompiled;

        // Cache objects to avoid everytime instantiation
        private CompletionCallback onChildComplete = null;

        #endregion

        #region Constructors

        internal InterleaveStatement()
        {
        }

        /// <summary>
        /// The branches become the compound statement's children, which Branches exposes.
        /// </summary>
        internal InterleaveStatement(string name, Statement[] branches, params StatementParameter[] parameters)
            : base(name, branches)
        {
            this.parameters = new List<StatementParameter>(parameters);
        }

        #endregion

        #region Public Properties
        public IEnumerable<Statement> Branches
        {
            get
            {
                return this.Statements;
            }
        }

        internal override bool IsCompiled
        {
            get
            {
                return this.isCompiled;
            }
        }

        public ReadOnlyCollection<StatementParameter> Parameters
        {
            get
            {
                if (parameters == null)
                    return new List<StatementParameter>().AsReadOnly();
                else
                    return parameters.AsReadOnly();
            }
        }
        #endregion

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            // An interleave with no branches fails validation, although Execute would close one
            // immediately.
            if (this.Statements.Count <= 0)
            {
                errors.Add(new ValidationError(this, string.Format("'{0} property needs to have atleast one child statements.", "Branches")));
            }

            return errors.AsReadOnly();
        }

        public ResourceScript<InterleaveStatement> Compile()
        {
            string errorMessage;
            // On success the flag is set and the statement is wrapped in a script; on failure the
            // message from the shared compile step is thrown.
            if (Microsoft.LiveFX.ResourceModel.Scripting.Statement.Compile(this, out errorMessage))
            {
                isCompiled = true;
                return new ResourceScript<InterleaveStatement>(this);
            }

            throw new InvalidOperationException(errorMessage);
        }

        internal override StatementExecutionStatus Execute()
        {
            if (this.Executor == null)
                throw new InvalidOperationException("ScriptExecutor is not set for this statement.");

            // Bindings are evaluated before any branch is scheduled, so a failure throws before
            // anything starts.
            if (!Microsoft.LiveFX.ResourceModel.Scripting.Runtime.ScriptBindingEvaluator.EvaluateBindings(this))
            {
                throw new ArgumentException(string.Format("Bindings could not be evaluated for activity '{0}'", this.Name));
            }

            if (this.statements.Count == 0)
            {
                return StatementExecutionStatus.Closed;
            }

            // Create a new list so any deleted statemnt will not trigger Enumerator to fail.
            if (this.onChildComplete == null)
            {
                // The callback is created on the first run and reused for every branch and every
                // later run.
                this.onChildComplete = new CompletionCallback(OnChildComplete);
            }


            // Shuffling a copy leaves the stored branch order unchanged.
            List<Statement> childStatements = new List<Statement>(this.statements);

            Shuffle(childStatements);

            foreach (Statement statement in childStatements)
            {
                Trace("Schedule child statement " + statement.Name);
                // Every branch is scheduled before this method returns Executing; their
                // completions arrive through the shared callback.
                Executor.ScheduleStatement(statement, this.onChildComplete);
            }

            return StatementExecutionStatus.Executing;
        }

        private StatementExecutionStatus OnChildComplete(Statement completedStatement)
        {
            Trace(string.Format("Child statement {0} completed with result {1}.", completedStatement.Name, completedStatement.ExecutionResult));

            // One faulted branch produces Faulting even while other branches are still executing.
            if (completedStatement.ExecutionResult == StatementExecutionResult.Faulted)
            {
                return StatementExecutionStatus.Faulting;
            }
            else if (this.HasExecutingChildStatements)
            {
                return StatementExecutionStatus.Executing;
            }
            else
            {
                return StatementExecutionStatus.Closed;
            }
        }

        /// <summary>
        /// Swaps each position with a randomly chosen position at or after it in the list; for
        /// three branches, the swaps pick an index from 0 to 2, then 1 to 2, then 2.
        /// </summary>
        private static void Shuffle(List<Statement> list)
        {
            Random rng = new Random();
            for (int i = 0; i < list.Count; i++)
            {
                int j = rng.Next(i, list.Count);
                Statement temp = list[j];
                list[j] = list[i];
                list[i] = temp;
            }
        }
    }
}
