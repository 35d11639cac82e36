/*
 * Holds the ordering keys of a resource set as a node of the OrderByQueryOption resource kind:
 * each selector is a key lambda and whether it sorts descending, kept in the order written, which
 * UriWriter writes as $orderby=.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    internal class OrderByQueryOptionExpression : QueryOptionExpression
    {
        private List<Selector> selectors;

        internal OrderByQueryOptionExpression(Type type, List<Selector> selectors)
            : base((ExpressionType)ResourceExpressionType.OrderByQueryOption, type)
        {
            this.selectors = selectors;
        }

        internal List<Selector> Selectors
        {
            get { return this.selectors; }
        }

        internal struct Selector
        {
            internal readonly LambdaExpression Expression;
            internal readonly bool Descending;

            internal Selector(LambdaExpression expression, bool descending)
            {
                this.Expression = expression;
                this.Descending = descending;
            }
        }
    }
}
