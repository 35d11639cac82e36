/*
 * Puts lambda arguments back in quoted form: partial evaluation turns a quoted lambda that uses
 * none of its parameters into a constant holding the lambda, and the binder reads the key and
 * selector lambdas of query operators from quotes.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System.Linq.Expressions;

    internal sealed class ExpressionNormalizer : SyndicationExpressionVisitor
    {
        internal override Expression VisitConstant(ConstantExpression c)
        {
            LambdaExpression lambda = c.Value as LambdaExpression;
            return lambda != null ? Expression.Quote(lambda) : (Expression)c;
        }
    }
}
