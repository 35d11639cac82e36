/*
 * Folds every subtree that needs no lambda parameter and no resource node into a constant holding
 * its value, so captured locals and calls are sent as values. One pass marks the subtrees whose
 * children can all be computed here; a second pass replaces the topmost marked ones.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    internal static class Evaluator
    {
        internal static Expression PartialEval(Expression e)
        {
            Nominator nominator = new Nominator();
            nominator.Visit(e);
            return new SubtreeEvaluator(nominator.Candidates).Visit(e);
        }

        private sealed class Nominator : SyndicationExpressionVisitor
        {
            internal readonly HashSet<Expression> Candidates = new HashSet<Expression>();
            private bool cannotBeEvaluated;

            internal override Expression Visit(Expression e)
            {
                if (e != null)
                {
                    bool saved = this.cannotBeEvaluated;
                    this.cannotBeEvaluated = false;
                    base.Visit(e);
                    if (!this.cannotBeEvaluated)
                    {
                        // Parameters and the resource model's own node kinds have no value here.
                        if (e.NodeType != ExpressionType.Parameter && Enum.IsDefined(typeof(ExpressionType), e.NodeType))
                        {
                            this.Candidates.Add(e);
                        }
                        else
                        {
                            this.cannotBeEvaluated = true;
                        }
                    }

                    this.cannotBeEvaluated |= saved;
                }

                return e;
            }
        }

        private sealed class SubtreeEvaluator : SyndicationExpressionVisitor
        {
            private readonly HashSet<Expression> candidates;

            internal SubtreeEvaluator(HashSet<Expression> candidates)
            {
                this.candidates = candidates;
            }

            internal override Expression Visit(Expression e)
            {
                if (e != null && e.NodeType != ExpressionType.Constant && this.candidates.Contains(e))
                {
                    return Expression.Constant(Expression.Lambda(e).Compile().DynamicInvoke(), e.Type);
                }

                return base.Visit(e);
            }
        }
    }
}
