/*
 * Implements an if/else statement. The first child is the if branch, the optional second child is
 * the else branch, and a boolean lambda over the statement picks between them. The condition is
 * stored as serialized text and turned back into an expression tree on demand, with the result
 * cached until a new condition is set. Validation requires an if branch and a condition that
 * deserializes and compiles. At run time the statement evaluates its bindings, runs the condition
 * against itself, schedules at most one branch, and closes when that branch completes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

#endregion

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    /// <summary>
    /// A statement host which can host an if-else semantic.
    /// </summary>
    [DataContract(Name = "Conditional", Namespace = "http://user.windows.net")]
    public sealed class ConditionalStatement : CompoundStatement, ICompilableStatement<ConditionalStatement>, ICompilableStatement
    {
        /// <summary>
        /// Serialized text of the condition; this text, not the cached tree, is what persists and
        /// what Validate checks for emptiness.
        /// </summary>
        [DataMember(Name = "Condition", EmitDefaultValue = false)]
        internal string conditionExpression;

        [DataMember(Name = "Parameters", EmitDefaultValue = false)]
        internal List<StatementParameter> parameters;
        private bool isCompiled;
        private CompletionCallback onChildComplete;
        /// <summary>
        /// Deserialized cache of conditionExpression, filled by the Condition getter or by Validate
        /// and cleared whenever a new condition is set.
        /// </summary>
        private Expression<Func<Statement, bool>> expression;

        internal ConditionalStatement()
        {
        }

        /// <summary>
        /// The if branch is added before the else branch because IfBranch and ElseBranch read the
        /// children by position, at index 0 and 1; a null params array makes the List constructor
        /// throw.
        /// </summary>
        internal ConditionalStatement(string name, Expression<Func<Statement, bool>> condition, Statement ifBranch, Statement elseBranch, params StatementParameter[] parameters)
            : base(name)
        {
            if (condition == null)
            {
                throw new System.ArgumentNullException("condition");
            }

            if (ifBranch == null)
            {
                throw new System.ArgumentNullException("ifBranch");
            }

            this.Condition = condition;
            this.parameters = new List<StatementParameter>(parameters);

            this.AddStatement(ifBranch);

            if (elseBranch != null)
            {
                this.AddStatement(elseBranch);
            }
        }

        /// <summary>
        /// Efers to child statement to execute when evaluated result of condition is true.
        /// </summary>
        public Statement IfBranch
        {
            get
            {
                // Statements creates the child list on first read, so an empty list, not a null
                // one, is what yields null here.
                if (this.Statements == null || this.Statements.Count < 1)
                {
                    return null;
                }

                return this.Statements[0];
            }
        }

        /// <summary>
        /// Efers to child statement to execute when evaluated result of condition is false.
        /// </summary>
        public Statement ElseBranch
        {
            get
            {
                // With only one child there is no else branch, and Execute closes without
                // scheduling anything when the condition is false.
                if (this.Statements == null || this.Statements.Count < 2)
                {
                    return null;
                }

                return this.Statements[1];
            }
        }

        /// <summary>
        /// Condition to evaluate.
        /// </summary>
        public Expression<Func<Statement, bool>> Condition
        {
            get
            {
                // The text is deserialized once per condition; when the text is empty, the result
                // stays null.
                if (this.expression == null && !string.IsNullOrEmpty(this.conditionExpression))
                {
                    this.expression = ResourceScript.DefaultExpressionSerializer.Deserialize<Func<Statement, bool>>(this.conditionExpression);
                }

                return this.expression;
            }

            // A null value is ignored and the previous condition stays; otherwise the text is
            // replaced and the cache cleared, so the next read deserializes the new text.
            internal set
            {
                if (value != null)
                {
                    this.conditionExpression = ResourceScript.DefaultExpressionSerializer.SerializeToString(value);
                    this.expression = null;
                }
            }
        }

        /// <summary>
        /// Input parameters for conditional statement.
        /// </summary>
        public ReadOnlyCollection<StatementParameter> Parameters
        {
            get
            {
                if (this.parameters == null)
                {
                    // When there are no parameters, each call returns a new empty wrapper without
                    // creating the backing list.
                    return new List<StatementParameter>().AsReadOnly();
                }

                return this.parameters.AsReadOnly();
            }
        }

        internal override bool IsCompiled
        {
            get { return this.isCompiled; }
        }

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            // The checks do not stop at the first problem, so a statement missing both branch and
            // condition adds two errors after those from the base pass and its children.
            if (this.IfBranch == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "IfBranch")));
            }

            if (string.IsNullOrEmpty(this.conditionExpression))
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "Condition")));
            }
            else
            {
                // A successful check also refreshes the cached tree; a failure sets the cache to
                // null, so the Condition getter will try deserializing again.
                this.expression = ConditionalStatement.ValidateExpression<Func<Statement, bool>>(this.conditionExpression, errors, this, "Condition");
            }

            return errors.AsReadOnly();
        }

        /// <summary>
        /// Turns the text into a typed expression tree and compiles it, recording failures as
        /// validation errors instead of throwing. A NotSupportedException is reported with the type
        /// name stored under the UnsupportedType data key, or a generic name when that key is
        /// absent. Any other deserialization exception gives a generic error. The tree is returned
        /// whenever it deserialized, and null otherwise.
        /// </summary>
        internal static Expression<TDelegate> ValidateExpression<TDelegate>(string expressionString, List<ValidationError> errors, object propertyOwner, string propertyName)
        {
            Expression<TDelegate> expression = null;
            try
            {
                expression = ResourceScript.DefaultExpressionSerializer.Deserialize<TDelegate>(expressionString);
            }
            catch (NotSupportedException e)
            {
                string typeName = "Unknown Type";
                if (e.Data.Contains("UnsupportedType"))
                {
                    typeName = (string)e.Data["UnsupportedType"];
                }

                errors.Add(new ValidationError(propertyOwner, string.Format("Type '{0}' is not supported in expression specified for property '{1}'.", typeName, propertyName)));
            }
            catch
            {
                errors.Add(new ValidationError(propertyOwner, string.Format("Invalid expression specified for property '{0}'.", propertyName)));
            }

            if (expression != null)
            {
                TDelegate conditionLambda = expression.Compile();
                if (conditionLambda == null)
                {
                    errors.Add(new ValidationError(propertyOwner, string.Format("Invalid expression specified for property '{0}'.", "Condition")));
                }
            }

            return expression;
        }

        /// <summary>
        /// Throws with the message from the static Compile check when that check fails; only on
        /// success is the statement marked compiled and wrapped in a ResourceScript.
        /// </summary>
        public ResourceScript<ConditionalStatement> Compile()
        {
            string error;
            if (!Compile(this, out error))
            {
                throw new System.InvalidOperationException(error);
            }

            this.isCompiled = true;
            return new ResourceScript<ConditionalStatement>(this);
        }

        internal override StatementExecutionStatus Execute()
        {
            if (this.Executor == null)
            {
                throw new System.InvalidOperationException("ScriptExecutor is not set for this statement.");
            }

            this.Trace("Executing ConditionalStatement", false);
            if (!ScriptBindingEvaluator.EvaluateBindings(this))
            {
                throw new System.ArgumentException(string.Format("Bindings could not be evaluated for activity '{0}'", this.Name));
            }

            // With no children, the statement closes at once without evaluating the condition.
            if (this.statements.Count < 1)
            {
                return StatementExecutionStatus.Closed;
            }
            else
            {
                // The completion delegate is created once and reused across executions.
                if (onChildComplete == null)
                {
                    onChildComplete = OnChildComplete;
                }

                Statement childToExecute = null;

                Expression<Func<Statement, bool>> condition = this.Condition;
                if (condition == null)
                {
                    throw new System.InvalidOperationException("The Condition expression is invalid.");
                }

                bool conditionResult = false;
                // The condition is compiled on every run and called with this statement as its
                // argument, so it can read the statement's own state.
                Func<Statement, bool> conditionLambda = condition.Compile();
                if (conditionLambda != null)
                {
                    this.Trace(string.Format("Evaluate Condition expression."), false);
                    conditionResult = conditionLambda(this);
                }
                else
                {
                    throw new System.InvalidOperationException("The Condition expression is invalid.");
                }

                if (conditionResult)
                {
                    childToExecute = this.statements[0];
                    this.Trace(string.Format("Schedule if branch statement {0}", childToExecute.Name), false);
                }
                else
                {
                    if (this.statements.Count > 1)
                    {
                        childToExecute = this.statements[1];
                        this.Trace(string.Format("Schedule else branch statement {0}", childToExecute.Name), false);
                    }
                }

                // A false condition with no else branch closes the statement immediately.
                if (childToExecute == null)
                {
                    return StatementExecutionStatus.Closed;
                }

                // Returning Executing keeps this statement open until the executor calls
                // OnChildComplete for the scheduled branch.
                this.Executor.ScheduleStatement(childToExecute, onChildComplete);
                return StatementExecutionStatus.Executing;
            }
        }

        /// <summary>
        /// The statement closes when its single scheduled branch finishes, whatever that branch's
        /// result.
        /// </summary>
        private StatementExecutionStatus OnChildComplete(Statement completedStatement)
        {
            this.Trace(string.Format("Child statement {0} completed with result {1}.", completedStatement.Name, completedStatement.ExecutionResult), false);
            return StatementExecutionStatus.Closed;
        }
    }
}
