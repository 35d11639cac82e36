/*
 * Represents navigation to a single related resource: a source expression plus the member
 * expression naming the property. It is tagged with the singleton node type, so the visitor routes
 * it to its own method.
 */
using System;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.ResourceModel.Query
{
	internal class NavigationPropertySingletonExpression : Expression
	{
		private readonly Expression source;
		private readonly Expression memberExpression;

		internal NavigationPropertySingletonExpression(Type type, Expression source, Expression memberExpression)
			: base((ExpressionType)ResourceExpressionType.ResourceNavigationPropertySingleton, type)
		{
			this.source = source;
			this.memberExpression = memberExpression;
		}

		/// <summary>
		/// The member is stored as Expression but returned cast to MemberExpression, so a
		/// non-member value given to the constructor fails here with InvalidCastException rather
		/// than when the node is built.
		/// </summary>
		internal MemberExpression MemberExpression
		{
			get
			{
				return (MemberExpression)this.memberExpression;
			}
		}

		internal Expression Source
		{
			get
			{
				return this.source;
			}
		}
	}
}
