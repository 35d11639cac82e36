/*
 * Repeats one body statement, running a fresh clone of it for each iteration, one iteration at a
 * time. Execute evaluates bindings, resets the iteration index, and starts the first clone. Each
 * clone's completion returns to OnChildComplete, which records the clone in Iterations, evaluates
 * the terminate condition on it, and then either schedules the next clone through ExecuteBody or
 * closes. The loop ends when Count iterations have run, the condition returns true, or a clone
 * faults, and it throws when the script's iteration cap is reached. The condition is persisted as
 * a serialized string and rebuilt lazily.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    [DataContract(Name = "Loop", Namespace = "http://user.windows.net")]
    public class LoopStatement : CompoundStatement, ICompilableStatement<LoopStatement>
    {
        #region Internal fields
        /// <summary>
        /// Number of iterations to run; zero or less means the body never runs.
        /// </summary>
        [DataMember(Name = "Count", EmitDefaultValue = false)]
        internal int count;

        [DataMember(Name = "TerminateCondition", EmitDefaultValue = false)]
        internal string conditionExpression;

        /// <summary>
        /// Completed body clones in completion order; it stays null until the first iteration
        /// finishes.
        /// </summary>
        [DataMember(Name = "Iterations", EmitDefaultValue = false)]
        internal List<Statement> iterations;

        /// <summary>
        /// Indexed by the current iteration through CurrentIterationData.
        /// </summary>
        [DataMember(Name = "IterationData", EmitDefaultValue = false)]
        internal object[] iterationData;

        [DataMember(Name = "Parameters", EmitDefaultValue=false)]
        internal List<StatementParameter> parameters;

        #endregion

        #region Private Fields
        /// <summary>
        /// Holds -1 after Execute resets it and before the first clone is scheduled, and afterwards
        /// the index of the running iteration.
        /// </summary>
        private int currentIteration;
        /// <summary>
        /// Set from the terminate condition after each iteration and read by ShouldContinue.
        /// </summary>
        private bool terminateConditionReached;
        /// <summary>
        /// Cache of conditionExpression; not serialized.
        /// </summary>
        private Expression<Func<Statement, bool>> expression;
        private bool isCompiled;

        // Cache objects to avoid everytime instantiation
        private CompletionCallback onChildComplete = null;
        #endregion
        
        #region Constructors
        internal LoopStatement()
        {
        }

        /// <summary>
        /// body is required and becomes the only child, which Body returns; a null
        /// terminateCondition leaves no condition set.
        /// </summary>
        internal LoopStatement(string name, Statement body, int count, Expression<Func<Statement, bool>> terminateCondition, object[] iterationData, StatementBinding[] bindings, params StatementParameter[] parameters)
            : base(name)
        {
            if (body == null)
            {
                throw new ArgumentNullException("body");
            }

            AddStatement(body);

            this.count = count;

            if (terminateCondition != null)
            {
                // The setter stores only the serialized form, so the condition read back later is
                // the one rebuilt by the serializer.
                this.TerminateCondition = terminateCondition;
            }

            if (bindings != null)
            {
                base.AddBindings(bindings);
            }

            this.iterationData = iterationData;
            this.parameters = new List<StatementParameter>(parameters);
        }
        #endregion

        #region Public Properties
        public int Count
        {
            get { return this.count; }
            internal set { this.count = value; }
        }

        public Statement Body
        {
            get
            {
                if (Statements == null || Statements.Count < 1)
                    return null;
                else
                    return Statements[0];
            }
        }

        public ReadOnlyCollection<Statement> Iterations
        {
            get
            {
                if (this.iterations == null)
                    return new List<Statement>().AsReadOnly();
                return iterations.AsReadOnly();
            }
        }

        public Expression<Func<Statement, bool>> TerminateCondition
        {
            get
            {
                if (expression == null && !string.IsNullOrEmpty(this.conditionExpression))
                    expression = ResourceScript.DefaultExpressionSerializer.Deserialize<Func<Statement,bool>>(this.conditionExpression);
                return expression;
            }
            // A null value is ignored and keeps any existing condition; a new value clears the
            // cache so that the next read deserializes it.
            internal set
            {
                if (value != null)
                {
                    conditionExpression = ResourceScript.DefaultExpressionSerializer.SerializeToString(value);
                    expression = null;
                }
            }
        }

        public object[] IterationData
        {
            get { return this.iterationData; }
            internal set { this.iterationData = value; }
        }

        public object CurrentIterationData
        {
            get
            {
                // Returns null once the index passes the end of the data: with two items and Count
                // 3, the third iteration sees null. Before any run the index is 0, so the first
                // item is returned.
                if (this.iterationData == null || this.CurrentInteration < 0 || this.CurrentInteration >= this.iterationData.Length)
                {
                    return null;
                }
                else
                {
                    return this.iterationData[this.CurrentInteration];
                }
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
                if (this.parameters == null)
                    return new List<StatementParameter>().AsReadOnly();
                else
                    return this.parameters.AsReadOnly();
            }
        }

        internal int CurrentInteration
        {
            get
            {
                return this.currentIteration;
            }
        }

        private bool ShouldContinue
        {
            get
            {
                // With the index at -1 before the first run, this is true only when Count is at
                // least 1; after iteration k it allows another only if k < Count - 1. For Count 3,
                // iterations 0, 1 and 2 run, and after iteration 2 the check 2 < 2 fails.
                return this.currentIteration < Count - 1 && !this.terminateConditionReached;
            }
        }
        #endregion

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> errors = new List<ValidationError>(base.Validate(context));

            // Count may not be the target property of a binding.
            if (FindPropertyBinding("Count") != null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property can not be target property in binding.", "Count")));
            }
            if (this.Body == null)
            {
                errors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "Body")));
            }

            if (!string.IsNullOrEmpty(this.conditionExpression))
            {
                // Validate it.
                expression = ConditionalStatement.ValidateExpression<Func<Statement, bool>>(this.conditionExpression, errors, this, "TerminateCondition");
            }

            return errors.AsReadOnly();
        }

        public ResourceScript<LoopStatement> Compile()
        {
            string errorMessage;
            if (Microsoft.LiveFX.ResourceModel.Scripting.Statement.Compile(this, out errorMessage))
            {
                this.isCompiled = true;

                return new ResourceScript<LoopStatement>(this);
            }

            throw new InvalidOperationException(errorMessage);
        }


        #region Execution
        internal override StatementExecutionStatus Execute()
        {
            if (this.Executor == null)
                throw new InvalidOperationException("ScriptExecutor is not set for this statement.");

            Trace("Executing LoopStatement");

            if (!Runtime.ScriptBindingEvaluator.EvaluateBindings(this))
            {
                throw new ArgumentException(string.Format("Bindings could not be evaluated for activity '{0}'", this.Name));
            }

            // Reset so that the first ExecuteBody call runs iteration 0.
            this.currentIteration = -1;

            if (this.ShouldContinue)
            {
                if (this.onChildComplete == null)
                {
                    this.onChildComplete = new CompletionCallback(this.OnChildComplete);
                }
                this.ExecuteBody();

                return StatementExecutionStatus.Executing;
            }
            else
            {
                return StatementExecutionStatus.Closed;
            }
        }

        private void ExecuteBody()
        {
            this.currentIteration++;

            // The cap applies to the zero-based index regardless of Count: with a cap of 100,
            // iterations 0 to 99 run and the next attempt throws.
            if (this.currentIteration >= Executor.Script.ScriptParameters.MaxLoopIterations)
            {
                InvalidOperationException ioe = new InvalidOperationException("LoopStatement iteration count has exceeded the maximum number of allowed iterations.");
                Trace(ioe.Message, true);
                throw ioe;
            }

            // Each iteration runs a clone, so execution never changes the stored body; setting
            // Parent links the clone back to this loop.
            Statement bodyClone = CloneStatement(this.Body);
            bodyClone.Parent = this;

            Trace("Schedule child statement #" + this.currentIteration);
            Executor.ScheduleStatement(bodyClone, this.onChildComplete);
        }

        private StatementExecutionStatus OnChildComplete(Statement completedStatement)
        {
            Trace(string.Format("Child statement #{0} completed with result {1}.", this.currentIteration, completedStatement.ExecutionResult));

            if (this.iterations == null)
            {
                this.iterations = new List<Statement>();
            }
            // Every completed clone is recorded, faulted ones included.
            this.iterations.Add(completedStatement);

            // A faulted iteration ends the loop before the condition is evaluated.
            if (completedStatement.ExecutionResult == StatementExecutionResult.Faulted)
            {
                Trace("LoopStatement cancelled.");
                return StatementExecutionStatus.Faulting;
            }

            Expression<Func<Statement, bool>> terminateComparison = this.TerminateCondition;
            if (terminateComparison != null)
            {
                // The condition is compiled again after every iteration and receives the completed
                // clone, so it can inspect that iteration's results.
                Func<Statement, bool> compiledTerminateCondition = terminateComparison.Compile();
                if (compiledTerminateCondition != null)
                {
                    Trace(string.Format("Evaluate TerminateCondition expression."));
                    this.terminateConditionReached = compiledTerminateCondition(completedStatement);
                }
                else
                {
                    throw new InvalidOperationException("The TerminateCondition expression is invalid.");
                }
            }
            else
            {
                // Without a condition, the loop runs until Count, the cap or a fault stops it.
                this.terminateConditionReached = false;
            }

            // Schedules the next clone from inside this callback, so the iterations run strictly
            // one after another.
            if (this.ShouldContinue)
            {
                ExecuteBody();

                return StatementExecutionStatus.Executing;
            }
            else
            {
                Trace("Exit loop.");
                return StatementExecutionStatus.Closed;
            }
        }
        #endregion
    }
}
