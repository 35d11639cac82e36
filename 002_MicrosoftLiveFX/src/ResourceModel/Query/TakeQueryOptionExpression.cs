/*
 * Holds the constant row count for a take option as a node of the TakeQueryOption resource kind,
 * which UriWriter writes as $top= followed by that count.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Represents the $top OData query option.
    /// </summary>
    internal class TakeQueryOptionExpression : QueryOptionExpression
    {
        private ConstantExpression takeAmount;

        internal
        TakeQueryOptionExpression(Type type, ConstantExpression takeAmount) :
            base((ExpressionType)ResourceExpressionType.TakeQueryOption, type)
        {
            this.takeAmount = takeAmount;
        }

        internal ConstantExpression
        TakeAmount
        {
            get { return this.takeAmount; }
        }
    }
}
