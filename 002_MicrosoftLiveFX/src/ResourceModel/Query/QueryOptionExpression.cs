/*
 * Gives query option nodes a shared base type. The filter option carries a lambda predicate and is
 * tagged with a fixed custom node type number instead of a standard ExpressionType.
 */
using System;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.ResourceModel.Query
{
	abstract class QueryOptionExpression : Expression
	{
		internal QueryOptionExpression(ExpressionType nodeType, Type type): base(nodeType, type)
		{
		}
	}

	class FilterQueryOptionExpression : QueryOptionExpression
	{
		private LambdaExpression predicate;

		internal FilterQueryOptionExpression(Type type, LambdaExpression predicate) : base((System.Linq.Expressions.ExpressionType)ResourceExpressionType.FilterQueryOption, type)
		{
			this.predicate = predicate;
		}

		internal LambdaExpression Predicate
		{
			get
			{
				return this.predicate;
			}
			// Unlike the key and navigation nodes, the predicate can be replaced after
			// construction.
			set
			{
				this.predicate = value;
			}
		}
	}
}
