/*
 * Defines the abstract base of every workflow statement, the static factory methods that build the
 * concrete statement kinds, the helpers that create bindings between statements, parameters and
 * constants, and the JSON and XML load and save routines. Each statement keeps a name, an optional
 * description and an observable list of bindings, and links upward through Parent. RootStatement,
 * IsCompiled, FindStatement and FindPropertyBinding all climb that chain. An executor is expected
 * to call PrepareForExecution before ExecuteStatement or AbortStatement, because tracing depends
 * on the service captured there. Once disposed through IDisposable, the execution and lookup entry
 * points throw, while cloning and compiling reuse the serialization and validation paths defined
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;
using Microsoft.LiveFX.ResourceModel.Scripting.Services.Json;

namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    /// <summary>
    /// Represents a unit of workflow execution.
    /// </summary>
    /// <remarks>
    /// A statement may be as basic as invoking an HTTP GET method 
    /// (<see cref="ReadResourceStatement&lt;TResource&gt;"/>), or as complex as evaluating the environment data 
    /// passed to the workflow execution and using the results to decide to perform a number of web service operations.
    /// </remarks>
    [DataContract(Name = "Statement", Namespace = "http://user.windows.net")]
    public abstract class Statement : ICollectionChangeListener<StatementBinding>, IDisposable
    {
        #region Data members

        /// <summary>
        /// Holds the name that uniquely identifies the statement within a given root statement.
        /// </summary>
        [DataMember(Name = "Name", EmitDefaultValue = false)]
        internal string name;

        /// <summary>
        /// Holds the description that uniquely identifies the statement within a given root statement.
        /// </summary>
        [DataMember(Name = "Description", EmitDefaultValue = false)]
        internal string description;

        /// <summary>
        /// Holds the <see cref="StatementBinding">statement property bindings</see> associated with this statement.
        /// </summary>
        [DataMember(Name = "Bindings", EmitDefaultValue = false)]
        internal BindingsList bindings;

        #endregion Data members

        #region Data members - non-serialized

        /// <summary>
        /// Holds the tracing service provider that will receive any error messages or 
        /// other traces emitted by this statement (if such a service is passed to any scripts that will execute this statement).
        /// </summary>
        private Microsoft.LiveFX.ResourceModel.Scripting.Runtime.IScriptTracingService tracingService = null;

        /// <summary>
        /// Flag indicating whether this statement has been disposed.
        /// </summary>
        /// <remarks>
        /// Statements that have been disposed cannot be used and all class interface methods will 
        /// throw an exception indicating so. For compatibility with LINQ/Workflow we are using 
        /// the dispose pattern but do not provide a dispose method. Instead, if we are removing 
        /// this statement from an execution graph we set this flag to true. This avoid issues 
        /// with deserializing dispose information.
        /// </remarks>
        private bool disposed;

        #endregion Data members - non-serialized

        #region Methods

        /// <summary>
        /// Executes the logic defined by this statement. If a statement has child statements, 
        /// this method executes the ExecuteStatement method on the immediate children. Note that 
        /// this method has internal visibility as it will only be called by the ScriptExecutor 
        /// which handles the execution state machine.
        /// </summary>
        /// <returns>Status of the statement after executing.</returns>
        internal abstract StatementExecutionStatus Execute();

        #endregion Methods

        #region Cosntructor

        /// <summary>
        /// Initializes an empty instance of the <see cref="Statement"/> class.
        /// </summary>
        internal Statement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Statement"/> class.
        /// </summary>
        /// <param name="name">Statement name.</param>
        public Statement(string name)
        {
            // Only the name is stored here; bindings, parent and executor stay unset until a
            // derived constructor, AddBindings or the executor fills them. A null or duplicate
            // name is accepted. With duplicates, FindStatement returns the first match it meets,
            // so same-named statements shadow one another.
            this.name = name;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the name of the statement.
        /// </summary>
        /// <remarks>
        /// Name is used in conjunction with the statements <see cref="Description"/> to uniquely
        /// identify the statement within a particular scope (not required to be unique across scopes).
        /// </remarks>
        public string Name
        {
            // Returns the raw field. It is null for statements built by the unnamed factory
            // overloads, which all pass null as the name.
            get { return this.name; }

            // Unlike Description, this setter does not check IsCompiled. Bindings created through
            // the Bind helpers record statement names as plain strings at creation time. Renaming
            // a statement after bindings refer to it therefore leaves those bindings naming the
            // old value.
            internal set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets a description of the statement and usually describes some sematic
        /// value that is currently important to the caller; such as the current system status.
        /// </summary>
        public string Description
        {
            // Returns the stored field. It is null when never set, and in that case the data
            // contract omits it because EmitDefaultValue is false.
            get { return this.description; }

            set
            {
                // Changes are refused once the statement sits below a compiled root, so the
                // description is frozen together with the rest of the compiled graph; the getter
                // has no such guard.
                if (this.IsCompiled)
                {
                    // Thrown without a message. Callers cannot tell from the exception which
                    // statement refused the change, only that it was compiled.
                    throw new NotSupportedException();
                }

                // Reached only when IsCompiled is false. That includes every parentless statement
                // and every statement whose root is not a compiled CompoundStatement.
                this.description = value;
            }
        }

        /// <summary>
        /// Gets the parent of this statement. This would be populated for any statement that is 
        /// not the root statement of an execution graph. This would help in invoking the completion 
        /// callback on the parent upon execution completion.
        /// </summary>
        public CompoundStatement Parent { get; internal set; }

        /// <summary>
        /// Execution status of this statement. This would be set by the script executor prior to 
        /// any method calls to the statement.
        /// </summary>
        internal StatementExecutionStatus ExecutionStatus { get; set; }

        /// <summary>
        /// Result of executing the statement. This would be populated after any of the execution 
        /// state machine methods are run, especially at the end of execution to return back the 
        /// status of the statement execution.
        /// </summary>
        internal StatementExecutionResult ExecutionResult { get; set; }

        /// <summary>
        /// Script executor associated with this statement.
        /// </summary>
        internal ScriptExecutor Executor { get; set; }

        /// <summary>
        /// Will hold the completion callback for the executor.
        /// </summary>
        internal CompletionCallback CompletionCallback { get; set; }

        /// <summary>
        /// Gets a reference to the root statement in the <see cref="Statement"/> graph that this statement exists within.
        /// </summary>
        internal CompoundStatement RootStatement
        {
            get 
            {
                // The climb starts at this statement itself, so a parentless compound statement is
                // its own root.
                Statement parentStatement = this;

                // Go up the graph until we hit the root statement.
                while (parentStatement.Parent != null)
                {
                    // Each pass moves one level up. For a leaf three levels below the top this
                    // runs three times. The loop ends only when it reaches a statement with no
                    // parent, so it relies on the parent chain holding no cycle.
                    parentStatement = parentStatement.Parent;
                }

                // The topmost statement is returned only if it is a CompoundStatement. A
                // parentless leaf yields null rather than itself, and IsCompiled relies on that
                // null to report false for such a leaf.
                return parentStatement as CompoundStatement;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this statement has been compiled within the scope 
        /// of a <see cref="CompoundStatement"/>.
        /// </summary>
        /// <value><c>true</c> if this statement graph is compiled and should not be changed further (at least not without 
        /// undergoing compilation again); otherwise <c>false</c>.</value>
        /// <remarks>
        /// This property will always be <c>false</c> on the <see cref="CompoundStatement"/> 
        /// that is the root this statement graph as the statement graph in its totality are never 
        /// 'compiled'; however, once the root statement is embedded within another 
        /// <see cref="CompoundStatement"/> it becomes compiled and cannot be 
        /// changed (think of it as like a COM object where you query for specific interfaces).
        /// </remarks>
        internal virtual bool IsCompiled
        {
            // Every non-root statement asks the root rather than its immediate parent, so
            // compilation state is decided once for the whole graph. The root's own answer comes
            // from whichever implementation of this property its class uses.
            get
            {
                // Get the root statement from this statement node.
                Statement rootStatement = this.RootStatement;
                // Three conditions must all hold. A root must exist, which fails for a parentless
                // leaf. This statement must not be the root, so this base getter always reports
                // false on the root itself. The root must report itself compiled. Example: a
                // ReadResource child of a Sequence whose IsCompiled is true gets true, while the
                // Sequence, evaluated through this base getter, gets false.
                return (rootStatement != null && this != rootStatement && rootStatement.IsCompiled);
            }
        }

        /// <summary>
        /// Gets a read-only collection of bindings for this statement.
        /// </summary>
        internal ReadOnlyCollection<StatementBinding> Bindings
        {
            get
            {
                // The list is created lazily, so statements without bindings keep a null field and
                // serialize without a Bindings element. Merely reading this property creates an
                // empty list. That empty list is then written on the next save, because
                // EmitDefaultValue only omits null.
                if (this.bindings == null)
                {
                    // The new list gets this statement as its owner, the same way AddBindings
                    // creates it.
                    this.bindings = new BindingsList(this);
                }

                // Callers receive a read-only view. Additions must go through AddBindings so that
                // bindings without a target statement are first pointed at this one.
                return this.bindings.AsReadOnly();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Validates the logic within this statement. For leaf statements these are typically 
        /// validations around the URI's being present. For composite statements the URI's of the 
        /// child statements are being validated.
        /// </summary>
        /// <param name="context">Context to run the validation under.</param>
        /// <returns>Collection of errors if any were present.</returns>
        internal virtual ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            // The base check covers only this statement's own bindings and never reads the context
            // argument. Derived overrides can add their own checks on top of this result.
            List<ValidationError> errors = new List<ValidationError>();

            // With no binding list there is nothing to check, and an empty read-only collection is
            // returned.
            if (this.bindings != null)
            {
                // Bindings are validated in list order and all write into the same list, so the
                // errors come out grouped by binding in that order.
                foreach (StatementBinding binding in this.bindings)
                {
                    // All six checks are requested: that the source and target statements exist,
                    // that their properties exist, and that nested property paths resolve on both
                    // sides. Each binding records its findings into the shared errors list it is
                    // handed.
                    binding.Validate(
                        BindingValidationOptions.SourceStatement |
                        BindingValidationOptions.SourceProperty |
                        BindingValidationOptions.NestedSourceProperty |
                        BindingValidationOptions.TargetStatement |
                        BindingValidationOptions.TargetProperty |
                        BindingValidationOptions.NestedTargetProperty,
                        errors);
                }
            }

            // A read-only view over the accumulated errors. Compile treats any non-zero count as
            // failure.
            return errors.AsReadOnly();
        }

        /// <summary>
        /// Aborts the logic defined by this statement. If a statement has child statements, 
        /// this method aborts the execution on the immediate children. This method will be 
        /// called after the abort method call has returned back to the script executor to start 
        /// aborting things. Note that this method has internal visibility as it will only be called by the ScriptExecutor 
        /// which handles the execution state machine.
        /// </summary>
        /// <param name="error">The error that caused the abort.</param>
        /// <param name="exceptionSource">the statement that triggered the abort.</param>
        /// <returns>Status of the abort operation.</returns>
        internal virtual StatementExecutionStatus Abort(Exception error, Statement exceptionSource)
        {
            // The default abort has nothing to unwind and reports Closed at once. Statements that
            // hold work in progress or own children override this to stop them.
            return StatementExecutionStatus.Closed;
        }

        /// <summary>
        /// Call to cleanup this statement and all owned statements. Do not release references to 
        /// owned statements as they point to the root of the graph; only call method 
        /// <see cref="Dispose()"/> (or release in a base class).
        /// </summary>
        internal virtual void Dispose()
        {
        }

        /// <summary>
        /// Helper method to set the execution status and invoke the statement execution logic.
        /// </summary>
        /// <returns>The execution status after calling <see cref="StatementExecutionStatus.Executing"/>.</returns>
        internal StatementExecutionStatus ExecuteStatement()
        {
            // Disposed statements refuse to run. The check comes before the status change, so a
            // disposed statement's ExecutionStatus is left as it was.
            this.ThrowIfDisposed();

            // The status is set to Executing before Execute runs, so the override and anything it
            // calls already see the statement as running.
            this.ExecutionStatus = StatementExecutionStatus.Executing;
            // Whatever status the override returns goes straight back to the executor.
            // ExecutionStatus is not updated from that return value here.
            return this.Execute();
        }

        /// <summary>
        /// Helper method to set the execution status and invoke the statement abort logic.
        /// </summary>
        /// <param name="error">The error that caused the abort.</param>
        /// <param name="exceptionSource">the statement that triggered the abort.</param>
        /// <returns>The execution status after calling <see cref="StatementExecutionStatus.Faulting"/>.</returns>
        internal StatementExecutionStatus AbortStatement(Exception error, Statement exceptionSource)
        {
            // The same disposal guard as ExecuteStatement, applied before the status changes.
            this.ThrowIfDisposed();

            // The statement is marked Faulting before Abort runs, whatever its previous status
            // was, including statements that never started executing.
            this.ExecutionStatus = StatementExecutionStatus.Faulting;
            // The error and its source are passed through unchanged. The base Abort ignores both
            // and simply returns Closed.
            return this.Abort(error, exceptionSource);
        }

        /// <summary>
        /// Prepare the statement for execution.
        /// </summary>
        /// <param name="executor">The executor associated with this statement.</param>
        internal void PrepareForExecution(ScriptExecutor executor)
        {
            // This is the only place where Executor and the tracing service are assigned, so it
            // must run before any execution or tracing. Calling it on a disposed statement throws
            // before anything is stored.
            this.ThrowIfDisposed();

            // Executor is stored first. If executor is null, this assignment still happens and the
            // GetService call on the next line then throws a NullReferenceException.
            this.Executor = executor;
            // The as cast leaves tracingService null when the executor has no tracing service, or
            // returns an object of another type. In that case Trace quietly does nothing for the
            // rest of the run.
            this.tracingService = executor.GetService(typeof(IScriptTracingService)) as IScriptTracingService;
        }

        /// <summary>
        /// Adds a tracing entry with the supplied message for the statement.
        /// </summary>
        /// <param name="message">The message to trace.</param>
        /// <param name="isError">Set to <c>true</c> if trace is an error.</param>
        internal void Trace(string message, bool isError = false)
        {
            // Only trace if we have a tracing service.
            if (this.tracingService != null)
            {
                // Errors and informational traces use different templates, and both end in a
                // carriage return and line feed so consecutive entries land on separate lines.
                string format = isError ? "Script Execution Error: Statement {0} failed with message '{1}'.\r\n" : "Script Execution Info: Statement {0}, {1}]\r\n";
                
                // Placeholder 0 receives the statement name and placeholder 1 the message.
                // Example: name ReadFeed, message timeout and isError true give "Script Execution
                // Error: Statement ReadFeed failed with message 'timeout'." followed by a line
                // break. A null name is formatted as an empty string.
                string formattedMessage = string.Format(format, this.Name, message);
                // The executor captured in PrepareForExecution is passed along with the formatted
                // text and the error flag, so the service receives the execution alongside each
                // entry.
                this.tracingService.Trace(this.Executor, formattedMessage, isError);
            }
        }

        /// <summary>
        /// Helper method to clone a statement graph
        /// </summary>
        /// <param name="orginalStatement">The statement to clone</param>
        /// <returns>A new statement graph</returns>
        internal static Statement CloneStatement(Statement orginalStatement)
        {
            // Cloning round-trips the statement through JSON in memory, so only data-contract
            // members are copied: name, description, bindings and the data members of derived
            // classes. Parent, Executor, CompletionCallback, the execution status and result, the
            // tracing service and the disposed flag are not data members and are not written.
            using (Stream memStream = new MemoryStream())
            {
                // The original's runtime type is serialized, so derived members are included. A
                // null original throws a NullReferenceException here.
                orginalStatement.SaveAsJSon(memStream);
                // Flushing a MemoryStream has no effect; the written bytes are already in the
                // buffer.
                memStream.Flush();
                // Rewinding is required. Without it the reader would start after the last written
                // byte and find no JSON to read.
                memStream.Seek(0, SeekOrigin.Begin);

                // Reading with the original's runtime type yields an instance of the same concrete
                // class. Every binding in the copy is a new object whose owner is reattached by
                // OnDeserializedMethod, so the copy shares no bindings with the original.
                return Statement.LoadFromJSon(memStream, orginalStatement.GetType()) as Statement;
            }
        }

        /// <summary>
        /// Finds a statement with a given name starting the search from this statement.
        /// </summary>
        /// <param name="statementToFind">Name of the statement to find.</param>
        /// <returns>The statement if found otherwise <c>null</c>.</returns>
        /// <remarks>
        /// <para>
        /// This method will not search from the root of the graph but rather only starting 
        /// from this statement. The search will first delve into child statements and 
        /// subsequently move to any parent statements (if any).
        /// </para>
        /// <para>
        /// If there are multiple statements with the same name within a graph, the search will 
        /// return the first statement encounterd.
        /// </para>
        /// </remarks>
        public Statement FindStatement(string statementToFind)
        {
            // A disposed statement throws before the argument is even checked.
            this.ThrowIfDisposed();

            // Both null and empty names are rejected with ArgumentNullException, so there is no
            // way to search for an unnamed statement.
            if (string.IsNullOrEmpty(statementToFind))
            {
                throw new ArgumentNullException("statementToFind");
            }

            // This statement is checked first, so a match on the caller wins over any child or
            // ancestor with the same name.
            if (this.Name == statementToFind)
            {
                return this;
            }

            // A compound statement searches its own subtree first. A leaf has no subtree, so it
            // starts from its parent. A parentless leaf whose name did not match therefore gets
            // null.
            Statement scopeStatement = (this is CompoundStatement) ? this : this.Parent;

            Statement foundStatement = null;
            // Each pass walks the whole subtree of the current scope, then widens to the next
            // ancestor. Example: in Sequence R containing Sequence A (with B and C) and D, calling
            // C.FindStatement("D") walks A without a match, then walks R and finds D. Subtrees
            // already searched are walked again at each wider level.
            while (scopeStatement != null)
            {
                // The helper receives the scope, not this statement. The match may therefore be
                // anywhere under the scope, including siblings and their descendants.
                foundStatement = this.FindStatement(scopeStatement, statementToFind);
                if (foundStatement != null)
                {
                    // The search stops at the narrowest scope that contains a match, so a nearer
                    // statement shadows a same-named one higher up.
                    break;
                }

                // Widening continues to the root. The root's Parent is null, which ends the loop.
                scopeStatement = scopeStatement.Parent;
            }
        
            // Null when no statement in any enclosing scope carries the name.
            return foundStatement;
        }

        /// <summary>
        /// Helper method to find a statement within a given statement graph.
        /// </summary>
        /// <param name="scopeStatement">The statement to start the search from.</param>
        /// <param name="statementToFind">Name of the statement to find.</param>
        /// <returns>The statement if found otherwise <c>null</c>.</returns>
        private Statement FindStatement(Statement scopeStatement, string statementToFind)
        {
            // Captured by the handler below. It stays null unless the handler sees a matching
            // name.
            Statement foundStatement = null;

            // A fresh walker per search means no handler from an earlier search is still attached.
            Walker<Statement> statementWalker = new Walker<Statement>();
            // The handler runs for each statement the walker visits and sets the walker's next
            // action. Names are compared with string equality, which is ordinal and
            // case-sensitive.
            statementWalker.FoundObject += (statement, eventArgs) =>
                {
                    if (eventArgs.CurrentObject.Name == statementToFind)
                    {
                        // The first match in walk order is kept.
                        foundStatement = eventArgs.CurrentObject;
                        // Abort stops the walk, so same-named statements later in walk order are
                        // never reached.
                        eventArgs.Action = WalkerAction.Abort;
                    }
                    else
                    {
                        // The action is set on every visit, so a miss explicitly tells the walker
                        // to go on.
                        eventArgs.Action = WalkerAction.Continue;
                    }
                };

            // The second argument supplies each statement's children, which is how the walker
            // descends into compound statements.
            statementWalker.Walk(
                scopeStatement,
                (parent) =>
                {
                    // Leaves report an empty array, which ends descent on that branch.
                    Statement[] statements = new Statement[] { };
                    if (parent is CompoundStatement)
                    {
                        // The children are copied into an array sized from Statements.Count, so
                        // the walker gets a snapshot instead of the live collection.
                        statements = new Statement[((CompoundStatement)parent).Statements.Count];
                        ((CompoundStatement)parent).Statements.CopyTo(statements, 0);
                    }

                    return statements;
                });

            // Whatever the handler captured is returned; it is null if the walk visited every
            // statement without a match.
            return foundStatement;
        }

        /// <summary>
        /// Adds the bindings to this statement and updates the associated binding targets with this statement 
        /// (if the target is null).
        /// </summary>
        /// <param name="bindings">The bindings to add.</param>
        internal void AddBindings(ICollection<StatementBinding> bindings)
        {
            // Set the target of any statement binding that specifies properties but no statement target to this statement.
            foreach (StatementBinding binding in bindings)
            {
                // A binding whose target property is set but whose target statement name is null
                // or empty is pointed at this statement. The Bind overloads that take no target
                // statement pass string.Empty for it, so this is where they become bound to the
                // statement they are attached to. Bindings with an explicit target name, or
                // without a target property, are left untouched. A null collection throws here, in
                // the foreach.
                if (!string.IsNullOrEmpty(binding.TargetProperty) &&
                    string.IsNullOrEmpty(binding.TargetName))
                {
                    // Targets are resolved before the bindings enter the list, so they are already
                    // complete when they join it.
                    binding.Target = this;
                }
            }

            if (this.bindings == null)
            {
                // Created on first use with this statement as owner, exactly as in the Bindings
                // getter.
                this.bindings = new BindingsList(this);
            }

            // The new bindings are appended after any existing ones, in the given order.
            // Duplicates are not filtered, and FindBindingFromTargetProperty returns the earliest
            // binding for a given property.
            this.bindings.AddRange(bindings);
        }

        /// <summary>
        /// Finds a binding that applies a property value ot the given target property.
        /// </summary>
        /// <param name="targetProperty">Target property in the statement.</param>
        /// <returns>Binding if found, null if the binding is not present.</returns>
        /// <remarks>
        /// This method will explicitly skip looking at <see cref="AssignStatement">assignment 
        /// statement bindings</see> and assume that they should only be present on the 
        /// <see cref="AssignStatement"/> statement objects. The method will however attempt to locate 
        /// any assignment statements that precede this statement and will then look 
        /// for appropriate bindings on the those. It is important to note that any 
        /// bindings that do not point directly at the target property (i.e. the statement  
        /// property may have different names than the source and destination) will be 
        /// ignored. Furthermore, any set of two bindings where the first binding points directly at a statement 
        /// property but the next binding does not point at that property on the target object 
        /// (this is typical with the <see cref="ExpressionBinding"/> that does not specify a target
        /// node) will be ignored. Overall, bindings that can't be exact matches will not be returned as the target 
        /// may not have enough information to handle them.
        /// </remarks>
        internal StatementBinding FindPropertyBinding(string targetProperty)
        {
            // Own bindings are checked first, so a binding on this statement overrides any
            // AssignStatement that precedes it.
            StatementBinding foundBinding = this.FindBindingFromTargetProperty(targetProperty);
            if (foundBinding == null)
            {
                // When nothing is bound locally, the search climbs the ancestors and, at each
                // level, looks only at siblings that come before the path to this statement.
                CompoundStatement parentStatement = this.Parent;
                // statement always holds the child of parentStatement that lies on the path down
                // to this statement, so each level's scan knows where to stop.
                Statement statement = this;

                // Go up the graph to find if there are any AssignStatement which apply to 
                // this one. This way any property which mentions the same name as the 
                // targetproperty can be found from the AssignStatements.
                while (parentStatement != null && statement != null && foundBinding == null)
                {
                    // Only look at the statements preceding this one; the statements which 
                    // follow it are executed after this statement and looking through them 
                    // might provide wrong answers.
                    foreach (Statement childStatement in parentStatement.Statements)
                    {
                        // NOTE: we are explicitly using ReferenceEquals to cover cases where multiple SequenceStatement 
                        // operators may share the same object. If Object.Equals(object, object) overload is then called 
                        // then the statements may also be equal (if all bindings and other data member values are equal) 
                        // and then prematurely exit the loops.
                        if (ReferenceEquals(childStatement, statement))
                        {
                            // Reaching the path statement ends the scan at this level, because
                            // siblings after it run later. Example: with Sequence S containing
                            // Assign A (bound to Url) and then Read R,
                            // R.FindPropertyBinding("Url") returns A's binding. If S holds R
                            // before A, the scan meets R first and moves up a level with nothing
                            // found.
                            foundBinding = null;
                            break;
                        }

                        // Only direct AssignStatement children are inspected. Assignments nested
                        // inside an earlier sibling, such as inside another sequence, are not
                        // searched.
                        if (childStatement is AssignStatement)
                        {
                            // The same exact target-property match is used as for this statement's
                            // own bindings.
                            foundBinding = childStatement.FindBindingFromTargetProperty(targetProperty);
                            if (foundBinding != null)
                            {
                                // The first preceding assignment in sibling order wins. With two
                                // earlier assignments to the same property, the earlier one is
                                // returned, not the one nearest this statement.
                                break;
                            }
                        }
                    }

                    // Moves one level up. The loop ends once the root has been scanned, because
                    // its Parent is null, or as soon as a binding has been found.
                    statement = parentStatement;
                    parentStatement = statement.Parent;
                }
            }

            // Null when neither this statement nor any preceding assignment at any level binds the
            // property.
            return foundBinding;
        }

        /// <summary>
        /// Finds a binding that applies a property value ot the given target property.
        /// </summary>
        /// <param name="targetProperty">Target property in the statement.</param>
        /// <returns>Binding if found, null if the binding is not present.</returns>
        /// <remarks>
        /// It is important to note that any 
        /// bindings that do not point directly at the target property (i.e. the statement  
        /// property may have different names than the source and destination) will be 
        /// ignored. Furthermore, any set of two bindings where the first binding points directly at a statement 
        /// property but the next binding does not point at that property on the target object 
        /// (this is typical with the <see cref="ExpressionBinding"/> that does not specify a target
        /// node) will be ignored. Overall, bindings that can't be exact matches will not be returned as the target 
        /// may not have enough information to handle them.
        /// </remarks>
        internal StatementBinding FindBindingFromTargetProperty(string targetProperty)
        {
            // A linear scan returns the first binding whose TargetProperty equals the name. The
            // binding's target statement name is not compared.
            StatementBinding targetBinding = null;

            // A null or empty property name, or a statement whose binding list was never created,
            // returns null without scanning.
            if (!string.IsNullOrEmpty(targetProperty) && this.bindings != null)
            {
                foreach (StatementBinding binding in this.bindings)
                {
                    // String equality is ordinal and case-sensitive, so "Url" does not match
                    // "url".
                    if (binding.TargetProperty == targetProperty)
                    {
                        targetBinding = binding;
                        // The scan stops at the first match, so later bindings for the same
                        // property are never returned by this method.
                        break;
                    }
                }
            }

            return targetBinding;
        }

        /// <summary>
        /// Restores the listener of the bindings list and the owner of each binding after deserialization.
        /// </summary>
        /// <param name="context">The streaming context.</param>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // Deserialization fills the bindings field directly, without AddBindings or the owning
            // constructor. The list's listener and each binding's owner are therefore reattached
            // here. A statement with no serialized bindings keeps a null field.
            if (this.bindings != null)
            {
                // With the listener restored, later additions and removals reach this statement's
                // ItemAdded and ItemRemoved again.
                this.bindings.Listener = this;
                foreach (StatementBinding binding in this.bindings)
                {
                    // Each binding gets this statement as Owner, matching what ItemAdded does for
                    // bindings added at run time.
                    binding.Owner = this;
                }
            }
        }

        #endregion Methods

        #region ICollectionChangeListener<StatementBinding> Members

        /// <summary>
        /// Occurs after an item has been added to the list. This method helps in setting the 
        /// owner property on the statement binding so that this statement (the owner of such 
        /// a binding) can be accessed from the binding after it has been checked-out from 
        /// the collection.
        /// </summary>
        /// <param name="item">Item that was added.</param>
        void ICollectionChangeListener<StatementBinding>.ItemAdded(StatementBinding item)
        {
            // Null items are skipped.
            if (item != null)
            {
                // Ties the binding to this statement, so code holding only the binding can reach
                // the statement it belongs to.
                item.Owner = this;
            }
        }

        /// <summary>
        /// Occurs after an item has been removed from the list. 
        /// </summary>
        /// <param name="item">Item being removed.</param>
        void ICollectionChangeListener<StatementBinding>.ItemRemoved(StatementBinding item)
        {
            // Null items are skipped here as well.
            if (item != null)
            {
                // Clearing Owner stops a removed binding from still reporting this statement as
                // its owner.
                item.Owner = null;
            }
        }

        #endregion ICollectionChangeListener<StatementBinding> Members

        #region IDisposable Members

        /// <summary>
        /// Releases all resources held by this instance.
        /// </summary>
        /// <remarks>
        /// For compatibility with LINQ/Workflow we are using the dispose pattern but do not provide a dispose method. 
        /// Instead, for <see cref="CompoundStatement">composite statements</see> (that are not the root statement of an 
        /// execution graph) call the dispose method (this will avoid issues with deserializing dispose information). 
        /// This ensures that any statements that were compiled are then disposed (and cannot be used again).
        /// </remarks>
        void IDisposable.Dispose()
        {
            // The flag is set before cleanup runs. Any ExecuteStatement, AbortStatement,
            // PrepareForExecution or FindStatement call made during or after cleanup therefore
            // throws ObjectDisposedException. Calling the internal Dispose() directly does not set
            // the flag.
            this.disposed = true;
            // Runs the virtual cleanup. The flag is not checked first, so disposing twice runs
            // cleanup twice. The flag is not a data member either, so a saved and reloaded
            // statement starts out not disposed.
            this.Dispose();
        }

        #endregion IDisposable Members

        #region Additional Methods

        /// <summary>
        /// Helper method to call throw an exception if the statement is disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            // This guard is shared by the execution and lookup entry points, and the flag it
            // checks is set only by IDisposable.Dispose.
            if (this.disposed)
            {
                throw new ObjectDisposedException("This Statement object has already been disposed.");
            }
        }

        #endregion Additional Methods

        #region Helpers (Binding, Parameters and other Statements)

        /// <summary>
        /// Creates a new statement binding with the supplied values.
        /// </summary>
        /// <param name="targetStatement">The name of the statement object to update when the source statement property changes.</param>
        /// <param name="targetProperty">The name of the property in the target statement object to update when the source statement property changes.</param>
        /// <param name="sourceStatement">The name of the statement object being copied from when the target statement property changes.</param>
        /// <param name="sourceProperty">The name of the property in the source statement being copied from when the target statement property changes. Specify null to copy from the whole object.</param>
        /// <returns>The new <see cref="StatementBinding"/>.</returns>
        public static StatementBinding Bind(string targetStatement, string targetProperty, string sourceStatement, string sourceProperty)
        {
            // Both statements are given by name, so either one may be created after the binding.
            // No source type is recorded.
            return new PropertyBinding(targetStatement, targetProperty, sourceStatement, sourceProperty, (Type)null);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied values. The binding target is inferred from the statement on which the binding exists.
        /// </summary>
        /// <param name="targetProperty">The name of the property in the target statement to update when the source statement property changes.</param>
        /// <param name="sourceStatement">The name of the statement being copied from when the target statement property changes.</param>
        /// <param name="sourceProperty">The name of the property in the source statement being copied from when the target statement property is changed. Specify null to copy from the whole object.</param>
        /// <returns>The new <see cref="StatementBinding"/>.</returns>
        public static StatementBinding Bind(string targetProperty, string sourceStatement, string sourceProperty)
        {
            // The target statement is passed as string.Empty, so AddBindings later points the
            // binding at the statement it is attached to.
            return new PropertyBinding(string.Empty, targetProperty, sourceStatement, sourceProperty, (Type)null);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied values. The binding target is inferred from the statement on which the binding exists.
        /// </summary>
        /// <param name="targetProperty">The name of the property in the target statement to update when the source statement property changes.</param>
        /// <param name="sourceStatement">The name of the statement being copied from when the target statement property changes.</param>
        /// <param name="sourceProperty">The name of the property in the source statement being copied from when the target statement property is changed. Specify null to copy from the whole object.</param>
        /// <param name="sourceType">The type of the source statement property that will be copied and may be used to reflect on the object if <paramref name="sourceProperty"/> is specified.</param>
        /// <returns></returns>
        public static StatementBinding Bind(string targetProperty, string sourceStatement, string sourceProperty, Type sourceType)
        {
            // Same as the overload above, but it also records the type used when reflecting over
            // the source property.
            return new PropertyBinding(string.Empty, targetProperty, sourceStatement, sourceProperty, sourceType);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied parameters and copies the entire value from the source statement to the target statement.
        /// </summary>
        /// <param name="targetStatement">The target statement whose property will update.</param>
        /// <param name="targetProperty">The name of the property in the target statement object to update when the source statement property changes.</param>
        /// <param name="sourceStatement">The source statement the target will be updated with when the source changes.</param>
        /// <param name="sourceProperty">The name of the property in the source statement being copied from when the target statement property is changed. Specify null to copy from the whole object.</param>
        /// <returns>The new <see cref="StatementBinding"/>.</returns>
        public static StatementBinding Bind(Statement targetStatement, string targetProperty, Statement sourceStatement, string sourceProperty)
        {
            // Copies each statement's Name at this moment. A null statement throws
            // NullReferenceException, and a statement with a null name yields a binding that
            // carries a null name.
            return new PropertyBinding(targetStatement.Name, targetProperty, sourceStatement.Name, sourceProperty, (Type)null);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied parameters and copies the entire value from the source statement to the target statement.
        /// </summary>
        /// <param name="targetStatement">The target statement whose property will update.</param>
        /// <param name="targetProperty">The name of the property in the target statement object to update when the source statement property changes.</param>
        /// <param name="sourceStatement">The source statement the target will be updated with when the source changes.</param>
        /// <param name="sourceProperty">The name of the property in the source statement being copied from when the target statement property is changed. Specify null to copy from the whole object.</param>
        /// <param name="sourceType">The type of the source statement property that will be copied and may be used to reflect on the object if <paramref name="sourceProperty"/> is specified.</param>
        /// <returns></returns>
        public static StatementBinding Bind(Statement targetStatement, string targetProperty, Statement sourceStatement, string sourceProperty, Type sourceType)
        {
            // As the previous overload, with an explicit source type added.
            return new PropertyBinding(targetStatement.Name, targetProperty, sourceStatement.Name, sourceProperty, sourceType);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied parameters.
        /// </summary>
        /// <param name="targetProperty">The name of the property in the target statement object to update with the result of the source expression evaluation.</param>
        /// <param name="sourceExpression">The source expression that will be evaluated to provide a value for the target property.</param>
        /// <returns>The new StatementBinding.</returns>
        /// <remarks>
        /// This method will set the target statement of the binding explicitly to the statement on which this binding is stored on.
        /// </remarks>
        public static StatementBinding Bind(string targetProperty, ConstantExpression sourceExpression)
        {
            // The value comes from a constant expression rather than another statement. The empty
            // target name lets AddBindings attach the binding to the statement that holds it.
            return new ExpressionBinding(string.Empty, targetProperty, sourceExpression);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied values.
        /// </summary>
        /// <param name="targetStatement">The name of the statement object to update when the source statement property changes.</param>
        /// <param name="targetProperty">The name of the property in the target statement object to update with the result of the source expression evaluation.</param>
        /// <param name="sourceExpression">The source expression that will be evaluated to provide a value for the target property.</param>
        /// <returns>The new StatementBinding.</returns>
        public static StatementBinding Bind(string targetStatement, string targetProperty, ConstantExpression sourceExpression)
        {
            // The target statement is named explicitly, so AddBindings leaves this binding's
            // target alone.
            return new ExpressionBinding(targetStatement, targetProperty, sourceExpression);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied values.
        /// </summary>
        /// <param name="targetStatement">The statement object to update when the source statement property changes.</param>
        /// <param name="targetProperty">The name of the property in the target statement object to update with the result of the source expression evaluation.</param>
        /// <param name="sourceExpression">The source expression that will be evaluated to provide a value for the target property.</param>
        /// <returns>The new StatementBinding.</returns>
        public static StatementBinding Bind(Statement targetStatement, string targetProperty, ConstantExpression sourceExpression)
        {
            // targetStatement.Name is read immediately, so a null target throws and any later
            // rename is not followed.
            return new ExpressionBinding(targetStatement.Name, targetProperty, sourceExpression);
        }

        /// <summary>
        /// Creates a new <see cref="StatementBinding"/> binding with the supplied target property and parameter info.
        /// </summary>
        /// <param name="targetProperty">The property in the target statement object to update when the source statement property changes.</param>
        /// <param name="parameter">The source parameter object whose property will be used to update the target property.</param>
        /// <param name="parameterSubProperty">The sub property within the parameter whose value is to be used to update the target property.</param>
        /// <returns>The new <see cref="StatementBinding"/>.</returns>
        public static StatementBinding Bind(string targetProperty, StatementParameter parameter, string parameterSubProperty)
        {
            // The source is a StatementParameter, and the sub-property is passed along with it.
            // The empty target name is resolved by AddBindings.
            return new ParameterBinding(string.Empty, targetProperty, parameter, parameterSubProperty);
        }

        /// <summary>
        /// Creates a new statement binding with the supplied target property and parameter info.
        /// </summary>
        /// <param name="targetProperty">The property in the target statement object to update when the source statement property changes.</param>
        /// <param name="parameter">The source parameter object whose property will be used to update the target property.</param>
        /// <returns>The new <see cref="StatementBinding"/>.</returns>
        public static StatementBinding Bind(string targetProperty, StatementParameter parameter)
        {
            // Same as the overload above, with string.Empty passed as the sub-property.
            return new ParameterBinding(string.Empty, targetProperty, parameter, string.Empty);
        }

        /// <summary>
        /// Creates a new statement that can then be used as parameter for calling any of the helper functions 
        /// to create a typed statement (i.e. ReadResource).
        /// </summary>
        /// <param name="type">Type of the parameter to create a statement for.</param>
        /// <returns>A new statement parameter.</returns>
        public static StatementParameter ResourceParameter(Type type)
        {
            // Accepts Resource itself or any subclass. A null type also fails this test, because
            // IsAssignableFrom returns false for null, so it is reported as ArgumentException
            // rather than ArgumentNullException.
            if (!typeof(Resource).IsAssignableFrom(type))
            {
                throw new ArgumentException(
                    string.Format("type must be a Type that derives from {0}.", typeof(Resource).FullName));
            }

            // Every parameter built here gets the same name, "$Resource", and differs from the
            // others only by the type it carries.
            return new StatementParameter("$Resource", type);
        }

        /// <summary>
        /// Creates a new statement that can then be used as parameter for calling any of the helper functions 
        /// to create a typed statement (i.e. ReadResource).
        /// </summary>
        /// <param name="name">The name to assign to the Parameter</param>
        /// <param name="value">The value to assign to this parameter, can be any object instance</param>
        /// <returns>A new statement parameter with a populated value</returns>
        public static StatementParameter ObjectParameter(string name, object value)
        {
            // Nothing is validated: any name and any value, null included, is stored as given.
            return new StatementParameter(name, value);
        }

        #endregion Helpers (Binding, Parameters and other Statements)

        #region Helpers (Assignment)

        /// <summary>
        /// Creates a new assignment statement.
        /// </summary>
        /// <param name="bindings">Binding to assign.</param>
        /// <returns>The new <see cref="AssignStatement"/>.</returns>
        public static AssignStatement Assign(params StatementBinding[] bindings)
        {
            // Every given binding goes onto the new AssignStatement. FindPropertyBinding looks for
            // statements of this type among earlier siblings when a property is not bound locally.
            return new AssignStatement(bindings);
        }

        #endregion Helpers (Assignment)

        #region Helpers (Conditional)

        /// <summary>
        /// Creates a conditional statement with the given condition as well as branches for
        /// evaluating true and false conditions.
        /// </summary>
        /// <param name="condition">Condition to evaluate.</param>
        /// <param name="ifBranch">Statement to be evaluated in case the condition expression is true.</param>
        /// <param name="elseBranch">Statement to be evaluated in case the condition expression is false.</param>
        /// <param name="parameters">The environment parameters.</param>
        /// <returns>The new <see cref="ConditionalStatement"/>.</returns>
        /// <remarks>
        /// Note that the condition expression is evaluated before the corresponding true or 
        /// false branch is evaluated. Note that the active branch is determined based on equality check of the condition expression against <see langword="true">true</see>
        /// only meaning only a value of <see langword="true">true</see> would assume the true branch if specified, all other values even <see langword="null"/> will assume the false branch if specified.
        /// </remarks>
        public static ConditionalStatement Conditional(Expression<Func<Statement, bool>> condition, Statement ifBranch, Statement elseBranch, params StatementParameter[] parameters)
        {
            // Unnamed variant. The name is null, so FindStatement cannot locate this conditional
            // by name.
            return new ConditionalStatement(null, condition, ifBranch, elseBranch, parameters);
        }

        /// <summary>
        /// Creates a conditional statement with the given condition as well as branches for
        /// evaluating true and false conditions.
        /// </summary>
        /// <param name="name">Name of the conditional statement.</param>
        /// <param name="condition">Condition to evaluate.</param>
        /// <param name="ifBranch">Statement to be evaluated in case the condition expression is true.</param>
        /// <param name="elseBranch">Statement to be evaluated in case the condition expression is false.</param>
        /// <param name="parameters">The environment parameters.</param>
        /// <returns>The new <see cref="ConditionalStatement"/>.</returns>
        /// <remarks>
        /// Note that the condition expression is evaluated before the corresponding true or 
        /// false branch is evaluated. Note that the active branch is determined based on equality check of the condition expression against <see langword="true">true</see>
        /// only meaning only a value of <see langword="true">true</see> would assume the true branch if specified, all other values even <see langword="null"/> will assume the false branch if specified.
        /// </remarks>
        public static ConditionalStatement Conditional(string name, Expression<Func<Statement, bool>> condition, Statement ifBranch, Statement elseBranch, params StatementParameter[] parameters)
        {
            // Named variant. The name lets bindings and FindStatement refer to this conditional.
            return new ConditionalStatement(name, condition, ifBranch, elseBranch, parameters);
        }

        #endregion Helpers (Conditional)

        #region CreateResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new Resource from the collection located at a given Uri.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource.</typeparam>
        /// <param name="collectionUrl">Location of the collection to create the resource within.</param>
        /// <param name="request">The request, entire or partial, to define the new resource.</param>
        /// <returns>The new <see cref="CreateResourceStatement&lt;TResource&gt;"/>.</returns>
        /// <remarks>
        /// If you are using a <see cref="MergeOption"/> of anything other than <c>NoTracking</c>, 
        /// please take note of the possibility of an <see cref="InvalidOperationException"/> that can arise 
        /// from objects that have the same identity already being tracked by the <see cref="ResourceContext"/>.
        /// If you have this problem it is recommended to simply detach all the entities and try again.
        /// </remarks>
        public static CreateResourceStatement<TResource> CreateResource<TResource>(Uri collectionUrl, TResource request) where TResource : Resource, new()
        {
            // Unnamed statement with the URL and request fixed at construction, no headers, no
            // bindings and throwOnError true.
            return new CreateResourceStatement<TResource>(null, collectionUrl, request, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new Resource from a collection that is 
        /// specified within a statement binding.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to create the resource.</param>
        /// <returns>The new <see cref="CreateResourceStatement&lt;TResource&gt;"/>.</returns>
        public static CreateResourceStatement<TResource> CreateResource<TResource>(string name, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // Everything comes from bindings. URL and headers are null, and the request is
            // default(TResource), which is null because TResource is a class.
            return new CreateResourceStatement<TResource>(name, null, default(TResource), null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new Resource from an arbitrary  
        /// collection as well as using statement bindings to specify other arbitrary information such as the request.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="collectionUrl">Location of the collection to create the resource within.</param>
        /// <param name="request">The entire or partial request to use to create the resource.</param>
        /// <param name="bindings">Statement bindings used to configure the created statement.</param>
        /// <returns>The new <see cref="CreateResourceStatement&lt;TResource&gt;"/>.</returns>
        public static CreateResourceStatement<TResource> CreateResource<TResource>(string name, Uri collectionUrl, TResource request, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // The URL and request are given directly and the bindings are layered on top. Headers
            // are null and throwOnError is true.
            return new CreateResourceStatement<TResource>(name, collectionUrl, request, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new Resource from an 
        /// arbitrary collection as well as using statement bindings to specify other arbitrary information 
        /// such as the request and any HTTP headers.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="collectionUrl">Location of the collection to create the resource within.</param>
        /// <param name="request">The entire or partial request to use to create the resource.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">Statement bindings used to configure the created statement.</param>
        /// <returns>The new <see cref="CreateResourceStatement&lt;TResource&gt;"/>.</returns>
        public static CreateResourceStatement<TResource> CreateResource<TResource>(string name, Uri collectionUrl, TResource request, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // Full form. Every other CreateResource overload calls the same constructor with these
            // defaults filled in.
            return new CreateResourceStatement<TResource>(name, collectionUrl, request, requestHeaders, throwOnError, bindings);
        }

        #endregion CreateResource Helpers

        #region CreateMediaResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new MediaResource from the collection located at a given Uri.
        /// </summary>
        /// <param name="collectionUrl">Location of the collection to create the resource within.</param>
        /// <param name="externalMediaUrl">External URI for a media resource with contents that should be stored in the workspace.</param>
        /// <param name="mediaResourceName">The name of the copied media resource.</param>
        /// <returns>The new <see cref="CreateMediaResourceStatement"/>.</returns>
        public static CreateMediaResourceStatement CreateMediaResource(Uri collectionUrl, Uri externalMediaUrl, string mediaResourceName)
        {
            // Unnamed media creation from fixed URLs and a name, with no headers, no bindings and
            // throwOnError true.
            return new CreateMediaResourceStatement(null, collectionUrl, externalMediaUrl, mediaResourceName, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new MediaResource from a collection that is 
        /// specified within a statement binding.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to create the resource.</param>
        /// <returns>The new <see cref="CreateMediaResourceStatement"/>.</returns>
        public static CreateMediaResourceStatement CreateMediaResource(string name, params StatementBinding[] bindings)
        {
            // Collection URL, external media URL, media name and headers are all null, so they
            // must be supplied by the bindings.
            return new CreateMediaResourceStatement(name, null, null, null, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new MediaResource from an arbitrary  
        /// collection as well as using statement bindings to specify other arbitrary information such as the MediaResource Url and name on creation.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="collectionUrl">Location of the collection to create the resource within.</param>
        /// <param name="externalMediaUrl">External URI for a media resource with contents that should be stored in the workspace.</param>
        /// <param name="mediaResourceName">The name of the copied media resource.</param>
        /// <param name="bindings">Statement bindings used to configure the created statement.</param>
        /// <returns>The new <see cref="CreateMediaResourceStatement"/>.</returns>
        public static CreateMediaResourceStatement CreateMediaResource(string name, Uri collectionUrl, Uri externalMediaUrl, string mediaResourceName, params StatementBinding[] bindings)
        {
            // Fixed collection and media URLs plus bindings, with null headers and throwOnError
            // true.
            return new CreateMediaResourceStatement(name, collectionUrl, externalMediaUrl, mediaResourceName, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which creates a new MediaResource from an 
        /// arbitrary collection as well as using statement bindings to specify other arbitrary information 
        /// such as the MediaResource Url and name on creation, as well as any MIME headers to pass in the creation request.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="collectionUrl">Location of the collection to create the resource within.</param>
        /// <param name="externalMediaUrl">External URI for a media resource with contents that should be stored in the workspace.</param>
        /// <param name="mediaResourceName">The name of the copied media resource.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">Statement bindings used to configure the created statement.</param>
        /// <returns>The new <see cref="CreateMediaResourceStatement"/>.</returns>
        public static CreateMediaResourceStatement CreateMediaResource(string name, Uri collectionUrl, Uri externalMediaUrl, string mediaResourceName, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
        {
            // Full form that all other CreateMediaResource overloads call into.
            return new CreateMediaResourceStatement(name, collectionUrl, externalMediaUrl, mediaResourceName, requestHeaders, throwOnError, bindings);
        }

        #endregion CreateMediaResource Helpers

        #region DeleteResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which deletes the resource at the given entry Uri.
        /// </summary>
        /// <param name="entryUrl">Url of the resource to delete.</param>
        /// <returns>The new <see cref="DeleteResourceStatement"/>.</returns>
        public static DeleteResourceStatement DeleteResource(Uri entryUrl)
        {
            // Unnamed delete of a fixed entry URL, with no headers, no bindings and throwOnError
            // true.
            return new DeleteResourceStatement(null, entryUrl, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which deletes a resource specified from within a statement binding.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to create the statement.</param>
        /// <returns>The new <see cref="DeleteResourceStatement"/>.</returns>
        public static DeleteResourceStatement DeleteResource(string name, params StatementBinding[] bindings)
        {
            // Entry URL and headers are null, so the URL to delete must come from a binding.
            return new DeleteResourceStatement(name, null, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which deletes a resource based on the Uri referenced in the statement bindings.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="entryUrl">Entry url of the resource that should be deleted.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">Statement bindings used to configure the created statement.</param>
        /// <returns>The new <see cref="DeleteResourceStatement"/>.</returns>
        public static DeleteResourceStatement DeleteResource(string name, Uri entryUrl, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
        {
            // Full form. The other DeleteResource overloads supply null headers and throwOnError
            // true.
            return new DeleteResourceStatement(name, entryUrl, requestHeaders, throwOnError, bindings);
        }

        #endregion DeleteResource Helpers

        #region DeleteMediaResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which deletes the media resource at the given mediaEntry resource Url.
        /// </summary>
        /// <param name="mediaResourceUrl">Url of the media resource to delete.</param>
        /// <returns>The new <see cref="DeleteMediaResourceStatement"/>.</returns>
        public static DeleteMediaResourceStatement DeleteMediaResource(Uri mediaResourceUrl)
        {
            // Unnamed delete of a fixed media URL, with no headers, no bindings and throwOnError
            // true.
            return new DeleteMediaResourceStatement(null, mediaResourceUrl, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which deletes a media resource specified from within a statement binding.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to create the statement.</param>
        /// <returns>The new <see cref="DeleteMediaResourceStatement"/>.</returns>
        public static DeleteMediaResourceStatement DeleteMediaResource(string name, params StatementBinding[] bindings)
        {
            // The media URL is null and must be supplied by a binding.
            return new DeleteMediaResourceStatement(name, null, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which deletes a media resource based on the Url in the statement bindings or mediaResourceUrl parameter.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="mediaResourceUrl">MediaEntry Url of the resource that should be deleted.</param>
        /// <param name="bindings">Statement bindings used to configure the created statement.</param>
        /// <returns>The new <see cref="DeleteMediaResourceStatement"/>.</returns>
        public static DeleteMediaResourceStatement DeleteMediaResource(string name, Uri mediaResourceUrl, params StatementBinding[] bindings)
        {
            // A fixed media URL together with bindings. Headers are null and throwOnError is true.
            return new DeleteMediaResourceStatement(name, mediaResourceUrl, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which deletes the media resource based on the Url in the statement bindings.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="mediaResourceUrl">MediaEntry Url of the resource that should be deleted.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">Statement bindings used to configure the created statement.</param>
        /// <returns>The new <see cref="DeleteMediaResourceStatement"/>.</returns>
        public static DeleteMediaResourceStatement DeleteMediaResource(string name, Uri mediaResourceUrl, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
        {
            // Full form that the other DeleteMediaResource overloads call into.
            return new DeleteMediaResourceStatement(name, mediaResourceUrl, requestHeaders, throwOnError, bindings);
        }

        #endregion DeleteMediaResource Helpers

        #region ReadResourceCollection Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads all the <see cref="Resource">resources</see> of type <paramref name="TResource"/> in a collection located at 
        /// <paramref name="collectionUrl"/>.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="collectionUrl">Location of the collection to read.</param>
        /// <param name="readResponseHeadersOnly">Flag indicating whether only the response headers should be read from the web service.</param>
        /// <returns>The new <see cref="ReadResourceCollectionStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceCollectionStatement<TResource> ReadResourceCollection<TResource>(Uri collectionUrl, bool readResponseHeadersOnly) where TResource : Resource, new()
        {
            // No name, filter, headers or bindings. readResponseHeadersOnly is passed through and
            // throwOnError is true.
            return new ReadResourceCollectionStatement<TResource>(null, collectionUrl, null, readResponseHeadersOnly, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads all the <see cref="Resource">resources</see> of type <paramref name="TResource"/> in a collection located at 
        /// <paramref name="collectionUrl"/> after applying the <paramref name="filter"/> to the retrieved resources within the statement.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="collectionUrl">Location of the collection to read.</param>
        /// <param name="filter">The filter expression used to alter the resource collection data. This is normally a where expression over <see cref="Resource"/> properties, 
        /// but can extend to any valid LINQ expression on <see cref="IEnumerable"/>.</param>
        /// <param name="readResponseHeadersOnly">Flag indicating whether only the response headers should be read from the web service.</param>
        /// <returns>The new <see cref="ReadResourceCollectionStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceCollectionStatement<TResource> ReadResourceCollection<TResource>(Uri collectionUrl, Expression<Func<IEnumerable<TResource>, IEnumerable<TResource>>> filter, bool readResponseHeadersOnly) where TResource : Resource, new()
        {
            // The filter is received as an expression tree over the resource sequence, not as a
            // delegate, and is passed on unchanged.
            return new ReadResourceCollectionStatement<TResource>(null, collectionUrl, filter, readResponseHeadersOnly, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads all the <see cref="Resource">resources</see> of type <paramref name="TResource"/> in a collection located at 
        /// the collection Url specified within the <paramref name="bindings">statement bindings</paramref>.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to configure the statement.</param>
        /// <returns>The new <see cref="ReadResourceCollectionStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceCollectionStatement<TResource> ReadResourceCollection<TResource>(string name, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // Bindings-only form. URL and filter are null and readResponseHeadersOnly is fixed to
            // false, so a headers-only read needs one of the overloads that take the flag.
            return new ReadResourceCollectionStatement<TResource>(name, null, null, false, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads all the <see cref="Resource">resources</see> of type <paramref name="TResource"/> in a collection located at 
        /// the collection Url specified within the <paramref name="bindings">statement bindings</paramref> after applying the <paramref name="filter"/> to the retrieved resources.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="collectionUrl">Location of the collection to read.</param>
        /// <param name="filter">The filter expression used to alter the resource collection data. This is normally a where expression over <see cref="Resource"/> properties, 
        /// but can extend to any valid LINQ expression on <see cref="IEnumerable"/>.</param>
        /// <param name="readResponseHeadersOnly">Flag indicating whether only the response headers should be read from the web service.</param>
        /// <param name="bindings">Statement bindings used to configure the statement.</param>
        /// <returns>The new <see cref="ReadResourceCollectionStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceCollectionStatement<TResource> ReadResourceCollection<TResource>(string name, Uri collectionUrl, Expression<Func<IEnumerable<TResource>, IEnumerable<TResource>>> filter, bool readResponseHeadersOnly, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // Named form with a URL, filter and flag, plus bindings. Headers are null and
            // throwOnError is true.
            return new ReadResourceCollectionStatement<TResource>(name, collectionUrl, filter, readResponseHeadersOnly, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads all the <see cref="Resource">resources</see> of type <paramref name="TResource"/> in a collection located at 
        /// the collection Url located at <paramref name="collectionUrl"/> after applying the <paramref name="filter"/> to the retrieved resources.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="collectionUrl">Location of the collection to read.</param>
        /// <param name="filter">The filter expression used to alter the resource collection data. This is normally a where expression over <see cref="Resource"/> properties, 
        /// but can extend to any valid LINQ expression on <see cref="IEnumerable"/>.</param>
        /// <param name="readResponseHeadersOnly">Flag indicating whether only the response headers should be read from the web service.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">Statement bindings used to configure the statement.</param>
        /// <returns>The new <see cref="ReadResourceCollectionStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceCollectionStatement<TResource> ReadResourceCollection<TResource>(string name, Uri collectionUrl, Expression<Func<IEnumerable<TResource>, IEnumerable<TResource>>> filter, bool readResponseHeadersOnly, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // Full form that every other ReadResourceCollection overload calls into.
            return new ReadResourceCollectionStatement<TResource>(name, collectionUrl, filter, readResponseHeadersOnly, requestHeaders, throwOnError, bindings);
        }

        #endregion ReadResourceCollection Helpers

        #region ReadResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads a single <see cref="Resource">resource</see> of type <paramref name="TResource"/> at entry Url specified 
        /// within the <paramref name="entryUrl"/> parameter.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="entryUrl">Location of the entry URL of the resource.</param>
        /// <param name="readResponseHeadersOnly">Flag indicating whether only the response headers should be read from the web service.</param>
        /// <returns>The new <see cref="ReadResourceCollectionStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceStatement<TResource> ReadResource<TResource>(Uri entryUrl, bool readResponseHeadersOnly) where TResource : Resource, new()
        {
            // Unnamed read of a fixed entry URL, with no headers, no bindings and throwOnError
            // true.
            return new ReadResourceStatement<TResource>(null, entryUrl, readResponseHeadersOnly, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads a single <see cref="Resource">resource</see> of type <paramref name="TResource"/> from the entry Url 
        /// specified within the <paramref name="bindings">bindings</paramref> to the statement.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="ReadResourceStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceStatement<TResource> ReadResource<TResource>(string name, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // The entry URL is null and readResponseHeadersOnly is false, so the URL must come
            // from a binding and the whole resource is read.
            return new ReadResourceStatement<TResource>(name, null, false, null, true, bindings); 
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads a single <see cref="Resource">resource</see> of type <paramref name="TResource"/> from the entry Url 
        /// specified within the <paramref name="bindings">bindings</paramref> to the statement as well as from <paramref name="entryUrl"/> parameter.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="entryUrl">Location of the entry URL of the resource.</param>
        /// <param name="readResponseHeadersOnly">Flag indicating whether only the response headers should be read from the web service.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="ReadResourceStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceStatement<TResource> ReadResource<TResource>(string name, Uri entryUrl, bool readResponseHeadersOnly, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // A fixed URL and flag plus bindings, with null headers and throwOnError true.
            return new ReadResourceStatement<TResource>(name, entryUrl, readResponseHeadersOnly, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads a single <see cref="Resource">resource</see> of type <paramref name="TResource"/> from the entry Url 
        /// specified within the <paramref name="bindings">bindings</paramref> to the statement as well as from <paramref name="entryUrl"/> parameter.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="entryUrl">Location of the entry URL of the resource.</param>
        /// <param name="readResponseHeadersOnly">Flag indicating whether only the response headers should be read from the web service.</param>   
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="ReadResourceStatement&lt;TResource&gt;"/>.</returns>
        public static ReadResourceStatement<TResource> ReadResource<TResource>(string name, Uri entryUrl, bool readResponseHeadersOnly, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // Full form that the other ReadResource overloads call into.
            return new ReadResourceStatement<TResource>(name, entryUrl, readResponseHeadersOnly, requestHeaders, throwOnError, bindings);
        }

        #endregion ReadResource Helpers

        #region ReadMediaResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads a single MediaResource as a stream.
        /// </summary>
        /// <param name="mediaResourceUrl">Location of the Medai Resource in the workspace</param>
        /// <returns>The new <see cref="ReadMediaResourceStatement"/>.</returns>
        public static ReadMediaResourceStatement ReadMediaResource(Uri mediaResourceUrl)
        {
            // Unnamed stream read of a fixed media URL, with no headers, no bindings and
            // throwOnError true.
            return new ReadMediaResourceStatement(null, mediaResourceUrl, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads a single <see cref="MediaResource">resource </see> as a stream from the Uri of the 
        /// source cotained within the <paramref name="bindings">binding</paramref> to the statement.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">bindings used to configure this statement.</param>
        /// <returns>The new <see cref="ReadMediaResourceStatement"/>.</returns>
        public static ReadMediaResourceStatement ReadMediaResource(string name, params StatementBinding[] bindings)
        {
            // The media URL is null, so it must be supplied by a binding.
            return new ReadMediaResourceStatement(name, null, null, true, bindings); 
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which reads a single <see cref="MediaResource">MediaResource</see> as a stream from the source located at 
        /// <paramref name="mediaResourceUrl"/> Url. This would define the name of this statement.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="mediaResourceUrl">Id of the MediaResource within the workspace.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">bindings used to configure this statement.</param>
        /// <returns>The new <see cref="ReadResourceStatement&lt;TResource&gt;"/>.</returns>
        public static ReadMediaResourceStatement ReadMediaResource(string name, Uri mediaResourceUrl, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
        {
            // Full form. The other two ReadMediaResource overloads supply null headers and
            // throwOnError true.
            return new ReadMediaResourceStatement(name, mediaResourceUrl, requestHeaders, throwOnError, bindings);
        }

        #endregion ReadMediaResource Helpers

        #region UpdateResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a <see cref="Resource">resource</see> of type <paramref name="TResource"/> at the resource Url specified within the 
        /// entry property in the <paramref name="request"/> parameter.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="request">The entry resource containing all the updates.</param>
        /// <returns>The new <see cref="ReadResourceCollectionStatement&lt;TResource&gt;"/>.</returns>
        public static UpdateResourceStatement<TResource> UpdateResource<TResource>(TResource request) where TResource : Resource, new()
        {
            // Unnamed update with the request fixed at construction. Headers are null, bindings
            // are null and throwOnError is true.
            return new UpdateResourceStatement<TResource>(null, request, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a <see cref="Resource">resource</see> of type <paramref name="TResource"/> at the entry Url specified 
        /// within the statement  <paramref name="bindings"/> to the statement.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="UpdateResourceStatement&lt;TResource&gt;"/>.</returns>
        public static UpdateResourceStatement<TResource> UpdateResource<TResource>(string name, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // The request is default(TResource), which is null, so the resource to send must come
            // from a binding.
            return new UpdateResourceStatement<TResource>(name, default(TResource), null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a <see cref="Resource">resource</see> of type <paramref name="TResource"/> at the resource Url specified within the 
        /// entry property in the <paramref name="request"/> parameter. The statement bindings can be used to further configure the statement.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="request">The entry resource containing all the updates.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="UpdateResourceStatement&lt;TResource&gt;"/>.</returns>
        public static UpdateResourceStatement<TResource> UpdateResource<TResource>(string name, TResource request, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // A fixed request with bindings layered on top. Headers are null and throwOnError is
            // true.
            return new UpdateResourceStatement<TResource>(name, request, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a Resource of TResource type at the resource Url specified within the request or statement bindings to the statement.
        /// </summary>
        /// <typeparam name="TResource">Type of the resource. This dictates the return type of the overall statement and will be stored in the specified output parameter if supplied.</typeparam>
        /// <param name="name">Name of the statement.</param>
        /// <param name="request">The entry resource containing all the updates.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="UpdateResourceStatement&lt;TResource&gt;"/>.</returns>
        public static UpdateResourceStatement<TResource> UpdateResource<TResource>(string name, TResource request, bool throwOnError, IDictionary<string, string> requestHeaders, params StatementBinding[] bindings) where TResource : Resource, new()
        {
            // This overload takes throwOnError before requestHeaders, the reverse of the other
            // full-form helpers, and reorders them for the constructor.
            return new UpdateResourceStatement<TResource>(name, request, requestHeaders, throwOnError, bindings);
        }

        #endregion UpdateResource Helpers

        #region UpdateMediaResource Helpers

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a <see cref="MediaResource">MediaResource</see> at the resource Url specified within the 
        /// media Entry property in the  media Content Type property or the mediaResource parameter.
        /// </summary>
        /// <param name="mediaResourceUrl">Url of the existing MediaResource to update.</param>
        /// <param name="externalMediaUrl">External URI for a media resource with contents that should be stored in the workspace.</param>
        /// <param name="mediaResourceName">The name of the copied media resource.</param>
        /// <returns>The new <see cref="UpdateMediaResourceStatement"/>.</returns>
        public static UpdateMediaResourceStatement UpdateMediaResource(Uri mediaResourceUrl, Uri externalMediaUrl, string mediaResourceName)
        {
            // Unnamed update with fixed media and external URLs and a name. Headers are null,
            // bindings are null and throwOnError is true.
            return new UpdateMediaResourceStatement(null, mediaResourceUrl, externalMediaUrl, mediaResourceName, null, true, null);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a <see cref="MediaResource">media resource</see> at the entry Url specified within the 
        /// statement  <paramref name="bindings"/> to the statement.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="UpdateMediaResourceStatement"/>.</returns>
        public static UpdateMediaResourceStatement UpdateMediaResource(string name, params StatementBinding[] bindings)
        {
            // Media URL, external URL, name and headers are all null and must be supplied by
            // bindings.
            return new UpdateMediaResourceStatement(name, null, null, null, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a <see cref="MediaResource">media resource</see> at the media entry resource Url <paramref name="mediaResourceUrl"/> 
        /// The statement bindings can be used to further configure the statement.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="mediaResourceUrl">Resource containing all the info and new datastream to populate the MediaResource with.</param>
        /// <param name="externalMediaUrl">External URI for a media resource with contents that should be stored in the workspace.</param>
        /// <param name="mediaResourceName">The name of the copied media resource.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="UpdateMediaResourceStatement"/>.</returns>
        public static UpdateMediaResourceStatement UpdateMediaResource(string name, Uri mediaResourceUrl, Uri externalMediaUrl, string mediaResourceName, params StatementBinding[] bindings)
        {
            // Fixed URLs and name plus bindings, with null headers and throwOnError true.
            return new UpdateMediaResourceStatement(name, mediaResourceUrl, externalMediaUrl, mediaResourceName, null, true, bindings);
        }

        /// <summary>
        /// Creates a statement that will evaluate to a statement which updates a <see cref="MediaResource">media resource</see> at the resource Url specified within the 
        /// media Entry property in the  media Content Type property or the mediaResource parameter. The statement bindings can be used to further configure the statement.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="mediaResourceUrl">Resource containing all the info and new datastream to populate the MediaResource with.</param>
        /// <param name="externalMediaUrl">External URI for a media resource with contents that should be stored in the workspace.</param>
        /// <param name="mediaResourceName">The name of the copied media resource.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="bindings">Statement bindings used to configure this statement.</param>
        /// <returns>The new <see cref="UpdateMediaResourceStatement"/>.</returns>
        public static UpdateMediaResourceStatement UpdateMediaResource(string name, Uri mediaResourceUrl, Uri externalMediaUrl, string mediaResourceName, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
        {
            // Full form that the other UpdateMediaResource overloads call into.
            return new UpdateMediaResourceStatement(name, mediaResourceUrl, externalMediaUrl, mediaResourceName, requestHeaders, throwOnError, bindings);
        }

        #endregion UpdateMediaResource Helpers

        #region Interleave Helpers

        /// <summary>
        /// Creates an <see cref="InterleaveStatement">interleave statement</see> with the given branches.
        /// </summary>
        /// <param name="branches">Branches of the interleave statement.</param>
        /// <returns>The new interleave statement instance.</returns>
        public static InterleaveStatement Interleave(params Statement[] branches)
        {
            // Unnamed interleave with no environment parameters, built through the two-argument
            // constructor.
            return new InterleaveStatement(null, branches);
        }

        /// <summary>
        /// Creates an <see cref="InterleaveStatement">interleave statement</see> with the given branches and environment with which to evaluate parameter expressions.
        /// </summary>
        /// <param name="branches">Branches of the interleave statement.</param>
        /// <param name="parameters">The environment parameters.</param>
        /// <returns>The new interleave statement instance.</returns>
        public static InterleaveStatement Interleave(Statement[] branches, params StatementParameter[] parameters)
        {
            // Unnamed interleave that also receives environment parameters for evaluating
            // parameter expressions.
            return new InterleaveStatement(null, branches, parameters);
        }

        /// <summary>
        /// Creates a named <see cref="InterleaveStatement">interleave statement</see> with the given branches.
        /// </summary>
        /// <param name="name">Name of the interleave statement.</param>
        /// <param name="branches">Branches of the interleave statement.</param>
        /// <returns>The new interleave statement instance.</returns>
        public static InterleaveStatement Interleave(string name, params Statement[] branches)
        {
            // Named interleave with no environment parameters.
            return new InterleaveStatement(name, branches);
        }

        /// <summary>
        /// Creates a named <see cref="InterleaveStatement">interleave statement</see> with the given branches and environment with which to evaluate parameter expressions.
        /// </summary>
        /// <param name="name">Name of the interleave statement.</param>
        /// <param name="branches">Branches of the interleave statement.</param>
        /// <param name="parameters">The environment parameters.</param>
        /// <returns>The new interleave statement instance.</returns>
        public static InterleaveStatement Interleave(string name, Statement[] branches, params StatementParameter[] parameters)
        {
            // Named interleave with environment parameters.
            return new InterleaveStatement(name, branches, parameters);
        }

        #endregion Interleave Helpers

        #region Sequence Helpers

        /// <summary>
        /// Creates a non-named <see cref="SequenceStatement"/> statement.
        /// </summary>
        /// <param name="children">An array of children statements that should execute in sequence under the sequence statement.</param>
        /// <returns>The new statement instance.</returns>
        public static SequenceStatement Sequence(params Statement[] children)
        {
            // Unnamed sequence. The children are passed in the order that they should run.
            return new SequenceStatement(null, children);
        }

        /// <summary>
        /// Creates a named <see cref="SequenceStatement"/> statement.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="children">An array of children statements that should execute in sequence under the sequence statement.</param>
        /// <returns>The new statement instance.</returns>
        public static SequenceStatement Sequence(string name, params Statement[] children)
        {
            // Named sequence, without environment parameters.
            return new SequenceStatement(name, children);
        }

        /// <summary>
        /// Creates a non-named <see cref="SequenceStatement"/> statement with the specified environment.
        /// </summary>
        /// <param name="children">An array of children statements that should execute in sequence under the sequence statement.</param>
        /// <param name="parameters">The environment parameters.</param>
        /// <returns>The new sequence statement instance.</returns>
        public static SequenceStatement Sequence(Statement[] children, params StatementParameter[] parameters)
        {
            // Unnamed sequence with environment parameters. Because the children come as a plain
            // array, the parameters can be given as the params list.
            return new SequenceStatement(null, children, parameters);
        }

        /// <summary>
        /// Creates a named <see cref="SequenceStatement"/> statement with the specified environment.
        /// </summary>
        /// <param name="name">Name of the statement.</param>
        /// <param name="children">An array of children statements that should execute in sequence under the sequence statement.</param>
        /// <param name="parameters">The environment parameters.</param>
        /// <returns>The new sequence statement instance.</returns>
        public static SequenceStatement Sequence(string name, Statement[] children, params StatementParameter[] parameters)
        {
            // Named sequence with both children and environment parameters.
            return new SequenceStatement(name, children, parameters);
        }

        #endregion Sequence Helpers

        #region Loop Helpers

        /// <summary>
        /// Creates a statement that will loop over the child statement (loop body) for the specified number of times. 
        /// Every iteration will result in the child statement copying itself its original definition plus statement bindings. 
        /// Iteration can be terminated before the specified number of iterations is complete or if errors are encountered.
        /// </summary>
        /// <param name="name">The name of this statement.</param>
        /// <param name="body">The child statement/body that should be executed.</param>
        /// <param name="count">The number of iterations to loop over.</param>
        /// <param name="terminateCondition">Termination condition to stop looping.</param>
        /// <param name="bindings">The bindings to apply on each iteration.</param>
        /// <returns>A loop statement.</returns>
        /// <remarks>
        /// Note that the condition expression is evaluated before the loop body, which means 
        /// that the body may run zero or more times. Note that the terminal condition is determined based on equality check of the condition expression against <see langword="true">true</see>
        /// only meaning only a value of <see langword="true">true</see> would assume the true branch if specified, all other values even <see langword="null"/> will assume the false branch if specified.
        /// </remarks>
        public static LoopStatement Loop(string name, Statement body, int count, Expression<Func<Statement, bool>> terminateCondition, params StatementBinding[] bindings)
        {
            // No iteration data is supplied (it is passed as null). The count, the termination
            // condition and the per-iteration bindings are passed through.
            return new LoopStatement(name, body, count, terminateCondition, null, bindings);
        }

        /// <summary>
        /// Creates a statement that will loop over the child statement (loop body) for the specified number of times. 
        /// Every iteration will result in the child statement copying itself its original definition plus statement bindings. 
        /// Iteration can be terminated before the specified number of iterations is complete or if errors are encountered.
        /// </summary>
        /// <param name="name">The name of this statement.</param>
        /// <param name="body">The child statement/body that should be executed.</param>
        /// <param name="count">The number of iterations to loop over.</param>
        /// <param name="terminateCondition">Termination condition to stop looping.</param>
        /// <param name="iterationData">Data corresponding to iteration being executed.</param>
        /// <param name="bindings">The bindings to apply on each iteration.</param>
        /// <returns>A loop statement.</returns>
        /// <remarks>
        /// The <paramref name="iterationData"/> will contain objects passed to the method corresponding to looping statement. The first item in 
        /// the array is for the first iteration of the loop and so on. If the loop body has more iterations than the data object collectio 
        /// then the remaining objects for such an iteration would default to <c>null</c>.
        /// Note that the condition expression is evaluated before the loop body, which means 
        /// that the body may run zero or more times. Note that the terminal condition is determined based on equality check of the condition expression against <see langword="true">true</see>
        /// only meaning only a value of <see langword="true">true</see> would assume the true branch if specified, all other values even <see langword="null"/> will assume the false branch if specified.
        /// </remarks>
        public static LoopStatement Loop(string name, Statement body, int count, Expression<Func<Statement, bool>> terminateCondition, object[] iterationData, params StatementBinding[] bindings)
        {
            // Same as the overload above, but it adds an array of per-iteration data objects.
            return new LoopStatement(name, body, count, terminateCondition, iterationData, bindings);
        }

        /// <summary>
        /// Creates a statement that will loop over the child statement (loop body) for the specified number of times. 
        /// Every iteration will result in the child statement copying itself its original definition plus statement bindings. 
        /// Iteration can be terminated before the specified number of iterations is complete or if errors are encountered.
        /// </summary>
        /// <param name="name">The name of this statement.</param>
        /// <param name="body">The child statement/body that should be executed.</param>
        /// <param name="count">The number of iterations to loop over.</param>
        /// <param name="terminateCondition">Termination condition to stop looping.</param>
        /// <param name="iterationData">Data corresponding to iteration being executed.</param>
        /// <param name="bindings">The bindings to apply on each iteration.</param>
        /// <param name="parameters">The environment parameters.</param>
        /// <returns>A loop statement.</returns>
        /// <remarks>
        /// The <paramref name="iterationData"/> will contain objects passed to the method corresponding to looping statement. The first item in 
        /// the array is for the first iteration of the loop and so on. If the loop body has more iterations than the data object collectio 
        /// then the remaining objects for such an iteration would default to <c>null</c>.
        /// Note that the condition expression is evaluated before the loop body, which means 
        /// that the body may run zero or more times. Note that the terminal condition is determined based on equality check of the condition expression against <see langword="true">true</see>
        /// only meaning only a value of <see langword="true">true</see> would assume the true branch if specified, all other values even <see langword="null"/> will assume the false branch if specified.
        /// </remarks>
        public static LoopStatement Loop(string name, Statement body, int count, Expression<Func<Statement, bool>> terminateCondition, object[] iterationData, StatementBinding[] bindings, params StatementParameter[] parameters)
        {
            // Full form. Bindings are a plain array here so that the environment parameters can be
            // the params list.
            return new LoopStatement(name, body, count, terminateCondition, iterationData, bindings, parameters);
        }

        #endregion Loop Helpers

        #region SynchronizeResourceCollectionStatement Helpers

        /// <summary>
        /// Replicates a given ResourceCollection to a target location, null Uri may be specified in the given request object's context and will result in the Uri being populated with the collectionUrl
        /// </summary>
        /// <param name="collectionUrl">The target location for the collection which will also be used as the request parameter for this statement when the POST is executed</param>
        /// <param name="request">The collection of entry resources to be replicated over to the target location</param>
        /// <returns>A new SynchronizeResourceCollectionStatement</returns>
        public static SynchronizeResourceCollectionStatement SynchronizeResourceCollection(Uri collectionUrl, ResourceCollection<DataEntryResource> request)
        {
            // Unnamed synchronization with a fixed target URL and request, no headers, no bindings
            // and throwOnError true.
            return new SynchronizeResourceCollectionStatement(null, collectionUrl, request, null, true, null);
        }

        /// <summary>
        /// Synchronizes a given ResourceCollection to a target location, the statement  must specify the request and collectionUrl as statement 
        /// bindings on the statement and these will be the value of the request content and the Uri of where to POST to
        /// </summary>
        /// <param name="name">The name of the statement for reference by other statements</param>
        /// <param name="bindings">A collection of bindings which must include a request and collectionUrl element/param which will be the payload on the POST and the URl that will be POSTED to, respectively</param>
        /// <returns>A new SynchronizeResourceCollectionStatement</returns>
        public static SynchronizeResourceCollectionStatement SynchronizeResourceCollection(string name, params StatementBinding[] bindings)
        {
            // Target URL and request are both null, so both must be supplied by bindings.
            return new SynchronizeResourceCollectionStatement(name, null, null, null, true, bindings);
        }

        /// <summary>
        /// Synchronizes a given ResourceCollection to a target location, also use this method to POST over all items in a collection to a new target workspace or collection.
        /// </summary>
        /// <param name="name">The name of the statement for reference by other statements</param>
        /// <param name="collectionUrl">The target location for the collection which will also be used as the request parameter for this statement when the POST is executed</param>
        /// <param name="request">The collection of entry resources to be replicated over to the target location</param>
        /// <param name="bindings">A collection of bindings which are on top of the collectionUrl and request parameter values, these settings will replace any specified parameter values for the properties of the corresponding names, e.g. specifying a collectionUrl binding will replace the collectionUrl parameter for this statement</param>
        /// <returns>A new SynchronizeResourceCollectionStatement</returns>
        public static SynchronizeResourceCollectionStatement SynchronizeResourceCollection(string name, Uri collectionUrl, ResourceCollection<DataEntryResource> request, params StatementBinding[] bindings)
        {
            // A fixed URL and request with bindings layered on top. Headers are null and
            // throwOnError is true.
            return new SynchronizeResourceCollectionStatement(name, collectionUrl, request, null, true, bindings);
        }

        /// <summary>
        /// Synchronizes a given ResourceCollection to a target location, also use this method to POST over all items in a collection to a new target workspace or collection.
        /// </summary>
        /// <param name="name">The name of the statement for reference by other statements</param>
        /// <param name="collectionUrl">The target location for the collection which will also be used as the request parameter for this statement when the POST is executed</param>
        /// <param name="request">The collection of entry resources to be replicated over to the target location</param>
        /// <param name="throwOnError">Flag indicating whether the statement should throw an exception in case of an error during execution.</param>
        /// <param name="requestHeaders">Collection of HTTP headers associated with the request.</param>
        /// <param name="bindings">A collection of bindings which are on top of the collectionUrl and request parameter values, these settings will replace any specified parameter values for the properties of the corresponding names, e.g. specifying a collectionUrl binding will replace the collectionUrl parameter for this statement</param>
        /// <returns>A new SynchronizeResourceCollectionStatement</returns>
        public static SynchronizeResourceCollectionStatement SynchronizeResourceCollection(string name, Uri collectionUrl, ResourceCollection<DataEntryResource> request, bool throwOnError, IDictionary<string, string> requestHeaders, params StatementBinding[] bindings)
        {
            // Full form. Like UpdateResource, it takes throwOnError before requestHeaders and
            // reorders them for the constructor.
            return new SynchronizeResourceCollectionStatement(name, collectionUrl, request, requestHeaders, throwOnError, bindings);
        }

        #endregion SynchronizeResourceCollectionStatement Helpers

        #region I/O

        /// <summary>
        /// Reads a statement from a <see cref="XmlReader"/> that was stored as plain old xml.
        /// </summary>
        /// <typeparam name="TStatement">Type of statement to load.</typeparam>
        /// <param name="poxReader">The <see cref="XmlReader"/> to load the statement from.</param>
        /// <returns>The statement that was loaded from the XML reader.</returns>
        public static TStatement LoadFromPlainOldXml<TStatement>(XmlReader poxReader) where TStatement : Statement
        {
            // The loaded object is cast to TStatement; a result of any other type fails the cast.
            return (TStatement)LoadFromPlainOldXml(poxReader, typeof(TStatement));
        }

        /// <summary>
        /// Reads a statement from a <see cref="XmlReader"/> that was stored as plain old xml.
        /// </summary>
        /// <param name="poxReader">The <see cref="XmlReader"/> to load the statement from.</param>
        /// <param name="type">The type of statement to load.</param>
        /// <returns>The statement that was loaded from the XML reader.</returns>
        public static object LoadFromPlainOldXml(XmlReader poxReader, Type type)
        {
            // Both arguments are checked before a serializer is obtained.
            if (poxReader == null)
            {
                throw new ArgumentNullException("poxReader");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // The serializer comes from ResourceSerializerProvider for the requested type, the
            // same source SaveAsPlainOldXml uses when writing.
            DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(type);
            // Reads one object from the reader's current position. Deserialization triggers
            // OnDeserializedMethod, which reattaches binding owners on every statement read.
            return serializer.ReadObject(poxReader);
        }

        /// <summary>
        /// Reads a statement from a stream that contains JSon.
        /// </summary>
        /// <typeparam name="TStatement">Type of statement to load.</typeparam>
        /// <param name="jsonStream">Stream to load the statement from.</param>
        /// <returns>The statement that was loaded from the stream.</returns>
        public static TStatement LoadFromJSon<TStatement>(Stream jsonStream) where TStatement : Statement
        {
            // Public typed wrapper around the internal loader; the result is cast to TStatement.
            return (TStatement)LoadFromJSon(jsonStream, typeof(TStatement));
        }

        /// <summary>
        /// Reads a statement from a stream that contains JSon.
        /// </summary>
        /// <param name="jsonStream">Stream to load the statement from.</param>
        /// <param name="type">Type of statement to load.</param>
        internal static object LoadFromJSon(Stream jsonStream, Type type)
        {
            // Both arguments are checked before a serializer is obtained.
            if (jsonStream == null)
            {
                throw new ArgumentNullException("jsonStream");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // The serializer is chosen by the requested type. It must be the concrete type that
            // was saved, since SaveAsJSon writes using the runtime type.
            DataContractJsonSerializer serializer = ResourceSerializerProvider.GetJsonSerializer(type);
            // Reads from the stream's current position and leaves the stream open for the caller.
            // CloneStatement rewinds its buffer before calling this.
            return serializer.ReadObject(jsonStream);
        }

        /// <summary>
        /// Writes this statement to a file in the Json format.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        public void SaveAsJSon(string filePath)    
        {
            // Null and empty paths are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Create replaces an existing file or creates a new one, and the using block
            // closes the file even if serialization throws.
            using (Stream fileStream = new FileStream(filePath, FileMode.Create))
            {
                // The actual writing is delegated to the stream overload.
                this.SaveAsJSon(fileStream);
            }
        }

        /// <summary>
        /// Writes this statement to a stream in the Json format.
        /// </summary>
        /// <param name="outputStream">Stream to write to.</param>
        public void SaveAsJSon(Stream outputStream)
        {
            // A null stream is rejected before any serializer is built.
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            
            // The serializer is chosen by the runtime type, so a derived statement is written with
            // all of its own data members.
            DataContractJsonSerializer serializer = ResourceSerializerProvider.GetJsonSerializer(this.GetType());
            // Writes at the stream's current position and leaves the stream open and unrewound.
            serializer.WriteObject(outputStream, this);
        }

        /// <summary>
        /// Writes this statement to a file in the POX format.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        public void SaveAsPlainOldXml(string filePath)
        {
            // Null and empty paths are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // As with the JSON file save, an existing file is replaced and the stream is closed on
            // exit.
            using (Stream fileStream = new FileStream(filePath, FileMode.Create))
            {
                this.SaveAsPlainOldXml(fileStream);
            }
        }

        /// <summary>
        /// Writes this statement to a stream in the POX format.
        /// </summary>
        /// <param name="stream">Stream to write to.</param>
        public void SaveAsPlainOldXml(Stream stream)
        {
            // A null stream is rejected before any writer is created.
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // With default settings, XmlWriter.Create leaves the underlying stream open when the
            // writer is disposed. Disposing the writer at the end of the using block flushes its
            // buffered output to the stream.
            using (XmlWriter poxWriter = XmlWriter.Create(stream))
            {
                // The actual writing is delegated to the XmlWriter overload.
                this.SaveAsPlainOldXml(poxWriter);
            }
        }

        /// <summary>
        /// Writes this statement to a <see cref="XmlWriter"/> in the POX format.
        /// </summary>
        /// <param name="writer">Writer to write to.</param>
        public void SaveAsPlainOldXml(XmlWriter writer)
        {
            // A null writer is rejected before any serializer is built.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Like SaveAsJSon, the serializer is chosen by the runtime type, so reading back needs
            // that same type.
            DataContractSerializer serializer = ResourceSerializerProvider.GetDefaultSerializer(this.GetType());
            // Neither flushes nor closes the writer. A caller that passes its own writer must
            // flush it before reading the output.
            serializer.WriteObject(writer, this);
        }

        #endregion I/O

        #region Helpers

        /// <summary>
        /// Helper method to compile the whole graph. Basically validates the graph and ensures 
        /// that it is evaluable based on all the inputs required.
        /// </summary>
        /// <param name="statement">Statement graph to compile.</param>
        /// <param name="errorString">Error string in case of validation failures.</param>
        /// <returns>True if validation succeeded, otherwise false.</returns>
        internal static bool Compile(Statement statement, out string errorString)
        {
            // A new validation context for each compile, so no state carries over between calls.
            ValidationContext context = new ValidationContext();
            // errorString stays null when validation succeeds.
            errorString = null;

            // Validate is virtual, so the runtime type of the statement decides how deep the
            // checks go. The read-only result is copied into a list.
            List<ValidationError> errors = new List<ValidationError>(statement.Validate(context));
            // Any error at all fails the compile; there is no distinction between warnings and
            // errors.
            if (errors.Count > 0)
            {
                var errorBuilder = new StringBuilder();
                foreach (ValidationError error in errors)
                {
                    // Each error's ToString text is followed by a newline. Example: errors E1 and
                    // E2 produce the header line, then E1 and E2 each on its own line, ending with
                    // a trailing newline.
                    errorBuilder.Append(error.ToString() + "\n");
                }

                // The header is prefixed once, ahead of all the error lines.
                errorString = "Validation Errors were found:\n" + errorBuilder.ToString();
                // The result is false exactly when errorString is set.
                return false;
            }

            // Reached only when validation reported no errors, with errorString still null.
            return true;
        }

        #endregion Helpers

        #region Nested Type: BindingsList

        /// <summary>
        /// Represents a collection of <see cref="StatementBinding"/> instances that allows for observing changes.
        /// </summary>
        [CollectionDataContract(Name = "Bindings", Namespace = "http://user.windows.net")]
        internal sealed class BindingsList : ObservableList<StatementBinding>
        {
            /// <summary>
            /// The parameterless constructor used when the list is deserialized. A list made this
            /// way has no listener until OnDeserializedMethod attaches the owning statement.
            /// </summary>
            internal BindingsList()
            {
            }

            /// <summary>
            /// Hands the owning statement to the observable base. This is how ItemAdded and
            /// ItemRemoved on Statement get called when bindings are added or removed.
            /// </summary>
            internal BindingsList(Statement owner) : base(owner)
            {
            }
        }

        #endregion Nested Type: BindingsList
    }
}
