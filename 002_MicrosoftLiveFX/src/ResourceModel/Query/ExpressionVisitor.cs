/*
 * Base visitor of the query code: Visit sends each node to the method for its kind, and each
 * method visits the children and rebuilds the node only when a child came back as a different
 * object, so an unchanged tree is returned as the very same instances. Subclasses override the
 * internal virtual methods. The client namespace gets the same class under its own name, so its
 * files, which also import System.Linq.Expressions, still see this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Microsoft.LiveFX.ResourceModel.Query
{
	internal abstract class ExpressionVisitor
	{
		/// <summary>
		/// Dispatches on the runtime node class, not on NodeType, so every BinaryExpression kind
		/// (Add, Equal, AndAlso and so on) reaches VisitBinary. A node whose class matches none of
		/// the cases ends in NotSupportedException unless a subclass overrides Visit to handle it
		/// first.
		/// </summary>
		internal virtual Expression Visit(Expression exp)
		{
			switch (exp)
			{
				// Null is matched first so absent children, such as the Object of a static call or
				// an unset Conversion, come back as null, and the default case never reads
				// NodeType from null.
				case null: return null;
				case UnaryExpression u: return this.VisitUnary(u);
				case BinaryExpression b: return this.VisitBinary(b);
				case TypeBinaryExpression t: return this.VisitTypeIs(t);
				case ConditionalExpression c: return this.VisitConditional(c);
				case ConstantExpression c: return this.VisitConstant(c);
				case ParameterExpression p: return this.VisitParameter(p);
				case MemberExpression m: return this.VisitMemberAccess(m);
				case MethodCallExpression m: return this.VisitMethodCall(m);
				case LambdaExpression l: return this.VisitLambda(l);
				case NewExpression n: return this.VisitNew(n);
				case NewArrayExpression n: return this.VisitNewArray(n);
				case InvocationExpression i: return this.VisitInvocation(i);
				case MemberInitExpression m: return this.VisitMemberInit(m);
				case ListInitExpression l: return this.VisitListInit(l);
				default: throw new NotSupportedException("Unhandled expression type: " + exp.NodeType);
			}
		}

		internal virtual Expression VisitUnary(UnaryExpression u)
		{
			Expression operand = this.Visit(u.Operand);
			// The rebuilt node keeps NodeType, result Type and the operator Method, so a Convert
			// to a nullable type or a user-defined operator survives a changed operand.
			return operand != u.Operand ? Expression.MakeUnary(u.NodeType, operand, u.Type, u.Method) : u;
		}

		internal virtual Expression VisitBinary(BinaryExpression b)
		{
			// Conversion is usually null and stays null, so then only Left and Right decide
			// whether to rebuild. When it is set it holds a lambda, which is why it is cast back
			// below.
			Expression left = this.Visit(b.Left), right = this.Visit(b.Right), conversion = this.Visit(b.Conversion);
			if (left != b.Left || right != b.Right || conversion != b.Conversion)
			{
				return Expression.MakeBinary(b.NodeType, left, right, b.IsLiftedToNull, b.Method, (LambdaExpression)conversion);
			}

			return b;
		}

		internal virtual Expression VisitTypeIs(TypeBinaryExpression b)
		{
			Expression expr = this.Visit(b.Expression);
			return expr != b.Expression ? Expression.TypeIs(expr, b.TypeOperand) : b;
		}

		internal virtual Expression VisitConstant(ConstantExpression c)
		{
			return c;
		}

		internal virtual Expression VisitConditional(ConditionalExpression c)
		{
			Expression test = this.Visit(c.Test), ifTrue = this.Visit(c.IfTrue), ifFalse = this.Visit(c.IfFalse);
			if (test != c.Test || ifTrue != c.IfTrue || ifFalse != c.IfFalse)
			{
				return Expression.Condition(test, ifTrue, ifFalse);
			}

			return c;
		}

		internal virtual Expression VisitParameter(ParameterExpression p)
		{
			return p;
		}

		internal virtual Expression VisitMemberAccess(MemberExpression m)
		{
			Expression exp = this.Visit(m.Expression);
			return exp != m.Expression ? Expression.MakeMemberAccess(exp, m.Member) : m;
		}

		internal virtual Expression VisitMethodCall(MethodCallExpression m)
		{
			Expression obj = this.Visit(m.Object);
			ReadOnlyCollection<Expression> args = this.VisitExpressionList(m.Arguments);
			// VisitExpressionList hands back the very same list instance when no argument changed,
			// so a reference check on the list is enough to decide whether to rebuild.
			return obj != m.Object || args != m.Arguments ? Expression.Call(obj, m.Method, args) : m;
		}

		/// <summary>
		/// Returns the original list when no item changed.
		/// </summary>
		internal ReadOnlyCollection<Expression> VisitExpressionList(ReadOnlyCollection<Expression> original)
		{
			return VisitList(original, this.Visit);
		}

		private static ReadOnlyCollection<T> VisitList<T>(ReadOnlyCollection<T> original, Func<T, T> visit) where T : class
		{
			// Copy-on-write: no list is made until the first item that changed, and then the
			// earlier items are copied in. With three items where only the second changes, the
			// list is created at i = 1 holding item 0, then gets the new item 1 and the old item
			// 2. With no change, the original is returned.
			List<T> list = null;
			for (int i = 0; i < original.Count; i++)
			{
				T item = visit(original[i]);
				// Because T is only constrained to class, != compares references, so an equal but
				// newly built item counts as changed.
				if (list == null && item != original[i])
				{
					list = new List<T>(original.Count);
					for (int j = 0; j < i; j++)
					{
						list.Add(original[j]);
					}
				}

				if (list != null)
				{
					list.Add(item);
				}
			}

			return list != null ? list.AsReadOnly() : original;
		}

		private MemberBinding VisitBinding(MemberBinding binding)
		{
			switch (binding)
			{
				case MemberAssignment a:
					Expression e = this.Visit(a.Expression);
					return e != a.Expression ? Expression.Bind(a.Member, e) : binding;
				case MemberMemberBinding m:
					ReadOnlyCollection<MemberBinding> bindings = VisitList(m.Bindings, this.VisitBinding);
					return bindings != m.Bindings ? Expression.MemberBind(m.Member, bindings) : binding;
				default:
					// MemberListBinding is the remaining kind of MemberBinding after assignments
					// and member bindings, so it is reached by a cast.
					MemberListBinding l = (MemberListBinding)binding;
					ReadOnlyCollection<ElementInit> initializers = VisitList(l.Initializers, this.VisitElementInit);
					return initializers != l.Initializers ? Expression.ListBind(l.Member, initializers) : binding;
			}
		}

		private ElementInit VisitElementInit(ElementInit init)
		{
			ReadOnlyCollection<Expression> args = this.VisitExpressionList(init.Arguments);
			return args != init.Arguments ? Expression.ElementInit(init.AddMethod, args) : init;
		}

		internal virtual Expression VisitLambda(LambdaExpression lambda)
		{
			Expression body = this.Visit(lambda.Body);
			// The delegate type and the same ParameterExpression instances are kept, so parameter
			// references in the new body still bind to this lambda.
			return body != lambda.Body ? Expression.Lambda(lambda.Type, body, lambda.Parameters) : lambda;
		}

		/// <summary>
		/// Returns NewExpression rather than Expression because VisitMemberInit and VisitListInit
		/// must rebuild around a NewExpression.
		/// </summary>
		internal virtual NewExpression VisitNew(NewExpression nex)
		{
			ReadOnlyCollection<Expression> args = this.VisitExpressionList(nex.Arguments);
			if (args != nex.Arguments)
			{
				// Members is set for anonymous types, where it maps each argument to a property.
				// Passing it on keeps member accesses on the rebuilt object valid.
				return nex.Members != null ? Expression.New(nex.Constructor, args, nex.Members) : Expression.New(nex.Constructor, args);
			}

			return nex;
		}

		internal virtual Expression VisitMemberInit(MemberInitExpression init)
		{
			NewExpression n = this.VisitNew(init.NewExpression);
			ReadOnlyCollection<MemberBinding> bindings = VisitList(init.Bindings, this.VisitBinding);
			return n != init.NewExpression || bindings != init.Bindings ? Expression.MemberInit(n, bindings) : init;
		}

		internal virtual Expression VisitListInit(ListInitExpression init)
		{
			NewExpression n = this.VisitNew(init.NewExpression);
			ReadOnlyCollection<ElementInit> initializers = VisitList(init.Initializers, this.VisitElementInit);
			return n != init.NewExpression || initializers != init.Initializers ? Expression.ListInit(n, initializers) : init;
		}

		internal virtual Expression VisitNewArray(NewArrayExpression na)
		{
			ReadOnlyCollection<Expression> exprs = this.VisitExpressionList(na.Expressions);
			if (exprs != na.Expressions)
			{
				Type elementType = na.Type.GetElementType();
				// The element type comes from the array type. NewArrayInit lists the elements,
				// while NewArrayBounds lists the dimension lengths, so the node kind picks the
				// factory.
				return na.NodeType == ExpressionType.NewArrayInit ? Expression.NewArrayInit(elementType, exprs) : Expression.NewArrayBounds(elementType, exprs);
			}

			return na;
		}

		internal virtual Expression VisitInvocation(InvocationExpression iv)
		{
			// Arguments are visited before the invoked expression, so a visitor with side effects
			// sees them in that order.
			ReadOnlyCollection<Expression> args = this.VisitExpressionList(iv.Arguments);
			Expression expr = this.Visit(iv.Expression);
			return args != iv.Arguments || expr != iv.Expression ? Expression.Invoke(expr, args) : iv;
		}
	}
}

namespace Microsoft.LiveFX.Client
{
	internal abstract class ExpressionVisitor : Microsoft.LiveFX.ResourceModel.Query.ExpressionVisitor
	{
	}
}
