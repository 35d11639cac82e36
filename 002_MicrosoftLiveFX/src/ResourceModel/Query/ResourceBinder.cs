/*
 * Rewrites a LINQ expression tree over resources into resource-model nodes. The root set becomes a
 * ResourceSetExpression, and supported Queryable or Enumerable calls are folded into it as query
 * options, key lookups, navigations or a recorded projection. VisitMethodCall sends each call, by
 * name and argument count, to an Analyze method; most of these return the call's source, so the
 * call node disappears from the tree. The instance state is shared across calls:
 * currentResourceSet is where options attach, and projection holds the one lambda allowed. Bind
 * runs one fresh binder per tree.
 */
using System.Data.DLinq;
namespace Microsoft.LiveFX.ResourceModel.Query {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq.Expressions;
    using System.Reflection;
    using Microsoft.LiveFX.ResourceModel;

    /// <summary>
    /// Instances are single-use because the fields below build up state while one tree is visited,
    /// and Bind creates a new one for every translation.
    /// </summary>
    internal class ResourceBinder : SyndicationExpressionVisitor
    {
        /// <summary>
        /// The set that Where, OrderBy, Take, Skip, First and Single attach options to. It is
        /// replaced by a new navigation set when the query navigates into a collection property,
        /// and set to null after navigating into a single-valued property.
        /// </summary>
        private ResourceSetExpression currentResourceSet;
        /// <summary>
        /// Lambda kept for shaping results; CanProject allows it to be assigned only once per
        /// binder, and Bind hands it out as the Projector.
        /// </summary>
        private LambdaExpression projection;

        /// <summary>
        /// Shape predicates keyed by Rule, shared by all instances and filled once by the static
        /// constructor. Several rules call other rules through this table inside their bodies, so
        /// registration order does not matter; for example, MatchPropertyProjectionSet uses
        /// MatchIEnumerable, which is added after it.
        /// </summary>
        static Dictionary<Rule, System.Func<Expression, bool>> Rules = new Dictionary<Rule, System.Func<Expression, bool>>();
        /// <summary>
        /// These checks throw NotSupportedException instead of returning false, so callers ignore
        /// the returned bool and rely on the throw to stop translation.
        /// </summary>
        static Dictionary<ValidationRule, System.Func<Expression, bool>> ValidationRules = new Dictionary<ValidationRule, System.Func<Expression, bool>>();

        static ResourceBinder() {
            Rules.Add(Rule.MatchConstant, e => e is ConstantExpression);
            // Accepts a member access on a readable, non-private property; a field fails because
            // its member is not a PropertyInfo. Callers here only pass member expressions.
            Rules.Add(Rule.MatchNonPrivateReadableProperty, e => {
                MemberExpression memExp = e as MemberExpression;
                PropertyInfo propInfo = memExp.Member as PropertyInfo;
                return propInfo != null && !TypeSystem.IsPrivate(propInfo) && propInfo.CanRead;
            });
            // Key property test: a KeyAttribute on the property, or a conventional name. For
            // example, property OrderID declared on class Order qualifies, and so does a property
            // named just ID. An expression that is not a member access returns false.
            Rules.Add(Rule.MatchKeyProperty, e => {
                MemberExpression me = e as MemberExpression;
                if (me == null) return false;
                if (!Rules[Rule.MatchNonPrivateReadableProperty](me)) return false;
                PropertyInfo property = me.Member as PropertyInfo;
                foreach (Attribute attribute in property.GetCustomAttributes(true)) {
                    if (attribute is KeyAttribute) return true;
                }
                if (property.Name == property.DeclaringType.Name + "ID") return true;
                if (property.Name == "ID") return true;
                return false;
            });
            Rules.Add(Rule.MatchResourceSet, e => e is ResourceSetExpression);
            // Identity selector such as x => x, found by comparing the body with the lambda's own
            // parameter by reference.
            Rules.Add(Rule.MatchIdentitySelector, e => ((LambdaExpression)e).Body == ((LambdaExpression)e).Parameters[0]);
            // Two-parameter result selector of the form (a, b) => b, which returns the collection
            // element unchanged.
            Rules.Add(Rule.MatchIdentityProjectionResultSelector, e => ((LambdaExpression)e).Body == ((LambdaExpression)e).Parameters[1]);
            // One-step navigation to an enumerable property of the lambda parameter, e.g. c =>
            // c.Orders. A deeper path such as c => c.Owner.Orders fails, because the member's
            // target must be the parameter itself.
            Rules.Add(Rule.MatchPropertyProjectionSet, e => {
                LambdaExpression le = e as LambdaExpression;
                MemberExpression me = le.Body as MemberExpression;
                return le.Parameters.Count == 1 && me != null && Rules[Rule.MatchNonPrivateReadableProperty](me) && me.Expression == le.Parameters[0] && Rules[Rule.MatchIEnumerable](me);
            });

            Rules.Add(Rule.MatchIEnumerable, m => TypeSystem.FindIEnumerable(((MemberExpression)m).Type) != null);
            // The same one-step test, for a property whose type is not enumerable, e.g. c =>
            // c.Owner.
            Rules.Add(Rule.MatchPropertyProjectionSingleton, e => {
                LambdaExpression le = e as LambdaExpression;
                MemberExpression me = le.Body as MemberExpression;
                return le.Parameters.Count == 1 && me != null && Rules[Rule.MatchNonPrivateReadableProperty](me) && me.Expression == le.Parameters[0] && !Rules[Rule.MatchIEnumerable](me);
            });
            Rules.Add(Rule.MatchBinaryExpression, e => e is BinaryExpression);
            Rules.Add(Rule.MatchBinaryEquality, e => Rules[Rule.MatchBinaryExpression](e) && ((BinaryExpression)e).NodeType == ExpressionType.Equal);

            // Navigating from a set that already has query options throws, so options can only sit
            // on the last set in the path. Anything that is not a resource set, including null,
            // passes.
            ValidationRules.Add(ValidationRule.CanNavigate, (Expression e) => {
                if (Rules[Rule.MatchResourceSet](e) && ((ResourceSetExpression)e).QueryOptions.Count > 0)
                    throw new NotSupportedException("Strings.ALinq_QueryOptionsOnlyAllowedOnLeafNodes");
                return true;
            });
            // Query options need a source that was rewritten to a ResourceSetExpression; a key
            // lookup or singleton navigation as the source throws.
            ValidationRules.Add(ValidationRule.CanAddQueryOptions, (e) => {
                if (!Rules[Rule.MatchResourceSet](e))
                    throw new NotSupportedException("Strings.ALinq_QueryOptionsOnlyAllowedOnLeafNodes");
                return true;
            });
            // Receives the current projection, so a second non-trivial projection in one query
            // throws.
            ValidationRules.Add(ValidationRule.CanProject, e => {
                if (e != null)
                    throw new NotSupportedException("Strings.ALinq_CanOnlyProjectOnce");
                return true;
            });
        }

        /// <summary>
        /// Key lookup: when the Where lambda's body is an equality between a key property
        /// of the parameter and a constant, in either order, the call becomes a
        /// KeyPredicateExpression. For example, o =&gt; o.ID == 5 yields a key predicate holding
        /// the constant 5. Any other predicate becomes or extends the set's filter option, and the
        /// Where call is replaced by its source set.
        /// </summary>
        internal Expression AnalyzePredicate(MethodCallExpression mce) {
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            LambdaExpression lambda = StripQuotes(mce.Arguments[1]) as LambdaExpression;
            // Covers a lambda that arrives as a constant's value instead of as a quoted lambda.
            if (lambda == null && mce.Arguments[1] is ConstantExpression) {
                lambda = ((ConstantExpression)mce.Arguments[1]).Value as LambdaExpression;
            }
            // The indexed Where overload has no form in the address and is left unchanged.
            if (lambda != null && lambda.Parameters.Count != 1) return mce;
            if (lambda != null && Rules[Rule.MatchBinaryEquality](lambda.Body)) {
                BinaryExpression be = (BinaryExpression)lambda.Body;
                // The member must hang directly off the lambda parameter, so o => o.Owner.ID == 5
                // is not turned into a key lookup.
                if (Rules[Rule.MatchKeyProperty](be.Left) && Rules[Rule.MatchConstant](be.Right) && ((MemberExpression)be.Left).Expression == lambda.Parameters[0]) {
                    // Checked against currentResourceSet: once options such as a filter sit on the
                    // set, a key lookup throws.
                    ValidationRules[ValidationRule.CanNavigate](currentResourceSet);
                    return new KeyPredicateExpression(mce.Method.ReturnType, mce.Arguments[0], (ConstantExpression)be.Right);
                }
                if (Rules[Rule.MatchKeyProperty](be.Right) && Rules[Rule.MatchConstant](be.Left) && ((MemberExpression)be.Right).Expression == lambda.Parameters[0]) {
                    ValidationRules[ValidationRule.CanNavigate](currentResourceSet);
                    return new KeyPredicateExpression(mce.Method.ReturnType, mce.Arguments[0], (ConstantExpression)be.Left);
                }
            }
            FilterQueryOptionExpression fqoe = null;
            // A second Where on the same set is merged. Where(a).Where(b) leaves one filter whose
            // body is a AndAlso b, built over the parameters of the first filter, which take the
            // place of b's own parameter.
            if (currentResourceSet.QueryOptions.ContainsKey(ResourceExpressionType.FilterQueryOption)) {
                ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
                fqoe = (FilterQueryOptionExpression)currentResourceSet.QueryOptions[ResourceExpressionType.FilterQueryOption];
                var newExpr = Expression.MakeBinary(ExpressionType.AndAlso, fqoe.Predicate.Body, new ParameterReplacer(lambda.Parameters[0], fqoe.Predicate.Parameters[0]).Visit(lambda.Body));
                // Expression.Lambda takes a parameter array, so the existing parameters are copied
                // out of the read-only collection.
                var parameters = new ParameterExpression[fqoe.Predicate.Parameters.Count];
                fqoe.Predicate.Parameters.CopyTo(parameters, 0);
                fqoe.Predicate = Expression.Lambda(newExpr, parameters);

                // The Where call leaves the tree; its effect now lives in the set's options.
                return mce.Arguments[0];
            }
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            fqoe = new FilterQueryOptionExpression(mce.Method.ReturnType, lambda);
            this.currentResourceSet.QueryOptions.Add(ResourceExpressionType.FilterQueryOption, fqoe);
            return mce.Arguments[0];
        }

        /// <summary>
        /// Classifies a one-parameter Select. An identity selector vanishes. Navigation to a
        /// collection property starts a new navigation set, and navigation to a single-valued
        /// property ends in a singleton node. Anything else is stored as the projection, with the
        /// call's source returned in place of the call. Lambdas with another parameter count, such as
        /// the indexed Select overload, leave the call unchanged.
        /// </summary>
        internal Expression AnalyzeProjection(MethodCallExpression mce) {
            LambdaExpression lambda = StripQuotes(mce.Arguments[1]) as LambdaExpression;
            if (lambda == null || lambda.Parameters.Count != 1) return mce;
            if (Rules[Rule.MatchIdentitySelector](lambda)) {
                return mce.Arguments[0];
            }
            if (Rules[Rule.MatchPropertyProjectionSet](lambda)) {
                ValidationRules[ValidationRule.CanNavigate](this.currentResourceSet);
                // The new set's source is the previous node, so the navigation path is kept;
                // options added after this attach to the new set.
                this.currentResourceSet = new ResourceSetExpression(mce.Method.ReturnType, mce.Arguments[0], lambda.Body);
                return currentResourceSet;
            }
            if (Rules[Rule.MatchPropertyProjectionSingleton](lambda)) {
                ValidationRules[ValidationRule.CanNavigate](this.currentResourceSet);
                // After a singleton navigation there is no set for later options, and
                // CanAddQueryOptions then throws because the source is not a
                // ResourceSetExpression.
                currentResourceSet = null;
                return new NavigationPropertySingletonExpression(mce.Method.ReturnType, mce.Arguments[0], lambda.Body);
            }
            ValidationRules[ValidationRule.CanProject](this.projection);
            this.projection = lambda;
            return mce.Arguments[0];
        }

        /// <summary>
        /// Two-argument SelectMany classifies its selector the same way AnalyzeProjection does. The
        /// three-argument form first navigates through the collection selector, then either drops
        /// an identity result selector or turns the result selector into a one-parameter
        /// projection.
        /// </summary>
        internal Expression AnalyzeSelectMany(MethodCallExpression mce) {
            if (mce.Arguments.Count == 2) {
                LambdaExpression lambda = StripQuotes(mce.Arguments[1]) as LambdaExpression;
                if (lambda == null) return mce;
                if (Rules[Rule.MatchPropertyProjectionSet](lambda)) {
                    ValidationRules[ValidationRule.CanNavigate](this.currentResourceSet);
                    this.currentResourceSet = new ResourceSetExpression(mce.Method.ReturnType, mce.Arguments[0], lambda.Body);
                    return currentResourceSet;
                }
                if (Rules[Rule.MatchPropertyProjectionSingleton](lambda)) {
                    ValidationRules[ValidationRule.CanNavigate](this.currentResourceSet);
                    currentResourceSet = null;
                    return new NavigationPropertySingletonExpression(mce.Method.ReturnType, mce.Arguments[0], lambda.Body);
                }
                ValidationRules[ValidationRule.CanProject](this.projection);
                this.projection = lambda;
                return currentResourceSet;
            }
            if (mce.Arguments.Count == 3) {
                LambdaExpression collectionSelector = StripQuotes(mce.Arguments[1]) as LambdaExpression;
                LambdaExpression resultSelector = StripQuotes(mce.Arguments[2]) as LambdaExpression;
                Expression source = null;
                if (collectionSelector == null) return mce;
                if (Rules[Rule.MatchPropertyProjectionSet](collectionSelector)) {
                    ValidationRules[ValidationRule.CanNavigate](this.currentResourceSet);
                    this.currentResourceSet = new ResourceSetExpression(mce.Method.ReturnType, mce.Arguments[0], collectionSelector.Body);
                    source = currentResourceSet;
                }
                else if (Rules[Rule.MatchPropertyProjectionSingleton](collectionSelector)) {
                    ValidationRules[ValidationRule.CanNavigate](this.currentResourceSet);
                    currentResourceSet = null;
                    source = new NavigationPropertySingletonExpression(mce.Method.ReturnType, mce.Arguments[0], collectionSelector.Body);
                }
                // The three-argument form needs a navigation; any other collection selector leaves
                // the call unchanged.
                if (source == null) return mce;

                if (Rules[Rule.MatchIdentityProjectionResultSelector](resultSelector)) {
                    return source;
                }
                ValidationRules[ValidationRule.CanProject](this.projection);
                // Keeps the result selector parameter that does not belong to the collection
                // selector. For c => c.Orders and (c, o) => o.Total the names match on c, so p is
                // o and the projection becomes o => o.Total.
                ParameterExpression p = (collectionSelector.Parameters[0].Name == resultSelector.Parameters[0].Name) ? resultSelector.Parameters[1] : resultSelector.Parameters[0];
                projection = Expression.Lambda(resultSelector.Body, new ParameterExpression[] { p });
                return source;
            }
            return mce;
        }

        /// <summary>
        /// Starts a new ordering option with one ascending key. If the set already has an ordering
        /// option, e.g. from an earlier OrderBy, the dictionary Add throws ArgumentException.
        /// </summary>
        internal Expression AnalyzeOrderBy(MethodCallExpression mce) {
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            LambdaExpression lambda = StripQuotes(mce.Arguments[1]) as LambdaExpression;

            List<OrderByQueryOptionExpression.Selector> selectors = new List<OrderByQueryOptionExpression.Selector>();
            selectors.Add(new OrderByQueryOptionExpression.Selector(lambda, false));
            currentResourceSet.QueryOptions.Add(ResourceExpressionType.OrderByQueryOption, new OrderByQueryOptionExpression(mce.Type, selectors));
            return mce.Arguments[0];
        }

        internal Expression AnalyzeThenBy(MethodCallExpression mce) {
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            LambdaExpression lambda = StripQuotes(mce.Arguments[1]) as LambdaExpression;

            // Appends to the ordering option created by an earlier OrderBy, so keys keep their
            // written priority. If no ordering option exists, the dictionary indexer throws
            // KeyNotFoundException.
            OrderByQueryOptionExpression previousQueryOption = ((OrderByQueryOptionExpression)currentResourceSet.QueryOptions[ResourceExpressionType.OrderByQueryOption]);
            previousQueryOption.Selectors.Add(new OrderByQueryOptionExpression.Selector(lambda, false));
            return mce.Arguments[0];
        }

        internal Expression AnalyzeOrderByDescending(MethodCallExpression mce) {
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            LambdaExpression lambda = StripQuotes(mce.Arguments[1]) as LambdaExpression;

            List<OrderByQueryOptionExpression.Selector> selectors = new List<OrderByQueryOptionExpression.Selector>();
            // true marks this key as descending.
            selectors.Add(new OrderByQueryOptionExpression.Selector(lambda, true));
            currentResourceSet.QueryOptions.Add(ResourceExpressionType.OrderByQueryOption, new OrderByQueryOptionExpression(mce.Type, selectors));
            return mce.Arguments[0];
        }

        internal Expression AnalyzeThenByDescending(MethodCallExpression mce) {
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            LambdaExpression lambda = StripQuotes(mce.Arguments[1]) as LambdaExpression;

            OrderByQueryOptionExpression previousQueryOption = ((OrderByQueryOptionExpression)currentResourceSet.QueryOptions[ResourceExpressionType.OrderByQueryOption]);
            // Adds a descending key after the keys already present.
            previousQueryOption.Selectors.Add(new OrderByQueryOptionExpression.Selector(lambda, true));
            return mce.Arguments[0];
        }

        /// <summary>
        /// The count must arrive as a ConstantExpression; any other node type makes the cast throw
        /// InvalidCastException. A second Take on the same set makes Add throw ArgumentException.
        /// </summary>
        internal Expression AnalyzeTake(MethodCallExpression mce) {
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            TakeQueryOptionExpression tqoe = new TakeQueryOptionExpression(
                mce.Type, (ConstantExpression)mce.Arguments[1]
            );
            currentResourceSet.QueryOptions.Add(ResourceExpressionType.TakeQueryOption, tqoe);
            return mce.Arguments[0];
        }

        /// <summary>
        /// Same pattern as Take: the constant count becomes the set's skip option, and the Skip
        /// call leaves the tree.
        /// </summary>
        internal Expression AnalyzeSkip(MethodCallExpression mce) {
            ValidationRules[ValidationRule.CanAddQueryOptions](mce.Arguments[0]);
            SkipQueryOptionExpression sqoe = new SkipQueryOptionExpression(
                mce.Type, (ConstantExpression)mce.Arguments[1]
            );

            currentResourceSet.QueryOptions.Add(ResourceExpressionType.SkipQueryOption, sqoe);
            return mce.Arguments[0];
        }


        /// <summary>
        /// First and FirstOrDefault without a predicate reduce to their source node. On a root set
        /// the take limit becomes 1 unless a smaller one exists: with no Take or with Take(5) it
        /// becomes Take(1), while Take(0) is kept. A navigation set gets no limit. Key lookups and
        /// singleton navigations already address one item and pass through; any other source
        /// returns the call unchanged.
        /// </summary>
        internal Expression AnalyzeFirst(MethodCallExpression mce) {
            if (mce.Arguments.Count != 1) return mce;
            ResourceSetExpression rse = mce.Arguments[0] as ResourceSetExpression;
            if (rse != null) {
                if (rse.NodeType != (ExpressionType)ResourceExpressionType.ResourceNavigationProperty) {
                    QueryOptionExpression toe = null;
                    currentResourceSet.QueryOptions.TryGetValue(ResourceExpressionType.TakeQueryOption, out toe);
                    if (toe == null || (int)((TakeQueryOptionExpression)toe).TakeAmount.Value > 1) {
                        toe = new TakeQueryOptionExpression(mce.Type, Expression.Constant(1));
                    }
                    // Indexer assignment rather than Add, so an existing Take is replaced without
                    // a duplicate-key exception.
                    currentResourceSet.QueryOptions[ResourceExpressionType.TakeQueryOption] = toe;
                }
                return mce.Arguments[0];
            }
            else if (mce.Arguments[0] is KeyPredicateExpression || mce.Arguments[0] is NavigationPropertySingletonExpression) {
                return mce.Arguments[0];
            }
            return mce;
        }

        /// <summary>
        /// Mirrors AnalyzeFirst with a limit of 2: Take(5).Single() becomes Take(2), and Take(1) is
        /// kept. Two items are fetched so that a result with more than one match still shows the
        /// second one.
        /// </summary>
        internal Expression AnalyzeSingle(MethodCallExpression mce) {
            ResourceSetExpression rse = mce.Arguments[0] as ResourceSetExpression;
            if (rse != null) {
                if (rse.NodeType != (ExpressionType)ResourceExpressionType.ResourceNavigationProperty) {
                    QueryOptionExpression toe = null;
                    currentResourceSet.QueryOptions.TryGetValue(ResourceExpressionType.TakeQueryOption, out toe);
                    if (toe == null || (int)((TakeQueryOptionExpression)toe).TakeAmount.Value > 2) {
                        toe = new TakeQueryOptionExpression(mce.Type, Expression.Constant(2));
                    }
                    currentResourceSet.QueryOptions[ResourceExpressionType.TakeQueryOption] = toe;
                }
                return mce.Arguments[0];
            }
            else if (mce.Arguments[0] is KeyPredicateExpression || mce.Arguments[0] is NavigationPropertySingletonExpression) {
                return mce.Arguments[0];
            }
            return mce;
        }

        /// <summary>
        /// Removes the Quote wrapper that Queryable methods put around lambda arguments; any other
        /// node comes back unchanged. The loop body always returns, so at most one level is
        /// removed.
        /// </summary>
        private static Expression StripQuotes(Expression e) {
            while (e.NodeType != System.Linq.Expressions.ExpressionType.Quote) return e;
            return ((UnaryExpression)e).Operand;
        }

        /// <summary>
        /// Each call uses a new binder, so currentResourceSet and projection never carry over
        /// between translations. Projector stays unset when no projection beyond navigation or
        /// identity was recorded.
        /// </summary>
        internal static TranslateResult Bind(System.Linq.Expressions.Expression e) {
            ResourceBinder rb = new ResourceBinder();
            TranslateResult tr = new TranslateResult();
            tr.Expression = rb.Visit(e);
            if (rb.projection != null) tr.Projector = rb.projection;
            return tr;
        }


        #region Rules
        /// <summary>
        /// Keys into the Rules table; the predicates themselves are registered in the static
        /// constructor.
        /// </summary>
        internal enum Rule {
            // Primatives
            MatchConstant,

            // Resource/Source related
            MatchResourceSet,
            MatchKeyPredicate,

            MatchIdentitySelector,
            MatchIdentityProjectionResultSelector,

            MatchPropertyProjectionSet,
            MatchPropertyProjectionSingleton,

            // member specific
            MatchKeyProperty,
            MatchNonPrivateReadableProperty,

            MatchBinaryEquality,

            MatchIEnumerable,
            MatchBinaryExpression
        }

        internal enum ValidationRule {
            CanNavigate,
            CanAddQueryOptions,
            CanProject
        }
        #endregion
        /// <summary>
        /// Only the root set is replaced, by a copy with its own empty options dictionary, and that
        /// copy becomes currentResourceSet. A root's Source is always null, so the copy is again a
        /// root. Navigation sets pass through unchanged.
        /// </summary>
        internal override Expression VisitResourceSetExpression(ResourceSetExpression rse) {
            if (rse.NodeType == (ExpressionType)ResourceExpressionType.ResourceRoot) {
                this.currentResourceSet = new ResourceSetExpression(rse.Type, rse.Source, rse.MemberExpression);
                return currentResourceSet;
            }
            return rse;
        }


        /// <summary>
        /// Visits children through the base visitor first, then dispatches Queryable and Enumerable
        /// calls. The analyzers test Arguments[0] against ResourceSetExpression, so they depend on
        /// inner calls already having been replaced by their own results. Overloads with other
        /// counts, such as First with a predicate (two arguments), and methods not listed keep the
        /// visited call.
        /// </summary>
        internal override Expression VisitMethodCall(MethodCallExpression mce) {
            Expression baseResult = base.VisitMethodCall(mce);
            // The base visit may return a node that is not a method call; baseResult is then
            // returned as it is.
            mce = baseResult as MethodCallExpression;
            if (mce != null && (mce.Method.DeclaringType == typeof(System.Linq.Queryable) || mce.Method.DeclaringType == typeof(System.Linq.Enumerable))) {
                if (mce.Method.Name == "Where" && mce.Arguments.Count == 2) {
                    return AnalyzePredicate(mce);
                }
                if (mce.Method.Name == "Select" && mce.Arguments.Count == 2) {
                    return AnalyzeProjection(mce);
                }
                if (mce.Method.Name == "SelectMany") {
                    if (mce.Arguments.Count == 2 || mce.Arguments.Count == 3)
                        return AnalyzeSelectMany(mce);
                }
                if (mce.Method.Name == "Take" && mce.Arguments.Count == 2) {
                    return AnalyzeTake(mce);
                }
                if (mce.Method.Name == "Skip" && mce.Arguments.Count == 2) {
                    return AnalyzeSkip(mce);
                }
                if (mce.Method.Name == "OrderBy" && mce.Arguments.Count == 2) {
                    return AnalyzeOrderBy(mce);
                }
                if (mce.Method.Name == "ThenBy" && mce.Arguments.Count == 2) {
                    return AnalyzeThenBy(mce);
                }
                if (mce.Method.Name == "OrderByDescending" && mce.Arguments.Count == 2) {
                    return AnalyzeOrderByDescending(mce);
                }
                if (mce.Method.Name == "ThenByDescending" && mce.Arguments.Count == 2) {
                    return AnalyzeThenByDescending(mce);
                }
                if (mce.Method.Name == "First" && mce.Arguments.Count == 1) {
                    return AnalyzeFirst(mce);
                }
                if (mce.Method.Name == "FirstOrDefault" && mce.Arguments.Count == 1) {
                    return AnalyzeFirst(mce);
                }
                if (mce.Method.Name == "Single" && mce.Arguments.Count == 1) {
                    return AnalyzeSingle(mce);
                }
                if (mce.Method.Name == "SingleOrDefault" && mce.Arguments.Count == 1) {
                    return AnalyzeSingle(mce);
                }
            }
            return baseResult;
        }

        /// <summary>
        /// Puts one parameter in place of another throughout an expression.
        /// </summary>
        private sealed class ParameterReplacer : SyndicationExpressionVisitor {
            private readonly ParameterExpression replaced;
            private readonly ParameterExpression replacement;

            internal ParameterReplacer(ParameterExpression replaced, ParameterExpression replacement) {
                this.replaced = replaced;
                this.replacement = replacement;
            }

            internal override Expression VisitParameter(ParameterExpression p) {
                return p == this.replaced ? this.replacement : p;
            }
        }
    }
}
