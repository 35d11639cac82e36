/*
 * Implements LINQ's IQueryProvider for a single ResourceQuery: composing operators writes the new
 * expression back into that same query, and Translate turns an expression into the absolute
 * request URI the query fetches. Scalar execution supports only the parameterless Single,
 * SingleOrDefault, First and FirstOrDefault, which are applied in memory to the enumerated
 * results.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using Microsoft.LiveFX.ResourceModel.Description;

    /// <summary>
    /// Provider for the queries
    /// </summary>
    /// <typeparam name="TResource">Resource type associated with the query provider</typeparam>
    internal sealed class ResourceQueryProvider<TResource> : IQueryProvider where TResource : Resource, new()
    {
        /// <summary>
        /// Query associated with this provider
        /// </summary>
        private readonly ResourceQuery<TResource> query;

        /// <summary>
        /// constructor for a data service query provider
        /// </summary>
        /// <param name="query">Query associated with this provider</param>
        internal ResourceQueryProvider(ResourceQuery<TResource> query)
        {
            // Provider and query refer to each other, with exactly one provider per query.
            this.query = query;
        }

        #region IQueryProvider Members

        /// <summary>
        /// Creates a query for the given expression
        /// </summary>
        /// <param name="expression">expression of the query</param>
        /// <returns>queryable object created by the provider</returns>
        public IQueryable CreateQuery(Expression expression)
        {
            // No new query is created: the shared query's expression is replaced and the same
            // instance is returned, so every queryable built from one root points at the last
            // composed expression.
            this.query.SetExpression(expression);
            return this.query;
        }

        /// <summary>
        /// Creates a query for the given expression
        /// </summary>
        /// <param name="expression">expression of the query</param>
        /// <returns>queryable object created by the provider</returns>
        public IQueryable<TEntry> CreateQuery<TEntry>(Expression expression)
        {
            // Only TResource is accepted as the element type, so a select that projects to another
            // type fails here.
            if (typeof(TEntry) != typeof(TResource))
            {
                throw new ArgumentException("This query provider can only be used with the type " + typeof(TResource) + ". Please ensure that the expression in the 'select' clause of your query is of this type.");
            }

            // The as cast returns the same instance typed as IQueryable<TEntry>, since TEntry
            // equals TResource.
            return ((IQueryProvider)this).CreateQuery(expression) as IQueryable<TEntry>;
        }

        /// <summary>
        /// Executes the given expression
        /// </summary>
        /// <param name="expression">expression to execute</param>
        /// <returns>result of the expression execution</returns>
        public object Execute(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            Type elementType = TypeSystem.GetElementType(expression.Type);
            if (elementType != typeof(TResource))
            {
                throw new ArgumentException("This query provider can only be used with expressions whose type is " + typeof(TResource) + ". Please ensure that the expression in the 'select' clause of your query is of this type.");
            }

            // This sets the shared query's expression to the whole call expression, and the
            // enumeration that follows translates and runs it.
            IQueryable<TResource> query = this.CreateQuery<TResource>(expression);

            MethodCallExpression methodExpression = expression as MethodCallExpression;
            if (methodExpression != null)
            {
                // An Arguments.Count of 1 means only the source is passed, so overloads that take
                // a predicate fall through to NotSupportedException; the operator itself runs in
                // memory on the enumerated entries and can fetch further pages.
                if (methodExpression.Method.Name == "Single" && methodExpression.Arguments.Count == 1)
                {
                    return System.Linq.Enumerable.AsEnumerable<TResource>(query).Single<TResource>();
                }

                if (methodExpression.Method.Name == "SingleOrDefault" && methodExpression.Arguments.Count == 1)
                {
                    return System.Linq.Enumerable.AsEnumerable<TResource>(query).SingleOrDefault<TResource>();
                }

                if (methodExpression.Method.Name == "First" && methodExpression.Arguments.Count == 1)
                {
                    return System.Linq.Enumerable.AsEnumerable<TResource>(query).First<TResource>();
                }

                if (methodExpression.Method.Name == "FirstOrDefault" && methodExpression.Arguments.Count == 1)
                {
                    return System.Linq.Enumerable.AsEnumerable<TResource>(query).FirstOrDefault<TResource>();
                }
            }

            // Every other method call or expression kind ends here.
            throw new NotSupportedException("Strings.ALinq_MethodNotSupported");
        }

        /// <summary>
        /// Executes the given expression
        /// </summary>
        /// <typeparam name="TEntry">element type</typeparam>
        /// <param name="expression">expression to execute</param>
        /// <returns>result of the expression execution</returns>
        public TEntry Execute<TEntry>(Expression expression)
        {
            if (typeof(TEntry) != typeof(TResource))
            {
                throw new ArgumentException("This query provider can only be used with the type " + typeof(TResource) + ".");
            }

            // The untyped Execute returns a boxed TResource or null, which is cast back to TEntry.
            return (TEntry)((IQueryProvider)this).Execute(expression);
        }
        #endregion

        /// <summary>
        ///  Translates the given expression into a TranslateResult
        /// </summary>
        /// <param name="e">expression to translate</param>
        /// <returns>the translated Result</returns>
        internal TranslateResult Translate(Expression e)
        {
            TranslateResult translated = null;
            // A bare resource set needs no binding, so its expression is written out directly.
            if (e is ResourceSetExpression)
            {
                translated = new TranslateResult();
                translated.Expression = e;
            }
            else
            {
                // Partial evaluation first folds values that can be computed locally;
                // normalization and binding then produce the resource expression that UriWriter
                // turns into text.
                e = Evaluator.PartialEval(e);
                e = new ExpressionNormalizer().Visit(e);

                translated = ResourceBinder.Bind(e);
            }

            // A leading '/' from the writer is removed before the URI is built; the Uri string
            // constructor treats the text as absolute and throws if it is not a valid absolute
            // URI.
            string targetUrl = ResourceQueryProvider<TResource>.RemoveLeadingSlash(UriWriter.Translate(translated.Expression));
            translated.Uri = new Uri(targetUrl);

            return translated;
        }

        /// <summary>
        /// Removes the leading '/' from the path
        /// </summary>
        /// <param name="path">given path</param>
        /// <returns>modified path</returns>
        internal static string RemoveLeadingSlash(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                // Null or empty input comes back unchanged.
                return path;
            }

            if (path[0] == '/')
            {
                // Only one leading slash is removed; for example, "/a" becomes "a" and "//a"
                // becomes "/a".
                return path.Remove(0, 1);
            }

            return path;
        }
    }
}
