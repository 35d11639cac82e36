/*
 * Declares a marker attribute for key properties and the key predicate node. The node pairs a
 * source expression with a constant key value and is tagged with the KeyPredicate node type that
 * SyndicationExpressionVisitor dispatches on.
 */
using System;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.ResourceModel.Query
{
	[AttributeUsage(AttributeTargets.Property)]
	sealed class KeyAttribute : Attribute
	{
		public KeyAttribute()
		{
		}
	}

	class KeyPredicateExpression : Expression
	{
		private readonly ConstantExpression keyValue;

		private readonly Expression source;

		/// <summary>
		/// Both fields are readonly, so visitors build a new node instead of changing an existing
		/// one.
		/// </summary>
		internal KeyPredicateExpression(Type type, Expression source, ConstantExpression value)
			: base((ExpressionType)ResourceExpressionType.KeyPredicate, type)
		{
			this.keyValue = value;
			this.source = source;
		}

		internal ConstantExpression KeyValue
		{
			get
			{
				return this.keyValue;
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
