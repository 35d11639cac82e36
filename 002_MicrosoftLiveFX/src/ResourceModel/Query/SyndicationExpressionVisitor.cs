/*
 * Sends the custom resource node kinds, read by casting the node type to ResourceExpressionType,
 * to their own visit methods, and passes every other node to the base dispatch. Each of those
 * methods visits only the Source child. It rebuilds the node only when that child comes back as a
 * different object, so an unchanged tree is returned as the very same instances.
 */
using System;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.ResourceModel.Query
{
	abstract class SyndicationExpressionVisitor : ExpressionVisitor
	{
		internal override Expression Visit(Expression exp)
		{
			if (null == exp)
			{
				return null;
			}

			// Root sets and navigation properties share one node class, so both kinds go to the
			// same method.
			switch ((ResourceExpressionType) exp.NodeType)
			{
				case ResourceExpressionType.RootResourceSet:
				case ResourceExpressionType.ResourceNavigationProperty:
					return this.VisitResourceSetExpression((ResourceSetExpression) exp);
				case ResourceExpressionType.KeyPredicate:
					return this.VisitKeyPredicateExpression((KeyPredicateExpression) exp);
				case ResourceExpressionType.ResourceNavigationPropertySingleton:
					return this.VisitNavigationPropertySingletonExpression((NavigationPropertySingletonExpression) exp);
				default:
					return base.Visit(exp);
			}
		}
		internal virtual Expression VisitResourceSetExpression(ResourceSetExpression rse)
		{
			Expression source = this.Visit(rse.Source);
			if (source != rse.Source)
			{
				// The rebuilt node keeps the original type and member expression; only the source
				// is swapped.
				rse = new ResourceSetExpression(rse.Type, source, rse.MemberExpression);
			}

			return rse;
		}
		internal virtual Expression VisitKeyPredicateExpression(KeyPredicateExpression kpe)
		{
			Expression source = this.Visit(kpe.Source);
			if (source != kpe.Source)
			{
				// The key value constant is carried over untouched, because only Source is ever
				// visited.
				kpe = new KeyPredicateExpression(kpe.Type, source, kpe.KeyValue);
			}

			return kpe;
		}
		internal virtual Expression VisitNavigationPropertySingletonExpression(NavigationPropertySingletonExpression npse)
		{
			Expression source = this.Visit(npse.Source);
			if (source != npse.Source)
			{
				npse = new NavigationPropertySingletonExpression(npse.Type, source, npse.MemberExpression);
			}

			return npse;
		}
	}
}
