/*
 * Acts as the IQueryProvider behind a LiveQuery. CreateQuery stores each new expression on the one
 * query object and returns that same object, so chaining LINQ operators changes a single query
 * rather than making copies. Execute handles the scalar operators Single, SingleOrDefault, First
 * and FirstOrDefault without predicates by running the query and applying the operator to the
 * results in memory. Every entry point rejects element types other than TLiveItem.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// A real query provider needs more functionality to be a full fledged one,
    /// this one only execute the query, and doesn't translate the expression 
    /// into a query syntax.
    /// </summary>
    /// <typeparam name="TLiveItem">Type of result that the query will return</typeparam>
    internal sealed class LiveQueryProvider<TLiveItem> : IQueryProvider
        where TLiveItem : LiveItem, new()
    {
        /// <summary>
        /// The single query that every CreateQuery call updates and returns.
        /// </summary>
        private readonly LiveQuery<TLiveItem> query;

        /// <summary>
        /// Construct the wrapper for live query, we could have served it right
        /// out of the LiveQuery object itself, but we don't to be explicit, and
        /// also to be able to add functionality in the future.
        /// </summary>
        /// <param name="query">Query we want to get expression/execute</param>
        internal LiveQueryProvider(LiveQuery<TLiveItem> query)
        {
            this.query = query;
        }

        #region IQueryProvider Members

        /// <summary>
        /// Creates a query object out of the expression
        /// </summary>
        /// <param name="expression">Expression to add</param>
        /// <returns>Query</returns>
        public IQueryable CreateQuery(Expression expression)
        {
            // The expression replaces the query's current one. Earlier IQueryable references see
            // the change too, because they point to this same object.
            query.SetExpression(expression);
            return this.query;
        }

        /// <summary>
        /// Creates a query object out of the expression
        /// </summary>
        /// <typeparam name="TEntry">Resultant type of query</typeparam>
        /// <param name="expression">Expression to use for query</param>
        /// <returns>Query</returns>
        public IQueryable<TEntry> CreateQuery<TEntry>(Expression expression)
        {
            // Projections to other types, such as selecting item.Resource, fail here because
            // results are always TLiveItem.
            if (typeof(TEntry) != typeof(TLiveItem))
            {
                throw new ArgumentException(string.Format("This query provider can only be used with the type {0}. Please ensure that the expression in the 'select' clause of your query is of this type.", typeof(TLiveItem)));
            }
            return this.CreateQuery(expression) as IQueryable<TEntry>;
        }

        /// <summary>
        /// Executes the given expression on the query object and returns results
        /// </summary>
        /// <param name="expression">Expression to execute</param>
        /// <returns>Result of the query as an object type</returns>
        public object Execute(Expression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // Any expression whose element type, as TypeSystem.GetElementType reports it, is not
            // TLiveItem is rejected before anything runs.
            Type elementType = TypeSystem.GetElementType(expression.Type);
            if (elementType != typeof(TLiveItem))
            {
                throw new ArgumentException(string.Format("This query provider can only be used with expressions whose type is {0}. Please ensure that the expression in the 'select' clause of your query is of this type.", typeof(TLiveItem)));
            }

            // The query is given this expression and then enumerated below.
            IQueryable<TLiveItem> query = this.CreateQuery<TLiveItem>(expression);

            MethodCallExpression methodExpression = expression as MethodCallExpression;
            if (methodExpression != null)
            {
                // Only the overloads without a predicate are handled. First(source) has one
                // argument and takes the first enumerated entry. First(source, x => ...) has two
                // arguments and ends in the NotSupportedException.
                if (methodExpression.Method.Name == "Single" && methodExpression.Arguments.Count == 1)
                {
                    return query.AsEnumerable().Single();
                }
                if (methodExpression.Method.Name == "SingleOrDefault" && methodExpression.Arguments.Count == 1)
                {
                    return query.AsEnumerable().SingleOrDefault();
                }
                if (methodExpression.Method.Name == "First" && methodExpression.Arguments.Count == 1)
                {
                    return query.AsEnumerable().First();
                }
                if (methodExpression.Method.Name == "FirstOrDefault" && methodExpression.Arguments.Count == 1)
                {
                    return query.AsEnumerable().FirstOrDefault();
                }
            }

            throw new NotSupportedException("Strings.ALinq_MethodNotSupported");
        }

        /// <summary>
        /// For ability to execute the query, and get results all at one time. A warning here: It seems that the Q's
        /// Execute uses the TLiveItemType for query translation
        /// </summary>
        /// <typeparam name="TEntry">Result format type</typeparam>
        /// <param name="expression">Expression to execute</param>
        /// <returns>Results</returns>
        public TEntry Execute<TEntry>(Expression expression)
        {
            if (typeof(TEntry) != typeof(TLiveItem))
            {
                throw new ArgumentException(string.Format("This query provider can only be used with the type {0}. Please ensure that the expression in the 'select' clause of your query is of this type.", typeof(TLiveItem)));
            }
            // The type check above ensures TEntry is TLiveItem, so casting the non-generic result
            // back to TEntry matches.
            return (TEntry)this.Execute(expression);
        }

        #endregion
    }
}
