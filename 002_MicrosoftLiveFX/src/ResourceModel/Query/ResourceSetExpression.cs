/*
 * Expression node for a set of resources, either a query root or a navigation into a collection
 * property from a source node, carrying the query options for that set.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.ResourceModel.Query {
    internal class ResourceSetExpression : Expression {
        private readonly Expression source;
        private readonly Expression member;
        private Dictionary<ResourceExpressionType, QueryOptionExpression> options;

        /// <summary>
        /// The node type follows from source: null gives ResourceRoot, anything else gives
        /// ResourceNavigationProperty.
        /// </summary>
        internal ResourceSetExpression(Type type, Expression source, Expression memberExpression)
            : base((ExpressionType)(source != null ? ResourceExpressionType.ResourceNavigationProperty : ResourceExpressionType.ResourceRoot), type) {
            this.options = new Dictionary<ResourceExpressionType, QueryOptionExpression>();
            this.source = source;
            this.member = memberExpression;
        }

        internal Expression MemberExpression { get { return member; } }
        internal Expression Source { get { return source; } }
        internal Dictionary<ResourceExpressionType, QueryOptionExpression> QueryOptions { get { return options; } }
    }
}
