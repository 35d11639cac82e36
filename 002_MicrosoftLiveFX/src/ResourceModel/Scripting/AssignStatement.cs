/*
 * Defines a leaf statement that holds a list of bindings and does its work by having the binding
 * evaluator apply them in one step. It is built either empty, for deserialization, or from at
 * least one binding. Validation adds an error when no bindings remain. Execution requires an
 * executor, evaluates all bindings, and then finishes at once as Closed without scheduling any
 * children.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;

using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

#endregion

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    /// <summary>
    /// A statement which can assign a value to one or more properties.
    /// </summary>
    [DataContract(Name = "Assign", Namespace = "http://user.windows.net")]
    public sealed class AssignStatement : Statement
    {
        internal AssignStatement()
        {
        }

        /// <summary>
        /// Rejects a null array and an empty one, so a statement built this way always starts with
        /// at least one binding; a call with no arguments gets an empty params array and throws
        /// ArgumentException.
        /// </summary>
        internal AssignStatement(params StatementBinding[] bindings)
        {
            if (bindings == null)
            {
                throw new System.ArgumentNullException("bindings");
            }

            if (bindings.Length == 0)
            {
                throw new ArgumentException("Atleast one binding needs to be specified.", "bindings");
            }

            this.AddBindings(bindings);
        }

        /// <summary>
        /// Contains all the assignments needed by this statement.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<StatementBinding> Assignments
        {
            get { return this.Bindings; }
        }

        internal override System.Collections.ObjectModel.ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            // Base errors are copied first, so the empty-assignments error comes after them.
            System.Collections.Generic.List<ValidationError> errors = new System.Collections.Generic.List<ValidationError>(base.Validate(context));
            if (this.Assignments.Count == 0)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "Assignments")));
            }

            return errors.AsReadOnly();
        }

        internal override StatementExecutionStatus Execute()
        {
            if (this.Executor == null)
            {
                throw new System.InvalidOperationException("ScriptExecutor is not set for this statement.");
            }

            // A false result from the evaluator becomes an exception naming this statement;
            // otherwise the statement closes without waiting on anything.
            if (!ScriptBindingEvaluator.EvaluateBindings(this))
            {
                throw new System.ArgumentException(string.Format("Bindings could not be evaluated for activity '{0}'", this.Name));
            }

            return StatementExecutionStatus.Closed;
        }
    }
}
