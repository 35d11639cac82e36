/*
 * Query option node holding how many items to skip, stored under the SkipQueryOption key of a
 * resource set's options.
 */
using System;

namespace Microsoft.LiveFX.ResourceModel.Query {
    using System.Linq.Expressions;
    using System.Diagnostics.CodeAnalysis;

    internal class SkipQueryOptionExpression : QueryOptionExpression {
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "We're only reading the amount in our visitor, we don't mutate it.")]
        private ConstantExpression skipAmount = null;
        /// <summary>
        /// The node type is always SkipQueryOption, and the count is kept as the given
        /// ConstantExpression.
        /// </summary>
        internal SkipQueryOptionExpression(Type type, ConstantExpression skipAmount)
            : base((ExpressionType)ResourceExpressionType.SkipQueryOption, type) {
            this.skipAmount = skipAmount;
        }
        internal ConstantExpression SkipAmount { get { return this.skipAmount; } }
    }
}
