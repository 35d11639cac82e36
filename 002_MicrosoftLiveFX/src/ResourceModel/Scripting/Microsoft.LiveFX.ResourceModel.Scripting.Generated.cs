/*
 * Defines the statements and bindings of a resource script. Bindings attach a statement's target
 * property either to another statement's property (PropertyBinding) or to a parameter declared on
 * the root statement (ParameterBinding), and they resolve the referenced object by name the first
 * time it is read. Each binding's Validate collects errors in a local list, appends them to the
 * caller's list, and reports success only when it added none. The read statements share one
 * pattern: a URL property that aliases TargetUrl, a WebOperationType chosen from a flag, and an
 * OnWebOperationCompleted that takes the pending WebOperation, checks its status and stores the
 * typed response. SequenceStatement schedules its children one at a time through the executor,
 * advances an index on each completion callback, and stops with Faulting when a child faults.
 * SynchronizeResourceCollectionStatement posts a collection of data entries for feed
 * synchronization and keeps the feed the service returns as its typed response.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Net;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.ServiceModel.Syndication;
    using Microsoft.LiveFX.ResourceModel.Scripting;
    using Microsoft.LiveFX.ResourceModel.Scripting.Runtime;
    using Microsoft.LiveFX.Client;

    /// <summary>
    /// Defines a binding to a parameter specified on a root statement of a ResourceScript{T}.
    /// </summary>
    [DataContract(Name = "ParameterBinding", Namespace = "http://user.windows.net")]
    internal sealed class ParameterBinding : StatementBinding
    {
        /// <summary>
        /// Name of the root statement's parameter to which TargetProperty should be bound.
        /// </summary>
        [DataMember(Name = "SourceParameter", EmitDefaultValue = false)]
        internal string parameterName;

        /// <summary>
        /// Optional sub-property that can be specified to represent a finer grained binding against the parameter. 
        //// This is only supported when binding to a root statement's parameter called $Resource.
        /// </summary>
        [DataMember(Name = "SourceProperty", EmitDefaultValue = false)]
        internal string parameterSubProperty;
        
        /// <summary>
        /// Cached resolved parameter. The constructors set it directly; otherwise Parameter fills
        /// it in from parameterName on first read. It is not a data member, so it starts null after
        /// deserialization.
        /// </summary>
        private StatementParameter parameter;

        /// <summary>
        /// Leaves every field null, so only the serialized names are present and Parameter resolves
        /// the object lazily.
        /// </summary>
        internal ParameterBinding()
        {
        }

        /// <summary>
        /// Chains with string.Empty as the target name.
        /// </summary>
        internal ParameterBinding(string targetProperty, StatementParameter parameter, string parameterSubProperty)
            : this(string.Empty, targetProperty, parameter, parameterSubProperty)
        {
        }

        /// <summary>
        /// Uses the statement's Name as the target name; a null targetStatement throws before the
        /// base constructor runs.
        /// </summary>
        internal ParameterBinding(Statement targetStatement, string targetProperty, StatementParameter parameter, string parameterSubProperty)
            : this(targetStatement.Name, targetProperty, parameter, parameterSubProperty)
        {
        }

        internal ParameterBinding(string targetName, string targetProperty, StatementParameter parameter, string parameterSubProperty)
            : base(targetName, targetProperty)
        {
            // Stores both the object and its name. The object spares a later lookup, while the
            // name is the only part that is serialized. A null parameter throws
            // NullReferenceException on the next line.
            this.parameter = parameter;
            this.parameterName = parameter.Name;
            this.parameterSubProperty = parameterSubProperty;
        }

        /// <summary>
        /// Gets statement's parameter against which TargetProperty will be bound.
        /// </summary>
        public StatementParameter Parameter
        {
            get 
            {
                // Resolves only when nothing is cached and a name is known. If the owner or its
                // root is not attached yet, it returns null without caching, so a later read can
                // still succeed.
                if (this.parameter == null && !string.IsNullOrEmpty(this.parameterName))
                {
                    if (this.Owner != null && this.Owner.RootStatement != null)
                    {
                        // FindParameter returns null unless RootStatement has no parent; a null
                        // result is not cached, so the lookup is retried on the next read.
                        this.parameter = StatementParameter.FindParameter(this.Owner.RootStatement, this.parameterName);
                    }
                }

                return this.parameter;
            }
        }

        /// <summary>
        /// Gets name of the parameter against which TargetProperty will be bound.
        /// </summary>
        public string ParameterName
        {
            get { return this.parameterName; }
        }

        /// <summary>
        /// Gets the sub-property path against which TargetProperty will be bound.
        /// </summary>
        public string ParameterSubProperty
        {
            get { return this.parameterSubProperty; }
        }

        /// <summary>
        /// Runs the base target checks first. When SourceProperty validation is requested, it then
        /// checks that the parameter exists on the root, that any sub-property is allowed and
        /// resolvable, and that the resolved source type can be assigned to the target property.
        /// </summary>
        internal override bool Validate(BindingValidationOptions validationOptions, List<ValidationError> errors)
        {
            List<ValidationError> localErrors = new List<ValidationError>();
            base.Validate(validationOptions, localErrors);

            // Only the SourceProperty bit matters here; with it clear, only the base errors are
            // reported.
            if ((validationOptions & BindingValidationOptions.SourceProperty) == BindingValidationOptions.SourceProperty)
            {
                // Reading Parameter may trigger the lazy lookup, so a missing owner, root or name
                // all end here. The message reads Owner.Name, so Owner must be non-null on this
                // path.
                if (this.Parameter == null)
                {
                    localErrors.Add(new ValidationError(this, string.Format("No parameter is specified in binding for statement '{0}'.", !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name)));
                }
                else
                {                 
                    // Looks the name up again on the current root even when Parameter is cached. A
                    // parameter passed to the constructor but absent from the root's Parameters
                    // therefore still fails here.
                    StatementParameter parameter = StatementParameter.FindParameter(this.Owner.RootStatement, this.parameterName);
                    if (parameter == null)
                    {
                        localErrors.Add(new ValidationError(this, string.Format("Source parameter '{0}' specified in binding for statement '{1}' could not be found on root statement.", this.Parameter.Name, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name)));
                    }
                    else
                    {
                        // The source parameter should either be a value coming in $Resource, or a valid property path containing the value.
                        Type sourceType = null;
                        // Without a sub-property, the parameter's own Type is the source type. A
                        // null Type (typeName not found among the known types) leaves sourceType
                        // null and skips the type check below.
                        if (string.IsNullOrEmpty(this.ParameterSubProperty))
                        {
                            sourceType = this.Parameter.Type;
                        }
                        else if (this.Parameter.Name != StatementParameter.ResourceParameterName)
                        {
                            // Sub-properties are accepted only on the parameter named by
                            // ResourceParameterName. Any other parameter with a sub-property is an
                            // error, and no type check follows.
                            localErrors.Add(new ValidationError(this, string.Format("Source parameter '{0}' specified in binding for statement '{1}' does not contain property '{2}'.", this.Parameter.Name, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name, this.ParameterSubProperty)));
                        }
                        else
                        {
                            Type unresolvedPropertyOwner;
                            string unresolvedPropertyName;
                            // Resolves the sub-property against the parameter's Type. Only a null
                            // result counts as failure; the out values are ignored.
                            PropertyInfo propertyInfo = ResolvePropertyBinding(this.Parameter.Type, this.ParameterSubProperty, out unresolvedPropertyOwner, out unresolvedPropertyName);
                            if (propertyInfo == null)
                            {
                                localErrors.Add(new ValidationError(this, string.Format("Source parameter '{0}' specified in binding for statement '{1}' does not contain property '{2}'.", this.Parameter.Name, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name, this.ParameterSubProperty)));
                            }
                            else
                            {
                                // The declared property type, not the type of any runtime value,
                                // becomes the source type for the assignability check.
                                sourceType = propertyInfo.PropertyType;
                            }
                        }

                        if (sourceType != null)
                        {
                            Type unresolvedPropertyOwner;
                            string unresolvedPropertyName;
                            // Resolves TargetProperty on the runtime type of Target. The check
                            // passes when the target property's type equals the source type or is
                            // a base or interface of it: an object target accepts a string source,
                            // but a string target rejects an object source.
                            PropertyInfo targetPropertyInfo = ResolvePropertyBinding(this.Target.GetType(), this.TargetProperty, out unresolvedPropertyOwner, out unresolvedPropertyName);
                            if (targetPropertyInfo == null || !targetPropertyInfo.PropertyType.IsAssignableFrom(sourceType))
                            {
                                localErrors.Add(new ValidationError(this, string.Format("Source parameter '{0}' specified in binding for statement '{1}' can not be bound to target property '{2}' as the types do not match.", this.Parameter.Name, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name, this.TargetProperty)));
                            }
                        }
                    }
                }
            }

            // Appends to the caller's list only after all checks. The return value counts only
            // this binding's errors, not entries already in errors.
            errors.AddRange(localErrors);
            return localErrors.Count == 0;
        }
    }
    /// <summary>
    /// Specifies a binding from target/source statement properties to a property of a source/target statement.
    /// </summary>
    [DataContract(Name = "PropertyBinding", Namespace = "http://user.windows.net")]
    internal sealed class PropertyBinding : StatementBinding
    {
        /// <summary>
        /// The statement to which the Target property should be bound.
        /// </summary>
        [DataMember(Name = "Source", EmitDefaultValue = false)]
        internal string sourceName;

        /// <summary>
        /// The property against the Source that the Target property will be bound to.
        /// </summary>
        [DataMember(Name = "SourceProperty", EmitDefaultValue = false)]
        internal string sourceProperty;

        /// <summary>
        /// Define the assembly-qualified sources-type's name. This can be used to specify a sub-class or a cast-operator to convert to a different type value.
        /// </summary>
        [DataMember(Name = "SourceType", EmitDefaultValue = false)]
        internal string sourceTypeName;
        
        /// <summary>
        /// Cached results of looking up sourceName and sourceTypeName. Neither is a data member, so
        /// both start null after deserialization and are rebuilt on first read.
        /// </summary>
        private Statement sourceStatement;
        private Type sourceType;

        /// <summary>
        /// Leaves all fields null; Source and SourceType then resolve lazily from the serialized
        /// names.
        /// </summary>
        internal PropertyBinding()
        {
        }

        /// <summary>
        /// Chains with string.Empty as the target name.
        /// </summary>
        internal PropertyBinding(string targetProperty, string sourceName, string sourceProperty, Type sourceType)
            : this(string.Empty, targetProperty, sourceName, sourceProperty, sourceType)
        {
        }

        /// <summary>
        /// sourceType may be null. In that case sourceTypeName stays null and SourceType returns
        /// null, which disables the SourceType fallback in Validate.
        /// </summary>
        internal PropertyBinding(string targetName, string targetProperty, string sourceName, string sourceProperty, Type sourceType)
            : base(targetName, targetProperty)
        {
            this.sourceName = sourceName;
            this.sourceProperty = sourceProperty;
            this.sourceType = sourceType;
            if (sourceType != null)
            {
                this.sourceTypeName = sourceType.AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// Gets the source statement involved in this binding.
        /// </summary>
        public Statement Source
        {
            get 
            {
                // Resolves by name through the owner only when a name exists. With no owner yet,
                // it returns null without caching, so a read after the statement is attached can
                // succeed.
                if (this.sourceStatement == null && !string.IsNullOrEmpty(this.sourceName))
                {
                    // Owner could be null if the parent has not been set so far.
                    if (this.Owner != null)
                    {
                        this.sourceStatement = this.Owner.FindStatement(this.sourceName);
                    }
                }

                return this.sourceStatement;
            }
        }

        /// <summary>
        /// Gets the source's name involved in this binding. This is for internal use only for Xml serialization.
        /// </summary>
        internal string SourceName
        {
            get { return this.sourceName; }
        }

        /// <summary>
        /// Gets the source property on the Source involved in this binding.
        /// </summary>
        public string SourceProperty
        {
            get { return this.sourceProperty; }
        }

        /// <summary>
        /// Gets the type of the source value that this binding should read.
        /// </summary>
        /// <remarks>
        /// For eg. if target property is a string and the source property is a Uri, there may be an implicit cast-operator defined on the Uri class to a string. In such a case, we can specify a binding to map source property to the destination.
        /// </remarks>
        public Type SourceType
        {
            get 
            {
                // Searches for an exact AssemblyQualifiedName match among Resource.KnownTypes
                // first, then falls back to Type.GetType on the same name. Type.GetType returns
                // null when the type is not found, and a null result is not cached, so the search
                // repeats on later reads.
                if (this.sourceType == null && !string.IsNullOrEmpty(this.sourceTypeName))
                {
                    // Search knownTypes to see if there is an exact match on the qualified name already.
                    foreach (Type type in Resource.KnownTypes)
                    {
                        if (this.sourceTypeName.Equals(type.AssemblyQualifiedName))
                        {
                            this.sourceType = type;
                            break;
                        }
                    }

                    if (this.sourceType == null)
                    {
                        this.sourceType = Type.GetType(this.sourceTypeName);
                    }
                }

                return this.sourceType;
            }
        }

        /// <summary>
        /// Each check is gated on its own flag, and the compound checks below require every flag
        /// they depend on. A caller can therefore validate partly built bindings by clearing flags.
        /// </summary>
        internal override bool Validate(BindingValidationOptions validationOptions, List<ValidationError> errors)
        {
            List<ValidationError> localErrors = new List<ValidationError>();
            base.Validate(validationOptions, localErrors);

            if ((validationOptions & BindingValidationOptions.SourceStatement) == BindingValidationOptions.SourceStatement)
            {
                // Reading Source resolves it by name. The message dereferences Owner, so Owner
                // must be set whenever the SourceStatement flag is on.
                if (this.Source == null)
                {
                    localErrors.Add(new ValidationError(this, string.Format("Statement '{0}' specified as source of binding for statement '{1}' cound not be found.", this.SourceName, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name)));
                }

                // Adds an error when a source is present but SourceName is empty, because only
                // sourceName is stored as a data member.
                if (this.Source != null && string.IsNullOrEmpty(this.SourceName))
                {
                    localErrors.Add(new ValidationError(this, string.Format("Source of binding specified on statement '{0}' needs to have a unique name.", !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name)));
                }
            }

            if ((validationOptions & BindingValidationOptions.SourceProperty) == BindingValidationOptions.SourceProperty)
            {
                // An empty source property is always an error under this flag. Otherwise a dotted
                // path such as "Entry.Title" is rejected unless NestedSourceProperty is also set,
                // while a plain name such as "Title" passes.
                if (string.IsNullOrEmpty(this.SourceProperty))
                {
                    localErrors.Add(new ValidationError(this, string.Format("Source property was not specified in binding for statement '{0}'.", !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name)));
                }
                else if ((validationOptions & BindingValidationOptions.NestedSourceProperty) != BindingValidationOptions.NestedSourceProperty && this.SourceProperty.Contains("."))
                {
                    localErrors.Add(new ValidationError(this, string.Format("Source property '{0}' specified in binding for statement '{1}' cannot point to nested members.", this.SourceProperty, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name)));
                }
            }

            // Resolves SourceProperty on the runtime type of Source. It runs only when the source
            // statement and the property were both checked and present, so a missing source or
            // property is not reported twice.
            if ((validationOptions & BindingValidationOptions.SourceStatement) == BindingValidationOptions.SourceStatement && this.Source != null && 
                (validationOptions & BindingValidationOptions.SourceProperty) == BindingValidationOptions.SourceProperty && !string.IsNullOrEmpty(this.SourceProperty))
            {
                // Make sure the source property is supported by the source statement
                Type unresolvedPropertyOwner;
                string unresolvedPropertyName;
                if (ResolvePropertyBinding(this.Source.GetType(), this.SourceProperty, out unresolvedPropertyOwner, out unresolvedPropertyName) == null)
                {
                    localErrors.Add(new ValidationError(this, string.Format("Source property '{0}' specified in the binding for statement '{1}' is not supported by source statement '{2}.'", this.SourceProperty, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name, this.SourceName)));
                }
            }

            // Make sure either the Source type or declared property types are compatible.
            if ((validationOptions & BindingValidationOptions.SourceStatement) == BindingValidationOptions.SourceStatement && this.Source != null &&
                (validationOptions & BindingValidationOptions.SourceProperty) == BindingValidationOptions.SourceProperty && !string.IsNullOrEmpty(this.SourceProperty) &&
                (validationOptions & BindingValidationOptions.TargetStatement) == BindingValidationOptions.TargetStatement && this.Target != null &&
                (validationOptions & BindingValidationOptions.TargetProperty) == BindingValidationOptions.TargetProperty && !string.IsNullOrEmpty(this.TargetProperty))
            {
                // Both properties are resolved on the runtime types of Source and Target; the out
                // values are overwritten and unused.
                Type unresolvedPropertyOwner;
                string unresolvedPropertyName;
                PropertyInfo sourcePropertyInfo = ResolvePropertyBinding(this.Source.GetType(), this.SourceProperty, out unresolvedPropertyOwner, out unresolvedPropertyName);
                PropertyInfo targetPropertyInfo = ResolvePropertyBinding(this.Target.GetType(), this.TargetProperty, out unresolvedPropertyOwner, out unresolvedPropertyName);
                // Compatible when the target property type is assignable from the source property
                // type, or else from SourceType. Example: with a string target and a Uri source, a
                // null SourceType gives an error, while SourceType typeof(string) passes because
                // string is assignable from string.
                if (sourcePropertyInfo == null || targetPropertyInfo == null || (!targetPropertyInfo.PropertyType.IsAssignableFrom(sourcePropertyInfo.PropertyType) &&
                    (this.SourceType == null || !targetPropertyInfo.PropertyType.IsAssignableFrom(this.SourceType))))
                {
                    localErrors.Add(new ValidationError(this, string.Format("Target property '{0}' specified in binding for statement '{1}' can not be bound to source property '{2}' as the types do not match.", this.TargetProperty, !string.IsNullOrEmpty(this.Owner.Name) ? this.Owner.Name : this.Owner.GetType().Name, this.SourceProperty)));
                }
            }

            // Same reporting as ParameterBinding: append the local errors, then succeed only when
            // none were added.
            errors.AddRange(localErrors);
            return localErrors.Count == 0;
        }
    }/// <summary>
    /// Represents a Web request to read a resource-collection at the specified endpoint.
    /// </summary>
    /// <typeparam name="TResource">Type of the resource over which this collection aggregates.</typeparam>
    [DataContract(Name = "ReadResourceCollectionOf{0}", Namespace = "http://user.windows.net")]
    public sealed class ReadResourceCollectionStatement<TResource> : WebOperationStatement where TResource : Resource, new()
    {
        /// <summary>
        /// Serialized flag that selects a headers-only read in WebOperationType.
        /// </summary>
        [DataMember(Name = "ReadResponseHeadersOnly", EmitDefaultValue = false)]
        internal bool readResponseHeadersOnly;
        /// <summary>
        /// Serialized text form of Filter, produced by ResourceScript.DefaultExpressionSerializer.
        /// This text, not the expression object, is what survives serialization.
        /// </summary>
        [DataMember(Name = "Filter", EmitDefaultValue = false)]
        internal string filterExpression;

        /// <summary>
        /// Expression to filter the collection as resources are added/merged after reading the entire collection.
        /// </summary>
        // This is not part of [DataMember] Annotations because its content is being serialized separately by the activity as xml.
        private Expression<Func<IEnumerable<TResource>, IEnumerable<TResource>>> expression;

        /// <summary>
        /// Leaves the filter unset; Filter rebuilds it from filterExpression on first read.
        /// </summary>
        internal ReadResourceCollectionStatement()
        {
        }

        /// <summary>
        /// Passes null as the third base argument.
        /// </summary>
        internal ReadResourceCollectionStatement(string name, Uri collectionUrl, Expression<Func<IEnumerable<TResource>, IEnumerable<TResource>>> filter, bool readResponseHeadersOnly, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, collectionUrl, null, requestHeaders, throwOnError, bindings)
        {
            this.readResponseHeadersOnly = readResponseHeadersOnly;
            // The setter stores only the serialized text; the expression object is rebuilt from
            // that text on first read of Filter.
            this.Filter = filter;
            // When IfNoneMatch or IfMatch is non-empty, adds an A-IM request header with the value
            // feed-with-tombstones, unless the caller already supplied A-IM.
            if (!string.IsNullOrEmpty(this.IfNoneMatch) || !string.IsNullOrEmpty(this.IfMatch))
            {
                if (!this.RequestHeaders.ContainsKey("A-IM"))
                {
                    this.RequestHeaders["A-IM"] = "feed-with-tombstones";
                }
            }
        }

        /// <summary>
        /// Gets the Url of the collection to which we should issue a GET request.
        /// </summary>
        [DataMember(Name = "CollectionUrl", EmitDefaultValue = false)]
        public Uri CollectionUrl
        {
            // Alias of the base TargetUrl, serialized under the name CollectionUrl.
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance should only read response headers (GET with http-method=HEAD).
        /// </summary>
        public bool ReadResponseHeadersOnly
        {
            get { return this.readResponseHeadersOnly; }
            internal set { this.readResponseHeadersOnly = value; }
        }

        /// <summary>
        /// Gets or sets the ResourceCollection.
        /// </summary>
        public ResourceCollection<TResource> Response
        {
            // Hard cast of the shared response field: null stays null, and any other type throws
            // InvalidCastException.
            get { return (ResourceCollection<TResource>)this.response; }
            internal set { this.response = value; }
        }

        public Expression<Func<IEnumerable<TResource>, IEnumerable<TResource>>> Filter
        {
            get
            {
                // Deserializes once and caches the result; a null or empty filterExpression makes
                // the getter return null.
                if (this.expression == null && !string.IsNullOrEmpty(this.filterExpression))
                {
                    this.expression = ResourceScript.DefaultExpressionSerializer.Deserialize<Func<IEnumerable<TResource>, IEnumerable<TResource>>>(this.filterExpression);
                }

                return this.expression;
            }

            internal set
            {
                // A null value leaves filterExpression unchanged. The cached expression field is
                // not touched; the getter refills it only while it is null.
                if (value != null)
                {
                    this.filterExpression = ResourceScript.DefaultExpressionSerializer.SerializeToString(value);
                }
            }
        }

        internal override WebOperationType WebOperationType
        {
            get 
            {
                // Chooses ReadHeaders when only headers are wanted, otherwise ReadCollection.
                return this.readResponseHeadersOnly ? WebOperationType.ReadHeaders : WebOperationType.ReadCollection;
            }
        }

        internal override Type ResponseResourceType
        {
            // The expected response body type, matching the cast in Response.
            get { return typeof(ResourceCollection<TResource>); }
        }

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> validationErrors = new List<ValidationError>(base.Validate(context));

            // A URL is required unless a binding will supply CollectionUrl at run time.
            if (this.CollectionUrl == null && this.FindPropertyBinding("CollectionUrl") == null)
            {
                validationErrors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "CollectionUrl")));
            }

            if (!string.IsNullOrEmpty(this.filterExpression))
            {
                // Re-parses the stored text, records any problem under the property name Filter,
                // and replaces the cached expression with whatever ValidateExpression returns.
                this.expression = ConditionalStatement.ValidateExpression<Func<IEnumerable<TResource>, IEnumerable<TResource>>>(this.filterExpression, validationErrors, this, "Filter");
            }

            return validationErrors.AsReadOnly();
        }

        // This is called on the work-item thread.
        internal override StatementExecutionStatus OnWebOperationCompleted()
        {
            // Takes the pending operation and clears the field before anything else, so the
            // statement no longer holds it whatever the outcome below.
            Trace("WebOperation completed.");
            WebOperation webOperation = this.WebOperation;
            this.WebOperation = null;

            // Some responses could be null if customer wants the response all by his/herself and not have resource-model interpret it and host it inside a ResourceCollection.
            // If the operation failed, no need to apply query options also.

            // Web.NET streaming doesn't raise error-events. So we need to defer the statuscode-check to here.
            if (webOperation != null && webOperation.OperationContext != null && (webOperation.OperationContext.WasOperationSuccessful || webOperation.OperationContext.StatusCode == HttpStatusCode.NotModified))
            {
                // Reached on success or on NotModified; response properties are applied in both
                // cases.
                webOperation.SetResponseProperties(this);
                // NotModified, a headers-only read or a null body all end here without this method
                // assigning Response.
                if (!webOperation.OperationContext.WasOperationSuccessful || this.ReadResponseHeadersOnly || webOperation.ResponseBody == null)
                {
                    return StatementExecutionStatus.Closed;
                }

                // Uses the body as is when it is already the typed collection; otherwise wraps it
                // as a SyndicationFeed, and any other body type throws InvalidCastException at
                // that cast.
                ResourceCollection<TResource> typedResponse = webOperation.ResponseBody as ResourceCollection<TResource>;
                if (typedResponse == null)
                {
                    typedResponse = new ResourceCollection<TResource>((SyndicationFeed)webOperation.ResponseBody);
                }

                // The filter is compiled again on every completion and applied to the full
                // response. Example: entries A, B and C with a filter keeping only B leave entries
                // holding just B.
                if (this.Filter != null)
                {
                    // If the source resource-model is sparse, the query option must be applied every time the response is returned.
                    var filter = this.Filter.Compile();
                    if (filter != null)
                    {
                        // Copies the entries first, because the filter's result may be evaluated
                        // lazily over its input while the live list is being cleared and refilled.
                        var entries = new List<TResource>(typedResponse.entries);
                        typedResponse.entries.Clear();

                        typedResponse.entries.AddRange(filter(entries));
                    }
                }
                
                // Stores the filtered, or unfiltered, collection as this statement's result.
                this.Response = typedResponse;
            }
            else
            {
                // Falls back to InternalServerError in the message when there is no operation or
                // context. The failure is traced as an error and then thrown.
                string message = string.Format("Web operation failed with status {0}.", webOperation != null && webOperation.OperationContext != null ? webOperation.OperationContext.StatusCode : HttpStatusCode.InternalServerError);
                this.Trace(message, true);
                throw new InvalidOperationException(message);
            }

            // Both successful paths report Closed; failures leave only by the exception above.
            return StatementExecutionStatus.Closed;
        }
    }

    /// <summary>
    /// Represents a Web request that synchronizes a collection of data entries with the collection at the specified endpoint.
    /// </summary>
    [DataContract(Name = "SynchronizeResourceCollection", Namespace = "http://user.windows.net")]
    public sealed class SynchronizeResourceCollectionStatement : WebOperationStatement
    {
        internal SynchronizeResourceCollectionStatement()
        {
        }

        internal SynchronizeResourceCollectionStatement(string name, Uri collectionUrl, ResourceCollection<DataEntryResource> request, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, collectionUrl, request, requestHeaders, throwOnError, bindings)
        {
        }

        /// <summary>
        /// Gets the Url of the collection to which the entries are posted.
        /// </summary>
        [DataMember(Name = "CollectionUrl", EmitDefaultValue = false)]
        public Uri CollectionUrl
        {
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        /// <summary>
        /// Gets the entries to synchronize.
        /// </summary>
        public ResourceCollection<DataEntryResource> Request
        {
            get { return (ResourceCollection<DataEntryResource>)this.request; }
            internal set { this.request = value; }
        }

        /// <summary>
        /// Gets the synchronized collection the service returned.
        /// </summary>
        public ResourceCollection<DataEntryResource> Response
        {
            get { return (ResourceCollection<DataEntryResource>)this.response; }
            internal set { this.response = value; }
        }

        internal override WebOperationType WebOperationType
        {
            get { return WebOperationType.PostCollection; }
        }

        internal override Type ResponseResourceType
        {
            get { return typeof(ResourceCollection<DataEntryResource>); }
        }

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> validationErrors = new List<ValidationError>(base.Validate(context));

            if (this.CollectionUrl == null && this.FindPropertyBinding("CollectionUrl") == null)
            {
                validationErrors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "CollectionUrl")));
            }

            if (this.Request == null && this.FindPropertyBinding("Request") == null)
            {
                validationErrors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "Request")));
            }

            return validationErrors.AsReadOnly();
        }

        // This is called on the work-item thread.
        internal override StatementExecutionStatus OnWebOperationCompleted()
        {
            // The service answers with the synchronized feed; it is wrapped as the typed collection
            // before the base handling stores it as the response.
            if (this.WebOperation != null && this.WebOperation.ResponseBody is SyndicationFeed)
            {
                this.WebOperation.ResponseBody = new ResourceCollection<DataEntryResource>((SyndicationFeed)this.WebOperation.ResponseBody);
            }

            return base.OnWebOperationCompleted();
        }
    }/// <summary>
    /// Represents a Web request to read a single entry at the specified endpoint.
    /// </summary>
    /// <typeparam name="TResource">Type of an entry at the specified endpoint.</typeparam>
    [DataContract(Name = "ReadResourceOf{0}", Namespace = "http://user.windows.net")]
    public sealed class ReadResourceStatement<TResource> : WebOperationStatement where TResource : Resource, new()
    {
        /// <summary>
        /// Serialized flag that selects a headers-only read.
        /// </summary>
        [DataMember(Name = "ReadResponseHeadersOnly", EmitDefaultValue = false)]
        internal bool readResponseHeadersOnly;

        internal ReadResourceStatement()
        {
        }

        /// <summary>
        /// Passes null as the third base argument. Unlike the collection read, no A-IM header or
        /// filter is added.
        /// </summary>
        internal ReadResourceStatement(string name, Uri entryUrl, bool readResponseHeadersOnly, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, entryUrl, null, requestHeaders, throwOnError, bindings)
        {
            this.readResponseHeadersOnly = readResponseHeadersOnly;
        }

        /// <summary>
        /// Gets the Url of the entry to read.
        /// </summary>
        [DataMember(Name = "EntryUrl", EmitDefaultValue = false)]
        public Uri EntryUrl
        {
            // Alias of TargetUrl, serialized as EntryUrl.
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this request should perform a GET or HEAD on the entry.
        /// </summary>
        public bool ReadResponseHeadersOnly
        {
            get { return this.readResponseHeadersOnly; }
            internal set { this.readResponseHeadersOnly = value; }
        }

        /// <summary>
        /// Gets or sets the Resource.
        /// </summary>
        public TResource Response
        {
            // Hard cast of the shared response field to TResource.
            get { return (TResource)this.response; }
            internal set { this.response = value; }
        }

        internal override WebOperationType WebOperationType
        {
            get
            {
                // ReadHeaders when only headers are wanted, otherwise ReadEntry.
                return this.readResponseHeadersOnly ? WebOperationType.ReadHeaders : WebOperationType.ReadEntry;
            }
        }

        internal override Type ResponseResourceType
        {
            get { return typeof(TResource); }
        }

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> validationErrors = new List<ValidationError>(base.Validate(context));

            // EntryUrl may be empty only when a binding supplies it.
            if (this.EntryUrl == null && this.FindPropertyBinding("EntryUrl") == null)
            {
                validationErrors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "EntryUrl")));
            }

            return validationErrors.AsReadOnly();
        }
    }    /// <summary>
    /// Represents an HTTP GET request to a media-resource.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net")]
    public sealed class ReadMediaResourceStatement : WebOperationStatement
    {
        internal ReadMediaResourceStatement()
        {
        }

        /// <summary>
        /// Has no headers-only option: the operation type is always ReadMediaEntry, and the body is
        /// kept as raw bytes.
        /// </summary>
        internal ReadMediaResourceStatement(string name, Uri mediaResourceUrl, IDictionary<string, string> requestHeaders, bool throwOnError, params StatementBinding[] bindings)
            : base(name, mediaResourceUrl, null, requestHeaders, throwOnError, bindings)
        {
        }

        /// <summary>
        /// Gets the Url of the media-resource to read.
        /// </summary>
        [DataMember(Name = "MediaResourceUrl", EmitDefaultValue = false)]
        public Uri MediaResourceUrl
        {
            // Alias of TargetUrl, serialized as MediaResourceUrl.
            get { return this.TargetUrl; }
            internal set { this.TargetUrl = value; }
        }

        /// <summary>
        /// Gets or sets the media-resource value.
        /// </summary>
        public byte[] Response
        {
            get { return (byte[])this.response; }
            internal set { this.response = value; }
        }

        internal override WebOperationType WebOperationType
        {
            get { return WebOperationType.ReadMediaEntry; }
        }

        internal override Type ResponseResourceType
        {
            get { return typeof(byte[]); }
        }

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> validationErrors = new List<ValidationError>(base.Validate(context));

            // MediaResourceUrl may be empty only when a binding supplies it.
            if (this.MediaResourceUrl == null && this.FindPropertyBinding("MediaResourceUrl") == null)
            {
                validationErrors.Add(new ValidationError(this, string.Format("'{0}' property cannot be empty and needs a valid value specified.", "MediaResourceUrl")));
            }

            return validationErrors.AsReadOnly();
        }

        // This is called on the work-item thread.
        internal override StatementExecutionStatus OnWebOperationCompleted()
        {
            // Takes the pending operation and clears the field before the status check, as the
            // collection read does.
            Trace("WebOperation completed.");
            WebOperation webOperation = this.WebOperation;
            this.WebOperation = null;

            // Some responses could be null if customer wants the response all by his/herself and not have resource-model interpret it and host it inside a ResourceCollection.
            if (webOperation != null && webOperation.OperationContext != null && (webOperation.OperationContext.WasOperationSuccessful || webOperation.OperationContext.StatusCode == HttpStatusCode.NotModified))
            {
                // Reached on success or on NotModified; response properties are applied in both
                // cases.
                webOperation.SetResponseProperties(this);
                if (webOperation.ResponseBody != null)
                {
                    // The as-cast yields null for a body that is not a byte array, and a null body
                    // leaves Response unassigned by this method.
                    this.Response = webOperation.ResponseBody as byte[];
                }
            }
            else
            {
                // Uses InternalServerError in the message when there is no operation or context,
                // traces it as an error and throws.
                string message = string.Format("Web operation failed with status {0}.", webOperation != null && webOperation.OperationContext != null ? webOperation.OperationContext.StatusCode : HttpStatusCode.InternalServerError);
                this.Trace(message, true);
                throw new InvalidOperationException(message);
            }

            return StatementExecutionStatus.Closed;
        }
    }/// <summary>
    /// Specifies a sequence of statements that should be executed in order.
    /// </summary>
    /// <remarks>
    /// If any of the statements fails to execute, this sequence is aborted and the sequence's parent will faulted. 
    /// </remarks>
    [DataContract(Name = "Sequence", Namespace = "http://user.windows.net")]
    public class SequenceStatement : CompoundStatement, ICompilableStatement<SequenceStatement>, ICompilableStatement
    {
        /// <summary>
        /// Parameters declared by this sequence when it is the root.
        /// StatementParameter.FindParameter reads them through the public Parameters property.
        /// </summary>
        [DataMember(Name = "Parameters", EmitDefaultValue = false)]
        internal List<StatementParameter> parameters;

        /// <summary>
        /// Run-time state, not serialized: isCompiled is set by Compile, onChildComplete caches the
        /// completion delegate, and currentIndex is the position of the next child to schedule.
        /// </summary>
        private bool isCompiled;
        private CompletionCallback onChildComplete;
        private int currentIndex;

        internal SequenceStatement()
        {
        }

        /// <summary>
        /// Copies the params array into a new list; an explicit null array throws
        /// ArgumentNullException here.
        /// </summary>
        internal SequenceStatement(string name, Statement[] children, params StatementParameter[] parameters)
            : base(name, children)
        {
            this.parameters = new List<StatementParameter>(parameters);
        }

        /// <summary>
        /// Get a read-only collection of the children statements belonging to this sequence.
        /// </summary>
        public IEnumerable<Statement> Children
        {
            get { return this.Statements; }
        }

        internal override bool IsCompiled
        {
            get { return this.isCompiled; }
        }

        /// <summary>
        /// Gets a read-only collection of the parameters that are supported by this sequence.
        /// </summary>
        public ReadOnlyCollection<StatementParameter> Parameters
        {
            // Never returns null: an absent list yields an empty read-only collection.
            // ReadOnlyCollection also implements IList<StatementParameter>, which is the type
            // FindParameter casts to.
            get { return this.parameters == null ? new List<StatementParameter>().AsReadOnly() : this.parameters.AsReadOnly(); }
        }

        internal override ReadOnlyCollection<ValidationError> Validate(ValidationContext context)
        {
            List<ValidationError> validationErrors = new List<ValidationError>(base.Validate(context));

            // A sequence with no children is invalid.
            if (this.Statements.Count <= 0)
            {
                validationErrors.Add(new ValidationError(this, string.Format("'{0}' property needs to contain atleast one statement.", "Statements")));
            }

            return validationErrors.AsReadOnly();
        }

        /// <summary>
        /// Validates external bindings and returns an immutable ResourceScript.
        /// </summary>
        /// <returns>A new ResourceScript that represents the immutable form of this CompoundStatement.</returns>
        public ResourceScript<SequenceStatement> Compile()
        {
            // Statement.Compile reports failure through errorMessage; failure throws and leaves
            // isCompiled false.
            string errorMessage;
            if (!Statement.Compile(this, out errorMessage))
            {
                throw new InvalidOperationException(errorMessage);
            }

            // Marks the sequence compiled only after success, then wraps this same instance in a
            // new ResourceScript.
            this.isCompiled = true;
            return new ResourceScript<SequenceStatement>(this);
        }

        internal override StatementExecutionStatus Execute()
        {
            // An executor is required because children are scheduled through it rather than run
            // inline.
            if (this.Executor == null)
            {
                throw new InvalidOperationException("ScriptExecutor is not set for this statement.");
            }

            this.Trace("Executing SequenceStatement");

            // The sequence's own bindings are evaluated before any child runs; failure throws
            // ArgumentException.
            if (!ScriptBindingEvaluator.EvaluateBindings(this))
            {
                throw new ArgumentException(string.Format("Bindings could not be evaluated for activity '{0}'", this.Name));
            }

            // Creates the completion delegate once and reuses it for every child.
            if (this.onChildComplete == null)
            {
                this.onChildComplete = this.OnChildComplete;
            }

            // Returns Executing while children remain to run, or Closed at once when currentIndex
            // already equals the child count.
            return this.ExecuteChild();
        }

        private StatementExecutionStatus ExecuteChild()
        {
            // Finished once the index reaches the count. Example: with three children, indices 0,
            // 1 and 2 are scheduled in turn, and Closed is returned when currentIndex reaches 3.
            if (this.currentIndex == this.statements.Count)
            {
                this.Trace("No more child statement");
                return StatementExecutionStatus.Closed;
            }

            Statement statement = this.statements[this.currentIndex];
            this.Trace(string.Format("Schedule child statement #{0}", this.currentIndex));

            // The index advances before scheduling, so when the callback fires currentIndex
            // already points past the completed child, and the trace in OnChildComplete prints
            // that next index.
            this.currentIndex++;
            // Hands the child and the shared callback to the executor; the sequence reports
            // Executing until the callback continues it.
            this.Executor.ScheduleStatement(statement, this.onChildComplete);
            return StatementExecutionStatus.Executing;
        }

        private StatementExecutionStatus OnChildComplete(Statement completedStatement)
        {
            this.Trace(string.Format("Child statement #{0} completed with result {1}.", this.currentIndex, completedStatement.ExecutionResult));
            // A faulted child ends the sequence with Faulting, and no further children are
            // scheduled; any other result moves on to the next child.
            if (completedStatement != null && completedStatement.ExecutionResult == StatementExecutionResult.Faulted)
            {
                this.Trace("SequenceStatement cancelled.");
                return StatementExecutionStatus.Faulting;
            }

            return this.ExecuteChild();
        }
    }/// <summary>
    /// Specifies a parameter to a RootSource statement on which synchronization operations are performed on.
    /// </summary>
    [DataContract(Name = "Parameter", Namespace = "http://user.windows.net")]
    public sealed class StatementParameter
    {
        /// <summary>
        /// The only parameter name for which ParameterBinding accepts a sub-property.
        /// </summary>
        internal const string ResourceParameterName = "$Resource";

        /// <summary>
        /// name, value and typeName are the serialized state; type is a cache rebuilt from
        /// typeName.
        /// </summary>
        [DataMember(Name = "Name", EmitDefaultValue = false)]
        internal string name;

        [DataMember(Name = "Value", EmitDefaultValue = false)]
        internal object value;

        [DataMember(Name = "Type", EmitDefaultValue = false)]
        internal string typeName;

        /// <summary>
        /// Not serialized; after deserialization it is recovered from typeName only by searching
        /// Resource.KnownTypes.
        /// </summary>
        private Type type;

        // For internal consumption only.
        internal StatementParameter(string name, object value)
        {
            // The type comes from the runtime value, so a null value throws here; a string value,
            // for example, records typeof(string).
            this.name = name;
            this.value = value;
            this.type = value.GetType();
            this.typeName = this.type.AssemblyQualifiedName;
        }

        // For internal consumption only.
        internal StatementParameter(string name, Type type)
        {
            // Declares a typed parameter with no value yet; a null type throws when its name is
            // read on the next line.
            this.name = name;
            this.type = type;
            this.typeName = this.type.AssemblyQualifiedName;
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the value of the parameter.
        /// </summary>
        public object Value
        {
            get { return this.value; }
            internal set { this.value = value; }
        }

        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        public Type Type
        {
            get 
            {
                // Unlike PropertyBinding.SourceType, this searches only Resource.KnownTypes, so a
                // type outside that list stays null after deserialization.
                if (this.type == null && !string.IsNullOrEmpty(this.typeName))
                {
                    foreach (Type knownType in Resource.KnownTypes)
                    {
                        if (this.typeName.Equals(knownType.AssemblyQualifiedName))
                        {
                            this.type = knownType;
                            break;
                        }
                    }
                }

                return this.type;
            }
        }

        internal static StatementParameter FindParameter(Statement rootStatement, string parameterName)
        {
            // We must only look upto the root statement to discover parameter bindings.
            if (rootStatement.Parent != null)
            {
                // Only a statement with no parent counts as the root; for any other statement the
                // search returns null, so callers must pass the actual root.
                return null;
            }

            StatementParameter bindingTargetParameter = null;
            IList<StatementParameter> rootParameters = null;

            // Found by reflection on the public instance property named Parameters, so any root
            // type exposing one works, such as SequenceStatement. Its value must be castable to
            // IList<StatementParameter>, or the cast below throws.
            PropertyInfo parametersPropertyInfo = rootStatement.GetType().GetProperty("Parameters", BindingFlags.Instance | BindingFlags.Public);
            if (parametersPropertyInfo != null)
            {
                rootParameters = (IList<StatementParameter>)parametersPropertyInfo.GetValue(rootStatement, null);
            }

            if (rootParameters != null)
            {
                foreach (var parameter in rootParameters)
                {
                    // string.Equals compares ordinally and case-sensitively; the first match wins
                    // when names repeat. A parameter with a null Name throws here.
                    if (parameter.Name.Equals(parameterName))
                    {
                        bindingTargetParameter = parameter;
                        break;
                    }
                }
            }

            // Null when the root has no Parameters property, the list is null, or no name matches.
            return bindingTargetParameter;
        }
    }}
