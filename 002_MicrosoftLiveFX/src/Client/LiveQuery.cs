/*
 * Translates LINQ expression trees written against a live item type into matching trees over its
 * resource type, then hands them to a resource query that makes the actual service call. The
 * constructor seeds the query expression with a constant wrapper that hides the resource query's
 * own expression behind the live item type, so user operators build on top of it. Before every
 * Execute, ExecuteAsync or ToUri, a fresh ExpressionModifier rewrites the whole tree: it unwraps
 * the wrapper, turns live item parameters into resource parameters, collapses .Resource accesses
 * onto the parameter, and rebinds methods and generic arguments to resource types. Results,
 * counts, tags and load options are all read from the shared resource query, and most of them
 * throw until it has executed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Web.Clients;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.LiveFX.ResourceModel.Query;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// LiveQuery that is generic on the type of LiveItem and its resource. 
    /// Do not derive from LiveQuery. Use it through the LiveItem instances that are returned from the
    /// LiveOperatingEnvironment CreateQuery method.
    /// </summary>
    /// <typeparam name="TLiveItem">The LiveItem that this query will return.</typeparam>
    /// <typeparam name="TResource">The TLiveItem's associated Resource type.</typeparam>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Public API. Needed for developer usage.")]
    public sealed class LiveQuery<TLiveItem, TResource> : LiveQuery<TLiveItem>
        where TLiveItem : LiveItem, new()
        where TResource : Resource, new()
    {
        /// <summary>
        /// Every property of this class reads or writes through this object. The constructor
        /// assigns it from the environment's auth token when one is present, otherwise from its
        /// cookies.
        /// </summary>
        private readonly ResourceQuery<TResource> resourceQuery;

        /// <summary>
        /// Very simple visitor to remove knowledge of LiveItem<Resource> from the expression
        ///  so that it can be passed to the ResourceQuery's Expression
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Public API. Needed for developer usage.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Public API. Needed for developer usage.")]
        private sealed class ExpressionModifier : ExpressionVisitor
        {
            /// <summary>
            /// Name of the only LiveItem property a query may touch. It is also the suffix added to
            /// rebound parameter names, so an item parameter named x becomes a resource parameter
            /// named xResource.
            /// </summary>
            private const string resourceSuffix = "Resource";
            /// <summary>
            /// Maps each original live item parameter name to its replacement resource parameter,
            /// so every use of the same lambda parameter in the tree resolves to one shared
            /// ParameterExpression. It is created on the first live item parameter. A new
            /// ExpressionModifier is built for each rewrite, so the map never outlives one Visit
            /// call.
            /// </summary>
            private Dictionary<string, ParameterExpression> parameterDictionary;

            /// <summary>
            /// Unwrap the constant
            /// </summary>
            /// <param name="c">constant to modify</param>
            /// <returns>modified</returns>
            internal override Expression VisitConstant(ConstantExpression c)
            {
                // Only the seed constant built in the constructor holds this wrapper. Replacing it
                // with the stored resource query expression makes the resource query's own source
                // the bottom of the rewritten tree, so every operator above it now applies to
                // resources.
                ResourceQueryExpressionWrapper wrapper = c.Value as ResourceQueryExpressionWrapper;
                if (wrapper != null)
                {
                    return wrapper.ResourceQueryExpression;
                }

                return base.VisitConstant(c);
            }

            /// <summary>
            /// Redirect member accesses of LiveItem.Resource to just
            ///  replaced locally declared parameters.
            /// </summary>
            /// <param name="m">Given member expression</param>
            /// <returns>an expressions pointed at the appropriate resource</returns>
            [SuppressMessage("Microsoft.Design", "CA1062",
                Justification = "Public API. Needed for developer usage.")]
            internal override Expression VisitMemberAccess(MemberExpression m)
            {
                // Catches member access made directly on a live item value. In
                // item.Resource.Title, the inner item.Resource node arrives here with an
                // item-typed Expression. The outer .Title node has a resource-typed Expression and
                // goes to the base visitor.
                if (m.Expression != null && typeof(LiveItem).IsAssignableFrom(m.Expression.Type))
                {
                    // Only the query's own item type can be mapped to TResource; any other
                    // LiveItem subtype in the query has no resource counterpart in this rewrite.
                    if (typeof(TLiveItem) != m.Expression.Type)
                    {
                        throw new NotSupportedException("Strings.ALinq_MemberAccessNotSupported: Unsupported LiveItem type used");
                    }

                    // Any other item member, such as a field or a different property, has nothing
                    // it could map to in the resource tree, so it is rejected rather than dropped.
                    if (m.Member.MemberType != MemberTypes.Property || m.Member.Name != resourceSuffix)
                    {
                        throw new NotSupportedException("Strings.ALinq_MemberAccessNotSupported: Access to only the 'Resource' property of a LiveItem is allowed");
                    }

                    // We are accessing .Resource off an item, we are assuming that this is the only access possible. 
                    // The result of this evaluation is already being passed in as a ParameterExpression based thing
                    return Visit(m.Expression);
                }

                return base.VisitMemberAccess(m);
            }

            /// <summary>
            /// Update the MethodInfos as necessary.
            /// </summary>
            /// <param name="m">Expression to visit</param>
            /// <returns>Resulting expression</returns>
            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
                Justification = "Public API. Needed for developer usage.")]
            [SuppressMessage("Microsoft.Design", "CA1062",
                Justification = "Public API. Needed for developer usage.")]
            [SuppressMessage("Microsoft.Design", "CA1031",
                Justification = "Public API. Needed for developer usage.")]
            internal override Expression VisitMethodCall(MethodCallExpression m)
            {
                // methodInfo may be replaced twice. First it may become a same-named method on the
                // resource-mapped declaring type. Then its generic arguments may be re-closed. The
                // final comparison against m.Method decides whether a new call node has to be
                // built.
                MethodInfo methodInfo = m.Method;

                // A method declared on a live item type would need the item object itself, and
                // that object has no form in the resource tree sent to the service.
                if (typeof(LiveItem).IsAssignableFrom(methodInfo.DeclaringType))
                {
                    throw new NotSupportedException("Strings.ALinq_MethodCallNotSupported: Methods on LiveItems may not be called");
                }

                // Unwrap any methods on Resource types into local methods on the resource
                Type declaringType = methodInfo.DeclaringType;
                // ModifyType succeeds for the item type or for a generic type closed over it. In
                // that case the method of the same name is searched for on the rewritten declaring
                // type.
                if (ModifyType(ref declaringType))
                {
                    ParameterInfo[] methodParameters = methodInfo.GetParameters();
                    Type[] methodGenericArguments = methodInfo.GetGenericArguments();

                    MethodInfo alternateMethod = null;

                    // A candidate must match on name, on being generic or not, on generic argument
                    // count, on parameter count and on each parameter's name in order. Parameter
                    // types are not compared, because they differ exactly where item types were
                    // swapped for resource types. The first method that matches is used.
                    MethodInfo[] availableMethods = declaringType.GetMethods();
                    foreach (MethodInfo mi in availableMethods)
                    {
                        // Filter to only those methods with the same name and similar generic qualifications.
                        if (string.CompareOrdinal(mi.Name, methodInfo.Name) == 0 &&
                             mi.IsGenericMethod == methodInfo.IsGenericMethod)
                        {
                            if (!mi.IsGenericMethod || mi.GetGenericArguments().Length == methodGenericArguments.Length)
                            {
                                ParameterInfo[] miParameters = mi.GetParameters();
                                if (miParameters.Length == methodParameters.Length)
                                {
                                    bool isMatch = true;
                                    for (int i = 0; i < miParameters.Length; ++i)
                                    {
                                        if (string.CompareOrdinal(miParameters[i].Name, methodParameters[i].Name) != 0)
                                        {
                                            isMatch = false;
                                            break;
                                        }
                                    }

                                    if (isMatch)
                                    {
                                        alternateMethod = mi;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    methodInfo = alternateMethod;
                }

                // Generic methods such as Queryable.Where<TLiveItem> are re-closed over the mapped
                // arguments through their generic definition, so Where<TLiveItem> becomes
                // Where<TResource> with the same signature shape.
                if (methodInfo.IsGenericMethod)
                {
                    Type[] genericArguments = methodInfo.GetGenericArguments();
                    List<Type> modifiedGenericArguments = new List<Type>();
                    bool isMethodTypeModified = false;
                    foreach (Type alreadyExistingType in genericArguments)
                    {
                        Type tempType = alreadyExistingType;
                        isMethodTypeModified |= ModifyType(ref tempType);
                        modifiedGenericArguments.Add(tempType);
                    }

                    if (isMethodTypeModified)
                    {
                        methodInfo = methodInfo.GetGenericMethodDefinition().MakeGenericMethod(modifiedGenericArguments.ToArray());
                    }
                }

                // The object and arguments are visited after the method has been chosen. The
                // arguments hold the source expression and the quoted lambdas, which is where the
                // wrapper constant and the item parameters actually get replaced.
                Expression methodObject = Visit(m.Object);
                ReadOnlyCollection<Expression> arguments = VisitExpressionList(m.Arguments);

                // These are reference comparisons. The visitor hands back the same instances when
                // nothing inside changed, so an untouched call is returned as it is instead of
                // being rebuilt.
                if (methodObject != m.Object || methodInfo != m.Method || arguments != m.Arguments)
                {
                    return Expression.Call(methodObject, methodInfo, arguments);
                }

                return m;
            }

            /// <summary>
            /// Update the lambda as necessary.
            /// </summary>
            /// <param name="lambda">Expression to visit</param>
            /// <returns>Resulting expression</returns>
            [SuppressMessage("Microsoft.Design", "CA1062",
                Justification = "Public API. Needed for developer usage.")]
            internal override Expression VisitLambda(LambdaExpression lambda)
            {
                // The lambda is rebuilt only when its body changed. A lambda that never touches an
                // item parameter keeps its original delegate type and parameter list.
                Expression body = Visit(lambda.Body);
                if (body != lambda.Body)
                {
                    // For example, Func<TLiveItem, bool> becomes Func<TResource, bool>. The
                    // boolean result is ignored, because an unchanged type is simply left as it
                    // was.
                    Type delegateType = lambda.Type;
                    ModifyType(ref delegateType);

                    List<ParameterExpression> parameters = new List<ParameterExpression>(lambda.Parameters.Count);
                    foreach (ParameterExpression pe in lambda.Parameters)
                    {
                        // Parameters go through VisitParameter so they get the same
                        // ParameterExpression instances the body now refers to through
                        // parameterDictionary. Fresh instances would leave the body's parameters
                        // unbound to the lambda.
                        parameters.Add((ParameterExpression)VisitParameter(pe));
                    }

                    return Expression.Lambda(delegateType, body, parameters.AsReadOnly());
                }
                return lambda;
            }

            /// <summary>
            /// Update the parameter as necessary
            /// </summary>
            /// <param name="p">Parameter Expression to update</param>
            /// <returns>Updated expression</returns>
            [SuppressMessage("Microsoft.Design", "CA1062",
                Justification = "Public API. Needed for developer usage.")]
            internal override Expression VisitParameter(ParameterExpression p)
            {
                // A live item parameter becomes a TResource parameter with the Resource suffix
                // added, so a lambda parameter i becomes iResource.
                if (typeof(LiveItem).IsAssignableFrom(p.Type))
                {
                    if (typeof(TLiveItem) != p.Type)
                    {
                        throw new NotSupportedException("Strings.ALinq_ParameterNotSupported: Unsupported LiveItem type used");
                    }

                    if (parameterDictionary == null)
                    {
                        parameterDictionary = new Dictionary<string, ParameterExpression>(StringComparer.Ordinal);
                    }

                    ParameterExpression outputExpression;
                    // The lookup by name returns the replacement made the first time this name was
                    // seen, so the lambda's parameter list and every use in its body share one
                    // instance. Separate lambdas that use the same parameter name also receive the
                    // same instance.
                    if (!parameterDictionary.TryGetValue(p.Name, out outputExpression))
                    {
                        outputExpression = Expression.Parameter(typeof(TResource), p.Name + resourceSuffix);
                        parameterDictionary.Add(p.Name, outputExpression);
                    }

                    return outputExpression;
                }
                return base.VisitParameter(p);
            }

            /// <summary>
            /// Checks the given type for a LiveItem and makes the appropriate modifications or throws an exception 
            /// if the LiveItem cannot be substituted in.
            /// </summary>
            /// <param name="t">type to check/update</param>
            /// <returns>whether the type was modified</returns>
            private bool ModifyType(ref Type t)
            {
                // Walks the type recursively. The item type itself is replaced, and a generic type
                // has each of its arguments processed. For example, IQueryable<TLiveItem> becomes
                // IQueryable<TResource>, and Expression<Func<TLiveItem, bool>> becomes
                // Expression<Func<TResource, bool>>. Non-generic types other than LiveItem types
                // pass through unchanged and yield false.
                bool didModificationOccur = false;

                if (typeof(LiveItem).IsAssignableFrom(t))
                {
                    // Any other LiveItem subtype aborts the whole rewrite, even when it is nested
                    // deep inside generic arguments.
                    if (typeof(TLiveItem) != t)
                    {
                        throw new NotSupportedException("Strings.ALinq_MethodCallNotSupported: Incorrect type parameter to generic type");
                    }
                    else
                    {
                        didModificationOccur = true;
                        t = typeof(TResource);
                    }
                }
                else if (t.IsGenericType)
                {
                    Type[] genericArguments = t.GetGenericArguments();
                    List<Type> modifiedGenericArguments = new List<Type>(genericArguments.Length);

                    for (int i = 0; i < genericArguments.Length; ++i)
                    {
                        Type tempType = genericArguments[i];
                        didModificationOccur |= ModifyType(ref tempType);
                        modifiedGenericArguments.Add(tempType);
                    }

                    // The generic type is rebuilt only when at least one argument changed, so
                    // unrelated generics such as List<int> keep the same Type instance.
                    if (didModificationOccur)
                    {
                        t = t.GetGenericTypeDefinition().MakeGenericType(modifiedGenericArguments.ToArray());
                    }
                }

                return didModificationOccur;
            }
        }

        /// <summary>
        /// Class to hide the concrete interface of a Resource/LiveItem so that they can
        /// be passed around the clientquery api as a token when attempting to query.
        /// See class ExpressionModifier for the code that translates the expression into
        /// one that is resource applicable.
        /// </summary>
        private sealed class ResourceQueryExpressionWrapper : IOrderedQueryable<TLiveItem>
        {
            /// <summary>
            /// The resource query's expression, captured at construction; VisitConstant puts it in
            /// place of this wrapper.
            /// </summary>
            internal readonly Expression ResourceQueryExpression;
            internal ResourceQueryExpressionWrapper(Expression resourceQueryExpression)
            {
                this.ResourceQueryExpression = resourceQueryExpression;
            }

            IEnumerator<TLiveItem> IEnumerable<TLiveItem>.GetEnumerator()
            {
                // Every IQueryable member throws. The wrapper only serves as a typed token in the
                // tree and is never enumerated or queried directly, because each execution path
                // rewrites it away first.
                throw new NotSupportedException();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                throw new NotSupportedException();
            }

            #region IQueryable Members

            Type IQueryable.ElementType
            {
                get { throw new NotSupportedException(); }
            }

            Expression IQueryable.Expression
            {
                get { throw new NotSupportedException(); }
            }

            IQueryProvider IQueryable.Provider
            {
                get { throw new NotSupportedException(); }
            }

            #endregion

        }

        #region constructors

        /// <summary>
        /// Construct Query
        /// </summary>
        /// <param name="url">base url of query</param>
        /// <param name="operatingEnvironment">operating environment this query came from</param>
        internal LiveQuery(Uri url, LiveOperatingEnvironment operatingEnvironment)
            : base(url, operatingEnvironment)
        {
            // Create our resourceQuery
            if (!string.IsNullOrEmpty(this.operatingEnvironment.AuthToken))
            {
                // An auth token takes precedence; cookies are used only when no token is set and
                // at least one cookie exists.
                resourceQuery = new ResourceQuery<TResource>(this.operatingEnvironment.AuthToken, this.operatingEnvironment.TokenType, url);
            }
            else if (this.operatingEnvironment.Cookies != null && this.operatingEnvironment.Cookies.Count > 0)
            {
                resourceQuery = new ResourceQuery<TResource>(this.operatingEnvironment.Cookies, url);
            }

            // Create our base expression, this is the seed, once the type of TLiveItem is hidden,
            // we can no longer perform the necessary transformations.
            queryExpression = Expression.Constant(new ResourceQueryExpressionWrapper(((IQueryable)resourceQuery).Expression));
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets load options for this query
        /// </summary>
        public override LiveItemCollectionLoadOptions LoadOptions
        {
            get
            {
                // LoadDeltas is a single flag, so the options map one to one: true reads back as
                // Deltas and false as Full.
                if (!resourceQuery.LoadDeltas)
                {
                    return LiveItemCollectionLoadOptions.Full;
                }

                return LiveItemCollectionLoadOptions.Deltas;
            }
            set
            {
                // Any option other than Deltas clears the flag.
                resourceQuery.LoadDeltas = value == LiveItemCollectionLoadOptions.Deltas;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this query has been executed already
        /// </summary>
        public override bool HasExecuted
        {
            // Execution state belongs to the resource query, so the guards in the properties below
            // all follow it.
            get { return resourceQuery.HasExecuted; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to retry on failure at given query level
        /// </summary>
        public override bool RetryOnFailure
        {
            get
            {
                return resourceQuery.RetryOnFailure;
            }
            set
            {
                resourceQuery.RetryOnFailure = value;
            }
        }

        /// <summary>
        /// Gets last updated time of the entries returned from this query.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Public API. Needed for developer usage.")]
        public override DateTimeOffset LastUpdatedTime
        {
            get
            {
                // The same guard as in Entries, ResourceCollection and Count: the resource
                // collection is only read after the resource query has executed.
                if (!HasExecuted)
                {
                    throw new InvalidOperationException(StringMessages.QueryNotExecuted);
                }

                return resourceQuery.ResourceCollection.LastUpdatedTime;
            }
        }

        /// <summary>
        /// Gets the entries returned from this query.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Public API. Needed for developer usage.")]
        public override IEnumerable<TLiveItem> Entries
        {
            get
            {
                if (!HasExecuted)
                {
                    throw new InvalidOperationException(StringMessages.QueryNotExecuted);
                }

                // Wraps the fetched resource collection, together with the query's entity tag, in
                // a page of live items and returns an enumerator over it. A new enumerator is
                // built on each read.
                return new MeshItemEnumerator<TLiveItem, TResource>(operatingEnvironment, MeshItemPage<TLiveItem>.Create<TResource>(resourceQuery.ResourceCollection, operatingEnvironment, resourceQuery.EntityTag, null));
            }
        }

        /// <summary>
        /// Gets ResourceCollection returned from this query
        /// </summary>
        internal ResourceCollection<TResource> ResourceCollection
        {
            get
            {
                if (!HasExecuted)
                {
                    throw new InvalidOperationException(StringMessages.QueryNotExecuted);
                }

                return resourceQuery.ResourceCollection;
            }
        }

        /// <summary>
        /// Gets or sets the entity tag of this query
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Internal API.")]
        internal override string EntityTag
        {
            get
            {
                // The entity tag is stored on the resource query, not on this object.
                return resourceQuery.EntityTag;
            }
            set
            {
                resourceQuery.EntityTag = value;
            }
        }

        /// <summary>
        /// Gets number of entries that were returned
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Internal API.")]
        internal override int Count
        {
            get
            {
                if (!HasExecuted)
                {
                    throw new InvalidOperationException(StringMessages.QueryNotExecuted);
                }

                // The count comes straight from the resource query once it has run.
                return resourceQuery.Count;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Executes this query
        /// </summary>
        /// <returns>The returned entries</returns>
        public override IEnumerable<TLiveItem> Execute()
        {
            // Every time, to capture the most up to date query base info,
            // we have to set the expression at this time.
            this.resourceQuery.SetExpression(new ExpressionModifier().Visit(this.queryExpression));
            // Run the query
            this.resourceQuery.Execute();
            // Return the entries in our model
            return this.Entries;
        }

        /// <summary>
        /// Execute query asynchronous
        /// </summary>
        /// <param name="state">A user-supplied state token that will be passed to the 
        ///  QueryCompleted event.</param>
        public override void ExecuteAsync(object state)
        {
            // The completion handler delegate is created once and cached in handleExecuteComplete,
            // so later calls pass the same instance to PrepareAsync.
            if (handleExecuteComplete == null)
            {
                handleExecuteComplete =
                    ExecutionCompleteHandler;
            }

            // Prepares for the async operation, binds the complete event
            AsyncManager.PrepareAsync<LiveQueryEventArgs<TLiveItem>>(
                this,
                handleExecuteComplete,
                state);

            // Every time, to capture the most up to date query base info,
            // we have to set the expression at this time.
            this.resourceQuery.SetExpression(new ExpressionModifier().Visit(this.queryExpression));

            // The rewritten expression set just above is what this request uses, so it reflects
            // the query as composed at this call. The callback ignores its result argument;
            // CompleteAsyncExecute reads the entries from the resource query instead.
            this.resourceQuery.ExecuteAsync(
                (result, e) =>
                    {
                        this.CompleteAsyncExecute(e);
                    });
        }

        /// <summary>
        /// Returns query url
        /// </summary>
        /// <returns>url spawned from this query</returns>
        public override Uri ToUri()
        {
            // Every time, to capture the most up to date query base info,
            // we have to set the expression at this time.
            this.resourceQuery.SetExpression(new ExpressionModifier().Visit(this.queryExpression));
            // The expression is rewritten first here too, so the URL includes operators added
            // since the last execution, without running the query.
            return this.resourceQuery.ToUri();
        }

        /// <summary>
        /// Signals that the async operation is complete
        /// </summary>
        /// <param name="e">Exception that occurred</param>
        private void CompleteAsyncExecute(Exception e)
        {
            // On failure, entries stays null and Entries is never read, because Entries throws
            // unless the query executed. The error and the user state captured by PrepareAsync
            // reach the caller through the event args.
            IEnumerable<TLiveItem> entries = null;
            if (e == null)
            {
                entries = this.Entries;
            }
            AsyncManager.Complete(new LiveQueryEventArgs<TLiveItem>(entries, e, AsyncManager.UserSuppliedState));
        }
        #endregion
    }
}
